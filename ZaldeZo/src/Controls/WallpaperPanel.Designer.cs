namespace ZaldeZo.Controls
{
    public partial class WallpaperPanel : System.Windows.Forms.UserControl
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
        private ElsalorGroupBox groupCollageOptions;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupPhotoSource = new ZaldeZo.Controls.ElsalorGroupBox();
            this.groupCollageOptions = new ZaldeZo.Controls.ElsalorGroupBox();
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
            // groupCollageOptions
            // 
            this.groupCollageOptions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupCollageOptions.Location = new System.Drawing.Point(376, 15);
            this.groupCollageOptions.Margin = new System.Windows.Forms.Padding(15);
            this.groupCollageOptions.Name = "groupCollageOptions";
            this.groupCollageOptions.ShowCheckBox = false;
            this.groupCollageOptions.Size = new System.Drawing.Size(393, 321);
            this.groupCollageOptions.TabIndex = 1;
            this.groupCollageOptions.Text = "&Collage Options";
            // 
            // WallpaperPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.groupPhotoSource);
            this.Controls.Add(this.groupCollageOptions);
            this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "WallpaperPanel";
            this.Size = new System.Drawing.Size(784, 351);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
