using System.Drawing;

namespace ZaldeZo
{
	/// <summary>
	/// Mosaic maps of tiles and query them based on a given color.
	/// </summary>
	public class SimplePiecesMap : IPiecesMap
	{
		PieceCollection list = new PieceCollection();

		/// <summary>
		/// Creates a new instance of SimplePiecesMap
		/// </summary>
		public SimplePiecesMap()
		{
		}

		public IPhoto GetSimilarPiece(LabColor color, bool useRandomness)
		{
			double dist;
			double minDist = double.MaxValue;
			MosaicPiece bestPiece = null;

			lock (this.list)
			{
				foreach (MosaicPiece data in this.list.Pieces)
				{
					dist = color.ComputeDistance(data.Color);
					if (dist < minDist)
					{
						minDist = dist;
						bestPiece = data;
					}
				}
			}
			// An empty map has no piece to give.
			return bestPiece == null ? null : bestPiece.Photo;
		}

		public void AddPiece(LabColor color, IPhoto piece)
		{
			lock (this.list)
			{
				this.list.Pieces.Add(new MosaicPiece(piece, color));
			}
		}

		public int Count
		{
			get
			{
				return this.list.Pieces.Count;
			}
		}

		public void Clear()
		{
			this.list = new PieceCollection();
		}
	}
}
