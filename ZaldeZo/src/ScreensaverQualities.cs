using System;

namespace ZaldeZo
{
	[Serializable]
	public enum ScreensaverQualities
	{
		/// <summary>
		/// High is 0, so a default value means High.
		/// </summary>
		High,
		Medium,
		Low,
		/// <summary>
		/// One step above High: the screensaver's value before it applies the configured quality.
		/// </summary>
		Best = -1
	}
}
