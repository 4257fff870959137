using System;
using System.Drawing;
using ZaldeZo;

/// <summary>
/// Turns a piece size type into a square piece size. Each table value is the number of pieces
/// laid along the longer surface edge, so larger values give smaller pieces: the tables run from
/// Tiny (most pieces) down to Huge (fewest).
/// </summary>
internal static class PieceSizing
{
	/// <summary>
	/// The side is the longer surface edge divided by the table value for the size type, at least
	/// 1 px. For example, 1920x1080 with the 120/90/60/40/20 table at Medium gives 32x32.
	/// </summary>
	public static Size DetectPieceSize(Size surface, StillMosaicPieceSizeType type, PieceSizer table)
	{
		int count;
		switch (type)
		{
			case StillMosaicPieceSizeType.Tiny:
				count = table.Tiny;
				break;
			case StillMosaicPieceSizeType.Small:
				count = table.Small;
				break;
			case StillMosaicPieceSizeType.Medium:
				count = table.Medium;
				break;
			case StillMosaicPieceSizeType.Big:
				count = table.Big;
				break;
			case StillMosaicPieceSizeType.Huge:
				count = table.Huge;
				break;
			default:
				throw new ArgumentOutOfRangeException("type", type, "Unknown piece size type.");
		}
		int side = Math.Max(1, Math.Max(surface.Width, surface.Height) / count);
		return new Size(side, side);
	}

	/// <summary>
	/// For stylers without a table of their own: uses the default table.
	/// </summary>
	public static Size DetectPieceSize(Size surface, StillMosaicPieceSizeType type)
	{
		return DetectPieceSize(surface, type, DefaultTable());
	}

	/// <summary>
	/// The 120/90/60/40/20 table that the grid styler also uses.
	/// </summary>
	public static PieceSizer DefaultTable()
	{
		PieceSizer table = new PieceSizer();
		table.Tiny = 120;
		table.Small = 90;
		table.Medium = 60;
		table.Big = 40;
		table.Huge = 20;
		return table;
	}
}
