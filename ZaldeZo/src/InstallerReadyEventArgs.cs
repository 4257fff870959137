/*
 * Event data carrying an installer's path and whether it should start automatically; only the
 * constructor sets AutoStart.
 */
using System;

namespace ZaldeZo
{
	public class InstallerReadyEventArgs : EventArgs
	{
		public string InstallerPath;
		private bool _AutoStart;
		public InstallerReadyEventArgs(string installerPath, bool autoStart)
		{
			this.AutoStart = autoStart;
			this.InstallerPath = installerPath;
		}

		public virtual bool AutoStart
		{
			get { return (_AutoStart); }
			private set { _AutoStart = value; }
		}
	}
}
