/*
 * A list of photos that also exposes an IPiecesMap.
 */
using System.Collections.Generic;

namespace ZaldeZo
{
	public interface IPhotoRepository : IList<IPhoto>
	{
		IPiecesMap PiecesMap { get; }
	}
}
