/*
 * Horizontal positions Left, Center and Right, numbered 0 to 2.
 */
namespace ZaldeZo
{
	public enum HorizontalAlignmentTypes
	{
		Left,
		Center,
		Right,
	}
}
