/*
 * Lists fourteen named mosaic styles; their values count up from Classic at zero in declaration
 * order.
 */
namespace ZaldeZo
{
	public enum StillMosaicStylers
	{
		Classic,
		Bricks,
		Window,
		ShadowedPhotos,
		PolaroidPhotos,
		ClassicFiller,
		PolaroidPhotosFiller,
		ShadowedPhotosFiller,
        SimpleCircles,
        SimpleRings,
        PhotoCircle,
        PhotoInsideRings,
        PhotoOutsideRings,
        Puzzle,
	}
}
