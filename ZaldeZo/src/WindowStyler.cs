using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZaldeZo;

/// <summary>
/// Draws every piece as a window: a dark frame, tinted by the cell colour, around the photo,
/// with a cross bar splitting it into four panes and a faint glass sheen on top.
/// </summary>
internal sealed class WindowStyler : MosaicStylerBase
{
	public WindowStyler() : base(false)
	{
	}

	protected override void DrawPieceCore(Graphics graphics, Point location, Point cell, Size size, LabColor color, IStylerPiecesHandler handler)
	{
		Rectangle rect = new Rectangle(location, size);
		int frame = Math.Max(1, Math.Min(size.Width, size.Height) / 10);
		int bar = Math.Max(1, frame / 2);
		LabColor dark = LabColor.FromLab(color);
		dark.SetL(dark.L * 0.35);
		Color frameColor = dark.ToRgb();
		using (SolidBrush brush = new SolidBrush(frameColor))
		{
			graphics.FillRectangle(brush, rect);
		}

		// The photo fills the inside of the frame.
		Rectangle glass = Rectangle.Inflate(rect, -frame, -frame);
		if (glass.Width < 2 || glass.Height < 2)
		{
			return;
		}
		graphics.DrawImage(handler.GetPiece(location, glass.Size).RawImage, glass);

		using (SolidBrush brush = new SolidBrush(frameColor))
		{
			// The cross bar: one vertical and one horizontal bar through the centre.
			graphics.FillRectangle(brush, glass.Left + (glass.Width - bar) / 2, glass.Top, bar, glass.Height);
			graphics.FillRectangle(brush, glass.Left, glass.Top + (glass.Height - bar) / 2, glass.Width, bar);
		}
		// A bevel: light along the top and left of the frame, darker along the bottom and right.
		using (Pen light = new Pen(Color.FromArgb(90, 255, 255, 255)))
		using (Pen shade = new Pen(Color.FromArgb(120, 0, 0, 0)))
		{
			graphics.DrawLine(light, rect.Left, rect.Top, rect.Right - 1, rect.Top);
			graphics.DrawLine(light, rect.Left, rect.Top, rect.Left, rect.Bottom - 1);
			graphics.DrawLine(shade, rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
			graphics.DrawLine(shade, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1);
			graphics.DrawRectangle(shade, glass.Left - 1, glass.Top - 1, glass.Width + 1, glass.Height + 1);
		}
		// The glass sheen fades from a faint white at the top left to nothing at the bottom right.
		using (LinearGradientBrush sheen = new LinearGradientBrush(glass, Color.FromArgb(70, 255, 255, 255), Color.FromArgb(0, 255, 255, 255), 45f))
		{
			graphics.FillRectangle(sheen, glass);
		}
	}

	protected override PieceSizer CreatePieceSizer()
	{
		return PieceSizing.DefaultTable();
	}
}
