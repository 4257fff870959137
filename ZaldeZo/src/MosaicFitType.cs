/*
 * Mosaic fit modes Fill, Fit, Center and FitHeight, numbered 0 to 3.
 */
namespace ZaldeZo
{
	public enum MosaicFitType
	{
		Fill,
		Fit,
		Center,
		FitHeight,
	}
}
