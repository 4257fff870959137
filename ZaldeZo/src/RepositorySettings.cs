using System.Xml.Serialization;

namespace ZaldeZo
{
    /// <summary>
    /// Contains all the parameters that configure the repository behavior
    /// </summary>
    public class RepositorySettings
    {
        public IPhotoFactory PhotoFactory;
        public IStatisticsFactory StatsFactory;
        public IRepositoryCriteria[] Criterias;
        public int MinimumPhotos;
        public int MaximumPhotos;
        public int MaximumLoadingTime;
        /// <summary>
        /// Full mode applies unless a caller sets another mode.
        /// </summary>
        public RepositoryMode Mode = RepositoryMode.Full;
    }
}
