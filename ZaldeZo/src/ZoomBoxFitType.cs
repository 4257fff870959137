/*
 * Modes for ZoomPictureBox.Fit: None resets zoom, Fill centres the image, and Fit scales it.
 */
namespace ZaldeZo
{
	public enum ZoomBoxFitType
	{
		None,
		Fill,
		Fit,
	}
}
