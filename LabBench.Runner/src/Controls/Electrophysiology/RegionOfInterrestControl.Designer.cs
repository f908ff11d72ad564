namespace LabBench.Runner.Controls.Electrophysiology
{
    partial class RegionOfInterrestControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.intensityToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
            this.stimulateBtn = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.downBtn = new System.Windows.Forms.ToolStripButton();
            this.upBtn = new System.Windows.Forms.ToolStripButton();
            this.intensityLabel = new System.Windows.Forms.ToolStripLabel();
            this.btnAccept = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel5 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.downThresholdRatio = new System.Windows.Forms.ToolStripButton();
            this.upThresholdRatio = new System.Windows.Forms.ToolStripButton();
            this.thresholdRatioLabel = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.roiToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.roiLabel = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.analysisLabel = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.responseLabel = new System.Windows.Forms.ToolStripLabel();
            this.mainSplitContainer = new System.Windows.Forms.SplitContainer();
            this.signalPicture = new AForge.Controls.PictureBox();
            this.roiPicture = new AForge.Controls.PictureBox();
            this.intensityToolStrip.SuspendLayout();
            this.roiToolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mainSplitContainer)).BeginInit();
            this.mainSplitContainer.Panel1.SuspendLayout();
            this.mainSplitContainer.Panel2.SuspendLayout();
            this.mainSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.signalPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.roiPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // intensityToolStrip
            // 
            this.intensityToolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.intensityToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel4,
            this.stimulateBtn,
            this.toolStripSeparator2,
            this.downBtn,
            this.upBtn,
            this.intensityLabel,
            this.btnAccept,
            this.toolStripSeparator4,
            this.toolStripLabel5,
            this.toolStripButton3,
            this.downThresholdRatio,
            this.upThresholdRatio,
            this.thresholdRatioLabel,
            this.toolStripSeparator5});
            this.intensityToolStrip.Location = new System.Drawing.Point(0, 0);
            this.intensityToolStrip.Name = "intensityToolStrip";
            this.intensityToolStrip.Size = new System.Drawing.Size(1070, 27);
            this.intensityToolStrip.TabIndex = 0;
            this.intensityToolStrip.Text = "toolStrip1";
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Size = new System.Drawing.Size(72, 24);
            this.toolStripLabel4.Text = "Stimulate";
            // 
            // stimulateBtn
            // 
            this.stimulateBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.stimulateBtn.Image = global::LabBench.Runner.Properties.Resources.play_button;
            this.stimulateBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.stimulateBtn.Name = "stimulateBtn";
            this.stimulateBtn.Size = new System.Drawing.Size(29, 24);
            this.stimulateBtn.Text = "toolStripButton1";
            this.stimulateBtn.ToolTipText = "Stimulate";
            this.stimulateBtn.Click += new System.EventHandler(this.StimulateBtn_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // downBtn
            // 
            this.downBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.downBtn.Image = global::LabBench.Runner.Properties.Resources.back_1;
            this.downBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.downBtn.Name = "downBtn";
            this.downBtn.Size = new System.Drawing.Size(29, 24);
            this.downBtn.Text = "toolStripButton1";
            this.downBtn.ToolTipText = "Decrease stimulation intensity";
            this.downBtn.Click += new System.EventHandler(this.DownBtn_Click);
            // 
            // upBtn
            // 
            this.upBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.upBtn.Image = global::LabBench.Runner.Properties.Resources.next_1;
            this.upBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.upBtn.Name = "upBtn";
            this.upBtn.Size = new System.Drawing.Size(29, 24);
            this.upBtn.Text = "toolStripButton2";
            this.upBtn.ToolTipText = "Increase stimulation intensity";
            this.upBtn.Click += new System.EventHandler(this.UpBtn_Click);
            // 
            // intensityLabel
            // 
            this.intensityLabel.Name = "intensityLabel";
            this.intensityLabel.Size = new System.Drawing.Size(40, 24);
            this.intensityLabel.Text = "0mA";
            // 
            // btnAccept
            // 
            this.btnAccept.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnAccept.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAccept.Image = global::LabBench.Runner.Properties.Resources._checked;
            this.btnAccept.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.Size = new System.Drawing.Size(29, 24);
            this.btnAccept.Text = "toolStripButton1";
            this.btnAccept.Click += new System.EventHandler(this.BtnAccept_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            // 
            // toolStripLabel5
            // 
            this.toolStripLabel5.Name = "toolStripLabel5";
            this.toolStripLabel5.Size = new System.Drawing.Size(127, 24);
            this.toolStripLabel5.Text = "Threshold Control";
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton3.Image = global::LabBench.Runner.Properties.Resources.play_button;
            this.toolStripButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(29, 24);
            this.toolStripButton3.Text = "toolStripButton3";
            this.toolStripButton3.ToolTipText = "Update threshold";
            this.toolStripButton3.Click += new System.EventHandler(this.UpdateThreshold_Click);
            // 
            // downThresholdRatio
            // 
            this.downThresholdRatio.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.downThresholdRatio.Image = global::LabBench.Runner.Properties.Resources.back_1;
            this.downThresholdRatio.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.downThresholdRatio.Name = "downThresholdRatio";
            this.downThresholdRatio.Size = new System.Drawing.Size(29, 24);
            this.downThresholdRatio.Text = "toolStripButton1";
            this.downThresholdRatio.ToolTipText = "Decrease threshold ratio";
            this.downThresholdRatio.Click += new System.EventHandler(this.DownThresholdRatio_Click);
            // 
            // upThresholdRatio
            // 
            this.upThresholdRatio.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.upThresholdRatio.Image = global::LabBench.Runner.Properties.Resources.next_1;
            this.upThresholdRatio.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.upThresholdRatio.Name = "upThresholdRatio";
            this.upThresholdRatio.Size = new System.Drawing.Size(29, 24);
            this.upThresholdRatio.Text = "toolStripButton2";
            this.upThresholdRatio.ToolTipText = "Increase threshold ratio";
            this.upThresholdRatio.Click += new System.EventHandler(this.UpThresholdRatio_Click);
            // 
            // thresholdRatioLabel
            // 
            this.thresholdRatioLabel.Name = "thresholdRatioLabel";
            this.thresholdRatioLabel.Size = new System.Drawing.Size(37, 24);
            this.thresholdRatioLabel.Text = "50%";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 27);
            // 
            // roiToolStrip
            // 
            this.roiToolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.roiToolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.roiToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.roiLabel,
            this.toolStripSeparator1,
            this.toolStripLabel2,
            this.analysisLabel,
            this.toolStripSeparator3,
            this.toolStripLabel3,
            this.responseLabel});
            this.roiToolStrip.Location = new System.Drawing.Point(0, 644);
            this.roiToolStrip.Name = "roiToolStrip";
            this.roiToolStrip.Size = new System.Drawing.Size(1070, 25);
            this.roiToolStrip.TabIndex = 1;
            this.roiToolStrip.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(78, 22);
            this.toolStripLabel1.Text = "ROI Setup:";
            // 
            // roiLabel
            // 
            this.roiLabel.Name = "roiLabel";
            this.roiLabel.Size = new System.Drawing.Size(123, 22);
            this.roiLabel.Text = "ROI [Start - Stop]";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(65, 22);
            this.toolStripLabel2.Text = "Analysis:";
            // 
            // analysisLabel
            // 
            this.analysisLabel.Name = "analysisLabel";
            this.analysisLabel.Size = new System.Drawing.Size(37, 22);
            this.analysisLabel.Text = "THR";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(75, 22);
            this.toolStripLabel3.Text = "Response:";
            // 
            // responseLabel
            // 
            this.responseLabel.Name = "responseLabel";
            this.responseLabel.Size = new System.Drawing.Size(34, 22);
            this.responseLabel.Text = "RSP";
            // 
            // mainSplitContainer
            // 
            this.mainSplitContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.mainSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainSplitContainer.Location = new System.Drawing.Point(0, 27);
            this.mainSplitContainer.Name = "mainSplitContainer";
            // 
            // mainSplitContainer.Panel1
            // 
            this.mainSplitContainer.Panel1.Controls.Add(this.signalPicture);
            // 
            // mainSplitContainer.Panel2
            // 
            this.mainSplitContainer.Panel2.Controls.Add(this.roiPicture);
            this.mainSplitContainer.Size = new System.Drawing.Size(1070, 617);
            this.mainSplitContainer.SplitterDistance = 698;
            this.mainSplitContainer.TabIndex = 2;
            // 
            // signalPicture
            // 
            this.signalPicture.Dock = System.Windows.Forms.DockStyle.Fill;
            this.signalPicture.Image = null;
            this.signalPicture.Location = new System.Drawing.Point(0, 0);
            this.signalPicture.Name = "signalPicture";
            this.signalPicture.Size = new System.Drawing.Size(694, 613);
            this.signalPicture.TabIndex = 0;
            this.signalPicture.TabStop = false;
            this.signalPicture.SizeChanged += new System.EventHandler(this.SignalPicture_SizeChanged);
            this.signalPicture.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SignalPicture_MouseClick);
            // 
            // roiPicture
            // 
            this.roiPicture.Dock = System.Windows.Forms.DockStyle.Fill;
            this.roiPicture.Image = null;
            this.roiPicture.Location = new System.Drawing.Point(0, 0);
            this.roiPicture.Name = "roiPicture";
            this.roiPicture.Size = new System.Drawing.Size(364, 613);
            this.roiPicture.TabIndex = 0;
            this.roiPicture.TabStop = false;
            this.roiPicture.SizeChanged += new System.EventHandler(this.RoiPicture_SizeChanged);
            // 
            // RegionOfInterrestControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mainSplitContainer);
            this.Controls.Add(this.roiToolStrip);
            this.Controls.Add(this.intensityToolStrip);
            this.Name = "RegionOfInterrestControl";
            this.Size = new System.Drawing.Size(1070, 669);
            this.intensityToolStrip.ResumeLayout(false);
            this.intensityToolStrip.PerformLayout();
            this.roiToolStrip.ResumeLayout(false);
            this.roiToolStrip.PerformLayout();
            this.mainSplitContainer.Panel1.ResumeLayout(false);
            this.mainSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mainSplitContainer)).EndInit();
            this.mainSplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.signalPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.roiPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ToolStrip intensityToolStrip;
        private System.Windows.Forms.ToolStrip roiToolStrip;
        private System.Windows.Forms.SplitContainer mainSplitContainer;
        private System.Windows.Forms.ToolStripButton downBtn;
        private System.Windows.Forms.ToolStripButton upBtn;
        private System.Windows.Forms.ToolStripLabel intensityLabel;
        private System.Windows.Forms.ToolStripButton stimulateBtn;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private AForge.Controls.PictureBox signalPicture;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripLabel roiLabel;
        private AForge.Controls.PictureBox roiPicture;
        private System.Windows.Forms.ToolStripButton btnAccept;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripLabel analysisLabel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripLabel toolStripLabel3;
        private System.Windows.Forms.ToolStripLabel responseLabel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripLabel toolStripLabel5;
        private System.Windows.Forms.ToolStripButton downThresholdRatio;
        private System.Windows.Forms.ToolStripButton upThresholdRatio;
        private System.Windows.Forms.ToolStripLabel thresholdRatioLabel;
        private System.Windows.Forms.ToolStripButton toolStripButton3;
        private System.Windows.Forms.ToolStripLabel toolStripLabel4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
    }
}
