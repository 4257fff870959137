using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace ZaldeZo
{
    public abstract class StandardStatsFactory : IStatisticsFactory
    {
        // cache file to store already computed results
        private string cacheFilePath;

        // determine if the cache data has changed during the execution,
        // so can be written to disk on deinitialization (if needed)
        private bool changedData;

        // becomes 'true' after initial data load
        private bool initialized;

        private CachedColors cachedColors = new CachedColors();

        public StandardStatsFactory()
        {
            // determine cache file
            cacheFilePath = Path.Combine(Configuration.CachedDataFolder, this.CacheFilename);
        }

        public LabColor ComputePhotoColor(IPhoto photo)
        {
            LabColor color = null;

            lock (this.cachedColors)
            {
                if (!initialized)
                    Initialize();

                // try to get color from cache
                color = cachedColors.GetColor(photo.Key);
            }

            if (color == null)
            {
                // do compute
                color = InternalComputePhotoColor(photo);
                changedData = true;

                // add result to cache
                lock (this.cachedColors)
                {
                    this.cachedColors.AddColor(photo.Key, color);
                }
            }
            // return result
            return color;
        }

        public LabColor ComputeAreaColor(IPhoto photo, Rectangle area)
        {
            return this.InternalComputeAreaColor(photo, area);
        }

        public void Flush()
        {
            this.Save();
        }

        protected abstract LabColor InternalComputePhotoColor(IPhoto photo);

        protected abstract LabColor InternalComputeAreaColor(IPhoto photo, Rectangle rect);

        protected abstract string CacheFilename { get; }

        #region serialization
        /// <summary>
        /// Saves the content of the cache to disk, if needed.
        /// </summary>
        public void Save()
        {
            lock (this.cachedColors)
            {
                if (!changedData)
                    return;
                XmlSerializer formatter = new XmlSerializer(typeof(CachedColors));
                FileStream fstream = null;
                try
                {
                    try
                    {
                        fstream = new FileStream(cacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read);
                        formatter.Serialize(fstream, cachedColors);
                        fstream.Close();
                    }
                    catch
                    {
                        // just let it fail, everything done here is optional anyway
                    }
                }
                finally
                {
                    if (fstream != null)
                    {
                        fstream.Close();
                        fstream = null;
                    }
                }
                changedData = false;
            }
        }
        /// <summary>
        /// Initializes caching functionality and loads up data, if any.
        /// </summary>
        private void Initialize()
        {
            FileStream s = null;
            XmlSerializer formatter = null;
            lock (this.cachedColors)
            {
                if (File.Exists(this.cacheFilePath))
                {
                    s = null;
                    try
                    {
                        try
                        {
                            //xml serialization
                            formatter = new XmlSerializer(typeof(CachedColors));
                            s = File.OpenRead(this.cacheFilePath);
                            this.cachedColors = formatter.Deserialize(s) as CachedColors;
                        }
                        catch
                        {
                            cachedColors = new CachedColors();
                        }
                    }
                    finally
                    {
                        formatter = null;
                        if (s != null)
                        {
                            s.Close();
                        }
                    }
                }
                changedData = false;
                initialized = true;
            }
        }
        #endregion
    }
}
