/*
 * Photo rotation styles numbered 0 to 3, with NoRotation first.
 */
namespace ZaldeZo
{
	public enum PhotoRotationStyle
	{
		NoRotation = 0,
		Simple = 1,
		Shadowed = 2,
		Polaroid = 3,
	}
}
