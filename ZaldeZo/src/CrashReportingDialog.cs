/*
 * Shows a top-most crash window with the exception's details and lets the user either close or
 * restart the application, sending an exception report first if they choose to. Both buttons go
 * through SendReport, which locks the controls and then does the sending on a new thread. That
 * thread then invokes the chosen exit delegate. Attempts by the user to close the window are
 * cancelled, so the dialog is left only through Environment.Exit in one of the two delegates.
 */
namespace ZaldeZo
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    public class CrashReportingDialog : Form
    {
        /// <summary>
        /// Set once in the constructor and read by the worker thread for both the report and the
        /// usage message.
        /// </summary>
        private Exception exception = null;
        private Thread cancellableThread = null;
        /// <summary>
        /// A parameterless callback that is passed through Thread.Start as an object and cast back
        /// by the worker methods.
        /// </summary>
        private delegate void WorkDelegate();

        public CrashReportingDialog(Exception exception)
        {
            // Makes the mouse pointer visible so the user can work the dialog.
            Cursor.Show();
            this.exception = exception;

            InitializeComponent();

            // {3} is Environment.NewLine and is used twice between sections, so product, source,
            // message and stack trace are each separated by a blank line.
            richTextBox1.Text = string.Format("{0} ({1}) encountered the following error on {2}.{3}{3}Source: {4}{3}{3}Message: {5}{3}{3}Stack Trace: {6}", Application.ProductName, Application.ProductVersion, Environment.OSVersion.VersionString, Environment.NewLine, exception.Source,
                exception.Message, exception.StackTrace);
        }

        private void SendReport(WorkDelegate method)
        {
            // Disabling every input first keeps a second click from starting another worker thread
            // while one is already running.
            this.buttonClose.Enabled = false;
            this.buttonRestart.Enabled = false;
            this.checkSendReport.Enabled = false;
            this.progressBar.Visible = true;
            this.Cursor = Cursors.AppStarting;

            // The checkbox picks the worker. Both workers end by calling the same exit delegate.
            if (checkSendReport.Checked)
            {
                cancellableThread = new Thread(new ParameterizedThreadStart(this.SendExceptionReport));
                cancellableThread.Start(method);
                return;
            }

            // Don't send a report
            cancellableThread = new Thread(new ParameterizedThreadStart(this.FinishExceptionReport));
            // The sending runs off the UI thread so the marquee keeps animating. The exit delegate
            // runs on this worker thread, not the UI thread.
            cancellableThread.Start(method);
        }

        private void FinishExceptionReport(object method)
        {
            WorkDelegate finishCallback = method as WorkDelegate;

            try
            {
                // Usage-sending failures are swallowed so that the exit callback below still runs.
                this.SendUsageInformation();
            }
            catch
            {
            }

            finishCallback();
        }

        private void SendExceptionReport(object method)
        {
            WorkDelegate finishCallback = null;

            try
            {
                finishCallback = method as WorkDelegate;
                // The report carries the product ID and the user and process GUIDs from
                // configuration. If construction or Send throws, usage sending is skipped but the
                // callback still runs.
                ExceptionReporter reporter = new ExceptionReporter(this.exception, UsageStatisticsManager.ProductID,
                    Configuration.Instance.Statistics.UserUniqueGuid, Configuration.Instance.Statistics.ProcessUniqueGuid);
                reporter.Send();

                this.SendUsageInformation();
            }
            catch
            {
            }

            // Runs whether or not sending succeeded, so the application always exits or restarts
            // once a button is pressed.
            finishCallback();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            SendReport(new WorkDelegate(ExitApplication));
        }

        private void ExitApplication()
        {
            // Exit code -1 marks a plain close, and -2 marks a restart.
            Environment.Exit(-1);
        }

        private void RestartApplication()
        {
            // Application.Restart starts a new instance, and Environment.Exit then ends this one
            // unconditionally.
            Application.Restart();
            Environment.Exit(-2);
        }

        private void buttonRestart_Click(object sender, EventArgs e)
        {
            SendReport(new WorkDelegate(RestartApplication));
        }

        private void CrashReportingDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing from the title bar or with Alt+F4 is refused, leaving the two buttons as the
            // way out. Escape still works, because buttonClose is the CancelButton.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
            }
        }

        private void SendUsageInformation()
        {
            // Logs the error under the Errors section with the exception's message as a parameter.
            // The 5 is passed through unchanged.
            UsageStatisticsManager.AddUsageInformation((int)UsageSection.Errors, (int)ErrorAction.Exception, 5,
                new UsageParameter("Message", this.exception.Message));

            UsageStatisticsManager.SendUsageInformation(true);
        }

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

        private System.Windows.Forms.Label labelHeading;
        private System.Windows.Forms.Label labelExplanation;
        /// <summary>
        /// Checked by default, so a report is sent unless the user unticks it.
        /// </summary>
        private System.Windows.Forms.CheckBox checkSendReport;
        /// <summary>
        /// A plain read-only TextBox, despite its name. The constructor fills it.
        /// </summary>
        private System.Windows.Forms.TextBox richTextBox1;
        private System.Windows.Forms.Button buttonRestart;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Panel panelButtons;
        /// <summary>
        /// A marquee bar that SendReport makes visible while the worker thread runs.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBar;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CrashReportingDialog));
            this.labelHeading = new System.Windows.Forms.Label();
            this.labelExplanation = new System.Windows.Forms.Label();
            this.checkSendReport = new System.Windows.Forms.CheckBox();
            this.richTextBox1 = new System.Windows.Forms.TextBox();
            this.buttonRestart = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelHeading
            // 
            resources.ApplyResources(this.labelHeading, "labelHeading");
            this.labelHeading.Name = "labelHeading";
            // 
            // labelExplanation
            // 
            resources.ApplyResources(this.labelExplanation, "labelExplanation");
            this.labelExplanation.Name = "labelExplanation";
            // 
            // checkSendReport
            // 
            resources.ApplyResources(this.checkSendReport, "checkSendReport");
            this.checkSendReport.Checked = true;
            this.checkSendReport.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkSendReport.Name = "checkSendReport";
            this.checkSendReport.UseVisualStyleBackColor = true;
            // 
            // richTextBox1
            // 
            resources.ApplyResources(this.richTextBox1, "richTextBox1");
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            // 
            // buttonRestart
            // 
            resources.ApplyResources(this.buttonRestart, "buttonRestart");
            this.buttonRestart.Name = "buttonRestart";
            this.buttonRestart.UseVisualStyleBackColor = true;
            this.buttonRestart.Click += new System.EventHandler(this.buttonRestart_Click);
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // panelButtons
            // 
            resources.ApplyResources(this.panelButtons, "panelButtons");
            this.panelButtons.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panelButtons.Controls.Add(this.progressBar);
            this.panelButtons.Controls.Add(this.buttonClose);
            this.panelButtons.Controls.Add(this.buttonRestart);
            this.panelButtons.Name = "panelButtons";
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // CrashReportingDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.buttonClose;
            this.Controls.Add(this.panelButtons);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.checkSendReport);
            this.Controls.Add(this.labelExplanation);
            this.Controls.Add(this.labelHeading);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CrashReportingDialog";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CrashReportingDialog_FormClosing);
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
