/*
 * Two brick presets, Fine and Coarse, numbered 0 and 1.
 */
namespace ZaldeZo
{
	public enum BrickModePresets
	{
		Fine,
		Coarse,
	}
}
