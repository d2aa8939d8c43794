// Stand-in for the scanner SDK's image library wrapper (GBFINIMG_NET_WRAPPER: its error codes)
// and its ANSI/NIST-ITL wrapper (AN2K_NET_WRAPPER: the finger and palm position codes).

namespace GBFINIMG_NET_WRAPPER
{
    public class NW_GBFINIMG_ErrorCodes
    {
        public const int
            NW_GBFINIMG_ERROR_PARAMETER             = 1,
            NW_GBFINIMG_ERROR_UNAVAILABLE_OPTION    = 2,
            NW_GBFINIMG_ERROR_NO_MEMORY             = 3,
            NW_GBFINIMG_ERROR_LICENSE_NOT_GRANTED   = 4;
    }
}

namespace AN2K_NET_WRAPPER
{
    public class NW_AN2K_FINGER_POSITIONS
    {
        public const string
            NW_ETFS_14_FGP_UNKNOWN          = "0",
            NW_ETFS_14_FGP_RIGHT_THUMB      = "1",
            NW_ETFS_14_FGP_RIGHT_INDEX      = "2",
            NW_ETFS_14_FGP_RIGHT_MIDDLE     = "3",
            NW_ETFS_14_FGP_RIGHT_RING       = "4",
            NW_ETFS_14_FGP_RIGHT_LITTLE     = "5",
            NW_ETFS_14_FGP_LEFT_THUMB       = "6",
            NW_ETFS_14_FGP_LEFT_INDEX       = "7",
            NW_ETFS_14_FGP_LEFT_MIDDLE      = "8",
            NW_ETFS_14_FGP_LEFT_RING        = "9",
            NW_ETFS_14_FGP_LEFT_LITTLE      = "10",
            NW_ETFS_14_FGP_RIGHT_4_FING     = "13",
            NW_ETFS_14_FGP_LEFT_4_FING      = "14",
            NW_ETFS_14_FGP_2_THUMBS         = "15";
    }

    public class NW_AN2K_PALM_POSITIONS
    {
        public const string
            NW_ETFS_15_PLP_RIGHT_WRITER_PALM    = "22",
            NW_ETFS_15_PLP_LEFT_WRITER_PALM     = "24",
            NW_ETFS_15_PLP_RIGTH_LOWER_PALM     = "25",
            NW_ETFS_15_PLP_RIGHT_UPPER_PALM     = "26",
            NW_ETFS_15_PLP_LEFT_LOWER_PALM      = "27",
            NW_ETFS_15_PLP_LEFT_UPPER_PALM      = "28";
    }
}
