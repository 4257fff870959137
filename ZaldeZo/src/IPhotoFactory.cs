/*
 * Creates an IPhoto either from a Bitmap in memory or from a string.
 */
using System.Drawing;

namespace ZaldeZo
{
	public interface IPhotoFactory
	{
		IPhoto GetPhoto(Bitmap rawPhoto);
		IPhoto GetPhoto(string photo);
	}
}
