/*
 * Downloads the SlimDX runtime installer, saves it as SlimDX.msi in the temp folder and runs it
 * with msiexec. The dialog then closes with OK, or with Cancel if the user stops or the download
 * or install fails. The Shown event starts the download, and StreamDownloader events are
 * marshalled onto the UI thread before they touch controls. The first download failure starts one
 * more downloader from a fallback address. A finished download is written to disk, and InstallMsi
 * waits for msiexec on a background thread. That thread shares isInstalling with the FormClosing
 * handler to stop the user closing mid-install, and the code's own closes go through SetResult.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

using Microsoft.Win32;
using System.Drawing;
using System.Threading;
using System.ComponentModel;
using ZaldeZo.Properties;

namespace ZaldeZo
{
    public class SlimDXDownloadDialog : Form
    {
        private IContainer components;
        private System.Windows.Forms.Label labelInstallStatus;
        private System.Windows.Forms.ProgressBar progressBarInstall;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panelBottom;

        /// <summary>
        /// Uses the ELSALOR_SLIMDX_URL environment variable when set, else the built-in address.
        /// The field is replaced on the first failure, and the Cancel handler reads the field, so
        /// BeginAbort reaches whichever downloader is current.
        /// </summary>
        private StreamDownloader downloader = new StreamDownloader (Services.ServerAddress ("ELSALOR_SLIMDX_URL", "https://download.example/SlimDX_Setup.msi"));
        /// <summary>
        /// Written by the install thread and read by the FormClosing handler on the UI thread;
        /// while true, a close with CloseReason.UserClosing is cancelled.
        /// </summary>
        private bool isInstalling;
        private Thread installThread;

        /// <summary>
        /// Lets SetResult re-enter itself through Invoke, with its DialogResult argument, when
        /// called off the UI thread.
        /// </summary>
        private delegate void CloseResultHandler (DialogResult dr);
        /// <summary>
        /// Allows exactly one fallback: the first failure sets it and starts a second download, and
        /// any later failure gives up.
        /// </summary>
        private bool isInRetry;

        public SlimDXDownloadDialog ()
        {
            InitializeComponent ();
            InitializeDownloader ();
        }
        
        /// <summary>
        /// A fixed name in the user's temp folder; each download overwrites it (FileMode.Create),
        /// and a successful install deletes it.
        /// </summary>
        private static readonly string tmpSlimDXRuntimeFileName = System.IO.Path.Combine (System.IO.Path.GetTempPath (), "SlimDX.msi");

        protected override void Dispose (bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose ();
            }
            base.Dispose (disposing);
        }

        private void InitializeComponent ()
        {
            ComponentResourceManager resources = new ComponentResourceManager (typeof (SlimDXDownloadDialog));
            this.labelInstallStatus = new System.Windows.Forms.Label ();
            this.progressBarInstall = new System.Windows.Forms.ProgressBar ();
            this.btnCancel = new System.Windows.Forms.Button ();
            this.panelBottom = new System.Windows.Forms.Panel ();
            this.panelBottom.SuspendLayout ();
            this.SuspendLayout ();
            // 
            // labelInstallStatus
            // 
            resources.ApplyResources (this.labelInstallStatus, "labelInstallStatus");
            this.labelInstallStatus.Name = "labelInstallStatus";
            // 
            // progressBarInstall
            // 
            resources.ApplyResources (this.progressBarInstall, "progressBarInstall");
            this.progressBarInstall.Name = "progressBarInstall";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources (this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler ((object sender, EventArgs e) =>
			                                                                                     {
				// Asks before stopping, with No as the default button; only on Yes is the download
				// aborted and the dialog closed with Cancel.
				DialogResult dr = MessageBox.Show( this, Strings.SlimDXDownloadDialog_StopInstallationMessage, Strings.SlimDXDownloadDialog_StopInstallationCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
				if (dr == DialogResult.Yes)
				{
					downloader.BeginAbort();
					SetResult (DialogResult.Cancel);
				}
		    });
            // 
            // panelBottom
            // 
            this.panelBottom.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panelBottom.Controls.Add (this.btnCancel);
            resources.ApplyResources (this.panelBottom, "panelBottom");
            this.panelBottom.Name = "panelBottom";
            // 
            // SlimDXDownloadDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources (this, "$this");
            this.Controls.Add (this.panelBottom);
            this.Controls.Add (this.progressBarInstall);
            this.Controls.Add (this.labelInstallStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SlimDXDownloadDialog";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler ((object sender, FormClosingEventArgs e) =>
			                                                                                     {
				if (e.CloseReason == CloseReason.UserClosing && isInstalling )
					e.Cancel = true;
				} );
            this.Shown += new System.EventHandler ((object sender, EventArgs e) => // Wait till form shows and then start download process
					                               {
				// Processes pending messages so the dialog is painted before the download begins.
				Application.DoEvents ();
				downloader.BeginDownload ();
		    });
            this.panelBottom.ResumeLayout (false);
            this.ResumeLayout (false);
            this.PerformLayout ();
        }

        /// <summary>
        /// Attaches the four handlers to the current downloader; OnDownloadFailed calls it again
        /// after creating the fallback instance, since the new object has no subscribers.
        /// </summary>
        private void InitializeDownloader ()
        {
            downloader.DownloadStarted += OnDownloadStarted;
            downloader.DownloadProgress += OnDownloadProgress;
            downloader.DownloadFinished += OnDownloadFinished;
            downloader.DownloadFailed += OnDownloadFailed;
        }

        private void OnDownloadFailed (object sender, TransferFailedEventArgs e)
        {
            // Invoke reruns the handler on the UI thread and blocks the downloader's thread until
            // it returns; the other handlers and SetResult follow the same pattern, except
            // OnDownloadProgress, which uses BeginInvoke.
            if (this.InvokeRequired)
            {
                this.Invoke (new EventHandler<TransferFailedEventArgs> (OnDownloadFailed), new object[] { sender, e });
                return;
            }

            try
            {
                if (!isInRetry)// Try to retry with http
                {
                    UsageStatisticsManager.AddUsageInformation (0, 0, 8);
                    isInRetry = true;

                    // The fallback address can also be overridden by ELSALOR_SLIMDX_URL, so with
                    // that variable set the retry fetches the same address as the first attempt.
                    this.downloader = new StreamDownloader (Services.ServerAddress ("ELSALOR_SLIMDX_URL", "http://download.microsoft.com/download/0/4/3/043B5584-3936-4621-9FB0-78487948303F/SlimDX272_Setup.msi"));
                    this.InitializeDownloader ();
                    downloader.BeginDownload ();
                }
                else // Retry with http failed, too. We can't wait any longer, close the form!
                {
                    // Second failure: usage data is recorded and sent at once, the user is told,
                    // the installer address is handed to the shell for fetching by hand, and the
                    // dialog closes with Cancel.
                    UsageStatisticsManager.AddUsageInformation (0, 0, 9);
                    UsageStatisticsManager.SendUsageInformation (true);

                    MessageBox.Show (this, Strings.SlimDXDownloadDialog_FailedToDownload3dComponentsMessage, Strings.SlimDXDownloadDialog_FailedToDownload3dComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, Configuration.Instance.RtlMessageBoxOptions);
					Process.Start (Services.ServerAddress ("ELSALOR_SLIMDX_URL", "http://download.microsoft.com/download/0/4/3/043B5584-3936-4621-9FB0-78487948303F/SlimDX272_Setup.msi"));
                    SetResult (DialogResult.Cancel);
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs on the UI thread. It copies the whole downloaded stream into one buffer, writes
        /// that buffer to the temp path, then starts installation.
        /// </summary>
        private void OnDownloadFinished (object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke (new EventHandler (OnDownloadFinished), new object[] { sender, e });
                return;
            }

            UsageStatisticsManager.AddUsageInformation (0, 0, 7);
            labelInstallStatus.Text = Strings.SlimDXDownloadDialog_PreparingToInstall;
            progressBarInstall.Value = 100;

            FileStream msiFs = new FileStream (tmpSlimDXRuntimeFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
            long fileSize = downloader.DownloadedStream.Length;
            byte[] buffer = new byte[fileSize];
            // Rewinds so the read starts at the stream's first byte rather than wherever the
            // download left it.
            downloader.DownloadedStream.Position = 0;
            downloader.DownloadedStream.Read (buffer, 0, (int) fileSize);
            msiFs.Write (buffer, 0, (int) fileSize);
            msiFs.Close ();
            msiFs = null;

            InstallMsi ();
        }
        
        private void OnDownloadStarted (object sender, System.EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke (new EventHandler (OnDownloadStarted), new object[] { sender, e });
                return;
            }

            labelInstallStatus.Text = ZaldeZo.Properties.Strings.SlimDXDownloadDialog_PreparingToDownload;
            progressBarInstall.Value = 0;
            UsageStatisticsManager.AddUsageInformation (0, 0, 6);
        }

        /// <summary>
        /// Called on the UI thread, either from OnDownloadFinished or through Invoke after a failed
        /// attempt. It shows a marquee because no progress is read from msiexec, disables Cancel,
        /// and moves the blocking wait to a new thread.
        /// </summary>
        private void InstallMsi ()
        {
            labelInstallStatus.Text = ZaldeZo.Properties.Strings.SlimDXDownloadDialog_Installing;

            progressBarInstall.Value = 0;
            progressBarInstall.Style = ProgressBarStyle.Marquee;
            btnCancel.Enabled = false; // disable the cancel button during installation

            installThread = new Thread (new ThreadStart ( () =>
            {
                try
                {
                    isInstalling = true; // is used in the form closing event to cancel form closing
                    string file = "msiexec";

                    // /passive shows only a progress bar with no prompts; /Le writes error
                    // messages to the named log, a relative path resolved against the current
                    // working directory.
                    string param = string.Format ("/i \"{0}\" {1}", tmpSlimDXRuntimeFileName, "/passive /Le PCAnim_SlimDX_Install_Log.htm"); // we log any errors to html, no need to see the installation, hide it (passive)

                    ProcessStartInfo psi = new ProcessStartInfo (file, param);
                    // The runas verb asks Windows to start msiexec elevated when UAC is on; a null
                    // verb starts it normally.
                    psi.Verb = IsUACApplication () ? "runas" : null;

                    Process p = Process.Start (psi);
                    p.WaitForExit ();
                    // msiexec gives 0 on success, and 3010 or 1641 when a restart is needed or begun.
                    if (p.ExitCode != 0 && p.ExitCode != 3010 && p.ExitCode != 1641)
                        throw new InvalidOperationException (string.Format ("msiexec ended with {0}.", p.ExitCode));

                    // The installer is deleted only after an accepted exit code; after a failure
                    // it stays on disk, so a retry can reuse it.
                    if (File.Exists (tmpSlimDXRuntimeFileName)) File.Delete (tmpSlimDXRuntimeFileName);
                    isInstalling = false;
                    SetResult (DialogResult.OK);
                }
                catch
                {
                    isInstalling = false;

                    // Any exception ends up here, including a rejected exit code or a failed start
                    // such as refused elevation. The box has no owner window because it is shown
                    // from the worker thread; Yes tries the install again.
                    DialogResult dr = MessageBox.Show (Strings.SlimDXDownloadDialog_InstallationFailedMessage, Strings.SlimDXDownloadDialog_InstallationFailedCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, Configuration.Instance.RtlMessageBoxOptions);

                    if (dr == DialogResult.Yes)
                    {
                        this.Invoke (new MethodInvoker (InstallMsi)); // it sets the controls, so it runs on the form's thread
                    }
                    else
                    {
                        SetResult (DialogResult.Cancel);
                    }
                }
                finally
                {
                    isInstalling = false;
                }
            } ));

            installThread.Start ();
        }

        private void SetResult (DialogResult dr)
        {
            if (this.InvokeRequired)
            {
                this.Invoke (new CloseResultHandler (SetResult), dr);
                return;
            }

            // Cleared first because Close() called from code also reports CloseReason.UserClosing,
            // which the FormClosing handler would cancel while an install is running.
            isInstalling = false;
            this.DialogResult = dr;
            this.Close ();
        }

        private void OnDownloadProgress (object sender, TransferProgressEventArgs e)
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke queues the update without blocking the downloader, so frequent
                // progress events don't hold up the transfer.
                this.BeginInvoke (new EventHandler<TransferProgressEventArgs> (OnDownloadProgress), new object[] { sender, e });
                return;
            }

            // Events with a negative SecondsLeft leave the label and bar unchanged.
            if (e.SecondsLeft >= 0)
            {
                labelInstallStatus.Text = string.Format( Strings.SlimDXDownloadDialog_Downloading, e.SecondsLeft);
                progressBarInstall.Value = (int) e.ProgressPercents;
            }
        }

        /// <summary>
        /// UAC is checked only from Windows major version 6 onward, where EnableLUA equal to 1
        /// under the system policies key means it is on. A missing key or value, or a non-numeric
        /// value, throws and is treated as off.
        /// </summary>
        private static bool IsUACApplication ()
        {
            if (Environment.OSVersion.Version.Major < 6) return false;
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey (@"Software\Microsoft\Windows\CurrentVersion\Policies\System");
                int v = int.Parse (key.GetValue ("EnableLUA").ToString ());
                return (v == 1);
            }
            catch
            {
                return false;
            }
        }
    }
}
