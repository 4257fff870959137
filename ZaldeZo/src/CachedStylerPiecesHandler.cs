/*
 * Forwards piece requests to a PiecesCacheManager, together with the GetPieceFromPointHandler
 * given at construction.
 */
using System.Drawing;
using SlimDX;

namespace ZaldeZo
{
    public class CachedStylerPiecesHandler : IStylerPiecesHandler
    {
        private PiecesCacheManager m_PiecesCacheManager;
        private GetPieceFromPointHandler m_PieceFromPointHandler;
        public CachedStylerPiecesHandler(PiecesCacheManager pieceCacheManager, GetPieceFromPointHandler pieceFromPointHandler)
        {
            m_PiecesCacheManager = pieceCacheManager;
            m_PieceFromPointHandler = pieceFromPointHandler;
        }

        public IPhoto GetPiece(Point location, Size size)
        {
            // PiecesCacheManager.GetPiece takes size first, then the handler, then location.
            return m_PiecesCacheManager.GetPiece(size, m_PieceFromPointHandler, location);
        }
    }
}
