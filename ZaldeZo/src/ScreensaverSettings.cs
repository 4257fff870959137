namespace ZaldeZo
{
	/// <summary>
	/// The system's screen saver settings, written through SystemParametersInfo and kept in the
	/// user profile.
	/// </summary>
	public static class ScreensaverSettings
	{
		private const int SPI_SETSCREENSAVETIMEOUT = 0x000F;
		private const int SPI_SETSCREENSAVEACTIVE = 0x0011;
		private const int SPIF_UPDATEINIFILE_SENDCHANGE = 3;

		public static bool EnableScreenSaver(bool enable)
		{
			return Win32Helpers.SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, enable ? 1 : 0, null, SPIF_UPDATEINIFILE_SENDCHANGE) != 0;
		}

		/// <summary>
		/// The timeout is in seconds.
		/// </summary>
		public static bool SetScreenSaverTimeout(int timeout)
		{
			return Win32Helpers.SystemParametersInfo(SPI_SETSCREENSAVETIMEOUT, timeout, null, SPIF_UPDATEINIFILE_SENDCHANGE) != 0;
		}
	}
}
