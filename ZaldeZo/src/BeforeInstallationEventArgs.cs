/*
 * Carries the update details, the installer file path and the auto-start flag to handlers that run
 * before an update is installed.
 */
using System;

namespace ZaldeZo
{
    public class BeforeInstallationEventArgs : EventArgs
    {
        public UpdateDetails UpdateDetails;
        public bool AutoStart;
        public string InstallerPath;

        public BeforeInstallationEventArgs(UpdateDetails updateDetails, string installerPath, bool autoStart)
        {
            this.UpdateDetails = updateDetails;
            this.AutoStart = autoStart;
            this.InstallerPath = installerPath;
        }
    }
}
