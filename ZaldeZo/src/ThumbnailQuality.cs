/*
 * Named quality levels whose values run from 10 to 100.
 */
namespace ZaldeZo
{
	public enum ThumbnailQuality
	{
		VeryLow = 10,
		Low = 30,
		Normal = 60,
		High = 90,
		VeryHigh = 100,
	}
}
