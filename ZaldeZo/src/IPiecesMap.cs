/*
 * Stores photos under Lab colours and returns a similar one, optionally with randomness.
 */
namespace ZaldeZo
{
	public interface IPiecesMap
	{
		IPhoto GetSimilarPiece(LabColor color, bool useRandomness);
		void AddPiece(LabColor color, IPhoto piece);
		int Count { get; }
		void Clear();
	}
}
