/*
 * Runs one scanned object's acquisition in a window for the owning GBMSGUI: Acquire starts the
 * scanner, a timer polls preview frames until the capture completes, and the final image is read,
 * graded and shown. How the acquisition ended is reported through ScanResult, which is set by
 * autoaccept, by the Accept, Skip, Back and Break buttons, by closing the window or by a failure.
 * Public fields such as FinalImagePtr and UnavailabilityReason carry the details. Acquiring and
 * FinalImagePtr together decide which buttons are enabled, so SetButtons follows changes to them.
 * AcquireEnd clears the window and disables it until the next Acquire.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using GBMSFE_NET;                                       // GBMSFE wrapper to execute Full Enhanced SDK

namespace MELVENIX
{
    internal partial class AcquisitionForm : Form
    {
        #region Local constants and variables

        // the preview buffer holds the largest image a scanner gives
        private const int MaxPreviewImageSize = 2000 * 2000;

        // finger names in the order of every group of ten scanned objects
        private static readonly string[] FingerNames =
        {
            "Right_Thumb", "Right_Index", "Right_Middle", "Right_Ring", "Right_Little",
            "Left_Thumb", "Left_Index", "Left_Middle", "Left_Ring", "Left_Little"
        };

        // first scanned object ID of each group of ten fingers and the prefix of their names
        private static readonly uint[] FingerGroupStarts = { 1, 11, 35, 45, 55, 65, 75, 85, 95 };
        /// <summary>
        /// Shares its index with FingerGroupStarts: the group starting at 35 uses the prefix
        /// Rolled_Tip_.
        /// </summary>
        private static readonly string[] FingerGroupPrefixes =
        {
            "Flat_", "Rolled_", "Rolled_Tip_", "Rolled_Joint_", "Rolled_Joint_Center_",
            "Rolled_Up_", "Rolled_Down_", "Plain_Joint_Left_Side_", "Plain_Joint_Right_Side_"
        };

        /// <summary>
        /// Names for the IDs that fall in no finger group; they are looked up only after every
        /// group range misses.
        /// </summary>
        private static readonly Dictionary<uint, string> OtherObjectNames = new Dictionary<uint, string>
        {
            { 21, "Flat_Two_Thumbs" }, { 22, "Flat_Left_Four_Fingers" }, { 23, "Flat_Right_Four_Fingers" },
            { 24, "Left_Slap_2" }, { 25, "Right_Slap_2" }, { 107, "Flat_Two_Indexes" },
            { 26, "Left_Upper_Half_Palm" }, { 27, "Right_Upper_Half_Palm" }, { 28, "Left_Lower_Half_Palm" },
            { 29, "Right_Lower_Half_Palm" }, { 30, "Left_Writers_Palm" }, { 31, "Right_Writers_Palm" },
            { 33, "Rolled_Thenar_Left" }, { 34, "Rolled_Thenar_Right" },
            { 105, "Rolled_Hypothenar_Left" }, { 106, "Rolled_Hypothenar_Right" }
        };

        /// <summary>
        /// Owning GUI: the source of localized strings, session and acquisition options, error
        /// state and the callback run after the scanner starts.
        /// </summary>
        private GBMSGUI MSGUI;
        /// <summary>
        /// The library fills this buffer on every preview tick, and it is reused each time, so each
        /// frame's bitmap is built from it straight away.
        /// </summary>
        private byte[] PreviewImage = new byte[MaxPreviewImageSize];

        #endregion

        #region Public properties

        public bool SingleAcquisition;
        /// <summary>
        /// Result of the acquisition, set by EndAcquisition, the failure paths and the buttons;
        /// starts at -1.
        /// </summary>
        public int ScanResult = -1;
        public uint ScannedObjectID;
        /// <summary>
        /// True from a successful scanner start until the capture ends, fails or is closed;
        /// CloseAcquisition stops the scanner only while it is set.
        /// </summary>
        public bool Acquiring;
        /// <summary>
        /// Null unless EndAcquisition has allocated a final image; SetButtons and the advanced-view
        /// toggle treat a non-null value as a captured image.
        /// </summary>
        public byte[] FinalImagePtr;
        public int FinalImageSizeX;
        public int FinalImageSizeY;
        /// <summary>
        /// Acquire resets this to -1, and it is set only when the operator picks a reason while
        /// skipping.
        /// </summary>
        public int UnavailabilityReason = -1;
        public bool CheckResultPassed;
        /// <summary>
        /// Lets FormClosing really close the window; without it, a close request is turned into a
        /// Break.
        /// </summary>
        public bool ForceClose;

        public string PersonID
        {
            set
            {
                lblPersonIDValue.Text = value;
            }
            get
            {
                return lblPersonIDValue.Text;
            }
        }

        #endregion

        #region Constructor

        public AcquisitionForm(GBMSGUI OwnerGUI)
        {
            MSGUI = OwnerGUI;
            InitializeComponent();

            Text = MSGUI.GetLocalizedString("Acquisition");
            lblPersonID.Text = MSGUI.GetLocalizedString("Person_ID");
            lblScannedObject.Text = MSGUI.GetLocalizedString("Scanned_Object");
            lblMessage.Text = MSGUI.GetLocalizedString("Message");
            lblIAFISQuality.Text = MSGUI.GetLocalizedString("IAFIS_Quality");
            lblMessageValue.Text = MSGUI.GetLocalizedString("lblStartMessage");
            // buttons and check box are named after their strings
            foreach (Control Ctrl in pnlButtons.Controls)
                Ctrl.Text = MSGUI.GetLocalizedString(Ctrl.Name);

            chkAdvancedView.Visible = !GBMSGUI.CheckMask(MSGUI.SessionOptions, GBMSGUI.SessionOption.NoAdvancedView);
            // No acquisition is running and no image exists yet, so every button starts disabled.
            SetButtons();
        }

        #endregion

        #region Acquisition methods

        /// <summary>
        /// Resets the per-object outputs and rejects an invalid ID with Ret_Failure and the
        /// invalid-parameter error before the scanner is touched. It then shows the object's name
        /// and starts the capture. A failed start sets ScanResult at once; otherwise ScanResult is
        /// set later by a tick or a button.
        /// </summary>
        public void Acquire()
        {
            UnavailabilityReason = -1;
            CheckResultPassed = false;

            if (!GBMSGUI.IsValidScannedObjectID(ScannedObjectID))
            {
                MSGUI.SetError(MSGUI.GetLocalizedString("Err_MSGUI_Invalid_Parameter"), GBMSGUI.ErrorCodes.GBMSGUI_ERR_Invalid_Parameter);
                ScanResult = GBMSGUI.ReturnCodes.Ret_Failure;
                return;
            }
            lblScannedObjectValue.Text = GetScannedObjectName(ScannedObjectID);
            StartAcquisition();
        }

        /// <summary>
        /// Returns the window to its idle look; the timer is stopped first so that no late tick
        /// shows a preview again.
        /// </summary>
        public void AcquireEnd()
        {
            tmrPreview.Stop();
            ShowImage(null);
            FinalImagePtr = null;
            lblScannedObjectValue.Text = "";
            lblIAFISQualityValue.Text = "";
            lblMessageValue.Text = MSGUI.GetLocalizedString("lblStartMessage");
            SetButtons();
            // the window waits for the next Acquire, which enables it again
            Enabled = false;
        }

        /// <summary>
        /// Reads one library configuration value for the current ScannedObjectID and the given
        /// segment, and returns it as read.
        /// </summary>
        public int GetSegmentUnavailability(int SegmID)
        {
            int Reason;

            GBMSFE_Net.GBMSFE_GetConfigValue(209, ScannedObjectID, SegmID, out Reason);
            return Reason;
        }

        /// <summary>
        /// Start the acquisition on the scanner and the preview timer
        /// </summary>
        private void StartAcquisition()
        {
            // Clearing FinalImagePtr here means Repeat drops the previous capture, so SetButtons
            // no longer offers Accept for it.
            ShowImage(null);
            FinalImagePtr = null;
            lblIAFISQualityValue.Text = "";

            if (GBMSFE_Net.GBMSFE_StartAcquisition(ScannedObjectID) != 0)
            {
                AcquisitionFailed();
                return;
            }
            // When the after-start callback is set, it can refuse the start; the scanner is then
            // stopped again so it is not left acquiring while the call ends in failure.
            if (MSGUI.AfterStartCallbackRef != null && !MSGUI.AfterStartCallbackRef(MSGUI.AfterStartCallbackParam))
            {
                GBMSFE_Net.GBMSFE_StopAcquisition();
                MSGUI.SetError(MSGUI.GetLocalizedString("Msg_AfterStartCallback_Failed"), GBMSGUI.ErrorCodes.GBMSGUI_ERR_AfterStartCallback_Failed);
                ScanResult = GBMSGUI.ReturnCodes.Ret_Failure;
                return;
            }

            Acquiring = true;
            SetButtons();
            if (GBMSGUI.CheckMask(MSGUI.AcquisitionOptions, GBMSGUI.AcquisitionOption.Autocapture))
                lblMessageValue.Text = MSGUI.GetLocalizedString("Msg_Autocapture");
            else
                lblMessageValue.Text = MSGUI.GetLocalizedString("Msg_No_Autocapture");
            // From here on, tmrPreview_Tick polls the scanner every 50 ms until the scanner
            // reports the capture as completed.
            tmrPreview.Start();
        }

        /// <summary>
        /// Read and show the captured image, then accept it or wait for the operator
        /// </summary>
        private void EndAcquisition()
        {
            int SizeX, SizeY, Dpi, QualityAlgorithm, Quality, CheckPassed, DataType;

            tmrPreview.Stop();
            // This first call passes no buffer and only reports the size; the second call fills a
            // buffer of SizeX * SizeY bytes, so 1600 x 1500 gives 2,400,000.
            if (GBMSFE_Net.GBMSFE_GetFinalImage(0, null, out SizeX, out SizeY, out Dpi) != 0)
            {
                AcquisitionFailed();
                return;
            }
            FinalImagePtr = new byte[SizeX * SizeY];
            FinalImageSizeX = SizeX;
            FinalImageSizeY = SizeY;

            // the quality is the one of the algorithm chosen with SetQualityAlgorithm
            GBMSFE_Net.GBMSFE_GetConfigValue(31, 0, 0, out QualityAlgorithm);
            // A failure in any of the image read, the check result or the quality ends the
            // acquisition as failed before anything is shown.
            if (GBMSFE_Net.GBMSFE_GetFinalImage(0, FinalImagePtr, out SizeX, out SizeY, out Dpi) != 0 ||
                GBMSFE_Net.GBMSFE_GetOutputValue(19, 0, out CheckPassed, out DataType) != 0 ||
                MSGUI.GetIAFISQuality(ScannedObjectID, QualityAlgorithm, out Quality) != GBMSGUI.ReturnCodes.Ret_Success)
            {
                AcquisitionFailed();
                return;
            }
            // Any nonzero output counts as passed.
            CheckResultPassed = CheckPassed != 0;
            lblIAFISQualityValue.Text = Quality.ToString();
            ShowFinalImage();

            Acquiring = false;
            SetButtons();
            // With autoaccept the result is set at once. Without it, the image waits for Accept,
            // Repeat, Skip, Back or Break, which SetButtons has just enabled.
            if (GBMSGUI.CheckMask(MSGUI.AcquisitionOptions, GBMSGUI.AcquisitionOption.Autoaccept))
                ScanResult = GBMSGUI.ReturnCodes.Ret_Success;
            else
                lblMessageValue.Text = MSGUI.GetLocalizedString("Msg_No_Autoaccept");
        }

        /// <summary>
        /// End the acquisition with the current library error
        /// </summary>
        private void AcquisitionFailed()
        {
            // Stopping the timer first keeps a later tick from polling an acquisition that has
            // already failed.
            tmrPreview.Stop();
            MSGUI.SetGBMSFEError();
            Acquiring = false;
            SetButtons();
            ScanResult = GBMSGUI.ReturnCodes.Ret_Failure;
        }

        /// <summary>
        /// Stop an acquisition still running and end Acquire with the given result
        /// </summary>
        private void CloseAcquisition(int Result)
        {
            // When no capture is running, only the result is set.
            if (Acquiring)
            {
                tmrPreview.Stop();
                GBMSFE_Net.GBMSFE_StopAcquisition();
                Acquiring = false;
            }
            ScanResult = Result;
        }

        #endregion

        #region Display methods

        /// <summary>
        /// Enable the buttons that fit the state: acquiring, waiting with a final image, or idle
        /// </summary>
        private void SetButtons()
        {
            // Three states: while acquiring, Stop, Skip, Back and Break are enabled; with a
            // captured image waiting, all but Stop are enabled; when idle, all are disabled.
            bool Captured = !Acquiring && FinalImagePtr != null;

            btnStop.Enabled = Acquiring;
            btnAccept.Enabled = Captured;
            btnRepeat.Enabled = Captured;
            btnSkip.Enabled = Acquiring || Captured;
            btnBack.Enabled = Acquiring || Captured;
            btnBreak.Enabled = Acquiring || Captured;
        }

        private void ShowImage(Bitmap bmpImage)
        {
            // The new image is assigned before the old one is disposed, so the PictureBox never
            // paints a disposed image; passing null just clears it.
            Image OldImage = picImage.Image;
            picImage.Image = bmpImage;
            if (OldImage != null)
                OldImage.Dispose();
        }

        /// <summary>
        /// Show the final image; in advanced view with each present segment's box and quality
        /// </summary>
        private void ShowFinalImage()
        {
            Bitmap bmpImage = GBMSGUI.RawImageToBitmap(FinalImagePtr, FinalImageSizeX, FinalImageSizeY);

            if (chkAdvancedView.Checked)
            {
                // an indexed bitmap can't be drawn on: draw on a full colour copy
                Bitmap bmpAdvanced = new Bitmap(bmpImage);
                bmpImage.Dispose();
                using (Graphics Gfx = Graphics.FromImage(bmpAdvanced))
                {
                    for (int Index = 0; Index < 4; Index++)
                    {
                        bool Available;
                        int Left, Top, Right, Bottom, Reason, Quality, SizeX, SizeY, Dpi;

                        // Failed and absent segments are skipped, so only present fingers get a
                        // red box with their quality at the top-left corner. The box spans Right -
                        // Left by Bottom - Top pixels, so 100 to 300 gives a width of 200.
                        if (MSGUI.GetSegmentationResult(Index, 0, out Available, out Left, out Top, out Right, out Bottom, out Reason,
                                                        out Quality, null, out SizeX, out SizeY, out Dpi) != GBMSGUI.ReturnCodes.Ret_Success ||
                            !Available)
                            continue;
                        Gfx.DrawRectangle(Pens.Red, Left, Top, Right - Left, Bottom - Top);
                        Gfx.DrawString(Quality.ToString(), Font, Brushes.Red, Left, Top);
                    }
                }
                bmpImage = bmpAdvanced;
            }
            ShowImage(bmpImage);
        }

        private string GetScannedObjectName(uint ID)
        {
            // Each group covers ten IDs from its start, and the offset from the start indexes
            // FingerNames: ID 14 falls in the group at 11 with offset 3, giving Rolled_Right_Ring.
            // ID 21 falls in no group and is found in OtherObjectNames.
            for (int Group = 0; Group < FingerGroupStarts.Length; Group++)
            {
                if (ID >= FingerGroupStarts[Group] && ID < FingerGroupStarts[Group] + 10)
                    return MSGUI.GetLocalizedString(FingerGroupPrefixes[Group] + FingerNames[ID - FingerGroupStarts[Group]]);
            }
            // An ID found in neither table makes the dictionary indexer throw
            // KeyNotFoundException.
            return MSGUI.GetLocalizedString(OtherObjectNames[ID]);
        }

        /// <summary>
        /// Ask the reason why the object is skipped; false when the operator cancels
        /// </summary>
        private bool AskUnavailabilityReason(out int Reason)
        {
            // Builds a small modal dialog in code; the using disposes the form and, with it, the
            // controls added to it.
            using (Form frmReason = new Form())
            {
                ListBox lstReason = new ListBox();
                Button btnOk = new Button();
                Button btnCancel = new Button();

                lstReason.Name = "lstUnavailabilityReason";
                lstReason.Bounds = new Rectangle(10, 10, 280, 80);
                lstReason.DisplayMember = "ObjectName";
                lstReason.Items.Add(new GBMSGUI.UnavailabilityReasonListItem(MSGUI.GetLocalizedString("Amputated"), GBMSGUI.UnavailabilityReason.Amputated));
                lstReason.Items.Add(new GBMSGUI.UnavailabilityReasonListItem(MSGUI.GetLocalizedString("Bandaged"), GBMSGUI.UnavailabilityReason.Unprintable));
                // Preselecting the first entry gives SelectedItem a value to cast below, whichever
                // button closes the dialog.
                lstReason.SelectedIndex = 0;
                btnOk.Name = "btnOk";
                btnOk.Text = MSGUI.GetLocalizedString("btnOk");
                btnOk.Bounds = new Rectangle(110, 100, 85, 30);
                btnOk.DialogResult = DialogResult.OK;
                btnCancel.Name = "btnCancel";
                btnCancel.Text = MSGUI.GetLocalizedString("btnCancel");
                btnCancel.Bounds = new Rectangle(205, 100, 85, 30);
                btnCancel.DialogResult = DialogResult.Cancel;

                frmReason.Name = "frmUnavailabilityReason";
                frmReason.Text = MSGUI.GetLocalizedString("Specify_Unavailability_Reason");
                frmReason.ClientSize = new Size(300, 140);
                frmReason.FormBorderStyle = FormBorderStyle.FixedDialog;
                frmReason.StartPosition = FormStartPosition.CenterParent;
                frmReason.MinimizeBox = false;
                frmReason.MaximizeBox = false;
                frmReason.AcceptButton = btnOk;
                frmReason.CancelButton = btnCancel;
                frmReason.Controls.AddRange(new Control[] { lstReason, btnOk, btnCancel });

                bool Chosen = frmReason.ShowDialog(this) == DialogResult.OK;
                // Reason is filled even on Cancel, because out parameters must be assigned;
                // btnSkip_Click uses it only when Chosen is true.
                Reason = ((GBMSGUI.UnavailabilityReasonListItem)lstReason.SelectedItem).Reason;
                return Chosen;
            }
        }

        #endregion

        #region Event handlers

        private void tmrPreview_Tick(object sender, EventArgs e)
        {
            int SizeX, SizeY;
            bool Completed;

            // Any library error on a tick ends the acquisition as failed and stops the polling.
            if (GBMSFE_Net.GBMSFE_GetPreviewImage(PreviewImage, out SizeX, out SizeY, out Completed) != 0)
            {
                AcquisitionFailed();
                return;
            }
            // Each frame becomes a new bitmap, and ShowImage disposes the previous one, so frames
            // do not pile up.
            ShowImage(GBMSGUI.RawImageToBitmap(PreviewImage, SizeX, SizeY));
            if (Completed)
                EndAcquisition();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // A manual stop takes the same path as a completed capture: the final image is read
            // and graded, and with autoaccept it is accepted at once.
            tmrPreview.Stop();
            if (GBMSFE_Net.GBMSFE_StopAcquisition() != 0)
            {
                AcquisitionFailed();
                return;
            }
            EndAcquisition();
        }

        private void btnAccept_Click(object sender, EventArgs e)
        {
            ScanResult = GBMSGUI.ReturnCodes.Ret_Success;
        }

        private void btnRepeat_Click(object sender, EventArgs e)
        {
            // Repeat restarts the capture on the same ScannedObjectID and drops the image that was
            // shown.
            StartAcquisition();
        }

        private void btnSkip_Click(object sender, EventArgs e)
        {
            // The reason is asked only when the session was started with AskUnavailabilityReason;
            // otherwise Skip leaves UnavailabilityReason at -1.
            if (GBMSGUI.CheckMask(MSGUI.SessionOptions, GBMSGUI.SessionOption.AskUnavailabilityReason))
            {
                int Reason;

                // on Cancel the acquisition goes on
                if (!AskUnavailabilityReason(out Reason))
                    return;
                UnavailabilityReason = Reason;
            }
            CloseAcquisition(GBMSGUI.ReturnCodes.Ret_SkipImage);
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            CloseAcquisition(GBMSGUI.ReturnCodes.Ret_GoBack);
        }

        private void btnBreak_Click(object sender, EventArgs e)
        {
            CloseAcquisition(GBMSGUI.ReturnCodes.Ret_BreakSequence);
        }

        private void chkAdvancedView_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling redraws only an image that is already captured; previews are always drawn
            // plain.
            if (FinalImagePtr != null)
                ShowFinalImage();
        }

        private void AcquisitionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // only StopSession closes the window: the operator's close counts as Break
            if (ForceClose)
                return;
            // Cancelling keeps the window open for reuse, while the result reports a Break and
            // stops any capture that is running.
            e.Cancel = true;
            CloseAcquisition(GBMSGUI.ReturnCodes.Ret_BreakSequence);
        }

        #endregion
    }
}
