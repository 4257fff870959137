using System;
using System.Drawing;
using ZaldeZo;

/// <summary>
/// Draws each piece as a circle; the circle look is one of PieceStylerBase's piece styles.
/// </summary>
internal sealed class CircleStyler : PieceStylerBase
{
	public CircleStyler(CircleStylers.CircleStyle style) : base(CircleStyler.ToPieceStyle(style))
	{
	}

	private static PieceStylerBase.PieceStyle ToPieceStyle(CircleStylers.CircleStyle style)
	{
		switch (style)
		{
			case CircleStylers.CircleStyle.SimpleCircles:
				return PieceStylerBase.PieceStyle.Color;
			case CircleStylers.CircleStyle.SimpleRings:
				return PieceStylerBase.PieceStyle.Frame;
			case CircleStylers.CircleStyle.SmallCircles:
				return PieceStylerBase.PieceStyle.FramedPiece;
			case CircleStylers.CircleStyle.InsideRings:
				return PieceStylerBase.PieceStyle.FramedColorPiece;
			case CircleStylers.CircleStyle.OutsideRings:
				return PieceStylerBase.PieceStyle.ClippedPiece;
			default:
				throw new ArgumentOutOfRangeException("style", style, "Unknown circle style.");
		}
	}

	/// <summary>
	/// The circle fills the cell, which is the merged tile when neighbours share a photo, and the
	/// photo is looked up at the same location the circle lands on.
	/// </summary>
	protected override void DrawPieceCore(Graphics graphics, Point location, Point cell, Size size, LabColor color, IStylerPiecesHandler handler)
	{
		this.PaintPiece(graphics, location, color, handler, size, location);
	}
}
