// Stand-in for the scanner's Full Enhanced SDK wrapper (GBMSFE_NET), driving a simulated scanner:
// what lies on its platen is <ScannedObjectID>.pgm (8-bit binary PGM) in the folder named by
// GBMS_SIMULATOR_DIR, a missing file being an empty (white) platen. It keeps the configuration
// items, the last error, and computes the final image, segments, qualities and duplication check
// from the captured image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GBMSAPI_NET.GBMSAPI_NET_LibraryFunctions;

namespace GBMSFE_NET
{
    public static class GBMSFE_Net
    {
        #region Local constants and variables

        private const int StandardError = 1, MSAPIError = 2;
        private const int ErrParameter = 1, ErrIncorrectStatus = 2, ErrNotSupported = 3, ErrNoImage = 5;

        private const int SettleFrames = 5;             // preview frames the finger takes to settle
        private const int EmptyPlatenSize = 500;        // side of the image of an empty platen
        private const int Dpi = 500;

        private static int LoadCount;
        private static bool OnSession;
        private static Dictionary<Tuple<int, uint, int>, int> ConfigValues = new Dictionary<Tuple<int, uint, int>, int>();

        private static string ErrorFunction = "";
        private static int LastErrorType, LastErrorCode;

        // acquisition in progress
        private static bool OnAcquisition;
        private static uint AcqObjectID;
        private static byte[] Platen, Frame;
        private static int PlatenSizeX, PlatenSizeY, FrameCount;

        // captured object
        private static uint CapturedObjectID;
        private static byte[] FinalImage;
        private static int FinalSizeX, FinalSizeY;
        private static int[][] SegmentBoxes;            // per segment Left, Top, Right, Bottom; null when absent
        private static bool CheckPassed;
        private static Dictionary<uint, Tuple<int, byte[]>> SessionImages = new Dictionary<uint, Tuple<int, byte[]>>();

        #endregion

        #region Library and session

        public static int GBMSFE_Load()
        {
            Interlocked.Increment(ref LoadCount);
            return 0;
        }

        public static int GBMSFE_Unload()
        {
            Interlocked.Decrement(ref LoadCount);
            return 0;
        }

        public static int GBMSFE_StartSession()
        {
            if (!SimulatedScanner.Connected)
                return SetError("GBMSFE_StartSession", MSAPIError, SimulatedScanner.Check());
            OnSession = true;
            SessionImages.Clear();
            return 0;
        }

        public static int GBMSFE_StopSession()
        {
            if (!OnSession)
                return SetError("GBMSFE_StopSession", StandardError, ErrIncorrectStatus);
            OnSession = false;
            OnAcquisition = false;
            return 0;
        }

        public static string GBMSFE_GetError(out int ErrorType, out int ErrorCode)
        {
            ErrorType = LastErrorType;
            ErrorCode = LastErrorCode;
            return ErrorFunction;
        }

        public static bool GBMSFE_CheckFeatureSupported(int Feature)
        {
            return false;                               // a plain 500 dpi scanner
        }

        #endregion

        #region Configuration

        public static int GBMSFE_SetConfigValue(int ID, int Value, uint ScannedObjectID, int SegmID)
        {
            if ((ID == 31 && (Value < 1 || Value > 3)) ||
                ((ID == 101 || ID == 102 || ID == 201 || ID == 202) && Value <= 0))
                return SetError("GBMSFE_SetConfigValue", StandardError, ErrParameter);
            ConfigValues[Tuple.Create(ID, ScannedObjectID, SegmID)] = Value;
            return 0;
        }

        public static int GBMSFE_GetConfigValue(int ID, uint ScannedObjectID, int SegmID, out int Value)
        {
            Value = ConfigValue(ID, ScannedObjectID, SegmID);
            return 0;
        }

        public static int GBMSFE_SegmIndexToSegmID(uint ScannedObjectID, int Index)
        {
            return Index + 1;
        }

        #endregion

        #region Acquisition

        public static int GBMSFE_StartAcquisition(uint ScannedObjectID)
        {
            if (!OnSession)
                return SetError("GBMSFE_StartAcquisition", StandardError, ErrIncorrectStatus);
            if (!SimulatedScanner.Connected)
                return SetError("GBMSFE_StartAcquisition", MSAPIError, SimulatedScanner.Check());

            string PlatenFile = Path.Combine(SimulatedScanner.PlatenFolder, ScannedObjectID + ".pgm");
            if (File.Exists(PlatenFile))
            {
                ReadPgm(PlatenFile);
            }
            else
            {
                PlatenSizeX = PlatenSizeY = EmptyPlatenSize;
                Platen = Enumerable.Repeat((byte)255, PlatenSizeX * PlatenSizeY).ToArray();
            }
            Frame = Enumerable.Repeat((byte)255, Platen.Length).ToArray();
            FrameCount = 0;
            AcqObjectID = ScannedObjectID;
            OnAcquisition = true;
            return 0;
        }

        public static int GBMSFE_GetPreviewImage(byte[] Image, out int SizeX, out int SizeY, out bool Completed)
        {
            SizeX = PlatenSizeX;
            SizeY = PlatenSizeY;
            Completed = false;
            if (!OnAcquisition)
                return SetError("GBMSFE_GetPreviewImage", StandardError, ErrIncorrectStatus);
            if (Image == null || Image.Length < Frame.Length)
                return SetError("GBMSFE_GetPreviewImage", StandardError, ErrParameter);

            // the finger fades in from white until it has settled on the platen
            if (FrameCount < SettleFrames)
                FrameCount++;
            for (int i = 0; i < Frame.Length; i++)
                Frame[i] = (byte)(255 - (255 - Platen[i]) * FrameCount / SettleFrames);
            Buffer.BlockCopy(Frame, 0, Image, 0, Frame.Length);

            // autocapture takes the first settled frame when something lies on the platen
            if (FrameCount == SettleFrames && ConfigValue(1, 0, 0) != 0 && Platen.Any(Pixel => Pixel < 128))
            {
                Capture();
                Completed = true;
            }
            return 0;
        }

        public static int GBMSFE_StopAcquisition()
        {
            if (!OnAcquisition)
                return SetError("GBMSFE_StopAcquisition", StandardError, ErrIncorrectStatus);
            Capture();
            return 0;
        }

        #endregion

        #region Results of the captured image

        public static int GBMSFE_GetOutputValue(int ID, int SegmID, out int Value, out int DataType)
        {
            Value = 0;
            DataType = 0;
            if (FinalImage == null)
                return SetError("GBMSFE_GetOutputValue", StandardError, ErrNoImage);

            int[] Box = Region(SegmID);
            switch (ID)
            {
                case 7:
                case 8:
                case 9:
                    if (Box == null)
                        return SetError("GBMSFE_GetOutputValue", StandardError, ErrParameter);
                    int Quality = GBQuality(Box);
                    if (ID == 7)
                        Value = Quality;
                    else if (ID == 8)
                        Value = 5 - Quality / 21;       // NFIQ: 1 best, 5 worst
                    else
                        Value = Quality * 9 / 10;       // NFIQ2: 0 worst, 100 best
                    break;
                case 11:
                case 18:
                    Value = Box != null ? 1 : 0;
                    break;
                case 19:
                    Value = CheckPassed ? 1 : 0;
                    break;
                default:
                    return SetError("GBMSFE_GetOutputValue", StandardError, ErrNotSupported);
            }
            return 0;
        }

        public static int GBMSFE_GetFinalImage(int SegmID, byte[] Image, out int SizeX, out int SizeY, out int ImageDpi)
        {
            SizeX = SizeY = 0;
            ImageDpi = Dpi;
            if (FinalImage == null)
                return SetError("GBMSFE_GetFinalImage", StandardError, ErrNoImage);
            int[] Box = Region(SegmID);
            if (Box == null)
                return SetError("GBMSFE_GetFinalImage", StandardError, ErrParameter);

            // the region, or a crop of the configured segment image size centred on it
            SizeX = ConfigValue(201, CapturedObjectID, SegmID);
            SizeY = ConfigValue(202, CapturedObjectID, SegmID);
            if (SizeX == 0)
                SizeX = Box[2] - Box[0] + 1;
            if (SizeY == 0)
                SizeY = Box[3] - Box[1] + 1;
            if (Image == null)
                return 0;
            if (Image.Length < SizeX * SizeY)
                return SetError("GBMSFE_GetFinalImage", StandardError, ErrParameter);
            byte[] Crop = CropImage(FinalImage, FinalSizeX, FinalSizeY,
                                    (Box[0] + Box[2] + 1 - SizeX) / 2, (Box[1] + Box[3] + 1 - SizeY) / 2, SizeX, SizeY);
            Buffer.BlockCopy(Crop, 0, Image, 0, Crop.Length);
            return 0;
        }

        public static int GBMSFE_GetBoundingBox(int SegmID, out int Left, out int Top, out int Right, out int Bottom)
        {
            Left = Top = Right = Bottom = -1;
            if (FinalImage == null)
                return SetError("GBMSFE_GetBoundingBox", StandardError, ErrNoImage);
            int[] Box = Region(SegmID);
            if (Box == null)
                return SetError("GBMSFE_GetBoundingBox", StandardError, ErrParameter);
            Left = Box[0];
            Top = Box[1];
            Right = Box[2];
            Bottom = Box[3];
            return 0;
        }

        #endregion

        #region Scanned object classes

        public static bool GBMSFE_IsSlap(uint ID)
        {
            return (ID >= 21 && ID <= 25) || ID == 107;
        }

        public static bool GBMSFE_IsRolled(uint ID)
        {
            return (ID >= 11 && ID <= 20) || (ID >= 33 && ID <= 84) || ID == 105 || ID == 106;
        }

        public static bool GBMSFE_IsSingleFinger(uint ID)
        {
            return (ID >= 1 && ID <= 20) || (ID >= 35 && ID <= 44) || (ID >= 65 && ID <= 84);
        }

        public static bool GBMSFE_IsFlatSingleFinger(uint ID)
        {
            return ID >= 1 && ID <= 10;
        }

        public static bool GBMSFE_IsPalm(uint ID)
        {
            return ID >= 26 && ID <= 31;
        }

        public static bool GBMSFE_IsUpperPalm(uint ID)
        {
            return ID == 26 || ID == 27;
        }

        public static bool GBMSFE_IsLowerPalm(uint ID)
        {
            return ID == 28 || ID == 29;
        }

        public static bool GBMSFE_IsWritersPalm(uint ID)
        {
            return ID == 30 || ID == 31;
        }

        public static bool GBMSFE_IsRolledJoint(uint ID)
        {
            return ID >= 45 && ID <= 64;
        }

        public static bool GBMSFE_IsFlatJoint(uint ID)
        {
            return ID >= 85 && ID <= 104;
        }

        public static bool GBMSFE_IsFlatJointSide(uint ID)
        {
            return GBMSFE_IsFlatJoint(ID);
        }

        public static bool GBMSFE_IsJoint(uint ID)
        {
            return GBMSFE_IsRolledJoint(ID) || GBMSFE_IsFlatJoint(ID);
        }

        public static bool GBMSFE_IsThumbJoint(uint ID)
        {
            // every group of ten joints starts with the right thumb, the left thumb is fifth after it
            return GBMSFE_IsJoint(ID) && ID % 5 == 0;
        }

        public static bool GBMSFE_IsRolledTip(uint ID)
        {
            return ID >= 35 && ID <= 44;
        }

        public static bool GBMSFE_IsRolledThenar(uint ID)
        {
            return ID == 33 || ID == 34;
        }

        public static bool GBMSFE_IsRolledHypothenar(uint ID)
        {
            return ID == 105 || ID == 106;
        }

        #endregion

        #region Private methods

        private static int SetError(string FunctionName, int ErrorType, int ErrorCode)
        {
            ErrorFunction = FunctionName;
            LastErrorType = ErrorType;
            LastErrorCode = ErrorCode;
            return ErrorType;
        }

        private static int ConfigValue(int ID, uint ScannedObjectID, int SegmID)
        {
            int Value;
            if (ConfigValues.TryGetValue(Tuple.Create(ID, ScannedObjectID, SegmID), out Value))
                return Value;
            return ID == 209 ? -1 : 0;                  // 209: no unavailability reason
        }

        private static void ReadPgm(string FileName)
        {
            byte[] Data = File.ReadAllBytes(FileName);
            int Pos = 0;
            string[] Header = new string[4];            // P5, width, height, maximum value
            for (int i = 0; i < Header.Length; i++)
            {
                while (char.IsWhiteSpace((char)Data[Pos]) || Data[Pos] == '#')
                {
                    if (Data[Pos] == '#')
                        while (Data[Pos] != '\n')
                            Pos++;
                    Pos++;
                }
                int Start = Pos;
                while (!char.IsWhiteSpace((char)Data[Pos]))
                    Pos++;
                Header[i] = Encoding.ASCII.GetString(Data, Start, Pos - Start);
            }
            PlatenSizeX = int.Parse(Header[1]);
            PlatenSizeY = int.Parse(Header[2]);
            Platen = new byte[PlatenSizeX * PlatenSizeY];
            Buffer.BlockCopy(Data, Pos + 1, Platen, 0, Platen.Length);
        }

        /// <summary>
        /// The current frame becomes the captured image: final image, segments and check result
        /// </summary>
        private static void Capture()
        {
            OnAcquisition = false;
            CapturedObjectID = AcqObjectID;

            // final image: the frame centred and cropped or padded to the configured image size
            FinalSizeX = ConfigValue(101, AcqObjectID, 0);
            FinalSizeY = ConfigValue(102, AcqObjectID, 0);
            if (FinalSizeX == 0)
                FinalSizeX = PlatenSizeX;
            if (FinalSizeY == 0)
                FinalSizeY = PlatenSizeY;
            FinalImage = CropImage(Frame, PlatenSizeX, PlatenSizeY,
                                   (PlatenSizeX - FinalSizeX) / 2, (PlatenSizeY - FinalSizeY) / 2, FinalSizeX, FinalSizeY);

            // segments: equal vertical strips, each present where it holds dark pixels
            int Segments = 1;
            if (AcqObjectID == 22 || AcqObjectID == 23 || AcqObjectID == 26 || AcqObjectID == 27)
                Segments = 4;
            else if (AcqObjectID == 21 || AcqObjectID == 24 || AcqObjectID == 25 || AcqObjectID == 107)
                Segments = 2;
            SegmentBoxes = new int[ConfigValue(6, 0, 0) != 0 ? Segments : 0][];
            for (int Segm = 0; Segm < SegmentBoxes.Length; Segm++)
                SegmentBoxes[Segm] = DarkBox(Segm * FinalSizeX / Segments, (Segm + 1) * FinalSizeX / Segments);

            // duplication check: the same image taken earlier in this session for another object
            CheckPassed = ConfigValue(55, 0, 0) == 0 ||
                          !SessionImages.Any(Item => Item.Key != CapturedObjectID && Item.Value.Item1 == FinalSizeX &&
                                                     Item.Value.Item2.SequenceEqual(FinalImage));
            SessionImages[CapturedObjectID] = Tuple.Create(FinalSizeX, FinalImage);
        }

        /// <summary>
        /// Bounding box of the pixels darker than 128 in the columns From..To-1 of the final image
        /// </summary>
        private static int[] DarkBox(int From, int To)
        {
            int[] Box = null;
            for (int y = 0; y < FinalSizeY; y++)
            {
                for (int x = From; x < To; x++)
                {
                    if (FinalImage[y * FinalSizeX + x] >= 128)
                        continue;
                    if (Box == null)
                        Box = new int[] { x, y, x, y };
                    Box[0] = Math.Min(Box[0], x);
                    Box[2] = Math.Max(Box[2], x);
                    Box[3] = y;
                }
            }
            return Box;
        }

        /// <summary>
        /// Left, Top, Right, Bottom of the whole final image (SegmID 0) or of a present segment, else null
        /// </summary>
        private static int[] Region(int SegmID)
        {
            if (SegmID == 0)
                return new int[] { 0, 0, FinalSizeX - 1, FinalSizeY - 1 };
            if (SegmID < 0 || SegmID > SegmentBoxes.Length)
                return null;
            return SegmentBoxes[SegmID - 1];
        }

        /// <summary>
        /// GB quality (0..100) of a region: the contrast (standard deviation) of its pixels
        /// </summary>
        private static int GBQuality(int[] Box)
        {
            double Sum = 0, SumSq = 0;
            int Count = 0;
            for (int y = Box[1]; y <= Box[3]; y++)
            {
                for (int x = Box[0]; x <= Box[2]; x++)
                {
                    int Pixel = FinalImage[y * FinalSizeX + x];
                    Sum += Pixel;
                    SumSq += Pixel * Pixel;
                    Count++;
                }
            }
            double Mean = Sum / Count;
            double Deviation = Math.Sqrt(Math.Max(0, SumSq / Count - Mean * Mean));
            return Math.Min(100, (int)(Deviation * 100 / 128));
        }

        /// <summary>
        /// SizeX x SizeY pixels of Src starting at Left, Top; white where that falls outside Src
        /// </summary>
        private static byte[] CropImage(byte[] Src, int SrcSizeX, int SrcSizeY, int Left, int Top, int SizeX, int SizeY)
        {
            byte[] Dest = new byte[SizeX * SizeY];
            for (int y = 0; y < SizeY; y++)
            {
                for (int x = 0; x < SizeX; x++)
                {
                    int SrcX = Left + x, SrcY = Top + y;
                    bool Inside = SrcX >= 0 && SrcX < SrcSizeX && SrcY >= 0 && SrcY < SrcSizeY;
                    Dest[y * SizeX + x] = Inside ? Src[SrcY * SrcSizeX + SrcX] : (byte)255;
                }
            }
            return Dest;
        }

        #endregion
    }
}
