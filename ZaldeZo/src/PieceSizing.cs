using System;
using System.Drawing;
using ZaldeZo;

/// <summary>
/// Turns a piece size type into a square piece size. Each table value is the number of pieces
/// laid along the longer surface edge, so larger values give smaller pieces: the tables run from
/// Value1 for Tiny (most pieces) down to Value5 for Huge (fewest).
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
				count = table.Value1;
				break;
			case StillMosaicPieceSizeType.Small:
				count = table.Value2;
				break;
			case StillMosaicPieceSizeType.Medium:
				count = table.Value3;
				break;
			case StillMosaicPieceSizeType.Big:
				count = table.Value4;
				break;
			case StillMosaicPieceSizeType.Huge:
				count = table.Value5;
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
		table.Value1 = 120;
		table.Value2 = 90;
		table.Value3 = 60;
		table.Value4 = 40;
		table.Value5 = 20;
		return table;
	}
}
