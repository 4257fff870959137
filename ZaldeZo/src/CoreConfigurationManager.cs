/*
 * Lazily creates one default implementation for each service (photo factory, pieces map,
 * statistics factory), keeps it in a private static field and returns that same instance on every
 * later call. The fields are assigned only inside their getters, so callers always get these
 * defaults.
 */
namespace ZaldeZo
{
    public static class CoreConfigurationManager
    {
        private static IPhotoFactory photoFactory = null; 
        public static IPhotoFactory GetPhotoFactory()
        {
            if (photoFactory == null)
            {
                // Default
                photoFactory = new StandardPhotoFactory();
            }

            return photoFactory;
        }

        /// <summary>
        /// Like the photo factory, the map is created on the first call and then reused for every
        /// caller.
        /// </summary>
        private static IPiecesMap piecesMap = null;
        public static IPiecesMap GetPiecesMap()
        {
            if (piecesMap == null)
            {
                piecesMap = new ProximityPiecesMap();
            }

            return piecesMap;
        }

        private static IStatisticsFactory statisticsFactory = null;
        public static IStatisticsFactory GetStatisticsFactory()
        {
            if (statisticsFactory == null)
            {
                statisticsFactory = new AverageStatsGenerator();
            }

            return statisticsFactory;
        }
    }
}
