using System.Collections.Generic;

internal sealed class PieceCollection
{
	/// <summary>
	/// This field is public and mutable, so callers share and edit the same list.
	/// </summary>
	public List<MosaicPiece> Pieces = new List<MosaicPiece>();
}
