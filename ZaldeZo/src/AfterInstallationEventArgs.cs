/*
 * Event data with one public flag telling handlers whether the installation took place.
 */
using System;

namespace ZaldeZo {

	public class AfterInstallationEventArgs : EventArgs {

		public bool Installed;

		public AfterInstallationEventArgs(bool installed) {
			this.Installed = installed;
		}
	}
}
