/*
 * Describes a mosaic styler: it prepares a grid of positioned pieces, draws one piece at a grid
 * index from a colour and an IStylerPiecesHandler, decorates output from input, finalizes, and
 * picks a piece size.
 */
using System.Drawing;

namespace ZaldeZo
{
	public interface IStillMosaicStyler
	{
		void PrepareMosaic(Rectangle drawRectangle, Size pieceSize, PositionedPiece[,] pieces);
		void DrawPiece(Graphics graphics, Point location, Point index, Size size, LabColor color, IStylerPiecesHandler piecesHandler);
		void DecorateMosaic(IPhoto inputPhoto, IPhoto outputPhoto, Rectangle drawRectangle, Size pieceSize);
		Size DetectPieceSize(Size surfaceSize, StillMosaicPieceSizeType pieceSizeType);
		void FinalizeMosaic();
		bool UseRandomness { get; }
	}
}
