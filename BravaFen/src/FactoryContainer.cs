using ZaldeZo;

/// <summary>
/// Holds the shared factories and settings; each getter returns null until its internal setter is
/// called, and setters replace the value without any check.
/// </summary>
internal sealed class FactoryContainer {
    /// <summary>
    /// These four fields are the whole state, and each getter and setter pair reads or writes one
    /// of them directly, so a setter's change shows in every later getter call on the same
    /// instance.
    /// </summary>
    private IStatisticsFactory statisticsFactory;

    private IPhotoProvider photoProvider;

    private IPhotoFactory photoFactory;

    private AnimationSettings animationSettings;

    /// <summary>
    /// Stores all four arguments as given, so a null argument stays null until its matching setter
    /// replaces it.
    /// </summary>
    public FactoryContainer(IStatisticsFactory statisticsFactory, IPhotoProvider photoProvider, IPhotoFactory photoFactory, AnimationSettings animationSettings) {
        this.statisticsFactory = statisticsFactory;
        this.photoProvider = photoProvider;
        this.photoFactory = photoFactory;
        this.animationSettings = animationSettings;
    }

    public IStatisticsFactory GetStatisticsFactory() {
        return statisticsFactory;
    }

    /// <summary>
    /// Internal, so only code in the same assembly can swap the value, while the public getters let
    /// any caller read it.
    /// </summary>
    internal void SetStatisticsFactory(IStatisticsFactory value) {
        statisticsFactory = value;
    }

    public IPhotoProvider GetPhotoProvider() {
        return photoProvider;
    }

    internal void SetPhotoProvider(IPhotoProvider value) {
        photoProvider = value;
    }

    public IPhotoFactory GetPhotoFactory() {
        return photoFactory;
    }

    internal void SetPhotoFactory(IPhotoFactory value) {
        photoFactory = value;
    }

    public AnimationSettings GetAnimationSettings() {
        return animationSettings;
    }

    /// <summary>
    /// The last call wins, and passing null makes GetAnimationSettings return null afterwards.
    /// </summary>
    internal void SetAnimationSettings(AnimationSettings value) {
        animationSettings = value;
    }
}
