/*
 * Exercises GBMSGUI end to end against the simulated scanner in GBMSFE_Net, whose platen for an
 * object is that object's PGM file in the folder given to UseScanner. Most tests open a session
 * through Open, script the operator's clicks with an Operator before calling Acquire, and then
 * check return codes, error texts and the bytes copied into the shared Image buffer. Expected
 * numbers follow from GBMSFE_Net's rules: a settled frame equals the platen, slaps split into
 * equal vertical strips, and quality is pixel contrast. Some tests read configuration items
 * straight from GBMSFE_Net to see what GBMSGUI wrote there.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AN2K_NET_WRAPPER;
using GBMSAPI_NET.GBMSAPI_NET_Defines.GBMSAPI_NET_ErrorCodesDefines;
using GBMSFE_NET;
using Xunit;
using static MELVENIX.Tests.TestHost;

namespace MELVENIX.Tests
{
    public class GBMSGUITests
    {
        private const int Success = GBMSGUI.ReturnCodes.Ret_Success, Failure = GBMSGUI.ReturnCodes.Ret_Failure;
        private const int InvalidParameter = GBMSGUI.ErrorCodes.GBMSGUI_ERR_Invalid_Parameter;
        private const uint Autocapture = GBMSGUI.AcquisitionOption.Autocapture;
        private const uint Autoaccept = GBMSGUI.AcquisitionOption.Autoaccept;
        private const uint Segmentation = GBMSGUI.AcquisitionOption.Segmentation;

        /// <summary>
        /// Output buffer for every Acquire; 1000 x 1000 bytes holds the 640 x 560 slap platen and
        /// each smaller one used here.
        /// </summary>
        private byte[] Image = new byte[1000 * 1000];
        /// <summary>
        /// Overwritten by both Acquire and Segment, so each assert must read them before the next
        /// such call.
        /// </summary>
        private int SizeX, SizeY, Dpi;

        /// <summary>
        /// Points the simulated scanner at Dir, or at PlatenDir when none is given, and starts a
        /// multiple-acquisition session for "Person 1". A failed start fails the test here rather
        /// than later inside an acquisition.
        /// </summary>
        private GBMSGUI Open(uint Options = 0, string Dir = null)
        {
            UseScanner(Dir ?? PlatenDir);
            GBMSGUI Gui = new GBMSGUI();
            Assert.Equal(Success, Gui.StartSession(GBMSGUI.AcquisitionModes.MultipleAcquisition, "Person 1", Options));
            return Gui;
        }

        private int Acquire(GBMSGUI Gui, uint ID, uint Options)
        {
            return Gui.Acquire(ID, Options, Image, out SizeX, out SizeY, out Dpi);
        }

        /// <summary>
        /// Packs the four corners into Box as Left, Top, Right, Bottom so a test can compare them
        /// as one array. SegmImage may stay null when only the box, availability, reason or quality
        /// is checked; SizeX and SizeY are overwritten either way.
        /// </summary>
        private int Segment(GBMSGUI Gui, int Index, out bool Available, out int[] Box, out int Reason, out int Quality, byte[] SegmImage = null)
        {
            int Left, Top, Right, Bottom, SegmDpi;
            int Result = Gui.GetSegmentationResult(Index, 0, out Available, out Left, out Top, out Right, out Bottom, out Reason,
                                                   out Quality, SegmImage, out SizeX, out SizeY, out SegmDpi);
            Box = new[] { Left, Top, Right, Bottom };
            return Result;
        }

        #region One test a job

        /// <summary>
        /// After StopSession the remembered window must be at least 1024 x 768, and no form named
        /// AcquisitionForm may be left open.
        /// </summary>
        [Fact]
        public void Session_StartsAndStops_KeepingTheWindowPlace()
        {
            int Left, Top, Width, Height;
            bool Maximized;
            GBMSGUI Gui = Open();

            Assert.Equal(Success, Gui.StopSession());
            Gui.GetWindowSizeAndPosition(out Left, out Top, out Width, out Height, out Maximized);
            Assert.True(Width >= 1024 && Height >= 768);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), Frm => Frm.Name == "AcquisitionForm");
        }

        /// <summary>
        /// Repeat is clicked before Accept. With autocapture GBMSFE_Net captures on the fifth
        /// preview frame, where each pixel is 255 - (255 - p) * 5 / 5 = p, so the returned image
        /// must equal the 640 x 560 platen of 23.pgm at 500 dpi. Op.Texts must show the object's
        /// name and the person given to StartSession.
        /// </summary>
        [Fact]
        public void Acquire_ShowsTheObject_RepeatsAndAcceptCopiesTheFinalImage()
        {
            GBMSGUI Gui = Open();
            Operator Op = new Operator().Click("btnRepeat").Click("btnAccept");

            Assert.Equal(Success, Acquire(Gui, 23, Autocapture | Segmentation));
            Gui.StopSession();
            Assert.Equal(new[] { 640, 560, 500 }, new[] { SizeX, SizeY, Dpi });
            Assert.Equal(PlatenPixels(Path.Combine(PlatenDir, "23.pgm"), 640 * 560), Image.Take(640 * 560));
            Assert.Contains("Flat right four fingers", Op.Texts);
            Assert.Contains("Person 1", Op.Texts);
        }

        /// <summary>
        /// Without Autocapture only the Stop click captures, and the frame can be taken before it
        /// has settled, so only the 300 x 400 size is compared, not the pixels.
        /// </summary>
        [Fact]
        public void Acquire_WithoutAutocapture_CapturesOnStop()
        {
            GBMSGUI Gui = Open();
            new Operator().Click("btnStop");

            Assert.Equal(Success, Acquire(Gui, 2, Autoaccept));
            Gui.StopSession();
            Assert.Equal(new[] { 300, 400 }, new[] { SizeX, SizeY });
        }

        /// <summary>
        /// Skip with the reason at list index 1 returns Ret_SkipImage and stores Unprintable for
        /// object 5. Back and Break each give their own return code, and closing the window that
        /// holds btnBreak must count as a Break.
        /// </summary>
        [Fact]
        public void SkipBackBreakAndClosing_EndTheAcquisition()
        {
            int Reason;
            GBMSGUI Gui = Open(GBMSGUI.SessionOption.AskUnavailabilityReason);

            new Operator().Click("btnSkip").Then("lstUnavailabilityReason", Lst => ((ListBox)Lst).SelectedIndex = 1).Click("btnOk");
            Assert.Equal(GBMSGUI.ReturnCodes.Ret_SkipImage, Acquire(Gui, 5, Autocapture));
            Gui.GetUnavailabilityReason(5, out Reason);
            Assert.Equal(GBMSGUI.UnavailabilityReason.Unprintable, Reason);

            new Operator().Click("btnBack");
            Assert.Equal(GBMSGUI.ReturnCodes.Ret_GoBack, Acquire(Gui, 5, Autocapture));
            new Operator().Click("btnBreak");
            Assert.Equal(GBMSGUI.ReturnCodes.Ret_BreakSequence, Acquire(Gui, 5, Autocapture));
            new Operator().Then("btnBreak", Btn => Btn.FindForm().Close());
            Assert.Equal(GBMSGUI.ReturnCodes.Ret_BreakSequence, Acquire(Gui, 5, Autocapture));
            Assert.Equal(Success, Gui.StopSession());
        }

        /// <summary>
        /// Object 23 splits into four strips of 640 / 4 = 160 columns, so the box of segment Index
        /// lies within columns Index * 160 to Index * 160 + 159. With no segment image size set,
        /// the segment image is its box, cropped from (Left + Right + 1 - width) / 2 = Left, so its
        /// first row matches platen row Box[1] from column Box[0]. A quality of 6 or more rules out
        /// NFIQ, which GBMSFE_Net keeps within 1..5, and -1 is the unset value of item 209.
        /// </summary>
        [Fact]
        public void GetSegmentationResult_GivesEachFingerOfTheSlap()
        {
            bool Available;
            int[] Box;
            int Reason, Quality;
            byte[] Platen = PlatenPixels(Path.Combine(PlatenDir, "23.pgm"), 640 * 560);
            GBMSGUI Gui = Open();
            Gui.SetQualityAlgorithm(GBMSGUI.QualityAlgorithms.GBAlgorithm);
            Assert.Equal(Success, Acquire(Gui, 23, Autocapture | Autoaccept | Segmentation));

            for (int Index = 0; Index < 4; Index++)
            {
                byte[] SegmImage = new byte[640 * 560];
                Assert.Equal(Success, Segment(Gui, Index, out Available, out Box, out Reason, out Quality, SegmImage));
                Assert.True(Available);
                Assert.True(Box[0] >= Index * 160 && Box[2] < (Index + 1) * 160);
                Assert.Equal(new[] { Box[2] - Box[0] + 1, Box[3] - Box[1] + 1 }, new[] { SizeX, SizeY });
                Assert.Equal(Platen.Skip(Box[1] * 640 + Box[0]).Take(SizeX), SegmImage.Take(SizeX));
                Assert.InRange(Quality, 6, 100);            // a GB quality, not an NFIQ one
                Assert.Equal(-1, Reason);
            }
            Gui.StopSession();
        }

        /// <summary>
        /// Stripes are 4 pixels dark and 4 light. At 0 and 255 the deviation is 127.5, giving GB
        /// 127.5 * 100 / 128 = 99, NFIQ 5 - 99 / 21 = 1 and NFIQ2 99 * 9 / 10 = 89; at 100 and 160
        /// it is 30, giving 23, 4 and 20. The faint dark value 100 is still below 128, so
        /// autocapture fires on both platens.
        /// </summary>
        [Fact]
        public void GetIAFISQuality_RanksAContrastedFingerAboveAFaintOne()
        {
            int[] Sharp = QualitiesOf(WritePlaten(64, 64, (x, y) => x % 8 < 4 ? 0 : 255, 3));
            int[] Faint = QualitiesOf(WritePlaten(64, 64, (x, y) => x % 8 < 4 ? 100 : 160, 3));

            Assert.True(Sharp[0] < Faint[0]);               // NFIQ: 1 is the best
            Assert.True(Sharp[1] > Faint[1]);               // GB
            Assert.True(Sharp[2] > Faint[2]);               // NFIQ2
        }

        /// <summary>
        /// Acquires object 3 from Dir and reads its quality under NFIQ, GB and NFIQ2, in that
        /// order, closing the session before the next platen folder is used.
        /// </summary>
        private int[] QualitiesOf(string Dir)
        {
            GBMSGUI Gui = Open(0, Dir);
            Assert.Equal(Success, Acquire(Gui, 3, Autocapture | Autoaccept));
            int[] Qualities = new[] { GBMSGUI.QualityAlgorithms.NFIQAlgorithm, GBMSGUI.QualityAlgorithms.GBAlgorithm, GBMSGUI.QualityAlgorithms.NFIQ2Algorithm }
                .Select(Algorithm =>
                {
                    int Quality;
                    Assert.Equal(Success, Gui.GetIAFISQuality(3, Algorithm, out Quality));
                    return Quality;
                }).ToArray();
            Gui.StopSession();
            return Qualities;
        }

        /// <summary>
        /// Object 22 has four segments in GBMSFE_Net. Marking the segment at index 2 amputated
        /// turns CheckUnavailableFingers true, and after a Stop capture that index must be reported
        /// unavailable with the same reason.
        /// </summary>
        [Fact]
        public void UnavailableFinger_IsReportedByCheckAndSegmentationResult()
        {
            bool Available;
            int[] Box;
            int Reason, Quality;
            GBMSGUI Gui = Open();

            Assert.False(Gui.CheckUnavailableFingers(22));
            Assert.Equal(Success, Gui.SetSegmentUnavailabilityReason(22, 2, GBMSGUI.UnavailabilityReason.Amputated));
            Assert.True(Gui.CheckUnavailableFingers(22));

            new Operator().Click("btnStop");
            Assert.Equal(Success, Acquire(Gui, 22, Autoaccept | Segmentation));
            Assert.Equal(Success, Segment(Gui, 2, out Available, out Box, out Reason, out Quality));
            Assert.False(Available);
            Assert.Equal(GBMSGUI.UnavailabilityReason.Amputated, Reason);
            Gui.StopSession();
        }

        /// <summary>
        /// Platen pixel (x, y) is (3x + y) % 256 on 80 x 60. The 40 x 30 image is centred at ((80 -
        /// 40) / 2, (60 - 30) / 2) = (20, 15), so output byte i comes from (i % 40 + 20, i / 40 +
        /// 15), which is what the expected sequence computes. The 6 x 8 segment fits the 100-byte
        /// buffer.
        /// </summary>
        [Fact]
        public void Settings_ReachTheLibrary_AndRefusedValuesFail()
        {
            bool Available;
            int[] Box;
            int Reason, Quality;
            GBMSGUI Gui = Open(0, WritePlaten(80, 60, (x, y) => (x * 3 + y) % 256, 27));

            Assert.Equal(Success, Gui.SetImageSize(27, 40, 30));
            Assert.Equal(Success, Gui.SetSegmentImageSize(27, 0, 6, 8));
            Assert.Equal(Success, Acquire(Gui, 27, Autocapture | Autoaccept | Segmentation));
            Assert.Equal(new[] { 40, 30 }, new[] { SizeX, SizeY });
            Assert.Equal(Enumerable.Range(0, 40 * 30).Select(i => (byte)(((i % 40 + 20) * 3 + i / 40 + 15) % 256)), Image.Take(40 * 30));
            Segment(Gui, 0, out Available, out Box, out Reason, out Quality, new byte[100]);
            Assert.Equal(new[] { 6, 8 }, new[] { SizeX, SizeY });
            Gui.StopSession();

            // GBMSFE_Net refuses a width of 0 for item 101, so both the failure and its message
            // come from GBMSFE_SetConfigValue.
            Assert.Equal(Failure, Gui.SetImageSize(27, 0, 30));
            Assert.Equal("Invalid parameter (GBMSFE_SetConfigValue)", Gui.GetErrorMessage());

            // each setter writes its own configuration items
            var Setters = new Tuple<Func<int>, int[]>[]
            {
                Tuple.Create<Func<int>, int[]>(() => Gui.SetArtefactsThresholds(11, 12), new[] { 29, 30 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetPatternValidityThreshold(11), new[] { 32 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetPatternCompletenessThreshold(11), new[] { 33 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetLowerPalmCompletenessThresholds(11, 12), new[] { 34, 35 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetInclinationThreshold(11), new[] { 36 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetBlockAutoCaptureMask(11), new[] { 3 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetIgnoreDiagnosticMask(11), new[] { 37 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SelectFingerContactEvaluationMode(11), new[] { 50 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetAdaptiveRollDirection(11), new[] { 25 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetRollArea(11), new[] { 39 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.EnableBlockAutocaptureLedColorFeedback(11), new[] { 5 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetUpperLowerPalmIdentityCheckThreshold(11), new[] { 40 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetPalmInclinationThreshold(11), new[] { 41 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetInterdigitalCompletenessThreshold(11), new[] { 42 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetFingerPhalangesCompletenessThreshold(11), new[] { 43 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetInterdigitalQualityThresholds(11, 12), new[] { 44, 45 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetFingerPhalangesQualityThresholds(11, 12), new[] { 46, 47 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetLiveSegmEvalTimeout(11), new[] { 48 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetMaxAllowedFakesInSlap4(11), new[] { 51 }),
                Tuple.Create<Func<int>, int[]>(() => Gui.SetMaxAllowedFakesInSlap2(11), new[] { 52 })
            };
            // Each setter passes 11 and, where it takes two values, 12. The items are read back
            // for object 0 and segment 0, so the i-th item must hold 11 + i. They run after
            // StopSession, so they must work without a session.
            foreach (var Setter in Setters)
            {
                Assert.Equal(Success, Setter.Item1());
                for (int i = 0; i < Setter.Item2.Length; i++)
                {
                    int Value;
                    GBMSFE_Net.GBMSFE_GetConfigValue(Setter.Item2[i], 0, 0, out Value);
                    Assert.Equal(11 + i, Value);
                }
            }
            // Object thresholds go to object 27: contrast to items 103 and 104, quality to 105 and
            // 106. Segment index 1 is read back under segment ID 2, since GBMSFE_SegmIndexToSegmID
            // gives Index + 1, holding items 203 and 204.
            Gui.SetContrastThresholds(27, 11, 12);
            Gui.SetQualityThresholds(27, 13, 14);
            Gui.SetSegmentQualityThresholds(27, 1, 15, 16);
            Assert.Equal(new[] { 11, 12, 13, 14 }, new[] { 103, 104, 105, 106 }.Select(ID => ConfigValue(ID, 27, 0)));
            Assert.Equal(new[] { 15, 16 }, new[] { 203, 204 }.Select(ID => ConfigValue(ID, 27, 2)));
        }

        /// <summary>
        /// Reads an item straight from GBMSFE_Net, which gives 0 for an unset item except 209,
        /// which gives -1.
        /// </summary>
        private static int ConfigValue(int ID, uint ScannedObjectID, int SegmID)
        {
            int Value;
            GBMSFE_Net.GBMSFE_GetConfigValue(ID, ScannedObjectID, SegmID, out Value);
            return Value;
        }

        /// <summary>
        /// A null culture fails with InvalidParameter. With no scanner the call fails on the
        /// optional external equipment query, so SetLanguage needs the device even outside a
        /// session.
        /// </summary>
        [Fact]
        public void SetLanguage_NeedsACultureAndTheScanner()
        {
            GBMSGUI Gui = new GBMSGUI();
            UseScanner(PlatenDir);

            Assert.Equal(Failure, Gui.SetLanguage(null));
            Assert.Equal(InvalidParameter, Gui.GetErrorCode());
            Assert.Equal(Success, Gui.SetLanguage(new CultureInfo("it-IT")));
            UseScanner(null);
            Assert.Equal(Failure, Gui.SetLanguage(new CultureInfo("en-US")));
            Assert.Equal("Device not found (GBMSAPI_NET_GetOptionalExternalEquipment)", Gui.GetErrorMessage());
        }

        /// <summary>
        /// The four parts must rebuild the version of the assembly that holds GBMSGUI.
        /// </summary>
        [Fact]
        public void GetVersion_GivesTheAssemblyVersion()
        {
            int Major, Minor, Build, Revision;
            new GBMSGUI().GetVersion(out Major, out Minor, out Build, out Revision);

            Assert.Equal(typeof(GBMSGUI).Assembly.GetName().Version, new Version(Major, Minor, Build, Revision));
        }

        /// <summary>
        /// A size and place set before StartSession must survive the session. A Left of -5 comes
        /// back as 0, while Top, Width and Height stay as given.
        /// </summary>
        [Fact]
        public void WindowSizeAndPosition_AreUsedByTheNextSession()
        {
            int Left, Top, Width, Height;
            bool Maximized;
            GBMSGUI Gui = new GBMSGUI();
            UseScanner(PlatenDir);

            Assert.Equal(Success, Gui.SetWindowSizeAndPosition(-5, 40, 1100, 800, false));
            Assert.Equal(Success, Gui.StartSession(GBMSGUI.AcquisitionModes.SingleAcquisition, "Person 1", 0));
            Assert.Equal(Success, Acquire(Gui, 23, Autocapture | Autoaccept));
            Assert.Equal(Success, Gui.StopSession());
            Gui.GetWindowSizeAndPosition(out Left, out Top, out Width, out Height, out Maximized);
            Assert.Equal(new[] { 0, 40, 1100, 800 }, new[] { Left, Top, Width, Height });
            Assert.False(Maximized);
        }

        /// <summary>
        /// A callback returning false makes Acquire fail with
        /// GBMSGUI_ERR_AfterStartCallback_Failed, and the pointer given with it must reach the
        /// callback unchanged. A later callback returning true lets the same session acquire.
        /// </summary>
        [Fact]
        public void AfterStartCallback_RunsAfterTheStart_AndFalseFailsTheAcquire()
        {
            IntPtr Seen = IntPtr.Zero;
            GBMSGUI Gui = Open();

            Gui.SetAfterStartCallback(Param => { Seen = Param; return false; }, new IntPtr(7));
            Assert.Equal(Failure, Acquire(Gui, 23, Autocapture | Autoaccept));
            Assert.Equal(GBMSGUI.ErrorCodes.GBMSGUI_ERR_AfterStartCallback_Failed, Gui.GetErrorCode());
            Assert.Equal("The after start callback failed", Gui.GetErrorMessage());
            Assert.Equal(new IntPtr(7), Seen);

            Gui.SetAfterStartCallback(Param => true, IntPtr.Zero);
            Assert.Equal(Success, Acquire(Gui, 23, Autocapture | Autoaccept));
            Gui.StopSession();
        }

        /// <summary>
        /// Objects 6 and 7 get the same 32 x 32 platen, dark along row 0 and column 0 so
        /// autocapture fires. With DuplicationCheck on, the first capture finds no earlier image
        /// and passes; the second equals the image kept for object 6 and fails.
        /// </summary>
        [Fact]
        public void DuplicationCheck_FailsForTheSameImageOfAnotherObject()
        {
            bool Passed;
            GBMSGUI Gui = Open(GBMSGUI.SessionOption.DuplicationCheck, WritePlaten(32, 32, (x, y) => x * y % 256, 6, 7));

            Assert.Equal(Success, Acquire(Gui, 6, Autocapture | Autoaccept));
            Gui.GetCheckResultPassed(out Passed);
            Assert.True(Passed);
            Assert.Equal(Success, Acquire(Gui, 7, Autocapture | Autoaccept));
            Gui.GetCheckResultPassed(out Passed);
            Assert.False(Passed);
            Gui.StopSession();
        }

        /// <summary>
        /// Quality algorithm 4 lies outside 1..3, which GBMSFE_Net refuses for item 31, so the
        /// message names GBMSFE_SetConfigValue and the code is 1. GetGBMSFEErrorMessage must give
        /// the same text, and GetMSAPIErrorMessage puts the function name in brackets after the
        /// text.
        /// </summary>
        [Fact]
        public void ErrorReporting_GivesTheMessageAndCodeOfTheLastError()
        {
            int Code;
            GBMSGUI Gui = new GBMSGUI();

            Assert.Equal(Failure, Gui.SetQualityAlgorithm(4));
            Assert.Equal("Invalid parameter (GBMSFE_SetConfigValue)", Gui.GetErrorMessage());
            Assert.Equal(1, Gui.GetErrorCode());
            Assert.Equal(Gui.GetErrorMessage(), Gui.GetGBMSFEErrorMessage(out Code));
            Assert.Equal("Device not found (F)", Gui.GetMSAPIErrorMessage("F", GBMSAPI_NET_ErrorCodes.GBMSAPI_NET_ERROR_CODE_DEVICE_NOT_FOUND));
        }

        /// <summary>
        /// Raw byte i is 20 * i on 4 x 3, so pixel (3, 1) is byte 7, value 140. The 2 x 2 region at
        /// (1, 1) holds 100, 120 above 180, 200, and it lands at (3, 2) of the 5 x 5 destination,
        /// whose rows start at bytes 2 * 5 + 3 and 3 * 5 + 3.
        /// </summary>
        [Fact]
        public void ImageHelpers_CopyRawImagesIntoBitmapsAndBack()
        {
            byte[] Raw = Enumerable.Range(0, 4 * 3).Select(i => (byte)(i * 20)).ToArray();
            byte[] Back = new byte[Raw.Length];
            byte[] Dest = new byte[5 * 5];

            using (Bitmap Bmp = GBMSGUI.RawImageToBitmap(Raw, 4, 3))
            {
                Assert.Equal(Color.FromArgb(140, 140, 140).ToArgb(), Bmp.GetPixel(3, 1).ToArgb());
                GBMSGUI.BitmapToRawImage(Bmp, Back);
            }
            Assert.Equal(Raw, Back);

            GBMSGUI.CopyRawImageRegionIntoRawImage(Raw, 4, 3, 1, 1, 2, 2, ref Dest, 5, 5, 3, 2);
            Assert.Equal(new byte[] { 100, 120 }, Dest.Skip(2 * 5 + 3).Take(2));
            Assert.Equal(new byte[] { 180, 200 }, Dest.Skip(3 * 5 + 3).Take(2));
        }

        /// <summary>
        /// The answers match the ranges in GBMSFE_Net. 50 is a joint and a multiple of 5, so it is
        /// a thumb joint, while 51 is not; 2 is a flat single finger, not a rolled one. Object 7
        /// maps to left index, 29 maps to the palm code spelt RIGTH_LOWER_PALM, and right four
        /// fingers map back to slap 23.
        /// </summary>
        [Fact]
        public void ObjectClassesAndAN2KPositions_FollowTheScannedObject()
        {
            Assert.True(GBMSGUI.IsSlap(23) && GBMSGUI.IsFlatSingleFinger(2) && GBMSGUI.IsSingleFinger(12) && GBMSGUI.IsRolled(12));
            Assert.True(GBMSGUI.IsUpperPalm(26) && GBMSGUI.IsLowerPalm(29) && GBMSGUI.IsWritersPalm(30) && GBMSGUI.IsPalm(31));
            Assert.True(GBMSGUI.IsRolledTip(35) && GBMSGUI.IsRolledThenar(33) && GBMSGUI.IsRolledHypothenar(105));
            Assert.True(GBMSGUI.IsRolledJoint(45) && GBMSGUI.IsFlatJoint(85) && GBMSGUI.IsFlatJointSide(95) && GBMSGUI.IsJoint(60));
            Assert.True(GBMSGUI.IsThumbJoint(50));
            Assert.False(GBMSGUI.IsSlap(2) || GBMSGUI.IsLowerPalm(26) || GBMSGUI.IsThumbJoint(51) || GBMSGUI.IsRolled(2));

            Assert.Equal(NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_LEFT_INDEX, GBMSGUI.ScannedObjectIDToAN2KFingerID(7));
            Assert.Equal(NW_AN2K_PALM_POSITIONS.NW_ETFS_15_PLP_RIGTH_LOWER_PALM, GBMSGUI.ScannedObjectIDToAN2KFingerID(29));
            Assert.Equal(23u, GBMSGUI.AN2KFingerIDToScannedObjectID(NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_RIGHT_4_FING));
        }

        /// <summary>
        /// WritePlaten is used here only for the folder it returns. That folder becomes the current
        /// directory, where GBMSGUI.log is written. The test expects exactly two lines, the first
        /// starting with a time within the last minute before " - ". The old directory is restored
        /// in finally.
        /// </summary>
        [Fact]
        public void LogToFile_AppendsADatedLine()
        {
            string OldDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = WritePlaten(1, 1, (x, y) => 0);
            try
            {
                GBMSGUI.LogToFile("first");
                GBMSGUI.LogToFile("second");
                string[] Lines = File.ReadAllLines("GBMSGUI.log");
                Assert.Equal(2, Lines.Length);
                Assert.EndsWith(" - second", Lines[1]);
                Assert.InRange(DateTime.Parse(Lines[0].Substring(0, Lines[0].IndexOf(" - "))), DateTime.Now.AddMinutes(-1), DateTime.Now);
            }
            finally
            {
                Environment.CurrentDirectory = OldDir;
            }
        }

        #endregion

        #region Rules and error paths

        /// <summary>
        /// An unknown mode fails with InvalidParameter and a message with no function name. With no
        /// scanner, the failure comes from GBMSFE_StartSession.
        /// </summary>
        [Fact]
        public void StartSession_RefusesAnInvalidModeAndAMissingScanner()
        {
            GBMSGUI Gui = new GBMSGUI();
            UseScanner(PlatenDir);

            Assert.Equal(Failure, Gui.StartSession(99, "x", 0));
            Assert.Equal(InvalidParameter, Gui.GetErrorCode());
            Assert.Equal("Invalid parameter", Gui.GetErrorMessage());
            UseScanner(null);
            Assert.Equal(Failure, Gui.StartSession(GBMSGUI.AcquisitionModes.SingleAcquisition, "x", 0));
            Assert.Equal("Device not found (GBMSFE_StartSession)", Gui.GetErrorMessage());
        }

        /// <summary>
        /// The refusals are checked in order: no session, then a null buffer, then object 32, which
        /// lies in none of GBMSFE_Net's class ranges. On reaching btnStop, the Operator runs a
        /// second Acquire while the first is still running; it must return Ret_BusyAcquiring, and
        /// Break then ends the first.
        /// </summary>
        [Fact]
        public void Acquire_RefusesNoSessionNullBufferInvalidObjectAndABusyCall()
        {
            int Busy = -1;
            GBMSGUI Gui = new GBMSGUI();
            Assert.Equal(Failure, Acquire(Gui, 2, 0));
            Assert.Equal(GBMSGUI.ErrorCodes.GBMSGUI_ERR_Session_Not_Open, Gui.GetErrorCode());

            Gui = Open();
            Assert.Equal(Failure, Gui.Acquire(2, 0, null, out SizeX, out SizeY, out Dpi));
            Assert.Equal(InvalidParameter, Gui.GetErrorCode());
            Gui.SetQualityAlgorithm(9);
            Assert.Equal(Failure, Acquire(Gui, 32, 0));
            Assert.Equal(InvalidParameter, Gui.GetErrorCode());

            new Operator().Then("btnStop", Ctrl => Busy = Acquire(Gui, 2, 0)).Click("btnBreak");
            Assert.Equal(GBMSGUI.ReturnCodes.Ret_BreakSequence, Acquire(Gui, 5, 0));
            Assert.Equal(GBMSGUI.ReturnCodes.Ret_BusyAcquiring, Busy);
            Gui.StopSession();
        }

        /// <summary>
        /// Cancelling the reason dialog after Skip leaves the acquisition running until Break, and
        /// object 5 keeps the reason -1.
        /// </summary>
        [Fact]
        public void Skip_WithTheReasonCancelled_LeavesTheAcquisitionWaiting()
        {
            int Reason;
            GBMSGUI Gui = Open(GBMSGUI.SessionOption.AskUnavailabilityReason);

            new Operator().Click("btnSkip").Click("btnCancel").Click("btnBreak");
            Assert.Equal(GBMSGUI.ReturnCodes.Ret_BreakSequence, Acquire(Gui, 5, Autocapture));
            Gui.GetUnavailabilityReason(5, out Reason);
            Assert.Equal(-1, Reason);
            Gui.StopSession();
        }

        /// <summary>
        /// Without a session the refusal is Session_Not_Open. In a session, indexes -1 and 4 must
        /// both be refused with InvalidParameter.
        /// </summary>
        [Fact]
        public void GetSegmentationResult_RefusesNoSessionAndIndexesOutsideTheSlap()
        {
            bool Available;
            int[] Box;
            int Reason, Quality;
            GBMSGUI Gui = new GBMSGUI();

            Assert.Equal(Failure, Segment(Gui, 0, out Available, out Box, out Reason, out Quality));
            Assert.Equal(GBMSGUI.ErrorCodes.GBMSGUI_ERR_Session_Not_Open, Gui.GetErrorCode());
            Gui = Open();
            foreach (int Index in new[] { -1, 4 })
            {
                Gui.SetQualityAlgorithm(9);
                Assert.Equal(Failure, Segment(Gui, Index, out Available, out Box, out Reason, out Quality));
                Assert.Equal(InvalidParameter, Gui.GetErrorCode());
            }
            Gui.StopSession();
        }

        /// <summary>
        /// A width of 800 or a height of 700 is refused, and the earlier 10, 20, 1100, 800 stays,
        /// the Maximized flag included.
        /// </summary>
        [Fact]
        public void SetWindowSizeAndPosition_RefusesSmallSizes_AndKeepsTheFormerOnes()
        {
            int Left, Top, Width, Height;
            bool Maximized;
            GBMSGUI Gui = new GBMSGUI();

            Assert.Equal(Success, Gui.SetWindowSizeAndPosition(10, 20, 1100, 800, false));
            Assert.Equal(Failure, Gui.SetWindowSizeAndPosition(1, 2, 800, 900, true));
            Assert.Equal(InvalidParameter, Gui.GetErrorCode());
            Gui.GetWindowSizeAndPosition(out Left, out Top, out Width, out Height, out Maximized);
            Assert.Equal(new[] { 10, 20, 1100, 800 }, new[] { Left, Top, Width, Height });
            Assert.False(Maximized);

            Assert.Equal(Failure, Gui.SetWindowSizeAndPosition(1, 2, 1200, 700, false));
            Gui.GetWindowSizeAndPosition(out Left, out Top, out Width, out Height, out Maximized);
            Assert.Equal(new[] { 1100, 800 }, new[] { Width, Height });
        }

        /// <summary>
        /// For rolled object 12, item 8 gets 3 whenever RollPreviewManualStop is set, otherwise 0
        /// for NoRollPreview, otherwise 2 for RollPreviewType, and 1 when none is set.
        /// </summary>
        [Fact]
        public void RollPreviewOptions_AreSentInTheirPriorityOrder()
        {
            uint ManualStop = GBMSGUI.AcquisitionOption.RollPreviewManualStop;
            uint NoPreview = GBMSGUI.AcquisitionOption.NoRollPreview;
            uint PreviewType = GBMSGUI.AcquisitionOption.RollPreviewType;
            GBMSGUI Gui = Open();

            foreach (var Case in new[] { Tuple.Create(ManualStop | NoPreview | PreviewType, 3), Tuple.Create(NoPreview | PreviewType, 0),
                                         Tuple.Create(PreviewType, 2), Tuple.Create(0u, 1) })
            {
                // the options reach the library before the missing buffer is refused
                Gui.Acquire(12, Case.Item1, null, out SizeX, out SizeY, out Dpi);
                Assert.Equal(Case.Item2, ConfigValue(8, 0, 0));
            }
            Gui.StopSession();
        }

        /// <summary>
        /// A second StopSession hits GBMSFE_Net's incorrect status, code 2. MSAPI messages carry
        /// the function in brackets, and an unknown code shows its number. With no scanner, the
        /// GBMSFE message names GBMSFE_StartSession while the code given out is the scanner layer's
        /// Device not found.
        /// </summary>
        [Fact]
        public void GBMSFEErrorMessage_TellsEachErrorLayer()
        {
            int Code;
            GBMSGUI Gui = Open();
            Gui.StopSession();

            Assert.Equal(Failure, Gui.StopSession());
            Assert.Equal("Incorrect status (GBMSFE_StopSession)", Gui.GetGBMSFEErrorMessage(out Code));
            Assert.Equal(2, Code);

            Assert.Equal("USB driver error (0) (F)", Gui.GetMSAPIErrorMessage("F", GBMSAPI_NET_ErrorCodes.GBMSAPI_NET_ERROR_CODE_USB_DRIVER));
            Assert.Equal("Unknown error (999) (F)", Gui.GetMSAPIErrorMessage("F", 999));
            Assert.Equal(GBMSAPI_NET_ErrorCodes.GBMSAPI_NET_ERROR_CODE_EXCEPTION_STRING + " (F)",
                         Gui.GetMSAPIErrorMessage("F", GBMSAPI_NET_ErrorCodes.GBMSAPI_NET_ERROR_CODE_EXCEPTION));

            UseScanner(null);
            Assert.Equal(Failure, Gui.StartSession(GBMSGUI.AcquisitionModes.SingleAcquisition, "x", 0));
            Assert.Equal("Device not found (GBMSFE_StartSession)", Gui.GetGBMSFEErrorMessage(out Code));
            Assert.Equal(GBMSAPI_NET_ErrorCodes.GBMSAPI_NET_ERROR_CODE_DEVICE_NOT_FOUND, Code);
        }

        /// <summary>
        /// A 5-pixel row of an 8 bpp bitmap takes 8 bytes, since GDI+ pads rows to a multiple of 4.
        /// Pixel (0, 1) must therefore come from raw byte 5 (value 100), not byte 8, and the round
        /// trip must give Raw back.
        /// </summary>
        [Fact]
        public void CopyRawImageIntoBitmap_SkipsTheRowPadding()
        {
            byte[] Raw = Enumerable.Range(0, 5 * 2).Select(i => (byte)(i * 20)).ToArray();
            byte[] Back = new byte[Raw.Length];
            Bitmap Bmp = new Bitmap(5, 2, PixelFormat.Format8bppIndexed);

            GBMSGUI.SetGrayPalette(ref Bmp);
            GBMSGUI.CopyRawImageIntoBitmap(Raw, ref Bmp);
            Assert.Equal(Color.FromArgb(100, 100, 100).ToArgb(), Bmp.GetPixel(0, 1).ToArgb());
            GBMSGUI.BitmapToRawImage(Bmp, Back);
            Assert.Equal(Raw, Back);
            Bmp.Dispose();
        }

        /// <summary>
        /// Flat fingers 1 to 10, slaps 21 to 23 and palms 26 to 31 map to a position and back to
        /// the same ID. Rolled 12, rolled tip 36 and 66 come back as flat 2. Object 24 has no
        /// position and gives the unknown code, which, like null, maps back to 0.
        /// </summary>
        [Fact]
        public void AN2KMappings_GoBackToFlatObjects_AndUnknownToZero()
        {
            foreach (uint ID in Enumerable.Range(1, 10).Concat(new[] { 21, 22, 23, 26, 27, 28, 29, 30, 31 }))
                Assert.Equal(ID, GBMSGUI.AN2KFingerIDToScannedObjectID(GBMSGUI.ScannedObjectIDToAN2KFingerID(ID)));
            foreach (uint ID in new uint[] { 12, 36, 66 })
                Assert.Equal(2u, GBMSGUI.AN2KFingerIDToScannedObjectID(GBMSGUI.ScannedObjectIDToAN2KFingerID(ID)));

            Assert.Equal(NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_UNKNOWN, GBMSGUI.ScannedObjectIDToAN2KFingerID(24));
            Assert.Equal(0u, GBMSGUI.AN2KFingerIDToScannedObjectID(NW_AN2K_FINGER_POSITIONS.NW_ETFS_14_FGP_UNKNOWN));
            Assert.Equal(0u, GBMSGUI.AN2KFingerIDToScannedObjectID(null));
        }

        /// <summary>
        /// Object 21 has two segments in GBMSFE_Net and 26 has four. A reason on segment 2 of 21 is
        /// not seen, while one on segment 3 of 26 is, all without a session.
        /// </summary>
        [Fact]
        public void CheckUnavailableFingers_LooksAtFourSegmentsOnlyForFourFingerObjects()
        {
            GBMSGUI Gui = new GBMSGUI();

            Gui.SetSegmentUnavailabilityReason(21, 2, GBMSGUI.UnavailabilityReason.Amputated);
            Assert.False(Gui.CheckUnavailableFingers(21));
            Gui.SetSegmentUnavailabilityReason(26, 3, GBMSGUI.UnavailabilityReason.Amputated);
            Assert.True(Gui.CheckUnavailableFingers(26));
        }

        #endregion
    }
}
