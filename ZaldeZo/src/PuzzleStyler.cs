using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZaldeZo;

/// <summary>
/// Cuts every piece into a jigsaw piece. Each inner edge gets a knob on one side and the matching
/// hole on the other, chosen from the edge position, so neighbouring pieces interlock exactly.
/// Edges on the border of the drawing area stay flat.
/// </summary>
internal sealed class PuzzleStyler : MosaicStylerBase
{
	/// <summary>
	/// The knob outline along an edge of length 1, as two Bezier curves: (along, out) pairs. It is
	/// symmetric, so the neighbour tracing the edge backwards draws the same curve.
	/// </summary>
	private static readonly float[] Knob = { 0.36f, 0f, 0.44f, 0.06f, 0.30f, 0.20f, 0.50f, 0.20f, 0.70f, 0.20f, 0.56f, 0.06f, 0.64f, 0f };

	private readonly int seed = Environment.TickCount;

	public PuzzleStyler() : base(false)
	{
	}

	protected override void DrawPieceCore(Graphics graphics, Point location, Point cell, Size size, LabColor color, IStylerPiecesHandler handler)
	{
		RectangleF area = graphics.ClipBounds;
		Rectangle rect = new Rectangle(location, size);
		// Knob directions in canvas terms: +1 bulges right (vertical edges) or down (horizontal ones).
		int top = rect.Top <= area.Top ? 0 : -this.EdgeSign(cell.X, cell.Y, true);
		int right = rect.Right >= area.Right ? 0 : this.EdgeSign(cell.X + 1, cell.Y, false);
		int bottom = rect.Bottom >= area.Bottom ? 0 : this.EdgeSign(cell.X, cell.Y + 1, true);
		int left = rect.Left <= area.Left ? 0 : -this.EdgeSign(cell.X, cell.Y, false);

		// Clockwise outline; each edge bulges along its outward normal when its sign is +1.
		using (GraphicsPath path = new GraphicsPath())
		{
			float scale = Math.Min(size.Width, size.Height);
			PuzzleStyler.AddEdge(path, new PointF(rect.Left, rect.Top), new PointF(rect.Right, rect.Top), new PointF(0, -1), top, scale);
			PuzzleStyler.AddEdge(path, new PointF(rect.Right, rect.Top), new PointF(rect.Right, rect.Bottom), new PointF(1, 0), right, scale);
			PuzzleStyler.AddEdge(path, new PointF(rect.Right, rect.Bottom), new PointF(rect.Left, rect.Bottom), new PointF(0, 1), bottom, scale);
			PuzzleStyler.AddEdge(path, new PointF(rect.Left, rect.Bottom), new PointF(rect.Left, rect.Top), new PointF(-1, 0), left, scale);
			path.CloseFigure();

			// The photo is fetched with a margin that covers the knobs.
			int margin = (int)Math.Ceiling(scale * 0.2f) + 1;
			IPhoto piece = handler.GetPiece(location, new Size(size.Width + 2 * margin, size.Height + 2 * margin));
			using (TextureBrush brush = new TextureBrush(piece.RawImage))
			{
				brush.TranslateTransform(location.X - margin, location.Y - margin);
				graphics.FillPath(brush, path);
			}
			LabColor edgeColor = LabColor.FromLab(color);
			edgeColor.SetL(edgeColor.L * 0.5);
			using (Pen pen = new Pen(Color.FromArgb(160, edgeColor.ToRgb()), Math.Max(1f, scale / 40f)))
			{
				graphics.DrawPath(pen, path);
			}
		}
	}

	/// <summary>
	/// Adds one edge from start to end; sign 0 is a straight edge, +1 a knob along the outward
	/// normal and -1 a hole.
	/// </summary>
	private static void AddEdge(GraphicsPath path, PointF start, PointF end, PointF normal, int sign, float scale)
	{
		if (sign == 0)
		{
			path.AddLine(start, end);
			return;
		}
		float dx = end.X - start.X, dy = end.Y - start.Y;
		PointF[] points = new PointF[PuzzleStyler.Knob.Length / 2];
		for (int i = 0; i < points.Length; i++)
		{
			float along = PuzzleStyler.Knob[2 * i], outward = PuzzleStyler.Knob[2 * i + 1] * scale * sign;
			points[i] = new PointF(start.X + dx * along + normal.X * outward, start.Y + dy * along + normal.Y * outward);
		}
		path.AddLine(start, points[0]);
		path.AddBeziers(points);
		path.AddLine(points[points.Length - 1], end);
	}

	/// <summary>
	/// +1 or -1 for the edge at the left (vertical) or top (horizontal) of the given cell; the
	/// same edge always gives the same answer within one mosaic.
	/// </summary>
	private int EdgeSign(int column, int row, bool horizontal)
	{
		unchecked
		{
			int hash = this.seed ^ (column * 73856093) ^ (row * 19349663) ^ (horizontal ? 83492791 : 0);
			hash ^= hash >> 13;
			hash *= 0x5bd1e995;
			hash ^= hash >> 15;
			return (hash & 1) == 0 ? 1 : -1;
		}
	}

	protected override PieceSizer CreatePieceSizer()
	{
		return PieceSizing.DefaultTable();
	}
}
