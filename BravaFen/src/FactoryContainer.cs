using ZaldeZo;

/// <summary>
/// Holds the shared factories and settings; each getter returns null until its internal setter is
/// called, and setters replace the value without any check.
/// </summary>
internal sealed class FactoryContainer {
    private IStatisticsFactory statisticsFactory;

    private IPhotoProvider store;

    private IPhotoFactory photoFactory;

    private AnimationSettings dataStore;

    public FactoryContainer(IStatisticsFactory statisticsFactory, IPhotoProvider store, IPhotoFactory photoFactory, AnimationSettings dataStore) {
        this.statisticsFactory = statisticsFactory;
        this.store = store;
        this.photoFactory = photoFactory;
        this.dataStore = dataStore;
    }

    public IStatisticsFactory GetStatisticsFactory() {
        return statisticsFactory;
    }

    internal void SetStatisticsFactory(IStatisticsFactory value) {
        statisticsFactory = value;
    }

    public IPhotoProvider GetStore() {
        return store;
    }

    internal void SetStore(IPhotoProvider value) {
        store = value;
    }

    public IPhotoFactory GetPhotoFactory() {
        return photoFactory;
    }

    internal void SetPhotoFactory(IPhotoFactory value) {
        photoFactory = value;
    }

    public AnimationSettings GetDataStore() {
        return dataStore;
    }

    internal void SetDataStore(AnimationSettings value) {
        dataStore = value;
    }
}
