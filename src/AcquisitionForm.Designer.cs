namespace MELVENIX
{
    partial class AcquisitionForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.picImage = new System.Windows.Forms.PictureBox();
            this.tblInfo = new System.Windows.Forms.TableLayoutPanel();
            this.lblPersonID = new System.Windows.Forms.Label();
            this.lblPersonIDValue = new System.Windows.Forms.Label();
            this.lblScannedObject = new System.Windows.Forms.Label();
            this.lblScannedObjectValue = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.lblMessageValue = new System.Windows.Forms.Label();
            this.lblIAFISQuality = new System.Windows.Forms.Label();
            this.lblIAFISQualityValue = new System.Windows.Forms.Label();
            this.pnlButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnAccept = new System.Windows.Forms.Button();
            this.btnRepeat = new System.Windows.Forms.Button();
            this.btnSkip = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnBreak = new System.Windows.Forms.Button();
            this.chkAdvancedView = new System.Windows.Forms.CheckBox();
            this.tmrPreview = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).BeginInit();
            this.tblInfo.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // picImage
            // 
            this.picImage.BackColor = System.Drawing.Color.White;
            this.picImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picImage.Name = "picImage";
            this.picImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picImage.TabStop = false;
            // 
            // tblInfo
            // 
            this.tblInfo.AutoSize = true;
            this.tblInfo.ColumnCount = 2;
            this.tblInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblInfo.Controls.Add(this.lblPersonID, 0, 0);
            this.tblInfo.Controls.Add(this.lblPersonIDValue, 1, 0);
            this.tblInfo.Controls.Add(this.lblScannedObject, 0, 1);
            this.tblInfo.Controls.Add(this.lblScannedObjectValue, 1, 1);
            this.tblInfo.Controls.Add(this.lblMessage, 0, 2);
            this.tblInfo.Controls.Add(this.lblMessageValue, 1, 2);
            this.tblInfo.Controls.Add(this.lblIAFISQuality, 0, 3);
            this.tblInfo.Controls.Add(this.lblIAFISQualityValue, 1, 3);
            this.tblInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.tblInfo.Name = "tblInfo";
            this.tblInfo.Padding = new System.Windows.Forms.Padding(6);
            this.tblInfo.RowCount = 4;
            // 
            // lblPersonID
            // 
            this.lblPersonID.AutoSize = true;
            this.lblPersonID.Name = "lblPersonID";
            // 
            // lblPersonIDValue
            // 
            this.lblPersonIDValue.AutoSize = true;
            this.lblPersonIDValue.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
            this.lblPersonIDValue.Name = "lblPersonIDValue";
            // 
            // lblScannedObject
            // 
            this.lblScannedObject.AutoSize = true;
            this.lblScannedObject.Name = "lblScannedObject";
            // 
            // lblScannedObjectValue
            // 
            this.lblScannedObjectValue.AutoSize = true;
            this.lblScannedObjectValue.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
            this.lblScannedObjectValue.Name = "lblScannedObjectValue";
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Name = "lblMessage";
            // 
            // lblMessageValue
            // 
            this.lblMessageValue.AutoSize = true;
            this.lblMessageValue.Name = "lblMessageValue";
            // 
            // lblIAFISQuality
            // 
            this.lblIAFISQuality.AutoSize = true;
            this.lblIAFISQuality.Name = "lblIAFISQuality";
            // 
            // lblIAFISQualityValue
            // 
            this.lblIAFISQualityValue.AutoSize = true;
            this.lblIAFISQualityValue.Name = "lblIAFISQualityValue";
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnStop);
            this.pnlButtons.Controls.Add(this.btnAccept);
            this.pnlButtons.Controls.Add(this.btnRepeat);
            this.pnlButtons.Controls.Add(this.btnSkip);
            this.pnlButtons.Controls.Add(this.btnBack);
            this.pnlButtons.Controls.Add(this.btnBreak);
            this.pnlButtons.Controls.Add(this.chkAdvancedView);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlButtons.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Padding = new System.Windows.Forms.Padding(6);
            this.pnlButtons.Width = 150;
            // 
            // btnStop
            // 
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(130, 40);
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnAccept
            // 
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.Size = new System.Drawing.Size(130, 40);
            this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
            // 
            // btnRepeat
            // 
            this.btnRepeat.Name = "btnRepeat";
            this.btnRepeat.Size = new System.Drawing.Size(130, 40);
            this.btnRepeat.Click += new System.EventHandler(this.btnRepeat_Click);
            // 
            // btnSkip
            // 
            this.btnSkip.Name = "btnSkip";
            this.btnSkip.Size = new System.Drawing.Size(130, 40);
            this.btnSkip.Click += new System.EventHandler(this.btnSkip_Click);
            // 
            // btnBack
            // 
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(130, 40);
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnBreak
            // 
            this.btnBreak.Name = "btnBreak";
            this.btnBreak.Size = new System.Drawing.Size(130, 40);
            this.btnBreak.Click += new System.EventHandler(this.btnBreak_Click);
            // 
            // chkAdvancedView
            // 
            this.chkAdvancedView.AutoSize = true;
            this.chkAdvancedView.Name = "chkAdvancedView";
            this.chkAdvancedView.CheckedChanged += new System.EventHandler(this.chkAdvancedView_CheckedChanged);
            // 
            // tmrPreview
            // 
            this.tmrPreview.Interval = 50;
            this.tmrPreview.Tick += new System.EventHandler(this.tmrPreview_Tick);
            // 
            // AcquisitionForm
            // 
            this.ClientSize = new System.Drawing.Size(1024, 768);
            this.Controls.Add(this.picImage);
            this.Controls.Add(this.pnlButtons);
            this.Controls.Add(this.tblInfo);
            this.Name = "AcquisitionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AcquisitionForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).EndInit();
            this.tblInfo.ResumeLayout(false);
            this.tblInfo.PerformLayout();
            this.pnlButtons.ResumeLayout(false);
            this.pnlButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox picImage;
        private System.Windows.Forms.TableLayoutPanel tblInfo;
        private System.Windows.Forms.Label lblPersonID;
        private System.Windows.Forms.Label lblPersonIDValue;
        private System.Windows.Forms.Label lblScannedObject;
        private System.Windows.Forms.Label lblScannedObjectValue;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Label lblMessageValue;
        private System.Windows.Forms.Label lblIAFISQuality;
        private System.Windows.Forms.Label lblIAFISQualityValue;
        private System.Windows.Forms.FlowLayoutPanel pnlButtons;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnAccept;
        private System.Windows.Forms.Button btnRepeat;
        private System.Windows.Forms.Button btnSkip;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnBreak;
        private System.Windows.Forms.CheckBox chkAdvancedView;
        private System.Windows.Forms.Timer tmrPreview;
    }
}
