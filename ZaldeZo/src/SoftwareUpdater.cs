/*
 * Checks a web address for an XML description of the newest release, compares it with the running
 * version, and on request downloads the installer into the temp folder and can launch it. The
 * constructor wires the poster to the response handlers. BeginCheckForUpdates posts a request, and
 * the reply is deserialized and announced through UpdateDetailsFound. BeginUpdate downloads the
 * setup, and OnDownloadFinished writes it to disk, raises BeforeInstallation and InstallerReady,
 * and installs only if a handler sets AutoStart. The setup file name comes from the details stored
 * by the last check, not from the argument to BeginUpdate, so a successful check must come first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace ZaldeZo
{
    public class SoftwareUpdater
    {
        #region events and event handlers
        public event EventHandler<UpdateDetailsEventArgs> UpdateDetailsFound;
        public event EventHandler<BeforeUpdateEventArgs> BeforeUpdate;
        public event EventHandler<UpdateFailedEventArgs> UpdateInstallationFailed;
        public event EventHandler UpdateInstallationStarted;
        public event EventHandler UpdateInstallationFinished;
        public event EventHandler<BeforeInstallationEventArgs> BeforeInstallation;
        public event EventHandler<InstallerReadyEventArgs> InstallerReady;
        public event EventHandler<AfterInstallationEventArgs> AfterInstallation;
        #endregion

        private string updateInfoUrl;
        private Version currentVersion;
        private StreamDownloader downloader;
        private WebDataPoster poster;
        /// <summary>
        /// Set by HandleWebPosterResponse and read by OnDownloadFinished to name the installer
        /// file.
        /// </summary>
        private UpdateDetails details;

        #region Event dispatchers
        protected virtual void OnUpdateDetailsFound(object sender, UpdateDetailsEventArgs e)
        {
            // Each dispatcher raises its event only when a handler is attached, forwarding the
            // given sender unchanged.
            if (this.UpdateDetailsFound != null)
                this.UpdateDetailsFound.Invoke(sender, e);
        }
        protected virtual void OnBeforeUpdate(object sender, BeforeUpdateEventArgs e)
        {
            if (this.BeforeUpdate != null)
                this.BeforeUpdate.Invoke(sender, e);
        }
        protected virtual void OnUpdateInstallationFailed(object sender, UpdateFailedEventArgs e)
        {
            if (this.UpdateInstallationFailed != null)
                this.UpdateInstallationFailed.Invoke(sender, e);
        }
        protected virtual void OnUpdateInstallationStarted(object sender, EventArgs e)
        {
            if (this.UpdateInstallationStarted != null)
                this.UpdateInstallationStarted.Invoke(sender, e);
        }
        protected virtual void OnUpdateInstallationFinished(object sender, EventArgs e)
        {
            if (this.UpdateInstallationFinished != null)
                this.UpdateInstallationFinished.Invoke(sender, e);
        }
        protected virtual void OnBeforeInstallation(object sender, BeforeInstallationEventArgs e)
        {
            if (this.BeforeInstallation != null)
                this.BeforeInstallation.Invoke(sender, e);
        }
        protected virtual void OnInstallerReady(object sender, InstallerReadyEventArgs e)
        {
            if (this.InstallerReady != null)
                this.InstallerReady.Invoke(sender, e);
        }
        #endregion


        #region downloader live cycle
        private void HandleWebPosterError(object sender, WebDataPoster.ExceptionEventArgs e)
        {
            // Errors while posting the update check are reported through the installation-failure
            // event.
            this.OnUpdateInstallationFailed(this, new UpdateFailedEventArgs(e.Exception));
        }

        void HandleDownloadFinished(object sender, EventArgs e)
        {
            this.OnDownloadFinished();
        }
        #endregion

        #region serializing then analizing the response
        private void HandleWebPosterResponse(object sender, WebDataPoster.ResponseEventArgs e)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(UpdateDetails));
                StringReader input = new StringReader(e.Response);
                // DTD processing is prohibited and no resolver is set, so the response cannot pull
                // in external entities.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                this.details = xmlSerializer.Deserialize(XmlReader.Create(input, settings)) as UpdateDetails;
                // For example, a LatestVersion of "1.2.0" against a running 1.1.5 gives true; an
                // equal or lower version gives false.
                bool hasUpdate = new Version(this.details.LatestVersion) > this.currentVersion;
                this.OnUpdateDetailsFound(this, new UpdateDetailsEventArgs(this.details, hasUpdate));
            }
            catch (Exception)
            {
                // Malformed XML, a null result or an unparsable version string all end here, so
                // listeners get null details and no update.
                this.OnUpdateDetailsFound(this, new UpdateDetailsEventArgs(null, false));
            }
        }
        #endregion

        #region online update download
        private void OnDownloadFinished()
        {
            try
            {
                Stream stream = this.downloader.DownloadedStream;
                // GetFileName drops any directory part, so "sub/setup.exe" becomes "setup.exe" and
                // the file lands directly in the temp folder.
                string setupFilename = Path.GetFileName(this.details.SetupFilename);
                if (String.IsNullOrEmpty(setupFilename))
                    throw new InvalidDataException("The update details do not name a setup file.");
                string installerPath = Path.Combine(Path.GetTempPath(), setupFilename);
                // The whole download is copied from position zero into one buffer and written out
                // in a single call.
                byte[] buffer = new byte[stream.Length];
                stream.Seek(0L, SeekOrigin.Begin);
                stream.Read(buffer, 0, (int)stream.Length);
                File.WriteAllBytes(installerPath, buffer);
                // AutoStart starts as false; BeforeInstallation handlers may set it, and the same
                // value is passed on to InstallerReady and decides the launch.
                BeforeInstallationEventArgs beforeArgs = new BeforeInstallationEventArgs(this.details, installerPath, false);
                this.OnBeforeInstallation(this, beforeArgs);
                this.OnInstallerReady(this, new InstallerReadyEventArgs(installerPath, beforeArgs.AutoStart));
                if (beforeArgs.AutoStart)
                {
                    this.OnUpdateInstallationStarted(this, EventArgs.Empty);
                    this.InstallUpdate(installerPath);
                    this.OnUpdateInstallationFinished(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                this.OnUpdateInstallationFailed(this, new UpdateFailedEventArgs(ex));
            }
            // The downloader is released whether installation succeeded, failed or was left to the
            // caller.
            this.downloader = null;
        }
        #endregion

        #region downloader control

        private void AbortDownloader()
        {
            if (this.downloader == null)
                return;
            this.downloader.BeginAbort();
            // Clearing the field lets the next BeginUpdate create a new downloader.
            this.downloader = null;
        }
        #endregion

        public virtual void BeginCheckForUpdates()
        {
            // Any pending check or download is stopped before a new request is sent.
            this.Abort();
            this.poster.BeginSend();
        }


        public virtual void BeginUpdate(UpdateDetails details)
        {
            this.AbortDownloader();
            // A fresh downloader is created for each update from the URL in the given details.
            this.downloader = new StreamDownloader(details.DownloadUrl);
            this.downloader.DownloadFinished += new EventHandler(this.HandleDownloadFinished);
            // Handlers receive the downloader before BeginDownload, so anything they attach to it
            // is in place when the download starts.
            this.OnBeforeUpdate(this, new BeforeUpdateEventArgs(this.downloader));
            this.downloader.BeginDownload();
        }
        protected virtual void InstallUpdate(string installerPath)
        {
            // Starts the downloaded setup and asks the application to exit.
            Process.Start(installerPath);
            Application.Exit();
        }
        public static void DeleteUpdater(string installerPath)
        {
            try
            {
                // Does nothing for a missing file, and any deletion error is swallowed.
                if (!File.Exists(installerPath))
                    return;
                File.Delete(installerPath);
            }
            catch (Exception)
            {
            }
        }

        public void Abort()
        {
            // Holding the instance lock makes concurrent Abort calls stop the poster and
            // downloader one after the other.
            lock (this)
            {
                this.poster.Abort();
                this.AbortDownloader();
            }
        }

        #region constructor
        public SoftwareUpdater(string updateInfoUrl, Version currentVersion)
        {
            this.updateInfoUrl = updateInfoUrl;
            this.currentVersion = currentVersion;
            // One poster is reused for every check against the same URL.
            this.poster = new WebDataPoster(this.updateInfoUrl);
            this.poster.GotResponse += new EventHandler<WebDataPoster.ResponseEventArgs>(this.HandleWebPosterResponse);
            this.poster.Error += new EventHandler<WebDataPoster.ExceptionEventArgs>(this.HandleWebPosterError);
        }
        #endregion constructor
    }
}
