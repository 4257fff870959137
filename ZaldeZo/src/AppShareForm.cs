/*
 * Shows a fixed, non-resizable dialog, kept out of the taskbar, with a label and two clickable
 * images. Clicking an image calls SharingManager.Share with Twitter or Facebook and the
 * SharingForm source. Text and layout come from the form's resources; the images come from
 * ImageResources.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace ZaldeZo
{
    public class AppShareForm : Form
    {
        private IContainer components;
        private Label label1;
        private PictureBox twitterShare;
        private PictureBox facebookShare;

        /// <summary>
        /// Creates the dialog.
        /// </summary>
        public AppShareForm()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AppShareForm));
            this.label1 = new System.Windows.Forms.Label();
            this.twitterShare = new System.Windows.Forms.PictureBox();
            this.facebookShare = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.twitterShare)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.facebookShare)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // twitterShare
            // 
            this.twitterShare.Cursor = System.Windows.Forms.Cursors.Hand;
            this.twitterShare.Image = global::ImageResources.GetTwitterShareImage();
            resources.ApplyResources(this.twitterShare, "twitterShare");
            this.twitterShare.Name = "twitterShare";
            this.twitterShare.TabStop = false;
            this.twitterShare.Click += delegate(object sender, EventArgs e)
            {
                SharingManager.Share(SocialNetworks.Twitter, SharingManager.Sources.SharingForm);
            };
            // 
            // facebookShare
            // 
            this.facebookShare.Cursor = System.Windows.Forms.Cursors.Hand;
            this.facebookShare.Image = global::ImageResources.GetFacebookShareImage();
            resources.ApplyResources(this.facebookShare, "facebookShare");
            this.facebookShare.Name = "facebookShare";
            this.facebookShare.TabStop = false;
            this.facebookShare.Click += new System.EventHandler(this.OnFacebookShareClick);
            // 
            // AppShareForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::ImageResources.GetShareFormBackground();
            this.Controls.Add(this.twitterShare);
            this.Controls.Add(this.facebookShare);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AppShareForm";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.twitterShare)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.facebookShare)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Hooked to the Facebook image's Click in InitializeComponent. The Twitter image does the
        /// same through an inline handler.
        /// </summary>
        private void OnFacebookShareClick(object sender, EventArgs e)
        {
            SharingManager.Share(SocialNetworks.Facebook, SharingManager.Sources.SharingForm);
        }
    }
}
