/*
 * Delegate that takes a point and returns an IPhoto piece.
 */
using System.Drawing;

namespace ZaldeZo
{
	public delegate IPhoto GetPieceFromPointHandler(Point point);
}
