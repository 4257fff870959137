using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZaldeZo;

/// <summary>
/// Draws the photo pieces flat, rotated, shadowed or as polaroids. The filler variant first paints
/// the cell in its average colour so no gap shows between rotated pieces; the other variant
/// instead repairs the montage, merging identical neighbours into one bigger piece.
/// </summary>
internal sealed class PhotoPiecesStyler : MosaicStylerBase
{
	/// <summary>
	/// Shared by all instances and threads, so every use is locked.
	/// </summary>
	private static readonly Random random = new Random(Environment.TickCount);

	private readonly bool filler;

	private readonly PhotoRotationStyle rotation;

	public PhotoPiecesStyler(bool filler, PhotoRotationStyle rotation, bool repairMontage) : base(repairMontage)
	{
		this.filler = filler;
		this.rotation = rotation;
	}

	protected override void DrawPieceCore(Graphics graphics, Point location, Point cell, Size size, LabColor color, IStylerPiecesHandler handler)
	{
		if (this.filler)
		{
			using (SolidBrush brush = new SolidBrush(color.ToRgb()))
			{
				graphics.FillRectangle(brush, new Rectangle(location, size));
			}
		}
		if (this.rotation == PhotoRotationStyle.NoRotation)
		{
			graphics.DrawImage(handler.GetPiece(location, size).RawImage, new Rectangle(location, size));
			return;
		}
		// Rotated pieces are drawn a little larger than the cell so they overlap their neighbours.
		int side = (int)(Math.Min(size.Width, size.Height) * 1.15);
		int border = (this.rotation == PhotoRotationStyle.Polaroid) ? Math.Max(1, side / 14) : 0;
		int bottom = (this.rotation == PhotoRotationStyle.Polaroid) ? Math.Max(2, side / 5) : 0;
		int photoSide = Math.Max(1, side - 2 * border);
		Size frame = new Size(photoSide + 2 * border, photoSide + border + bottom);
		float angle = PhotoPiecesStyler.NextAngle(this.rotation == PhotoRotationStyle.Polaroid ? 15 : 10);

		GraphicsState state = graphics.Save();
		graphics.TranslateTransform(location.X + size.Width / 2f, location.Y + size.Height / 2f);
		graphics.RotateTransform(angle);
		// The frame is centred on the cell centre; drawing happens in the rotated frame space.
		Rectangle frameRect = new Rectangle(-frame.Width / 2, -frame.Height / 2, frame.Width, frame.Height);
		if (this.rotation != PhotoRotationStyle.Simple)
		{
			PhotoPiecesStyler.DrawShadow(graphics, frameRect, Math.Max(1, side / 25));
		}
		if (this.rotation == PhotoRotationStyle.Polaroid)
		{
			using (SolidBrush paper = new SolidBrush(Color.FromArgb(250, 250, 245)))
			{
				graphics.FillRectangle(paper, frameRect);
			}
		}
		Rectangle photoRect = new Rectangle(frameRect.X + border, frameRect.Y + border, photoSide, photoSide);
		graphics.DrawImage(handler.GetPiece(location, photoRect.Size).RawImage, photoRect);
		using (Pen edge = new Pen(Color.FromArgb(90, 0, 0, 0)))
		{
			graphics.DrawRectangle(edge, frameRect);
		}
		graphics.Restore(state);
	}

	/// <summary>
	/// A soft drop shadow: two dark layers offset down and right, the outer one fainter.
	/// </summary>
	private static void DrawShadow(Graphics graphics, Rectangle rect, int offset)
	{
		Rectangle shadow = rect;
		shadow.Offset(offset, offset);
		using (SolidBrush outer = new SolidBrush(Color.FromArgb(50, 0, 0, 0)))
		using (SolidBrush inner = new SolidBrush(Color.FromArgb(80, 0, 0, 0)))
		{
			Rectangle wide = shadow;
			wide.Inflate(Math.Max(1, offset / 2), Math.Max(1, offset / 2));
			graphics.FillRectangle(outer, wide);
			graphics.FillRectangle(inner, shadow);
		}
	}

	/// <summary>
	/// A random angle in degrees between -maxDegrees and +maxDegrees.
	/// </summary>
	private static float NextAngle(int maxDegrees)
	{
		lock (PhotoPiecesStyler.random)
		{
			return (float)((PhotoPiecesStyler.random.NextDouble() * 2.0 - 1.0) * maxDegrees);
		}
	}

	/// <summary>
	/// Used only by the filler variants (the montage repair sizes pieces itself); the counts match
	/// the repair factors (0.004 to 0.024 of the longer edge), so both variants of a look get the
	/// same piece sizes.
	/// </summary>
	protected override PieceSizer CreatePieceSizer()
	{
		PieceSizer sizer = new PieceSizer();
		sizer.Tiny = 250;
		sizer.Small = 167;
		sizer.Medium = 100;
		sizer.Big = 63;
		sizer.Huge = 42;
		return sizer;
	}
}
