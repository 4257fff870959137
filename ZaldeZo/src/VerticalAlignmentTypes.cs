/*
 * Vertical positions Top, Center and Bottom, numbered 0 to 2.
 */
namespace ZaldeZo
{
	public enum VerticalAlignmentTypes
	{
		Top,
		Center,
		Bottom
	}
}
