/*
 * Wraps the Full Enhanced fingerprint SDK (GBMSFE_Net) behind methods that return integer result
 * codes, and drives one AcquisitionForm window per session. A caller constructs the object, which
 * loads the library, and may then set the language, window geometry and SDK thresholds. It then
 * calls StartSession, one or more Acquire calls followed by result queries such as
 * GetSegmentationResult, and finally StopSession. Option bit masks are split into single SDK
 * configuration values through CheckMask. Every failure is recorded through SetError, so
 * GetErrorMessage and GetErrorCode report the latest one. Static helpers convert raw 8-bit
 * grayscale buffers to and from bitmaps and map scanned object IDs to AN2K finger and palm
 * position strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Imaging;
using System.Drawing;
using System.Threading;
using System.IO;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Configuration.Assemblies;

using GBMSFE_NET;                                       // GBMSFE wrapper to execute Full Enhanced SDK
using GBMSAPI_NET;                                      // Main wrapper to execute M-Series functionalities
using GBMSAPI_NET.GBMSAPI_NET_LibraryFunctions;         // M-Series methods
using GBMSAPI_NET.GBMSAPI_NET_Defines;                  // M-Series methods defines
using GBFINIMG_NET_WRAPPER;                             // GBFingerprintImagingLibrary wrapper
using AN2K_NET_WRAPPER;                                 // AN2K finger and palm positions



namespace MELVENIX
{
    /// <summary>
    /// Session state lives in OnSession, OnAcquisition and the single frmAcquisition reference.
    /// Methods that read results require OnSession, and Acquire also refuses to start again while
    /// OnAcquisition is set.
    /// </summary>
    public class GBMSGUI
    {
        #region Public Delegates

        /// <summary>
        /// SetAfterStartCallback stores a delegate of this type in AfterStartCallbackRef. The
        /// pointer it receives as UserDefinedParameter is the one kept in AfterStartCallbackParam.
        /// </summary>
        public delegate bool AfterStartCallback(IntPtr UserDefinedParameter);

        #endregion

        #region Return and Error Codes Classes

        /// <summary>
        /// These are plain int constants, so they compare directly with the SDK's int results, as
        /// StopSession does. Most methods return only Ret_Success or Ret_Failure, while Acquire can
        /// also return Ret_BusyAcquiring or whatever ScanResult value the form left.
        /// </summary>
        public class ReturnCodes
        {
            public const int
                Ret_Success                     = 0,
                Ret_Failure                     = 1,
                Ret_SkipImage                   = 2,
                Ret_BreakSequence               = 3,
                Ret_BusyAcquiring               = 4,
                Ret_GoBack                      = 5;
        }

        /// <summary>
        /// Derives from the GBMSAPI error-code class, so the inherited GBMSAPI_NET_ERROR_CODE_*
        /// constants can be reached through ErrorCodes, as GetMSAPIErrorMessage does; the GUI's own
        /// codes run from 101 to 106.
        /// </summary>
        public class ErrorCodes : GBMSAPI_NET.GBMSAPI_NET_Defines.GBMSAPI_NET_ErrorCodesDefines.GBMSAPI_NET_ErrorCodes
        {
            public const int
                GBMSGUI_ERR_Invalid_Parameter       = 101,
                GBMSGUI_ERR_Session_Already_Open    = 102,
                GBMSGUI_ERR_Session_Not_Open        = 103,
                GBMSGUI_ERR_Segmentation_Required   = 104,
                GBMSGUI_ERR_AfterStartCallback_Failed   = 105,
                GBMSGUI_ERR_Full_Enhanced_SDK_Not_Supported = 106;
        }

        #endregion

        #region Acquisition Modes Classe and Session, Acquisition and Advanced Options Classes

        /// <summary>
        /// StartSession accepts only these two values. With SingleAcquisition, Acquire hides the
        /// form after each capture; with MultipleAcquisition the form stays shown between calls.
        /// </summary>
        public class AcquisitionModes
        {
            public const int
                SingleAcquisition   = 0,
                MultipleAcquisition = 1;
        }

        /// <summary>
        /// Single-bit flags to OR together for StartSession's Options, e.g. SequenceCheck |
        /// DuplicationCheck = 1 + 128 = 129. SetSessionOptions forwards every flag except
        /// AskUnavailabilityReason and NoAdvancedView to the SDK. All of them, those two included,
        /// are kept in the SessionOptions field.
        /// </summary>
        public class SessionOption
        {
            public const uint
                SequenceCheck                   = 1,
                AskUnavailabilityReason         = 2,
                NoAdvancedView                  = 4,
                DryFingerImageEnhancement       = 8,
                SWFakeFingerDetection           = 16,
                FakeFingerDetectionBlocking     = 32,
                AutocaptureBlockForDetectedFakes    = 64,
                DuplicationCheck                = 128,
                CheckFingertipPhalange          = 256,
                CheckFingerUpsideDown           = 512,
                CheckFingertipPhalangeBlocking  = 1024,
                CheckFingerUpsideDownBlocking   = 2048,
                SequenceCheckBlocking           = 4096,
                DuplicationCheckBlocking        = 8192;
        }

        /// <summary>
        /// Single-bit flags for Acquire's Options. SetAcquisitionOptions forwards most of them one
        /// to one and folds RollPreviewManualStop, NoRollPreview and RollPreviewType into a single
        /// roll preview value. Autoaccept, NoArtefactsDisplay, SegmentsQualityEval,
        /// EnableRollStripeAcquisition and EnableRollStripeFeedback are not sent to the SDK there;
        /// they are only kept in AcquisitionOptions.
        /// </summary>
        public class AcquisitionOption
        {
            public const uint
                Segmentation                = 1,
                Autocapture                 = 2,
                Sound                       = 4,
                Autoaccept                  = 8,
                BlockAutocapture            = 16,
                RemoveHaloLatent            = 32,
                DetectInvalidPattern        = 64,
                DetectIncompletePattern     = 128,
                DetectInclination           = 256,
                RotateFinger                = 512,
                FullResPreview              = 1024,
                RollPreviewManualStop       = 2048,
                RollPreviewType             = 4096,
                PalmPrintQualityCalculation = 8192,
                SoundOnRollPreviewEnd       = 16384,
                NoRollPreview               = 32768,
                NoArtefactsDisplay          = 65536,
                HighSpeedPreview            = 131072,
                AutoClearOutsideRoll        = 262144,
                SegmentsQualityEval         = 524288,
                AutoIncompleteSlapSegm      = 1048576,
                AdaptRollAreaPosition       = 2097152,
                EnableRollStripeAcquisition = 4194304,
                EnableRollStripeFeedback    = 8388608,
                LiveSegmentsEval            = 16777216,
                DeletePalmFingerSegments    = 33554432;
        }

        #endregion

        #region Class Needed To Populate Unavailability Reason List Box
        /// <summary>
        /// Pairs a display name with an unavailability reason code for a list box entry. Both
        /// values are set in the constructor and stay writable through the properties.
        /// </summary>
        internal class UnavailabilityReasonListItem
        {
            #region Local constants and variables

            private string mObjectName;
            private int mReason;

            #endregion

            #region Constructor

            public UnavailabilityReasonListItem(string ObjectName, int Reason)
            {
                mObjectName = ObjectName;
                mReason = Reason;
            }

            #endregion

            #region Public properties

            public string ObjectName
            {
                set
                {
                    mObjectName = value;
                }
                get
                {
                    return mObjectName;
                }
            }

            public int Reason
            {
                set
                {
                    mReason = value;
                }
                get
                {
                    return mReason;
                }
            }
            #endregion
        }
        #endregion

        #region Configuration Structure
        /// <summary>
        /// Per-instance settings. A value of -1 in the geometry fields means no size is known yet,
        /// and StartSession tests this through AcqWindowWidth. SetWindowSizeAndPosition fills the
        /// fields from the caller, StopSession overwrites them with the form's last geometry, and
        /// SetLanguage sets Culture.
        /// </summary>
        internal class ConfigurationData
        {
            /// <summary>
            /// Null until SetLanguage receives a non-null culture; while it is null,
            /// GetLocalizedString uses the ResourceManager's default lookup.
            /// </summary>
            public System.Globalization.CultureInfo Culture;
            public int AcqWindowLeft = -1;
            public int AcqWindowTop = -1;
            public int AcqWindowWidth = -1;
            public int AcqWindowHeight = -1;
            /// <summary>
            /// Defaults to true, but StartSession reads it only once AcqWindowWidth is no longer
            /// -1.
            /// </summary>
            public bool AcqWindowMaximized = true;
        }
        #endregion

        #region Quality Algorithms Class

        /// <summary>
        /// Values written to SDK config key 31 by SetQualityAlgorithm. GetIAFISQuality and
        /// GetSegmentationResult read SDK output 9, 7 or 8 for NFIQ2Algorithm, GBAlgorithm and
        /// NFIQAlgorithm respectively.
        /// </summary>
        public class QualityAlgorithms
        {
            public const int
                NFIQAlgorithm       = 1,
                GBAlgorithm         = 2,
                NFIQ2Algorithm      = 3;
        }

        #endregion

        #region Unavailability Reasons Class

        /// <summary>
        /// Reason codes for SetSegmentUnavailabilityReason. CheckUnavailableFingers treats any
        /// value read back from the SDK other than -1 as a set reason.
        /// </summary>
        public class UnavailabilityReason
        {
            public const int
                Amputated       = 1,
                Unprintable     = 2;
        }

        #endregion

        #region Finger Contact Evaluation Mode Class

        /// <summary>
        /// Values for SelectFingerContactEvaluationMode, which sends the mode to config key 50 and
        /// mirrors it in FingerContactEvalMode.
        /// </summary>
        public class FingerContactEvaluationMode
        {
            public const int
                DryWetWarning = 1,
                Contrast = 2;
        }

        #endregion

        #region Adaptive Roll Direction Class

        /// <summary>
        /// Values for SetAdaptiveRollDirection, which passes them to config key 25 without a range
        /// check.
        /// </summary>
        public class AdaptiveRollDirection
        {
            public const int
                ToCenter    = 1,
                ToLeft      = 2,
                ToRight     = 3;
        }

        #endregion

        #region Roll Area Class

        /// <summary>
        /// Values for SetRollArea, which passes them to config key 39 without a range check.
        /// </summary>
        public class RollAreaType
        {
            public const int
                RollAreaIQS = 1,
                RollAreaGA = 2;
        }

        #endregion

        #region Public Properties

        public byte DeviceID;
        /// <summary>
        /// Copy of the Options given to the last successful StartSession, including the flags
        /// SetSessionOptions does not forward. It is internal, so other code in the assembly can
        /// read it.
        /// </summary>
        internal uint SessionOptions;
        /// <summary>
        /// Options of the most recent Acquire call. They are stored before the SDK is configured
        /// and before the Image null check, so a call rejected for a null buffer still updates this
        /// field.
        /// </summary>
        internal uint AcquisitionOptions;

        /// <summary>
        /// Kept in step with the SDK only through SelectFingerContactEvaluationMode, which updates
        /// it after the SDK accepts the mode.
        /// </summary>
        internal int FingerContactEvalMode = FingerContactEvaluationMode.DryWetWarning;			// selected by default

        /// <summary>
        /// Set by SetAfterStartCallback. Holding the delegate in a field keeps it reachable for as
        /// long as this object is.
        /// </summary>
        internal AfterStartCallback AfterStartCallbackRef;
        internal IntPtr AfterStartCallbackParam;

        /// <summary>
        /// Created with the instance, so CfgData is never null and its fields start at the sentinel
        /// defaults.
        /// </summary>
        internal ConfigurationData CfgData = new ConfigurationData();

        #endregion

        #region Local variables

        /// <summary>
        /// Looks up strings in this assembly's MELVENIX.MSGUIStrings resources; it is assigned in
        /// the constructor.
        /// </summary>
        private ResourceManager LocRM;
        /// <summary>
        /// One form per session: StartSession creates it, StopSession closes and disposes it, and
        /// Acquire and the result getters all read through it.
        /// </summary>
        private AcquisitionForm frmAcquisition;

        /// <summary>
        /// Text and code of the last failure. Only SetError writes them and nothing clears them, so
        /// they keep describing the most recent failure even after later calls succeed.
        /// </summary>
        private string ErrorMessage;
        private int ErrorCode;

        /// <summary>
        /// True between a successful StartSession and a successful StopSession. Acquire,
        /// GetUnavailabilityReason and GetSegmentationResult fail while it is false.
        /// </summary>
        private bool OnSession;
        /// <summary>
        /// True while Acquire waits on the form. That wait pumps window messages, so an event
        /// handler could call Acquire again, and this flag turns such a call into
        /// Ret_BusyAcquiring.
        /// </summary>
        private bool OnAcquisition;

        #endregion

        #region Local constants

        /// <summary>
        /// Static, so all instances share it. LogToFile holds it while opening, writing and closing
        /// the log file, which keeps lines from different threads of this process apart.
        /// </summary>
        private static object LogLock = new Object();

        #endregion

        #region Native methods

        /// <summary>
        /// Native entry point in DSBeep.dll, called once by every successful StartSession.
        /// </summary>
        [DllImport("DSBeep.dll", EntryPoint = "DSInit")]
        private static extern bool DSInit(uint CoInit, bool ForceDS);

        /// <summary>
        /// Win32 call that asks the system to bring a window to the foreground;
        /// SetForegroundWindowInternal is its only caller.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern IntPtr SetForegroundWindow(int hWnd);

        #endregion

        #region Class constructor and destructor

        /// <summary>
        /// Loads the Full Enhanced library before anything else, and the finalizer holds the
        /// matching unload. If the resource manager cannot be created, the error is only shown in a
        /// message box and construction still completes.
        /// </summary>
        public GBMSGUI()
        {
            GBMSFE_Net.GBMSFE_Load();
            try
            {
                LocRM = new ResourceManager("MELVENIX.MSGUIStrings", typeof(GBMSGUI).Assembly);
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message + " in GBMSGUI constructor");
            }
        }

        /// <summary>
        /// Runs on the finalizer thread at a time the garbage collector chooses, so the library
        /// stays loaded until this object is collected and finalized.
        /// </summary>
        ~GBMSGUI()
        {
            GBMSFE_Net.GBMSFE_Unload();
        }

        #endregion

        #region Language related methods

        /// <summary>
        /// Stores the culture for GetLocalizedString before querying the device, so the new culture
        /// takes effect even if the external equipment query then fails. The culture may then also
        /// be passed to an attached LCD, as the code below shows.
        /// </summary>
        public int SetLanguage(System.Globalization.CultureInfo Culture)
        {
            uint ExtEq = 0;
            int Result;

            // A null culture is rejected before anything is stored, so any earlier culture stays
            // in place.
            if (Culture == null)
            {
                SetError(GetLocalizedString("Err_MSGUI_Invalid_Parameter"), ErrorCodes.GBMSGUI_ERR_Invalid_Parameter);
                return ReturnCodes.Ret_Failure;
            }
            CfgData.Culture = Culture;          // store the culture (it's used in the GetLocalizedString method)

            // check the External Equipment flag
            Result = GBMSAPI_NET_DeviceCharacteristicsRoutines.GBMSAPI_NET_GetOptionalExternalEquipment(ref ExtEq);
            // The SDK's own code becomes ErrorCode here. GetMSAPIErrorMessage builds the message
            // and appends the name of the failing function.
            if (Result != 0)
            {
                SetError(GetMSAPIErrorMessage("GBMSAPI_NET_GetOptionalExternalEquipment", Result), Result);
                return ReturnCodes.Ret_Failure;
            }

            // if it's a MSAPI device check VUI_LCD feature
            uint LcdFeatures = 0;
            // Mask value 8 of the external equipment flags gates the LCD queries, and LCD feature
            // flag 2 gates the language change. The LCD then receives the two-letter ISO code,
            // e.g. "it" for an it-IT culture. Without mask value 8 the method returns success
            // straight away.
            if (CheckMask(ExtEq, 8))
            {
                GBMSAPI_NET_ExternalDevicesControlRoutines.GBMSAPI_NET_VUI_LCD_GetLcdFeatures(ref LcdFeatures);

                // if the device supports the language change...
                if (CheckMask(LcdFeatures, 2))
                {
                    // ... set the new language
                    GBMSAPI_NET_ExternalDevicesControlRoutines.GBMSAPI_NET_VUI_LCD_SetLanguage(Culture.TwoLetterISOLanguageName);   
                }
            }
            return ReturnCodes.Ret_Success;
        }

        #endregion

        #region Version methods

        /// <summary>
        /// Reports the four parts of this assembly's own version, read through reflection from the
        /// executing assembly rather than from the calling application.
        /// </summary>
        public void GetVersion(out int Major, out int Minor, out int Build, out int Revision)
        {
            Assembly ExecAssembly;
            AssemblyName AsmName;
            Version AsmVersion;

            ExecAssembly = Assembly.GetExecutingAssembly();
            AsmName = ExecAssembly.GetName();
            AsmVersion = AsmName.Version;

            Major = AsmVersion.Major;
            Minor = AsmVersion.Minor;
            Build = AsmVersion.Build;
            Revision = AsmVersion.Revision;
        }

        #endregion

        #region Window position and size methods

        /// <summary>
        /// Rejects a width below 1024 or a height below 768 without storing anything. Otherwise it
        /// stores all five values and clamps a negative Left or Top to 0. For example (-50, 20,
        /// 1280, 1024, false) stores 0, 20, 1280, 1024, false. The next StartSession applies the
        /// stored geometry, and StopSession overwrites it.
        /// </summary>
        public int SetWindowSizeAndPosition(int Left, int Top, int Width, int Height, bool Maximized)
        {
            // the user can force to increase width and height of the window
            if (Width < 1024)
            {
                // Raising the local Width here has no effect: a rejected size is not stored and
                // the method only reports failure.
                Width = 1024;
                SetError(GetLocalizedString("Err_MSGUI_Invalid_Parameter"), ErrorCodes.GBMSGUI_ERR_Invalid_Parameter);
                return ReturnCodes.Ret_Failure;
            }
            if (Height < 768)
            {
                Height = 768;
                SetError(GetLocalizedString("Err_MSGUI_Invalid_Parameter"), ErrorCodes.GBMSGUI_ERR_Invalid_Parameter);
                return ReturnCodes.Ret_Failure;
            }

            // if one of the two arguments is negative set window position at the top left corner of the screen
            if (Left < 0)
                CfgData.AcqWindowLeft = 0;
            else
                CfgData.AcqWindowLeft = Left;

            if (Top < 0)
                CfgData.AcqWindowTop = 0;
            else
                CfgData.AcqWindowTop = Top;


            // Width, height and the maximized flag are stored only once they are validated
            CfgData.AcqWindowWidth = Width;
            CfgData.AcqWindowHeight = Height;
            CfgData.AcqWindowMaximized = Maximized;

            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Returns whatever CfgData holds and always returns Ret_Success. The sizes are -1 until a
        /// successful SetWindowSizeAndPosition or StopSession; after that they hold the geometry
        /// last stored or last saved.
        /// </summary>
        public int GetWindowSizeAndPosition(out int Left, out int Top, out int Width, out int Height, out bool Maximized)
        {
            Left = CfgData.AcqWindowLeft;
            Top = CfgData.AcqWindowTop;
            Width = CfgData.AcqWindowWidth;
            Height = CfgData.AcqWindowHeight;
            Maximized = CfgData.AcqWindowMaximized;

            return ReturnCodes.Ret_Success;
        }

        #endregion

        #region Full Enhanced SDK related methods

        /// <summary>
        /// Each setter in this group writes its values to one or two fixed SDK config keys with
        /// object and segment IDs of 0, and stops at the first write the SDK rejects. Here, if key
        /// 30 is rejected, key 29 keeps the new Threshold1.
        /// </summary>
        public int SetArtefactsThresholds(int Threshold1, int Threshold2)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(29, Threshold1, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            if (GBMSFE_Net.GBMSFE_SetConfigValue(30, Threshold2, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Key 31 is also what GetSegmentationResult reads back to choose which quality output to
        /// return for each segment.
        /// </summary>
        public int SetQualityAlgorithm(int AlgorithmID)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(31, AlgorithmID, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        public int SetPatternValidityThreshold(int Threshold)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(32, Threshold, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        public int SetPatternCompletenessThreshold(int Threshold)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(33, Threshold, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Two keys are written in order; if key 35 is rejected, key 34 keeps the new Threshold1.
        /// </summary>
        public int SetLowerPalmCompletenessThresholds(int Threshold1, int Threshold2)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(34, Threshold1, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            if (GBMSFE_Net.GBMSFE_SetConfigValue(35, Threshold2, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        public int SetInclinationThreshold(int Threshold)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(36, Threshold, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// The unsigned mask is cast to int, so a mask with its top bit set arrives as a negative
        /// number; the bit pattern itself is unchanged.
        /// </summary>
        public int SetBlockAutoCaptureMask(uint Mask)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(3, (int)Mask, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Convert.ToInt32 sends true as 1 and false as 0.
        /// </summary>
        public int SetBlockAutoCaptureContrast(bool Flag)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(4, Convert.ToInt32(Flag), 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Uses the same unsigned-to-int cast as SetBlockAutoCaptureMask.
        /// </summary>
        public int SetIgnoreDiagnosticMask(uint Mask)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(37, (int)Mask, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// The bool is sent as 1 or 0.
        /// </summary>
        public int SetFlatFingerOnRollArea(bool FlatFingerOnRollArea)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(38, Convert.ToInt32(FlatFingerOnRollArea), 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        #endregion

        #region Session related methods

        /// <summary>
        /// Order matters here. Options are written to the SDK before its session starts, the SDK
        /// session must start before the form is created, and OnSession is set last, so any failure
        /// leaves OnSession false and creates no form. The form receives this instance, the mode,
        /// the person ID and, if known, the saved geometry.
        /// </summary>
        public int StartSession(int AcquisitionMode,
                                string PersonID,
                                uint Options)
        {
            // Only one session per instance; StopSession must succeed before another start.
            if (OnSession)
            {
                SetError(GetLocalizedString("Err_MSGUI_Session_Already_Open"), ErrorCodes.GBMSGUI_ERR_Session_Already_Open);
                return ReturnCodes.Ret_Failure;
            }

            if (AcquisitionMode != AcquisitionModes.SingleAcquisition && AcquisitionMode != AcquisitionModes.MultipleAcquisition)
            {
                SetError(GetLocalizedString("Err_MSGUI_Invalid_Parameter"), ErrorCodes.GBMSGUI_ERR_Invalid_Parameter);
                return ReturnCodes.Ret_Failure;
            }

            // set Full Enhanced SDK configuration
            SetSessionOptions(Options);

            // start Full Enhanced SDK session
            if (GBMSFE_Net.GBMSFE_StartSession() != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }

            // Stored only after the SDK session has started, so a failed start keeps the previous
            // session's options in the field.
            SessionOptions = Options;
            // A new form is made on every successful start; StopSession closes and disposes it.
            frmAcquisition = new AcquisitionForm(this);
            if (AcquisitionMode == AcquisitionModes.SingleAcquisition)
                frmAcquisition.SingleAcquisition = true;
            else
                frmAcquisition.SingleAcquisition = false;

            // fill the Person ID field with provided string
            frmAcquisition.PersonID = PersonID;

            // if the window size was provided set it on the AcquisitionForm object
            if (CfgData.AcqWindowWidth != -1)
            {
                // A width of -1 is the sentinel for no known geometry; in that case the form's
                // size and position are not touched here.
                frmAcquisition.Left = CfgData.AcqWindowLeft;
                frmAcquisition.Top = CfgData.AcqWindowTop;
                frmAcquisition.Width = CfgData.AcqWindowWidth;
                frmAcquisition.Height = CfgData.AcqWindowHeight;

                // The window state is applied after the four bounds are set.
                if (CfgData.AcqWindowMaximized)
                    frmAcquisition.WindowState = FormWindowState.Maximized;
                else
                    frmAcquisition.WindowState = FormWindowState.Normal;
            }

            // disable DirectSound feature in case it's the first acquisition. In this way the
            // Windows Multimedia API can be used
            DSInit(2, false);

            // Set only after every step above has succeeded.
            OnSession = true;

            return ReturnCodes.Ret_Success;
        }

        #endregion
        
        #region SessionOption handling methods

        /// <summary>
        /// Set session options
        /// </summary>
        private void SetSessionOptions(uint Options)
        {
            // Set sequence check
            GBMSFE_Net.GBMSFE_SetConfigValue(
                7,
                Convert.ToInt32(CheckMask(Options, SessionOption.SequenceCheck)),
                0, 0);

            // Set dry finger image enhancement
            GBMSFE_Net.GBMSFE_SetConfigValue(
                13,
                Convert.ToInt32(CheckMask(Options, SessionOption.DryFingerImageEnhancement)),
                0, 0);

            // Set SW fake finger detection
            GBMSFE_Net.GBMSFE_SetConfigValue(
                26,
                Convert.ToInt32(CheckMask(Options, SessionOption.SWFakeFingerDetection)),
                0, 0);

            // Set fake detection blocking
            GBMSFE_Net.GBMSFE_SetConfigValue(
                27,
                Convert.ToInt32(CheckMask(Options, SessionOption.FakeFingerDetectionBlocking)),
                0, 0);

            // Set enable autocaptrue block for detected fakes
            GBMSFE_Net.GBMSFE_SetConfigValue(
                28,
                Convert.ToInt32(CheckMask(Options, SessionOption.AutocaptureBlockForDetectedFakes)),
                0, 0);

            // Set duplication check
            GBMSFE_Net.GBMSFE_SetConfigValue(
                55,
                Convert.ToInt32(CheckMask(Options, SessionOption.DuplicationCheck)),
                0, 0);
            
            // Set fingertip phalange check
            GBMSFE_Net.GBMSFE_SetConfigValue(
                61,
                Convert.ToInt32(CheckMask(Options, SessionOption.CheckFingertipPhalange)),
                0, 0);

            // Set finger upside down check
            GBMSFE_Net.GBMSFE_SetConfigValue(
                62,
                Convert.ToInt32(CheckMask(Options, SessionOption.CheckFingerUpsideDown)),
                0, 0);

            // Set fingertip phalange check blocking
            GBMSFE_Net.GBMSFE_SetConfigValue(
                66,
                Convert.ToInt32(CheckMask(Options, SessionOption.CheckFingertipPhalangeBlocking)),
                0, 0);

            // Set finger upside down check blocking
            GBMSFE_Net.GBMSFE_SetConfigValue(
                67,
                Convert.ToInt32(CheckMask(Options, SessionOption.CheckFingerUpsideDownBlocking)),
                0, 0);

            // Set sequence check blocking
            GBMSFE_Net.GBMSFE_SetConfigValue(
                68,
                Convert.ToInt32(CheckMask(Options, SessionOption.SequenceCheckBlocking)),
                0, 0);

            // Set duplication check blocking
            GBMSFE_Net.GBMSFE_SetConfigValue(
                69,
                Convert.ToInt32(CheckMask(Options, SessionOption.DuplicationCheckBlocking)),
                0, 0);
        }

        #endregion

        #region AcquisitionOption handling methods

        /// <summary>
        /// Set acquisition options
        /// </summary>
        private void SetAcquisitionOptions(uint Options)
        {
            // Segmentation
            GBMSFE_Net.GBMSFE_SetConfigValue(
                6,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.Segmentation)),
                0, 0);

            // Autocapture
            GBMSFE_Net.GBMSFE_SetConfigValue(
                1,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.Autocapture)),
                0, 0);

            // Sound
            GBMSFE_Net.GBMSFE_SetConfigValue(
                9,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.Sound)),
                0, 0);

            // BlockAutoCapture
            GBMSFE_Net.GBMSFE_SetConfigValue(
                2,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.BlockAutocapture)),
                0, 0);

            // RemoveHaloLatent
            GBMSFE_Net.GBMSFE_SetConfigValue(
                14,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.RemoveHaloLatent)),
                0, 0);

            // DetectInvalidPattern
            GBMSFE_Net.GBMSFE_SetConfigValue(
                15,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.DetectInvalidPattern)),
                0, 0);

            // DetectIncompletePattern
            GBMSFE_Net.GBMSFE_SetConfigValue(
                16,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.DetectIncompletePattern)),
                0, 0);

            // DetectInclination
            GBMSFE_Net.GBMSFE_SetConfigValue(
                17,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.DetectInclination)),
                0, 0);

            // RotateFinger
            GBMSFE_Net.GBMSFE_SetConfigValue(
                18,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.RotateFinger)),
                0, 0);

            // FullResPreview
            GBMSFE_Net.GBMSFE_SetConfigValue(
                12,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.FullResPreview)),
                0, 0);

            // PalmPrintQualityCalculation
            GBMSFE_Net.GBMSFE_SetConfigValue(
                19,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.PalmPrintQualityCalculation)),
                0, 0);

            // SoundOnRollPreviewEnd
            GBMSFE_Net.GBMSFE_SetConfigValue(
                10,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.SoundOnRollPreviewEnd)),
                0, 0);

            // HighSpeedPreview
            GBMSFE_Net.GBMSFE_SetConfigValue(
                11,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.HighSpeedPreview)),
                0, 0);

            // AutoClearOutsideRoll
            GBMSFE_Net.GBMSFE_SetConfigValue(
                20,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.AutoClearOutsideRoll)),
                0, 0);

            // AutoIncompleteSlapSegm
            GBMSFE_Net.GBMSFE_SetConfigValue(
                21,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.AutoIncompleteSlapSegm)),
                0, 0);

            // AdaptiveRollAreaPositioning
            GBMSFE_Net.GBMSFE_SetConfigValue(
                24,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.AdaptRollAreaPosition)),
                0, 0);

            // LiveSegmentsEval
            GBMSFE_Net.GBMSFE_SetConfigValue(
                22,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.LiveSegmentsEval)),
                0, 0);

            // DeletePalmFingerSegments
            GBMSFE_Net.GBMSFE_SetConfigValue(
                23,
                Convert.ToInt32(CheckMask(Options, AcquisitionOption.DeletePalmFingerSegments)),
                0, 0);

            // RolPreviewType
            int RollPreviewType;
            // Picks one roll preview value by precedence. RollPreviewManualStop gives 3 and wins
            // over everything, then NoRollPreview gives 0, then RollPreviewType gives 2, and with
            // none of the three bits set the value is 1. For example NoRollPreview |
            // RollPreviewType (32768 + 4096) gives 0.
            if (CheckMask(Options, AcquisitionOption.RollPreviewManualStop))
                RollPreviewType = 3;
            else
                if (CheckMask(Options, AcquisitionOption.NoRollPreview))
                    RollPreviewType = 0;
                else
                    if (CheckMask(Options, AcquisitionOption.RollPreviewType))
                        RollPreviewType = 2;
                    else
                        RollPreviewType = 1;

            // Sent to key 8 after all the single-flag keys, once the chain above has picked one
            // value.
            GBMSFE_Net.GBMSFE_SetConfigValue(
                8,
                RollPreviewType,
                0, 0);
        }

        #endregion

        /// <summary>
        /// Per-object settings pass the ScannedObjectID as the first ID and 0 as the segment. Width
        /// goes to key 101 and height to 102, and a rejected height leaves the new width in place.
        /// The unsigned sizes are cast to int.
        /// </summary>
        public int SetImageSize(uint ScannedObjectID, uint Width, uint Height)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(101, (int)Width, ScannedObjectID, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            if (GBMSFE_Net.GBMSFE_SetConfigValue(102, (int)Height, ScannedObjectID, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Same per-object pattern with keys 103 and 104, where a failure on the second key leaves
        /// the first applied.
        /// </summary>
        public int SetContrastThresholds(uint ScannedObjectID, int Threshold1, int Threshold2)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(103, Threshold1, ScannedObjectID, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            if (GBMSFE_Net.GBMSFE_SetConfigValue(104, Threshold2, ScannedObjectID, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Same per-object pattern with keys 105 and 106.
        /// </summary>
        public int SetQualityThresholds(uint ScannedObjectID, int Threshold1, int Threshold2)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(105, Threshold1, ScannedObjectID, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            if (GBMSFE_Net.GBMSFE_SetConfigValue(106, Threshold2, ScannedObjectID, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// The SDK first maps the caller's segment Index to a segment ID for this object, and both
        /// keys are then written with that object and segment pair.
        /// </summary>
        public int SetSegmentImageSize(uint ScannedObjectID, int Index, uint Width, uint Height)
        {
            int SegmID = GBMSFE_Net.GBMSFE_SegmIndexToSegmID(ScannedObjectID, Index);
            if (GBMSFE_Net.GBMSFE_SetConfigValue(201, (int)Width, ScannedObjectID, SegmID) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            if (GBMSFE_Net.GBMSFE_SetConfigValue(202, (int)Height, ScannedObjectID, SegmID) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Uses the same index-to-segment mapping as SetSegmentImageSize and writes keys 203 and
        /// 204.
        /// </summary>
        public int SetSegmentQualityThresholds(uint ScannedObjectID, int Index, int Threshold1, int Threshold2)
        {
            int SegmID = GBMSFE_Net.GBMSFE_SegmIndexToSegmID(ScannedObjectID, Index);
            if (GBMSFE_Net.GBMSFE_SetConfigValue(203, Threshold1, ScannedObjectID, SegmID) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            if (GBMSFE_Net.GBMSFE_SetConfigValue(204, Threshold2, ScannedObjectID, SegmID) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Writes the reason to key 209 for the object and segment. CheckUnavailableFingers reads
        /// the same key back and treats -1 as no reason.
        /// </summary>
        public int SetSegmentUnavailabilityReason(uint ScannedObjectID, int Index, int Reason)
        {
            int SegmID;

            SegmID = GBMSFE_Net.GBMSFE_SegmIndexToSegmID(ScannedObjectID, Index);

            if (GBMSFE_Net.GBMSFE_SetConfigValue(209, Reason, ScannedObjectID, SegmID) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Only stores the pair and always returns Ret_Success. A null Callback is accepted and
        /// replaces any earlier one.
        /// </summary>
        public int SetAfterStartCallback(AfterStartCallback Callback, IntPtr Param)
        {
            AfterStartCallbackRef = Callback;
            AfterStartCallbackParam = Param;
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Configures the SDK from Options, shows the session form and starts its capture. It then
        /// blocks the calling thread in a message-pumping loop until the form reports a ScanResult
        /// and stops acquiring. On Ret_Success the final image is copied into the caller's Image
        /// buffer and its size returned; any other result leaves both sizes at -1. The return value
        /// is the ScanResult the form left.
        /// </summary>
        public int Acquire(uint ScannedObjectID, 
                           uint Options,
                           byte[] Image,
                           out int ImageSizeX,
                           out int ImageSizeY,
                           out int Dpi)
        {
            // The out values are given before any check because they must be assigned on every
            // return path, and -1 tells the caller no image was produced.
            ImageSizeX = -1;
            ImageSizeY = -1;

            // Dpi is set before the session check, so even a failed call returns 1000 or 500
            // according to the SDK feature query.
            if (GBMSFE_Net.GBMSFE_CheckFeatureSupported(18))
                Dpi = 1000;
            else
                Dpi = 500;

            if (!OnSession)
            {
                SetError(GetLocalizedString("Err_MSGUI_Session_Not_Open"), ErrorCodes.GBMSGUI_ERR_Session_Not_Open);
                return ReturnCodes.Ret_Failure;
            }

            // A re-entrant call while an earlier Acquire is still waiting; no error is recorded
            // for this case.
            if (OnAcquisition)
                return ReturnCodes.Ret_BusyAcquiring;

            // save acquisition options for local use (i.e. in order to select the right image to be displayed in advanced window)
            AcquisitionOptions = Options;

            // Set Full Enhanced SDK acquisition configuration
            SetAcquisitionOptions(Options);

            // This check comes after the SDK options were applied and AcquisitionOptions stored,
            // so a null buffer still changes the SDK configuration.
            if (Image == null)
            {
                SetError(GetLocalizedString("Err_MSGUI_Invalid_Parameter"), ErrorCodes.GBMSGUI_ERR_Invalid_Parameter);
                return ReturnCodes.Ret_Failure;
            }

            // OnAcquisition stays true from here until the wait loop ends.
            OnAcquisition = true;

            // start a new acquisition
            frmAcquisition.ScanResult = -1;
            // ScanResult was reset to -1 just above, the value the wait loop treats as still
            // running, so a result left by the previous acquisition cannot end this wait at once.
            frmAcquisition.ScannedObjectID = ScannedObjectID;
            frmAcquisition.Enabled = true;
            // In MultipleAcquisition mode the form stays visible between calls, so Show runs only
            // the first time or after a single-mode Hide.
            if (!frmAcquisition.Visible)
                frmAcquisition.Show();

            // get foreground focus (Hack!!)
            SetForegroundWindowInternal(frmAcquisition.Handle.ToInt32());

            // The loop below then waits for the form to set ScanResult and clear Acquiring.
            frmAcquisition.Acquire();

            // wait for the end of the acquisition or abort
            int Cnt = 0;
            // Both conditions must clear: ScanResult other than -1 and Acquiring false. DoEvents
            // keeps the form working on this thread, and Thread.Sleep(1) regularly gives up the
            // time slice. Cnt is 0 on entry, so the first sleep comes on the sixth pass and then
            // on every fifth pass.
            while (frmAcquisition.ScanResult == -1 || frmAcquisition.Acquiring)
            {
                Application.DoEvents();
                if (Cnt == 5)
                {
                    Thread.Sleep(1);		// go back to the Windows kernel (i.e.: yield)
                    Cnt = 0;
                }
                Cnt++;
            }
            // hide the AcquisitionForm
            if (frmAcquisition.SingleAcquisition)
                frmAcquisition.Hide();
            
            // Cleared before the result is read and before AcquireEnd, so neither runs with
            // Acquire still marked busy.
            OnAcquisition = false;

            // Only a success copies pixels. FinalImageSizeX and FinalImageSizeY come from the
            // form, and the copy starts at index 0, so the caller must size Image for the largest
            // image the object can produce.
            if (frmAcquisition.ScanResult == ReturnCodes.Ret_Success)
            {
                // copy into Image the final image
                ImageSizeX = frmAcquisition.FinalImageSizeX;
                ImageSizeY = frmAcquisition.FinalImageSizeY;

                frmAcquisition.FinalImagePtr.CopyTo(Image, 0);
            }

            // AcquireEnd runs on every outcome that reached the wait, after any image has been
            // copied out.
            frmAcquisition.AcquireEnd();

            // Forces a full garbage collection after each acquisition.
            GC.Collect();

            return frmAcquisition.ScanResult;
        }

        /// <summary>
        /// Reads the whole-object quality (segment 0) from the SDK output chosen by
        /// QualityAlgorithm. NFIQ2Algorithm uses output 9, GBAlgorithm output 7, and every other
        /// value, NFIQAlgorithm included, output 8. Quality is -1 on failure. Unlike
        /// GetSegmentationResult, it takes the algorithm from the argument rather than config key
        /// 31 and does not check OnSession.
        /// </summary>
        public int GetIAFISQuality(uint ScannedObjectID, int QualityAlgorithm, out int Quality)
        {
            int DataType;

            Quality = -1;

            if (QualityAlgorithm == QualityAlgorithms.NFIQ2Algorithm)
            {
                if (GBMSFE_Net.GBMSFE_GetOutputValue(9, 0, out Quality, out DataType) != 0)
                {
                    SetGBMSFEError();
                    return ReturnCodes.Ret_Failure;
                }
            }
            else if (QualityAlgorithm == QualityAlgorithms.GBAlgorithm)
            {
                if (GBMSFE_Net.GBMSFE_GetOutputValue(7, 0, out Quality, out DataType) != 0)
                {
                    SetGBMSFEError();
                    return ReturnCodes.Ret_Failure;
                }
            }
            else
            {
                if (GBMSFE_Net.GBMSFE_GetOutputValue(8, 0, out Quality, out DataType) != 0)
                {
                    SetGBMSFEError();
                    return ReturnCodes.Ret_Failure;
                }
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Returns the reason the form currently holds. Without an open session it fails and Reason
        /// stays -1.
        /// </summary>
        public int GetUnavailabilityReason(uint ScannedObjectID, out int Reason)
        {
            Reason = -1;

            if (!OnSession)
            {
                SetError(GetLocalizedString("Err_MSGUI_Session_Not_Open"), ErrorCodes.GBMSGUI_ERR_Session_Not_Open);
                return ReturnCodes.Ret_Failure;
            }

            Reason = frmAcquisition.UnavailabilityReason;

            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Queries one segment, Index 0 to 3, of the object captured by the last Acquire. All
        /// outputs start at -1 or false. If the SDK reports the segment present, the final image
        /// when available, the bounding box and the quality fill them in. The unavailability reason
        /// is read from the form for every valid index, whether or not the segment is present.
        /// </summary>
        public int GetSegmentationResult(int Index,
                                         int QualityAlgorithmID,
                                         out bool SegmentAvailable,
                                         out int Left,          // segment bounding box and signal quality
                                         out int Top,
                                         out int Right,
                                         out int Bottom,
                                         out int UnavailabilityReason,
                                         out int FingerprintQuality,
                                         byte[] ImagePtr,
                                         out int ImageSizeX,
                                         out int ImageSizeY,
                                         out int Dpi)
        {
            SegmentAvailable = false;
            Left = -1;
            Top = -1;
            Right = -1;
            Bottom = -1;
            FingerprintQuality = -1;
            UnavailabilityReason = -1;
            ImageSizeX = -1;
            ImageSizeY = -1;
            Dpi = -1;
            
            if (!OnSession)
            {
                SetError(GetLocalizedString("Err_MSGUI_Session_Not_Open"), ErrorCodes.GBMSGUI_ERR_Session_Not_Open);
                return ReturnCodes.Ret_Failure;
            }

            // Only indices 0 to 3 pass this check; whether a given index exists for the object is
            // left to the SDK's segment lookup.
            if (Index < 0 || Index > 3)
            {
                SetError(GetLocalizedString("Err_MSGUI_Invalid_Parameter"), ErrorCodes.GBMSGUI_ERR_Invalid_Parameter);
                return ReturnCodes.Ret_Failure;
            }

            uint ScannedObjectID;
            int SegmID;
            int ValInt32, DataType;

            // The object ID comes from the form, so it is the one set by the most recent Acquire,
            // not one the caller chooses.
            ScannedObjectID = frmAcquisition.ScannedObjectID;
            SegmID = GBMSFE_Net.GBMSFE_SegmIndexToSegmID(ScannedObjectID, Index);

            // ask if segment is present
            if (GBMSFE_Net.GBMSFE_GetOutputValue(11, SegmID, out ValInt32, out DataType) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }

            // Any nonzero value counts as present.
            SegmentAvailable = Convert.ToBoolean(ValInt32);

            // if the segment is present....
            if (SegmentAvailable)
            {
                // ask if final image is available
                int FinalImageAvailable;
                // Final image availability is a separate output. A present segment may have no
                // final image, in which case ImagePtr is left untouched and the size and Dpi
                // outputs stay -1.
                GBMSFE_Net.GBMSFE_GetOutputValue(18, SegmID, out FinalImageAvailable, out DataType);
                if (FinalImageAvailable != 0)
                {
                    // return the final image
                    if (GBMSFE_Net.GBMSFE_GetFinalImage(SegmID, ImagePtr, out ImageSizeX, out ImageSizeY, out Dpi) != 0)
                    {
                        SetGBMSFEError();
                        return ReturnCodes.Ret_Failure;
                    }
                }

                // return the segment's bounding box
                if (GBMSFE_Net.GBMSFE_GetBoundingBox(SegmID, out Left, out Top, out Right, out Bottom) != 0)
                {
                    SetGBMSFEError();
                    return ReturnCodes.Ret_Failure;
                }

                int QualityAlgorithm;

                // The algorithm is read back from config key 31, the key SetQualityAlgorithm
                // writes, so segment quality follows the last algorithm set on the SDK. If key 31
                // holds none of the three known values, FingerprintQuality stays -1 and the call
                // still succeeds.
                GBMSFE_Net.GBMSFE_GetConfigValue(31, 0, 0, out QualityAlgorithm);

                // return the quality value
                if (QualityAlgorithm == QualityAlgorithms.NFIQ2Algorithm)
                {
                    if (GBMSFE_Net.GBMSFE_GetOutputValue(9, SegmID, out FingerprintQuality, out DataType) != 0)
                    {
                        SetGBMSFEError();
                        return ReturnCodes.Ret_Failure;
                    }
                }
                else if (QualityAlgorithm == QualityAlgorithms.GBAlgorithm)
                {
                    if (GBMSFE_Net.GBMSFE_GetOutputValue(7, SegmID, out FingerprintQuality, out DataType) != 0)
                    {
                        SetGBMSFEError();
                        return ReturnCodes.Ret_Failure;
                    }
                }
                else if (QualityAlgorithm == QualityAlgorithms.NFIQAlgorithm)
                {
                    if (GBMSFE_Net.GBMSFE_GetOutputValue(8, SegmID, out FingerprintQuality, out DataType) != 0)
                    {
                        SetGBMSFEError();
                        return ReturnCodes.Ret_Failure;
                    }
                }
            }
            // ask for unavailability reason
            UnavailabilityReason = frmAcquisition.GetSegmentUnavailability(SegmID);
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Stops the SDK session first. If that fails, the form stays open and OnSession stays
        /// true, so the call can be repeated. On success the form's geometry is saved to CfgData,
        /// where the next StartSession applies it and GetWindowSizeAndPosition reports it, and the
        /// form is then force-closed and disposed.
        /// </summary>
        public int StopSession()
        {
            // shutdown MSGUI session
            int Result;

            Result = GBMSFE_Net.GBMSFE_StopSession();

            // Other SDK calls in this class treat any nonzero result as failure; comparing with
            // Ret_Success, which is 0, makes the same test.
            if (Result != ReturnCodes.Ret_Success)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }

            // save window position and size
            CfgData.AcqWindowLeft = frmAcquisition.Left;
            CfgData.AcqWindowTop = frmAcquisition.Top;
            CfgData.AcqWindowWidth = frmAcquisition.Width;
            CfgData.AcqWindowHeight = frmAcquisition.Height;
            if (frmAcquisition.WindowState == FormWindowState.Maximized)
                CfgData.AcqWindowMaximized = true;
            else
                CfgData.AcqWindowMaximized = false;

            // ForceClose is already true when Close runs, so the form's closing logic sees the
            // flag.
            frmAcquisition.ForceClose = true;
            frmAcquisition.Close();
            frmAcquisition.Dispose();

            GC.Collect();

            // Cleared last, once the form is gone.
            OnSession = false;

            return ReturnCodes.Ret_Success;
        }

        #region Error handling methods

        /// <summary>
        /// Text of the last failure recorded by SetError; null if no failure has occurred yet.
        /// </summary>
        public string GetErrorMessage()
        {
            return ErrorMessage;
        }

        /// <summary>
        /// Code of the last failure: one of the GBMSGUI codes, an MSAPI code or a code reported by
        /// the Full Enhanced SDK; 0 before any failure.
        /// </summary>
        public int GetErrorCode()
        {
            return ErrorCode;
        }
        #endregion

        #region Private methods
        /// /////////////////////////////////////////////////////////////////////
        /// Private methods
        /// /////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Set Last Error
        /// </summary>
        internal void SetError(string ErrMsg, int ErrCode)
        {
            ErrorMessage = ErrMsg;
            ErrorCode = ErrCode;
        }

        /// <summary>
        /// Set Last Error based on current GBMSFE_NET error code
        /// </summary>
        public void SetGBMSFEError()
        {
            int MSGFE_ErrorCode;
            string ErrStr;

            // Both the text and the code come from the SDK's last error, so this must run right
            // after the failing SDK call, before any other SDK call.
            ErrStr = GetGBMSFEErrorMessage(out MSGFE_ErrorCode);
            SetError(ErrStr, MSGFE_ErrorCode);
        }

        /// <summary>
        /// Get a string definition of the last library error occured
        /// </summary>
        public string GetGBMSFEErrorMessage()
        {
            int ErrorCode;
            // Convenience overload that discards the code.
            return GetGBMSFEErrorMessage(out ErrorCode);
        }

        /// <summary>
        /// Get a string definition of the last library error occured and its error code
        /// </summary>
        public string GetGBMSFEErrorMessage(out int ErrorCode)
        {
            int MSGFE_ErrorType;
            string ErrStr, ExtMSGFEError;

            // The SDK returns an extra message plus an error type and code; the type decides below
            // how the text is built.
            ExtMSGFEError = GBMSFE_Net.GBMSFE_GetError(out MSGFE_ErrorType, out ErrorCode);

            ErrStr = "";
            // Type 1 maps known codes to localized text and appends the SDK message in
            // parentheses, so an unknown code gives just " (message)". Types 2 and 3 pass the SDK
            // message to the MSAPI and GBFinImg helpers as the function name. Types 4 and 5 use
            // fixed English prefixes, and any other type returns an empty string.
            switch (MSGFE_ErrorType)
            {
                case 1:                                     // standard error

                    switch (ErrorCode)
                    {
                        case 1:
                            ErrStr = GetLocalizedString("Err_MSGUI_Invalid_Parameter");
                            break;
                        case 3:
                            ErrStr = GetLocalizedString("Msg_Full_Enhanced_SDK_Not_Supported");
                            break;
                        case 4:
                            ErrStr = GetLocalizedString("Err_MSAPI_Memory_Allocation");
                            break;
                        case 5:
                            ErrStr = GetLocalizedString("Err_No_Image_found");
                            break;
                        case 2:
                            ErrStr = GetLocalizedString("Err_Incorrect_Status");
                            break;
                        default:
                            break;
                    }
                    ErrStr = String.Format("{0} ({1})", ErrStr, ExtMSGFEError);
                    break;
                case 2:                                     // MSAPI error
                    ErrStr = GetMSAPIErrorMessage(ExtMSGFEError, ErrorCode);
                    break;
                case 3:                                     // GBFinImg error
                    ErrStr = GetGBFinImgErrorMessage(ExtMSGFEError, ErrorCode);
                    break;
                case 4:
                    // ErrStr is still empty at this point, so the result reads "LFS error
                    // (message)" with two spaces; the Bozorth case below works the same way.
                    ErrStr = String.Format("LFS error {0} ({1})", ErrStr, ExtMSGFEError);
                    break;
                case 5:
                    ErrStr = String.Format("Bozorth error {0} ({1})", ErrStr, ExtMSGFEError);
                    break;
                default:
                    break;
            }
            return ErrStr;
        }

        /// <summary>
        /// Get a string definition of the last GBFinImg library error occured
        /// </summary>
        private string GetGBFinImgErrorMessage(string FuncName, int ErrCode)
        {
            // Starts empty, so a code matching none of the four cases yields only " (FuncName)".
            string ErrStr = "";

            if (ErrCode == NW_GBFINIMG_ErrorCodes.NW_GBFINIMG_ERROR_PARAMETER)
            {
                ErrStr = GetLocalizedString("Err_MSGUI_Invalid_Parameter");
            }
            else if (ErrCode == NW_GBFINIMG_ErrorCodes.NW_GBFINIMG_ERROR_UNAVAILABLE_OPTION)
            {
                ErrStr = GetLocalizedString("Err_LL_Unavailable_Option");
            }
            else if (ErrCode == NW_GBFINIMG_ErrorCodes.NW_GBFINIMG_ERROR_NO_MEMORY)
            {
                ErrStr = GetLocalizedString("Err_MSAPI_Memory_Allocation");
            }
            else if (ErrCode == NW_GBFINIMG_ErrorCodes.NW_GBFINIMG_ERROR_LICENSE_NOT_GRANTED)
            {
                ErrStr = GetLocalizedString("Err_License_Not_Granted");
            }
            ErrStr += " (" + FuncName + ")";
            return ErrStr;
        }

        /// <summary>
        /// Return the string of last GBMSAPI_NET error
        /// </summary>
        public string GetMSAPIErrorMessage(string FuncName, int ErrCode)
        {
            string ErrStr;

            // Every case produces some text. An unknown code gets the localized unknown message
            // plus the number, and the function name is appended after the switch: code 999 gives
            // "<unknown text> (999) (FuncName)".
            switch (ErrCode)
            {
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_USB_DRIVER:
                    ErrStr = GetLocalizedString("Err_LL_USB_Driver");
                    uint USB_ErrorCode = 0;
                    // For USB driver errors the SDK's separate USB error code is fetched and
                    // appended in hexadecimal, e.g. 31 appears as "(1F)".
                    GBMSAPI_NET_AuxiliaryRoutines.GBMSAPI_NET_GetUSBErrorCode(ref USB_ErrorCode);
                    ErrStr += " (" + USB_ErrorCode.ToString("X") + ")";
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_DEVICE_NOT_FOUND:
                    ErrStr = GetLocalizedString("Err_LL_Device_Not_Found");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_USB_THREAD:
                    ErrStr = GetLocalizedString("Err_LL_USB_Thread");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_PARAMETERS:
                    ErrStr = GetLocalizedString("Err_LL_Parameter");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_SCANNER_NOT_CONFIGURED:
                    ErrStr = GetLocalizedString("Err_LL_Scanner_Not_Configured");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_DEVICE_NOT_RESPONDING:
                    ErrStr = GetLocalizedString("Err_LL_Device_Not_Responding");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_SCANNER_COMMUNICATION:
                    ErrStr = GetLocalizedString("Err_LL_Scanner_Communication");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_UNAVAILABLE_OPTION:
                    ErrStr = GetLocalizedString("Err_LL_Unavailable_Option");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_NO_SPECIFIC_DLL:
                    ErrStr = GetLocalizedString("Err_MSAPI_Specific_DLL_Not_Loaded");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_UNSUPPORTED_METHOD:
                    ErrStr = GetLocalizedString("Err_MSAPI_Method_Not_Supported");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_UNSUPPORTED_OBJECT_TYPE:
                    ErrStr = GetLocalizedString("Err_MSAPI_Object_Type_Not_Supported");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_UNSUPPORTED_SCAN_AREA:
                    ErrStr = GetLocalizedString("Err_MSAPI_Scan_Area_Not_Supported");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_ACQUISITION_THREAD:
                    ErrStr = GetLocalizedString("Err_MSAPI_Acquisition_Thread");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_ACQUISITION_ALREADY_STARTED:
                    ErrStr = GetLocalizedString("Err_MSAPI_Acquisition_Already_Started");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_UNSUPPORTED_FEATURE:
                    ErrStr = GetLocalizedString("Err_MSAPI_Feature_Not_Supported");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_NO_CURRENT_DEVICE:
                    ErrStr = GetLocalizedString("Err_MSAPI_Current_Device_Not_Set");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_MEMORY_ALLOCATION:
                    ErrStr = GetLocalizedString("Err_MSAPI_Memory_Allocation");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_GENERIC:
                    ErrStr = GetLocalizedString("Err_MSAPI_Generic");
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_EXCEPTION:
                    // The exception case uses the library's fixed string constant rather than a
                    // localized resource.
                    ErrStr = ErrorCodes.GBMSAPI_NET_ERROR_CODE_EXCEPTION_STRING;
                    break;
                case ErrorCodes.GBMSAPI_NET_ERROR_CODE_INTERNAL:
                    ErrStr = GetLocalizedString("Err_MSAPI_Internal");
                    break;
                default:
                    ErrStr = GetLocalizedString("Err_Unknown") + " (" + ErrCode + ")";
                    break;
            }
            // append to the error string the function name where the error occurs
            ErrStr = ErrStr + " (" + FuncName + ")";
            return ErrStr;
        }

        /// <summary>
        /// Get a localized error string
        /// </summary>
        internal string GetLocalizedString(string StringID)
        {
            // A culture set by SetLanguage takes precedence; otherwise
            // ResourceManager.GetString(string) uses the current UI culture. A resource ID that is
            // not found returns null.
            if (CfgData.Culture != null)
            {
                return LocRM.GetString(StringID, CfgData.Culture);
            }
            else
            {
                return LocRM.GetString(StringID);
            }
        }

        /// <summary>
        /// Appends one timestamped line to GBMSGUI.log in the process's current directory and
        /// creates the file if it is absent. The file is opened and closed on every call while the
        /// shared LogLock is held.
        /// </summary>
        public static void LogToFile(string Msg)
        {
            lock (LogLock)
            {
                StreamWriter SW;
                if (!File.Exists("GBMSGUI.log"))
                    SW = new StreamWriter("GBMSGUI.log");
                else
                    SW = File.AppendText("GBMSGUI.log");
                // The timestamp uses DateTime's default string form for the current culture.
                SW.WriteLine(DateTime.Now + " - " + Msg);
                SW.Close();
            }
        }

        #endregion
        #region Advanced features methods

        /// <summary>
        /// Select fingerprint contact evaluation mode
        /// </summary>
        /// <param name="Mode">
        /// FingerContactEvaluationMode.DryWetWarning or FingerContactEvaluationMode.Contrast
        /// </param>
        public int SelectFingerContactEvaluationMode(int Mode)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(50, Mode, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            // Updated only after the SDK has accepted the mode, so after a failure the field keeps
            // the previous mode.
            FingerContactEvalMode = Mode;
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Set the direction of roll adaptation. Allowed values are:\n
        /// - ToCenter
        /// - ToLeft
        /// - ToRight
        /// </summary>
        public int SetAdaptiveRollDirection(int Direction)
        {
            // Direction is not validated here; the SDK decides which values it accepts. The
            // setters below follow the same pattern with their own keys.
            if (GBMSFE_Net.GBMSFE_SetConfigValue(25, Direction, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Set the roll area type. Allowed values are:\n
        /// - RollAreaIQS
        /// - RollAreaGA
        /// </summary>
        public int SetRollArea(int RollArea)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(39, RollArea, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Enable/Disable autocapture block led colour feedback
        /// </summary>
        public int EnableBlockAutocaptureLedColorFeedback(int Enable)
        {
            // Enable is an int and is passed through unchanged, unlike the bool setters, which
            // convert to 0 or 1.
            if (GBMSFE_Net.GBMSFE_SetConfigValue(5, Enable, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Set the lower & upper palm identity check threshold
        /// </summary>
        public int SetUpperLowerPalmIdentityCheckThreshold(int Threshold)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(40, Threshold, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Set the palm inclination threshold
        /// </summary>
        public int SetPalmInclinationThreshold(int Threshold)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(41, Threshold, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Set the interdigital completeness threshold
        /// </summary>
        public int SetInterdigitalCompletenessThreshold(int Threshold)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(42, Threshold, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Set the finger phalanges completeness threshold
        /// </summary>
        public int SetFingerPhalangesCompletenessThreshold(int Threshold)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(43, Threshold, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Set the interdigital quality thresholds
        /// </summary>
        public int SetInterdigitalQualityThresholds(int Threshold1, int Threshold2)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(44, Threshold1, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            if (GBMSFE_Net.GBMSFE_SetConfigValue(45, Threshold2, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Set the finger phalanges quality thresholds
        /// </summary>
        public int SetFingerPhalangesQualityThresholds(int Threshold1, int Threshold2)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(46, Threshold1, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            if (GBMSFE_Net.GBMSFE_SetConfigValue(47, Threshold2, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Set the live segmentation and quality evaluation timeout
        /// </summary>
        /// <param name="Timeout">
        /// Timeout in milliseconds
        /// </param>
        public int SetLiveSegmEvalTimeout(int Timeout)
        {
            // Timeout is passed to key 48 unchanged, in milliseconds, with no range check here.
            if (GBMSFE_Net.GBMSFE_SetConfigValue(48, Timeout, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Has no session check. It fails only when StartSession has never created a form;
        /// otherwise it returns CheckResultPassed from the most recently created form.
        /// </summary>
        public int GetCheckResultPassed(out bool Passed)
        {
            Passed = false;
            if (frmAcquisition == null)
                return ReturnCodes.Ret_Failure;
            Passed = frmAcquisition.CheckResultPassed;
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// MaxNum is passed unchanged to key 51; SetMaxAllowedFakesInSlap2 uses key 52 the same
        /// way.
        /// </summary>
        public int SetMaxAllowedFakesInSlap4(int MaxNum)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(51, MaxNum, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        public int SetMaxAllowedFakesInSlap2(int MaxNum)
        {
            if (GBMSFE_Net.GBMSFE_SetConfigValue(52, MaxNum, 0, 0) != 0)
            {
                SetGBMSFEError();
                return ReturnCodes.Ret_Failure;
            }
            return ReturnCodes.Ret_Success;
        }

        /// <summary>
        /// Looks for a stored unavailability reason among the object's segments. IDs 22, 23, 26 and
        /// 27, which ScannedObjectIDToAN2KFingerID maps to the four-finger slaps and upper palms,
        /// check 4 segment indices; every other ID checks 2. It returns true at the first segment
        /// whose key 209 value is not -1: for ID 22 with a reason only on index 2, it reads indices
        /// 0, 1 and 2, then stops.
        /// </summary>
        public bool CheckUnavailableFingers(uint ScannedObjectID)
        {
            int SegmID;
            int Reason;
            int MaxIndex;

            if (ScannedObjectID == 22 ||
                ScannedObjectID == 23 ||
                ScannedObjectID == 26 ||
                ScannedObjectID == 27)
            {
                MaxIndex = 4;
            }
            else
            {
                MaxIndex = 2;
            }

            // Indices run from 0 to MaxIndex - 1, and the SDK turns each into a segment ID before
            // the read.
            for (int Index = 0; Index < MaxIndex; Index++)
            {
                SegmID = GBMSFE_Net.GBMSFE_SegmIndexToSegmID(ScannedObjectID, Index);
                // A failed read records the error and returns false.
                if (GBMSFE_Net.GBMSFE_GetConfigValue(209, ScannedObjectID, SegmID, out Reason) != 0)
                {
                    SetGBMSFEError();
                    return false;
                }
                if (Reason != -1)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Library specific methods
        /// <summary>
        /// Brings the form to the foreground, then sends the key combination with
        /// SendKeys.SendWait, which waits until the keystroke has been processed.
        /// </summary>
        private void SetForegroundWindowInternal(Int32 hWnd)
        {
            SetForegroundWindow(hWnd);
            SendKeys.SendWait("+{F11}");    // Shift + F11
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Copies a row-major buffer of one byte per pixel into an 8bpp indexed bitmap. GDI+ pads
        /// each locked row to a 4-byte stride, so when Stride equals Width the whole buffer goes in
        /// with one copy, and otherwise row by row. For width 1001 the stride is 1004, so each
        /// 1001-byte source row starts 1004 bytes after the previous one. RawImage must hold at
        /// least Width * Height bytes.
        /// </summary>
        public static void CopyRawImageIntoBitmap(byte[] RawImage, ref Bitmap bmpImage)
        {
            BitmapData bmpImageData = null;
            try
            {
                Rectangle rectImage = new Rectangle(0, 0, bmpImage.Width, bmpImage.Height);

                bmpImageData = bmpImage.LockBits(rectImage, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);

                int ImageDataDelta = bmpImageData.Stride - bmpImage.Width;

                if (ImageDataDelta == 0)
                {
                    // No padding, so one copy of Width * Height bytes fills the locked area.
                    Marshal.Copy(RawImage, 0, bmpImageData.Scan0, bmpImage.Width * bmpImage.Height);
                }
                else
                {
                    int SrcIndex = 0;
                    // The destination address is kept as a 64-bit integer so that Stride can be
                    // added for each row; row y starts at Scan0 + y * Stride.
                    Int64 DestIndex = (Int64)bmpImageData.Scan0;
                    for (int y = 0; y < bmpImage.Height; y++)
                    {
                        Marshal.Copy(RawImage, SrcIndex, (IntPtr)DestIndex, bmpImage.Width);
                        DestIndex += bmpImageData.Stride;
                        SrcIndex += bmpImage.Width;
                    }
                }
            }
            catch (Exception Ex)
            {
                // The error is shown and then rethrown; the finally block unlocks the bits in
                // either case.
                MessageBox.Show(Ex.Message + " in CopyRawImageIntoBitmap", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
            finally
            {
                // bmpImageData stays null if LockBits itself threw, and then there is nothing to
                // unlock.
                if (bmpImageData != null)
                    bmpImage.UnlockBits(bmpImageData);
            }
        }

        /// <summary>
        /// Builds a new SizeX by SizeY grayscale bitmap. The palette is set to a gray ramp, so
        /// pixel value v displays as gray level v, and then the raw bytes are copied in. The
        /// returned bitmap belongs to the caller, who disposes it.
        /// </summary>
        public static Bitmap RawImageToBitmap(byte[] RawImage, int SizeX, int SizeY)
        {
            Bitmap bmpImage;

            bmpImage = new Bitmap(SizeX, SizeY, PixelFormat.Format8bppIndexed);
            SetGrayPalette(ref bmpImage);
            CopyRawImageIntoBitmap(RawImage, ref bmpImage);
            return bmpImage;
        }


        /// <summary>
        /// Inverse of CopyRawImageIntoBitmap. It reads an 8bpp bitmap into a packed buffer of Width
        /// * Height bytes and drops any stride padding by copying row by row. RawImage must be at
        /// least that large.
        /// </summary>
        public static void BitmapToRawImage(Bitmap bmpImage, byte[] RawImage)
        {
            BitmapData bmpImageData;
            Rectangle rectImage = new Rectangle(0, 0, bmpImage.Width, bmpImage.Height);

            bmpImageData = bmpImage.LockBits(rectImage, ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);

            int ImageDataDelta = bmpImageData.Stride - bmpImage.Width;

            if (ImageDataDelta == 0)
            {
                Marshal.Copy(bmpImageData.Scan0, RawImage, 0, bmpImage.Width * bmpImage.Height);
            }
            else
            {
                int DestIndex = 0;
                Int64 SrcIndex = (Int64)bmpImageData.Scan0;
                for (int y = 0; y < bmpImage.Height; y++)
                {
                    Marshal.Copy((IntPtr)SrcIndex, RawImage, DestIndex, bmpImage.Width);
                    SrcIndex += bmpImageData.Stride;
                    DestIndex += bmpImage.Width;
                }
            }
            bmpImage.UnlockBits(bmpImageData);
        }

        /// <summary>
        /// Sets entry i to RGB (i, i, i) for every palette entry; an 8bpp bitmap has 256 entries,
        /// from black at 0 to white at 255. The palette is fetched, changed and assigned back
        /// because Bitmap.Palette returns a copy.
        /// </summary>
        public static void SetGrayPalette(ref Bitmap bmpImage)
        {
            ColorPalette imgPalette = bmpImage.Palette;
            for (int i = 0; i < imgPalette.Entries.Length; i++)
            {
                imgPalette.Entries[i] = Color.FromArgb(i, i, i);
            }
            bmpImage.Palette = imgPalette;
        }

        /// <summary>
        /// True when Val and Flag share any set bit. For a single-bit flag this is a plain test:
        /// CheckMask(0x0C, 8) is true and CheckMask(0x0C, 2) is false. A zero Flag always gives
        /// false.
        /// </summary>
        public static bool CheckMask(UInt32 Val, UInt32 Flag)
        {
            if ((Val & Flag) != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Accepts 1 to 31 and 33 to 107; 0, 32 and anything above 107 are rejected.
        /// </summary>
        internal static bool IsValidScannedObjectID(UInt32 ScannedObjectID)
        {
            switch (ScannedObjectID)
            {
                case 1: case 2: case 3: case 4: case 5:
                case 6: case 7: case 8: case 9: case 10:

                case 11: case 12: case 13: case 14: case 15:
                case 16: case 17: case 18: case 19: case 20:

                case 21: case 22: case 23: case 24: case 25:
                case 26: case 27: case 28: case 29: case 30:
                case 31:

                case 33: case 34: case 35: case 36: case 37:
                case 38: case 39: case 40: case 41: case 42:
                case 43: case 44: case 45: case 46: case 47:
                case 48: case 49: case 50: case 51: case 52:
                case 53: case 54: case 55: case 56: case 57:
                case 58: case 59: case 60: case 61: case 62:
                case 63: case 64: case 65: case 66: case 67:
                case 68: case 69: case 70: case 71: case 72:
                case 73: case 74: case 75: case 76: case 77:
                case 78: case 79: case 80: case 81: case 82:
                case 83: case 84: case 85: case 86: case 87:
                case 88: case 89: case 90: case 91: case 92:
                case 93: case 94: case 95: case 96: case 97:
                case 98: case 99: case 100: case 101: case 102:
                case 103: case 104: case 105: case 106: case 107:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// This and the Is* helpers below pass the object ID straight to the matching GBMSFE_Net
        /// query and return its answer.
        /// </summary>
        public static bool IsSlap(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsSlap(ScanObjID);
        }

        public static bool IsRolled(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsRolled(ScanObjID);
        }

        public static bool IsSingleFinger(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsSingleFinger(ScanObjID);
        }

        public static bool IsFlatSingleFinger(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsFlatSingleFinger(ScanObjID);
        }

        public static bool IsPalm(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsPalm(ScanObjID);
        }

        public static bool IsLowerPalm(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsLowerPalm(ScanObjID);
        }

        public static bool IsUpperPalm(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsUpperPalm(ScanObjID);
        }

        public static bool IsWritersPalm(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsWritersPalm(ScanObjID);
        }

        public static bool IsRolledJoint(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsRolledJoint(ScanObjID);
        }

        public static bool IsFlatJoint(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsFlatJoint(ScanObjID);
        }

        public static bool IsFlatJointSide(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsFlatJointSide(ScanObjID);
        }

        public static bool IsJoint(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsJoint(ScanObjID);
        }

        public static bool IsRolledTip(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsRolledTip(ScanObjID);
        }

        public static bool IsRolledThenar(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsRolledThenar(ScanObjID);
        }

        public static bool IsThumbJoint(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsThumbJoint(ScanObjID);
        }

        public static bool IsRolledHypothenar(UInt32 ScanObjID)
        {
            return GBMSFE_Net.GBMSFE_IsRolledHypothenar(ScanObjID);
        }

        /// <summary>
        /// Several ID ranges share finger positions. 1-10, 11-20, 35-44 and 65-74 each cover the
        /// ten fingers in the same order: right thumb to little, then left thumb to little. 21-23
        /// give the two-thumbs and four-finger slaps, and 26-31 the palm positions. Any other ID,
        /// including 24 and 25, yields the unknown position.
        /// </summary>
        public static string ScannedObjectIDToAN2KFingerID(UInt32 ScanObjID)
        {
            // Starts as unknown and is set to unknown again in default, so every unmatched ID
            // returns it.
            string ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_UNKNOWN;
            switch (ScanObjID)
            {
                case 7:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_INDEX;
                    break;
                case 10:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_LITTLE;
                    break;
                case 8:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_MIDDLE;
                    break;
                case 9:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_RING;
                    break;
                case 6:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_THUMB;
                    break;
                case 2:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_INDEX;
                    break;
                case 5:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_LITTLE;
                    break;
                case 3:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_MIDDLE;
                    break;
                case 4:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_RING;
                    break;
                case 1:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_THUMB;
                    break;
                case 17:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_INDEX;
                    break;
                case 20:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_LITTLE;
                    break;
                case 18:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_MIDDLE;
                    break;
                case 19:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_RING;
                    break;
                case 16:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_THUMB;
                    break;
                case 12:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_INDEX;
                    break;
                case 15:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_LITTLE;
                    break;
                case 13:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_MIDDLE;
                    break;
                case 14:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_RING;
                    break;
                case 11:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_THUMB;
                    break;
                case 21:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_2_THUMBS;
                    break;
                case 22:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_4_FING;
                    break;
                case 23:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_4_FING;
                    break;
                case 26:
                    ANFingID = NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_LEFT_UPPER_PALM;
                    break;
                case 27:
                    ANFingID = NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_RIGHT_UPPER_PALM;
                    break;
                case 28:
                    ANFingID = NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_LEFT_LOWER_PALM;
                    break;
                case 29:
                    ANFingID = NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_RIGTH_LOWER_PALM;
                    break;
                case 30:
                    ANFingID = NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_LEFT_WRITER_PALM;
                    break;
                case 31:
                    ANFingID = NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_RIGHT_WRITER_PALM;
                    break;
                case 41:
                case 71:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_INDEX;
                    break;
                case 44:
                case 74:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_LITTLE;
                    break;
                case 42:
                case 72:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_MIDDLE;
                    break;
                case 43:
                case 73:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_RING;
                    break;
                case 40:
                case 70:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_THUMB;
                    break;
                case 36:
                case 66:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_INDEX;
                    break;
                case 39:
                case 69:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_LITTLE;
                    break;
                case 37:
                case 67:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_MIDDLE;
                    break;
                case 38:
                case 68:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_RING;
                    break;
                case 35:
                case 65:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_THUMB;
                    break;
                default:
                    ANFingID = NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_UNKNOWN;
                    break;
            }
            return ANFingID;
        }

        /// <summary>
        /// Reverse of ScannedObjectIDToAN2KFingerID, but each position maps back to a single ID:
        /// fingers to 1-10, slaps to 21-23 and palms to 26-31. A round trip can therefore change
        /// the ID: 13 gives the right middle position, which returns 3. Unmatched strings, null
        /// included, return 0.
        /// </summary>
        public static UInt32 AN2KFingerIDToScannedObjectID(string AN2KFingerID)
        {
            UInt32 ObjID = 0;

            if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_INDEX)
            {
                ObjID = 7;
            }
            else if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_LITTLE)
            {
                ObjID = 10;
            }
            else if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_MIDDLE)
            {
                ObjID = 8;
            }
            else if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_RING)
            {
                ObjID = 9;
            }
            else if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_THUMB)
            {
                ObjID = 6;
            }
            else if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_INDEX)
            {
                ObjID = 2;
            }
            else if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_LITTLE)
            {
                ObjID = 5;
            }
            else if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_MIDDLE)
            {
                ObjID = 3;
            }
            else if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_RING)
            {
                ObjID = 4;
            }
            else if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_THUMB)
            {
                ObjID = 1;
            }
            else if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_2_THUMBS)
            {
                ObjID = 21;
            }
            else if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_4_FING)
            {
                ObjID = 22;
            }
            else if (AN2KFingerID == NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_4_FING)
            {
                ObjID = 23;
            }
            else if (AN2KFingerID == NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_LEFT_UPPER_PALM)
            {
                ObjID = 26;
            }
            else if (AN2KFingerID == NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_RIGHT_UPPER_PALM)
            {
                ObjID = 27;
            }
            else if (AN2KFingerID == NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_LEFT_LOWER_PALM)
            {
                ObjID = 28;
            }
            else if (AN2KFingerID == NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_RIGTH_LOWER_PALM)
            {
                ObjID = 29;
            }
            else if (AN2KFingerID == NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_LEFT_WRITER_PALM)
            {
                ObjID = 30;
            }
            else if (AN2KFingerID == NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_RIGHT_WRITER_PALM)
            {
                ObjID = 31;
            }
            else
            {
                ObjID = 0;
            }
            return ObjID;
        }

        /// <summary>
        /// Copies a rectangle of one-byte pixels between row-major buffers, one row per
        /// Buffer.BlockCopy, at offset row * width + x. With source width 100, region start (10,
        /// 5), a 20 by 3 region, destination width 50 and position (0, 0), it copies 20 bytes each
        /// from offsets 510, 610 and 710 to offsets 0, 50 and 100. A region that runs past either
        /// buffer makes BlockCopy throw, and the exception is shown and rethrown.
        /// </summary>
        public static void CopyRawImageRegionIntoRawImage(byte[] RawImageSrc, int SrcWidth, int SrcHeight, int SrcRegionStartX, int SrcRegionStartY,
                                                          int SrcRegionWidth, int SrcRegionHeight,
                                                          ref byte[] RawImageDest, int DestWidth, int DestHeight, int DestPositionX, int DestPositionY)

        {
            try
            {
                int DestRow = DestPositionY;
                for (int SrcRow = SrcRegionStartY; SrcRow < (SrcRegionHeight + SrcRegionStartY); SrcRow++)
                {
                    Buffer.BlockCopy(RawImageSrc, (SrcRow * SrcWidth) + SrcRegionStartX,
                                     RawImageDest, (DestRow * DestWidth) + DestPositionX,
                                     SrcRegionWidth);
                    DestRow++;
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message + " in CopyRawImageRegionIntoRawImage", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
        }
        #endregion
    }
}
