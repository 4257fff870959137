/*
 * Serializable screensaver speed choices High, Normal and Slow, numbered 0 to 2.
 */
using System;

namespace ZaldeZo
{
	[Serializable]
	public enum ScreensaverSpeeds
	{
		High,
		Normal,
		Slow
	}
}
