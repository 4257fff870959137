namespace ZaldeZo
{
	public interface IPiecesMap
	{
		/// <summary>
		/// Pieces are stored and found by LabColor; randomness is chosen per call.
		/// </summary>
		IPhoto GetSimilarPiece(LabColor index, bool useRandomness);
		void AddPiece(LabColor index, IPhoto piece);
		int Count { get; }
		void Clear();
	}
}
