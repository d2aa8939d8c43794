// Stand-in for the scanner's M-Series SDK wrapper (GBMSAPI_NET): its error codes and the device
// calls that GBMSGUI makes, answered by a simulated scanner. The scanner is connected when the
// environment variable GBMS_SIMULATOR_DIR names an existing folder (what lies on its platen).
using System;
using System.IO;
using GBMSAPI_NET.GBMSAPI_NET_Defines.GBMSAPI_NET_ErrorCodesDefines;

namespace GBMSAPI_NET.GBMSAPI_NET_Defines.GBMSAPI_NET_ErrorCodesDefines
{
    public class GBMSAPI_NET_ErrorCodes
    {
        public const int
            GBMSAPI_NET_ERROR_CODE_USB_DRIVER                   = 1,
            GBMSAPI_NET_ERROR_CODE_DEVICE_NOT_FOUND             = 2,
            GBMSAPI_NET_ERROR_CODE_USB_THREAD                   = 3,
            GBMSAPI_NET_ERROR_CODE_PARAMETERS                   = 4,
            GBMSAPI_NET_ERROR_CODE_SCANNER_NOT_CONFIGURED       = 5,
            GBMSAPI_NET_ERROR_CODE_DEVICE_NOT_RESPONDING        = 6,
            GBMSAPI_NET_ERROR_CODE_SCANNER_COMMUNICATION        = 7,
            GBMSAPI_NET_ERROR_CODE_UNAVAILABLE_OPTION           = 8,
            GBMSAPI_NET_ERROR_CODE_NO_SPECIFIC_DLL              = 9,
            GBMSAPI_NET_ERROR_CODE_UNSUPPORTED_METHOD           = 10,
            GBMSAPI_NET_ERROR_CODE_UNSUPPORTED_OBJECT_TYPE      = 11,
            GBMSAPI_NET_ERROR_CODE_UNSUPPORTED_SCAN_AREA        = 12,
            GBMSAPI_NET_ERROR_CODE_ACQUISITION_THREAD           = 13,
            GBMSAPI_NET_ERROR_CODE_ACQUISITION_ALREADY_STARTED  = 14,
            GBMSAPI_NET_ERROR_CODE_UNSUPPORTED_FEATURE          = 15,
            GBMSAPI_NET_ERROR_CODE_NO_CURRENT_DEVICE            = 16,
            GBMSAPI_NET_ERROR_CODE_MEMORY_ALLOCATION            = 17,
            GBMSAPI_NET_ERROR_CODE_GENERIC                      = 18,
            GBMSAPI_NET_ERROR_CODE_EXCEPTION                    = 19,
            GBMSAPI_NET_ERROR_CODE_INTERNAL                     = 20;

        public const string GBMSAPI_NET_ERROR_CODE_EXCEPTION_STRING = "Exception raised in the scanner library";
    }
}

namespace GBMSAPI_NET.GBMSAPI_NET_LibraryFunctions
{
    internal static class SimulatedScanner
    {
        internal static string PlatenFolder
        {
            get
            {
                return Environment.GetEnvironmentVariable("GBMS_SIMULATOR_DIR");
            }
        }

        internal static bool Connected
        {
            get
            {
                return Directory.Exists(PlatenFolder);
            }
        }

        /// <summary>
        /// 0 when the scanner is connected, else the device not found error code
        /// </summary>
        internal static int Check()
        {
            return Connected ? 0 : GBMSAPI_NET_ErrorCodes.GBMSAPI_NET_ERROR_CODE_DEVICE_NOT_FOUND;
        }
    }

    public static class GBMSAPI_NET_DeviceCharacteristicsRoutines
    {
        public static int GBMSAPI_NET_GetOptionalExternalEquipment(ref uint ExternalEquipment)
        {
            int Result = SimulatedScanner.Check();
            if (Result == 0)
                ExternalEquipment = 8;                  // the simulated scanner has an LCD
            return Result;
        }
    }

    public static class GBMSAPI_NET_ExternalDevicesControlRoutines
    {
        private static string LcdLanguage;         // language shown on the simulated LCD

        public static int GBMSAPI_NET_VUI_LCD_GetLcdFeatures(ref uint LcdFeatures)
        {
            int Result = SimulatedScanner.Check();
            if (Result == 0)
                LcdFeatures = 2;                        // its LCD can change language
            return Result;
        }

        public static int GBMSAPI_NET_VUI_LCD_SetLanguage(string Language)
        {
            int Result = SimulatedScanner.Check();
            if (Result == 0)
                LcdLanguage = Language;
            return Result;
        }
    }

    public static class GBMSAPI_NET_AuxiliaryRoutines
    {
        public static int GBMSAPI_NET_GetUSBErrorCode(ref uint USBErrorCode)
        {
            int Result = SimulatedScanner.Check();
            if (Result == 0)
                USBErrorCode = 0;                       // the simulated USB link never fails
            return Result;
        }
    }
}
