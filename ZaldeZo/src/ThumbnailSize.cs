/*
 * Named thumbnail sizes, powers of two from 64 to 1024, with Unknown at 0.
 */
namespace ZaldeZo
{
	public enum ThumbnailSize
	{
		Unknown = 0,
		VeryLow = 64,
        Low = 128,
		Normal = 256,
		High = 512,
		VeryHigh = 1024,
	}
}
