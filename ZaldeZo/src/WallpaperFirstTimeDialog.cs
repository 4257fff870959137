using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZaldeZo.Properties;

namespace ZaldeZo
{
    /// <summary>
    /// The dialog that shows up the first time a user uses Elsalor
    /// </summary>
    public class WallpaperFirstTimeDialog : Form
    {
        /// <summary>
        /// The event that gets called when user requests to switch wallpaper.
        /// </summary>
        public event EventHandler SwitchRequested;

        /// <summary>
        /// Whether tasks have to be done the first time this control is clicked
        /// </summary>
        private bool HasHappenedFirstTime = false;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private Label titleLabel;
        private Label descriptionLabel;
        private Label instructionLabel;
        private Label turnOnWallpaperLabel;
        private LinkLabel nextStyleLink;
        private LinkLabel turnOffLink;
        private LinkLabel settingsLink;
        private Label processingLabel;

        /// <summary>
        /// Called when switch is requested
        /// </summary>
        protected void OnSwitchRequested(object sender, EventArgs e)
        {
            // The handler is null when nobody has subscribed.
            if (this.SwitchRequested != null)
            {
                this.SwitchRequested(sender, e);
            }
        }

        /// <summary>
        /// Create the form.
        /// </summary>
        public WallpaperFirstTimeDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Called when [settings link clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void OnSettingsLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ElsalorUtilities.ShowConfigDialog(this);
        }

        /// <summary>
        /// Called when [click should turn on wallpaper].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnClickShouldTurnOnWallpaper(object sender, EventArgs e)
        {
            // Setting DialogResult first lets OnFormClosing record the accept usage data instead
            // of the plain close event.
            this.DialogResult = DialogResult.Yes;
            this.Close();
        }

        /// <summary>
        /// Called when the user chooses to keep the original wallpaper.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void OnTurnOffLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            UsageStatisticsManager.AddUsageInformation(8, 0, 3);

            // Stop refreshing and restore the original wallpaper
            Configuration.Instance.EnableWallpaperRefresh = false;
            // The original wallpaper is only restored when its file still exists; otherwise
            // refresh is turned off and the current wallpaper stays.
            if (File.Exists(Configuration.Instance.OriginalWallpaperPath))
            {
                ElsalorUtilities.SetWallpaper(
                    Configuration.Instance.OriginalWallpaperPath,
                    Configuration.Instance.OriginalWallpaperStyle,
                    Configuration.Instance.OriginalWallpaperTile);
            }

            // Hiding first keeps the dialog from showing behind the message box, which still uses
            // this form as owner.
            this.Hide();
            MessageBox.Show(
                this,
                Strings.WallpaperFirstTimeDialog_TurnOnElsalorMessage,
                Strings.WallpaperFirstTimeDialog_TurnOnElsalorCaption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk,
                MessageBoxDefaultButton.Button1,
                Configuration.Instance.RtlMessageBoxOptions);
            // Setting No before Close stops OnFormClosing from logging this as a user close.
            this.DialogResult = DialogResult.No;
            this.Close();
        }

        /// <summary>
        /// Attaches the form to a wallpaper generator's progress event.
        /// </summary>
        /// <param name="generator">The generator.</param>
        public void AttachToWallpaperProgressEvent(WallpaperGenerator generator)
        {
            generator.Progress += this.OnWallpaperGeneratorProgress;
        }

        /// <summary>
        /// Called when [wallpaper generator progress].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MultiThreadedObject.ProgressEventArgs"/> instance containing the event data.</param>
        private void OnWallpaperGeneratorProgress(object sender, MultiThreadedObject.ProgressEventArgs e)
        {
            // The progress event may be raised from a generator thread, so the handler marshals
            // itself onto the UI thread before touching controls.
            if (this.InvokeRequired)
            {
                // BeginInvoke does not wait, so the generator thread is not blocked by the UI.
                BeginInvoke(new EventHandler<MultiThreadedObject.ProgressEventArgs>(this.OnWallpaperGeneratorProgress), new object[] { sender, e });
            }
            else
            {
                // Progress runs from 0 to 1; 1 or more means done, which hides the label and lets
                // another style be asked for.
                if (e.Progress >= 1)
                {
                    this.processingLabel.Visible = false;
                    this.nextStyleLink.Enabled = true;
                    this.Cursor = Cursors.Default;
                }
                else
                {
                    // Progress is shown as a whole percent; 0.456 displays as 45.
                    this.processingLabel.Text = string.Format(Strings.WallpaperFirstTimeDialog_PreparingFormat, (int)(e.Progress * 100));
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the nextStyleLink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void OnNextStyleClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The usage event is recorded only on the first click per dialog instance.
            if (!HasHappenedFirstTime)
            {
                // Add usage data
                HasHappenedFirstTime = true;
                UsageStatisticsManager.AddUsageInformation(8, 0, 2);
            }

            this.processingLabel.Text = string.Format(Strings.WallpaperFirstTimeDialog_PreparingFormat, Strings.WallpaperFirstTimeDialog_Preparing);
            this.processingLabel.Visible = true;
            // The link stays disabled until progress reaches 1, so only one switch runs at a time.
            this.nextStyleLink.Enabled = false;
            this.Cursor = Cursors.AppStarting;

            // Change the style to next
            Configuration.Instance.StillMosaicStyle = StillMosaicStylersManager.GetNextStyler(Configuration.Instance.StillMosaicStyle);

            // Fire switch wallpaper event
            this.OnSwitchRequested(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when [form closing].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FormClosingEventArgs"/> instance containing the event data.</param>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close with no result set, such as the title bar close button, logs its own
            // event and skips the accept data.
            if (e.CloseReason == CloseReason.UserClosing && this.DialogResult == DialogResult.None)
            {
                // Another initial info event, user is closing dialog
                UsageStatisticsManager.AddUsageInformation(8, 0, 4);
                return;
            }
            // Accepting records both the accept and the style that was in use when the dialog
            // closed.
            if (this.DialogResult == DialogResult.Yes)
            {
                // Add usage data
                UsageStatisticsManager.AddUsageInformation(8, 0, 1);
                StillMosaicStylers style = Configuration.Instance.StillMosaicStyle;
                UsageStatisticsManager.AddUsageInformation(
                    8,
                    1,
                    1,
                    new UsageParameter[] {
                        new UsageParameter(
                            UsageStatisticsManager.StyleIdentifierParameter,
                            ((int)style).ToString())
                    });
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WallpaperFirstTimeDialog));
            this.titleLabel = new Label();
            this.descriptionLabel = new Label();
            this.instructionLabel = new Label();
            this.turnOnWallpaperLabel = new Label();
            this.nextStyleLink = new LinkLabel();
            this.turnOffLink = new LinkLabel();
            this.settingsLink = new LinkLabel();
            this.processingLabel = new Label();
            this.SuspendLayout();
            //
            // titleLabel
            //
            resources.ApplyResources(this.titleLabel, "titleLabel");
            this.titleLabel.BackColor = Color.Transparent;
            this.titleLabel.ForeColor = Color.FromArgb(64, 64, 64);
            this.titleLabel.Name = "titleLabel";
            //
            // descriptionLabel
            //
            resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
            this.descriptionLabel.BackColor = Color.Transparent;
            this.descriptionLabel.ForeColor = Color.FromArgb(32, 32, 32);
            this.descriptionLabel.Name = "descriptionLabel";
            //
            // instructionLabel
            //
            resources.ApplyResources(this.instructionLabel, "instructionLabel");
            this.instructionLabel.BackColor = Color.Transparent;
            this.instructionLabel.ForeColor = Color.FromArgb(32, 32, 32);
            this.instructionLabel.Name = "instructionLabel";
            //
            // turnOnWallpaperLabel
            //
            this.turnOnWallpaperLabel.BackColor = Color.Transparent;
            this.turnOnWallpaperLabel.Cursor = Cursors.Hand;
            resources.ApplyResources(this.turnOnWallpaperLabel, "turnOnWallpaperLabel");
            this.turnOnWallpaperLabel.ForeColor = Color.White;
            this.turnOnWallpaperLabel.Name = "turnOnWallpaperLabel";
            this.turnOnWallpaperLabel.Click += new EventHandler(this.OnClickShouldTurnOnWallpaper);
            //
            // nextStyleLink
            //
            resources.ApplyResources(this.nextStyleLink, "nextStyleLink");
            this.nextStyleLink.BackColor = Color.Transparent;
            this.nextStyleLink.LinkColor = Color.FromArgb(0, 136, 204);
            this.nextStyleLink.Name = "nextStyleLink";
            this.nextStyleLink.TabStop = true;
            this.nextStyleLink.VisitedLinkColor = Color.FromArgb(0, 136, 204);
            this.nextStyleLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnNextStyleClicked);
            //
            // turnOffLink
            //
            resources.ApplyResources(this.turnOffLink, "turnOffLink");
            this.turnOffLink.BackColor = Color.Transparent;
            this.turnOffLink.LinkColor = Color.FromArgb(0, 136, 204);
            this.turnOffLink.Name = "turnOffLink";
            this.turnOffLink.TabStop = true;
            this.turnOffLink.VisitedLinkColor = Color.FromArgb(0, 136, 204);
            this.turnOffLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnTurnOffLinkClicked);
            //
            // settingsLink
            //
            resources.ApplyResources(this.settingsLink, "settingsLink");
            this.settingsLink.BackColor = Color.Transparent;
            this.settingsLink.LinkColor = Color.FromArgb(0, 136, 204);
            this.settingsLink.Name = "settingsLink";
            this.settingsLink.TabStop = true;
            this.settingsLink.VisitedLinkColor = Color.FromArgb(0, 136, 204);
            this.settingsLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnSettingsLinkClicked);
            //
            // processingLabel
            //
            resources.ApplyResources(this.processingLabel, "processingLabel");
            this.processingLabel.BackColor = Color.Transparent;
            this.processingLabel.ForeColor = Color.FromArgb(0, 136, 204);
            this.processingLabel.Name = "processingLabel";
            //
            // WallpaperFirstTimeDialog
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.nextStyleLink);
            this.Controls.Add(this.processingLabel);
            this.Controls.Add(this.turnOffLink);
            this.Controls.Add(this.settingsLink);
            this.Controls.Add(this.turnOnWallpaperLabel);
            this.Controls.Add(this.instructionLabel);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.titleLabel);
            this.Cursor = Cursors.Default;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WallpaperFirstTimeDialog";
            this.ShowInTaskbar = false;
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
