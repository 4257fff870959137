/*
 * Runs an update check as soon as the about form is built and reports each stage in a status
 * label. The constructor subscribes to the shared updater's events, and the BeforeUpdate handler
 * attaches to the per-update downloader's events. Each handler that touches controls re-posts
 * itself to the UI thread before changing the label. Every end state resets the busy cursor
 * through UpdateDone. Closing the form detaches the same six updater handlers and aborts the
 * updater. The two links open addresses taken from string resources through the shell.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

using ZaldeZo.Properties;

namespace ZaldeZo.Dialogs {
	/// <summary>
	/// The dialog that appears when you click about in the context menu.
	/// </summary>
	public class AboutDialog : Form {
		private System.ComponentModel.IContainer components;
		private LinkLabel linkLabelWebsite;
		private Label labelUpdateStatus;
		private LinkLabel linkLabelElneVik;
		/// <summary>
		/// A single shared instance, so handlers added here keep this form reachable from it until
		/// they are removed in AboutDialog_FormClosed.
		/// </summary>
		ElsalorSoftwareUpdater updater = ElsalorSoftwareUpdater.Instance;

		/// <summary>
		/// Creates a new instance of AboutDialog.
		/// </summary>
		public AboutDialog() {
			InitializeComponent();
			
			// Handlers are attached before BeginCheckForUpdates below, so no result of the check
			// can arrive unobserved.
			updater.UpdateDetailsFound += updater_UpdateDetailsFound;
			updater.BeforeUpdate += updater_BeforeUpdate;
			updater.UpdateInstallationFailed += updater_UpdateInstallationFailed;
			updater.UpdateInstallationStarted += updater_UpdateInstallationStarted;
			updater.UpdateInstallationFinished += updater_UpdateInstallationFinished;
			updater.BeforeInstallation += updater_BeforeInstallation;

			// AppStarting shows the form as busy but still usable; UpdateDone restores the default
			// cursor.
			this.Cursor = Cursors.AppStarting; // Start of checking for updates
			labelUpdateStatus.Text = Strings.AboutDialog_CheckingForUpdates;

			updater.BeginCheckForUpdates(true);
		}
		/// <summary>
		/// Disposes of resources used by this instance of AboutDialog.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Owned components are released only on explicit disposal, not from a finalizer.
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Setup Form
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutDialog));
			this.linkLabelWebsite = new System.Windows.Forms.LinkLabel();
			this.labelUpdateStatus = new System.Windows.Forms.Label();
			this.linkLabelElneVik = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			resources.ApplyResources(this.linkLabelWebsite, "linkLabelWebsite");
			this.linkLabelWebsite.BackColor = System.Drawing.Color.Transparent;
			this.linkLabelWebsite.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(136)))), ((int)(((byte)(204)))));
			this.linkLabelWebsite.Name = "linkLabelWebsite";
			this.linkLabelWebsite.TabStop = true;
			this.linkLabelWebsite.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(136)))), ((int)(((byte)(204)))));
			this.linkLabelWebsite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(delegate(object sender, LinkLabelLinkClickedEventArgs e)
			{
                ShellExecute(Strings.AboutDialog_ElsalorWebsite);
			});
			// 
			// labelUpdateStatus
			// 
			this.labelUpdateStatus.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.labelUpdateStatus, "labelUpdateStatus");
			this.labelUpdateStatus.ForeColor = System.Drawing.Color.DimGray;
			this.labelUpdateStatus.Name = "labelUpdateStatus";
			// 
			// linkLabelElneVik
			// 
			resources.ApplyResources(this.linkLabelElneVik, "linkLabelElneVik");
			this.linkLabelElneVik.BackColor = System.Drawing.Color.Transparent;
			this.linkLabelElneVik.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(136)))), ((int)(((byte)(204)))));
			this.linkLabelElneVik.Name = "linkLabelElneVik";
			this.linkLabelElneVik.TabStop = true;
			this.linkLabelElneVik.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(136)))), ((int)(((byte)(204)))));
			this.linkLabelElneVik.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabelElneVik_LinkClicked);
			// 
			// AboutDialog
			// 
			this.AutoScaleMode = AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.White;
			this.BackgroundImage = ImageResources.GetAboutDialogBackground();
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.linkLabelElneVik);
			this.Controls.Add(this.labelUpdateStatus);
			this.Controls.Add(this.linkLabelWebsite);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDialog";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(AboutDialog_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Fetching Updates

		/// <summary>
		/// The downloader belongs to a single update, so its events can only be hooked here, once
		/// the updater hands it over.
		/// </summary>
		private void updater_BeforeUpdate(object sender, BeforeUpdateEventArgs e) {
			e.UpdateDownloader.DownloadStarted += downloader_DownloadStarted;
			e.UpdateDownloader.DownloadProgress += downloader_DownloadProgress;
			e.UpdateDownloader.DownloadFailed += downloader_DownloadFailed;
		}
	
		private void downloader_DownloadFailed(object sender, TransferFailedEventArgs e) {
			// When raised off the UI thread, the same method is queued with the same arguments on
			// the form's thread, and that second call takes the else branch.
			if (this.InvokeRequired)
				this.BeginInvoke(new EventHandler<TransferFailedEventArgs>(downloader_DownloadFailed), new object[] {
                    sender,e
				});
			else {
				labelUpdateStatus.Text = Strings.AboutDialog_FailedToDownloadUpdate;
				UpdateDone();
			}
		}

		private void downloader_DownloadProgress(object sender, TransferProgressEventArgs e) {
			// The int cast drops any fraction, so a progress of 42.9 would show as 42.
			if (this.InvokeRequired)
				this.BeginInvoke(new EventHandler<TransferProgressEventArgs>(downloader_DownloadProgress), new object[] {
                    sender,e
				});
			else
                labelUpdateStatus.Text = string.Format(Strings.AboutDialog_DownloadingUpdate, (int)e.ProgressPercents);
		}

		private void downloader_DownloadStarted(object sender, EventArgs e) {
			if (this.InvokeRequired)
				this.BeginInvoke(new EventHandler(downloader_DownloadStarted), new object[] {
                    sender,e
				});
			else
                labelUpdateStatus.Text = Strings.AboutDialog_StartingToDownloadUpdate;
		}

		private void updater_UpdateDetailsFound(object sender, UpdateDetailsEventArgs e) {
			if (this.InvokeRequired)
				this.BeginInvoke(new EventHandler<UpdateDetailsEventArgs>(updater_UpdateDetailsFound), new object[] {
                    sender,e
				});
			else {
				// With an update, the cursor stays busy until the download fails or installation
				// fails or finishes; without one, the current product version is shown.
				if (e.HasUpdate) {
        		    labelUpdateStatus.Text = Strings.AboutDialog_Updating;
					(sender as SoftwareUpdater).BeginUpdate(e.Details);
				}
				else {
                    labelUpdateStatus.Text = string.Format(Strings.AboutDialog_UpToDate, Application.ProductVersion);
					UpdateDone();
				}
			}

		}
		/// <summary>
		/// Only the cursor is reset here, so the label keeps the installing text.
		/// </summary>
		private void updater_UpdateInstallationFinished(object sender, EventArgs e) {
			if (this.InvokeRequired)
				this.BeginInvoke(new EventHandler(updater_UpdateInstallationFinished), new object[] {
                    sender,e
				});
			else {
				UpdateDone();
			}
		}

		private void updater_UpdateInstallationStarted(object sender, EventArgs e) {
			if (this.InvokeRequired)
				this.BeginInvoke(new EventHandler(updater_UpdateInstallationStarted), new object[] {
                    sender,e
				});
			else
        	    labelUpdateStatus.Text = Strings.AboutDialog_Installing;
		}
	
		private void updater_UpdateInstallationFailed(object sender, UpdateFailedEventArgs e) {
			if (this.InvokeRequired)
				this.BeginInvoke(new EventHandler<UpdateFailedEventArgs>(updater_UpdateInstallationFailed), new object[] {
                    sender,e
				});
			else {
                labelUpdateStatus.Text = Strings.AboutDialog_UpdateFailed;
				UpdateDone();
			}
		}

		/// <summary>
		/// Called from each terminal path: up to date, download failed, install failed, install
		/// finished.
		/// </summary>
		private void UpdateDone() {
			this.Cursor = Cursors.Default;
		}

		private void updater_BeforeInstallation(object sender, BeforeInstallationEventArgs e) {
			e.AutoStart = true;
		}
		#endregion

		private void AboutDialog_FormClosed(object sender, FormClosedEventArgs e) {
			updater.UpdateDetailsFound -= updater_UpdateDetailsFound;
			updater.BeforeUpdate -= updater_BeforeUpdate;
			updater.UpdateInstallationFailed -= updater_UpdateInstallationFailed;
			updater.UpdateInstallationStarted -= updater_UpdateInstallationStarted;
			updater.UpdateInstallationFinished -= updater_UpdateInstallationFinished;
			updater.BeforeInstallation -= updater_BeforeInstallation;

			// Removing the handlers first keeps a late event from touching the closed form; Abort
			// then stops any check or download still in progress.
			updater.Abort();
		}

		private void ShellExecute(string uri) {
			try {
				// Any exception is swallowed, so a link that cannot be opened leaves the dialog
				// running with no message.
				Process.Start(new ProcessStartInfo(uri));
			}
			catch {
				// can't do anything about any exceptions, might be a
				// lot of other protocols...
			}
		}

		private void linkLabelElneVik_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            ShellExecute(Strings.AboutDialog_ElneVikWebsite);
		}
	}
}
