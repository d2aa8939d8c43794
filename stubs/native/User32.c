/* Stand-in for Windows' User32.dll: there is no Windows desktop to bring a window forward on, so
   SetForegroundWindow only reports success; Mono's own window manager keeps the focus. */
void *SetForegroundWindow(int hWnd)
{
    (void)hWnd;
    return (void *)1;
}
