namespace ZaldeZo.Controls
{
    public partial class ScreensaverPanel : System.Windows.Forms.UserControl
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

        #region Component Designer generated code

        private ElsalorGroupBox groupPhotoSource;
        private ElsalorGroupBox groupDuration;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupPhotoSource = new ZaldeZo.Controls.ElsalorGroupBox();
            this.groupDuration = new ZaldeZo.Controls.ElsalorGroupBox();
            this.SuspendLayout();
            // 
            // groupPhotoSource
            // 
            this.groupPhotoSource.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupPhotoSource.Location = new System.Drawing.Point(15, 15);
            this.groupPhotoSource.Margin = new System.Windows.Forms.Padding(15);
            this.groupPhotoSource.Name = "groupPhotoSource";
            this.groupPhotoSource.ShowCheckBox = false;
            this.groupPhotoSource.Size = new System.Drawing.Size(348, 321);
            this.groupPhotoSource.TabIndex = 0;
            this.groupPhotoSource.Text = "Photo&Source";
            // 
            // groupDuration
            // 
            this.groupDuration.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupDuration.Location = new System.Drawing.Point(376, 15);
            this.groupDuration.Margin = new System.Windows.Forms.Padding(15);
            this.groupDuration.Name = "groupDuration";
            this.groupDuration.ShowCheckBox = false;
            this.groupDuration.Size = new System.Drawing.Size(393, 321);
            this.groupDuration.TabIndex = 1;
            this.groupDuration.Text = "&Duration";
            // 
            // ScreensaverPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.groupPhotoSource);
            this.Controls.Add(this.groupDuration);
            this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ScreensaverPanel";
            this.Size = new System.Drawing.Size(784, 351);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
