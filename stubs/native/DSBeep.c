/* Stand-in for DSBeep.dll, the sound helper of the scanner SDK: there is no DirectSound to set up
   on this machine, so DSInit only reports success. */
int DSInit(unsigned int CoInit, int ForceDS)
{
    (void)CoInit;
    (void)ForceDS;
    return 1;
}
