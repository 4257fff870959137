/*
 * Shares one lazily created updater that limits how often update checks run and remembers a
 * downloaded installer in Configuration. A forced check goes straight to the base class. Otherwise
 * a stored, still-valid installer is reported as ready, and a new check runs only once the
 * configured interval in days has passed. Before installation, the installer path and version are
 * recorded so that IsUpdateReady can validate them and InstallUpdate can run that path.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ZaldeZo {
	
	public class ElsalorSoftwareUpdater : SoftwareUpdater {
		private static ElsalorSoftwareUpdater instance;

		public ElsalorSoftwareUpdater() : base(Services.ServerAddress("ELSALOR_UPDATE_URL", null), new Version(Application.ProductVersion)) {
		}

		public void BeginCheckForUpdates(bool force) {
			if (force) {
				base.BeginCheckForUpdates();
			}
			else if (this.IsUpdateReady()) {
				this.OnInstallerReady(this, new InstallerReadyEventArgs(Configuration.Instance.UpdaterPath, false));
			}
			else {
				DateTime lastCheck = Configuration.Instance.LastUpdateCheck;
				DateTime now = DateTime.Now;
				// A check within the interval returns silently; for example, with an interval of
				// 7, a gap of 3.5 days does nothing.
				if (now.Subtract(lastCheck).TotalDays <= Configuration.UpdateCheckInterval) {
					return;
				}
				Configuration.Instance.LastUpdateCheck = now;
				Configuration.Instance.Save();
				base.BeginCheckForUpdates();
			}
		}

		public override void BeginCheckForUpdates() {
			this.BeginCheckForUpdates(false);
		}

		public bool IsUpdateReady() {
			string updaterPath = Configuration.Instance.UpdaterPath;
			bool updaterExists = !String.IsNullOrEmpty(updaterPath) && File.Exists(updaterPath);
			try {
				Version thisVersion = new Version(Application.ProductVersion);
				Version installerVersion = new Version(Configuration.Instance.UpdaterVersion);
				// If the file is missing or the installer is not newer than the running version,
				// the settings are cleared and the file is deleted.
				if (!updaterExists || thisVersion >= installerVersion) {
					Configuration.Instance.UpdaterPath = null;
					Configuration.Instance.UpdaterVersion = null;
					Configuration.Instance.Save();
					SoftwareUpdater.DeleteUpdater(updaterPath);
					return false;
				}
			}
			catch {
				// A null or unparsable version string throws and lands here, returning false
				// without clearing the stored settings.
				return false;
			}
			return true;
		}

		protected override void OnBeforeInstallation(object sender, BeforeInstallationEventArgs e) {
			Configuration.Instance.UpdaterPath = e.InstallerPath;
			Configuration.Instance.UpdaterVersion = e.UpdateDetails.LatestVersion;
			UsageStatisticsManager.AddUsageInformation(6, 0, 3);
			base.OnBeforeInstallation(sender, e);
		}

		public void InstallUpdate() {
			this.InstallUpdate(Configuration.Instance.UpdaterPath);
		}
			
		public static ElsalorSoftwareUpdater Instance {
			get {
				if(instance == null) {
					instance = new ElsalorSoftwareUpdater();
				}
				return instance;
			}
		}
	}
}
