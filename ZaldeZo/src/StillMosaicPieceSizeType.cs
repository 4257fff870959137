/*
 * Five piece sizes, from Tiny at 0 to Huge at 4.
 */
namespace ZaldeZo
{
	public enum StillMosaicPieceSizeType
	{
		Tiny,
		Small,
		Medium,
		Big,
		Huge,
	}
}
