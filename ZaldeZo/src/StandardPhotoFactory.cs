/*
 * Hands out photo objects: path-based photos are cached so a path always yields the same instance,
 * while each bitmap gets a new one.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ZaldeZo
{
    public class StandardPhotoFactory : IPhotoFactory
    {
        private Dictionary<string, IPhoto> photoCache = new Dictionary<string, IPhoto>();

        public StandardPhotoFactory()
        {
        }

        public IPhoto GetPhoto(string path)
        {
            // The lock keeps two threads from each adding a photo for the same path.
            lock (this.photoCache)
            {
                if (photoCache.ContainsKey(path))
                    return photoCache[path];
                IPhoto photo = new LazyPhoto(path);
                photoCache.Add(path, photo);
                return photo;
            }
        }

        public IPhoto GetPhoto(Bitmap rawPhoto)
        {
            return new LazyPhoto(rawPhoto);
        }
    }
}
