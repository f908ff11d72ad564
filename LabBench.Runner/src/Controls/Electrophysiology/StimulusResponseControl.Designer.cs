namespace LabBench.Runner.Controls.Electrophysiology
{
    partial class StimulusResponseControl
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
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.signalPicture = new System.Windows.Forms.PictureBox();
            this.srPicture = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.signalPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.srPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(1116, 25);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip1";
            // 
            // splitContainer
            // 
            this.splitContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 25);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.signalPicture);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.srPicture);
            this.splitContainer.Size = new System.Drawing.Size(1116, 715);
            this.splitContainer.SplitterDistance = 753;
            this.splitContainer.TabIndex = 1;
            // 
            // signalPicture
            // 
            this.signalPicture.Dock = System.Windows.Forms.DockStyle.Fill;
            this.signalPicture.Location = new System.Drawing.Point(0, 0);
            this.signalPicture.Name = "signalPicture";
            this.signalPicture.Size = new System.Drawing.Size(749, 711);
            this.signalPicture.TabIndex = 0;
            this.signalPicture.TabStop = false;
            this.signalPicture.SizeChanged += new System.EventHandler(this.SignalPicture_SizeChanged);
            // 
            // srPicture
            // 
            this.srPicture.Dock = System.Windows.Forms.DockStyle.Fill;
            this.srPicture.Location = new System.Drawing.Point(0, 0);
            this.srPicture.Name = "srPicture";
            this.srPicture.Size = new System.Drawing.Size(355, 711);
            this.srPicture.TabIndex = 0;
            this.srPicture.TabStop = false;
            this.srPicture.SizeChanged += new System.EventHandler(this.SrPicture_SizeChanged);
            // 
            // StimulusResponseControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.toolStrip);
            this.Name = "StimulusResponseControl";
            this.Size = new System.Drawing.Size(1116, 740);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.signalPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.srPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.PictureBox signalPicture;
        private System.Windows.Forms.PictureBox srPicture;
    }
}
