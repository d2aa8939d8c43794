/*
 * Runs one multiple-acquisition session from the command line: each argument is parsed as a
 * scanned object ID and acquired with autocapture and segmentation into one shared buffer. For
 * each successful capture it prints size, resolution and quality, prints four segment results when
 * the object is a slap, and saves the image as a PNG named after the ID. The quality algorithm is
 * set before StartSession. StopSession runs only after a session has started, and the early return
 * skips it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace MELVENIX
{
    /// <summary>
    /// Example host program: acquires the scanned objects whose IDs are given as arguments in one
    /// session, prints their results and saves each accepted image as ID.png
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] Args)
        {
            GBMSGUI MSGUI = new GBMSGUI();
            // One buffer of 2000 x 2000 bytes, one byte per pixel, is reused for every object;
            // each PNG is written before the next Acquire overwrites it.
            byte[] Image = new byte[2000 * 2000];
            int Result, SizeX, SizeY, Dpi, Quality;

            MSGUI.SetQualityAlgorithm(GBMSGUI.QualityAlgorithms.NFIQAlgorithm);
            if (MSGUI.StartSession(GBMSGUI.AcquisitionModes.MultipleAcquisition, "Example person",
                                   GBMSGUI.SessionOption.AskUnavailabilityReason) != GBMSGUI.ReturnCodes.Ret_Success)
            {
                Console.WriteLine("StartSession failed: {0} (error {1})", MSGUI.GetErrorMessage(), MSGUI.GetErrorCode());
                return 1;
            }

            foreach (string Arg in Args)
            {
                // A non-numeric or negative argument makes uint.Parse throw, which ends the
                // program without reaching StopSession.
                uint ScannedObjectID = uint.Parse(Arg);
                Result = MSGUI.Acquire(ScannedObjectID, GBMSGUI.AcquisitionOption.Autocapture | GBMSGUI.AcquisitionOption.Segmentation,
                                       Image, out SizeX, out SizeY, out Dpi);
                Console.WriteLine("Object {0}: return code {1}", ScannedObjectID, Result);
                if (Result == GBMSGUI.ReturnCodes.Ret_Failure)
                    Console.WriteLine("  {0} (error {1})", MSGUI.GetErrorMessage(), MSGUI.GetErrorCode());
                // Every result other than success is only printed; only success goes on to the
                // quality, the segments and the file.
                if (Result != GBMSGUI.ReturnCodes.Ret_Success)
                    continue;

                MSGUI.GetIAFISQuality(ScannedObjectID, GBMSGUI.QualityAlgorithms.NFIQAlgorithm, out Quality);
                Console.WriteLine("  image {0} x {1} at {2} dpi, IAFIS quality {3}", SizeX, SizeY, Dpi, Quality);
                // IsSlap sits in the loop condition, so an object that is not a slap prints no
                // segment lines at all.
                for (int Index = 0; GBMSGUI.IsSlap(ScannedObjectID) && Index < 4; Index++)
                {
                    bool Available;
                    int Left, Top, Right, Bottom, Reason, SegmSizeX, SegmSizeY, SegmDpi;

                    MSGUI.GetSegmentationResult(Index, GBMSGUI.QualityAlgorithms.NFIQAlgorithm, out Available, out Left, out Top,
                                                out Right, out Bottom, out Reason, out Quality, null, out SegmSizeX, out SegmSizeY, out SegmDpi);
                    if (Available)
                        Console.WriteLine("  segment {0}: box ({1}, {2}) - ({3}, {4}), quality {5}", Index, Left, Top, Right, Bottom, Quality);
                    else
                        Console.WriteLine("  segment {0}: not available", Index);
                }
                using (Bitmap bmpImage = GBMSGUI.RawImageToBitmap(Image, SizeX, SizeY))
                    bmpImage.Save(ScannedObjectID + ".png", ImageFormat.Png);
            }

            MSGUI.StopSession();
            return 0;
        }
    }
}
