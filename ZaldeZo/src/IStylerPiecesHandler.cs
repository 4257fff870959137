/*
 * Supplies a photo piece for a location and size; it is passed to IStillMosaicStyler.DrawPiece.
 */
using System.Drawing;

namespace ZaldeZo
{
	public interface IStylerPiecesHandler
	{
		IPhoto GetPiece(Point location, Size size);
	}
}
