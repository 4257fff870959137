using System;
using System.Linq;
using ZaldeZo;
using System.Drawing;

/// <summary>
/// Settings of the mosaic animation.
/// </summary>
internal sealed class AnimationSettings
{
    /// <summary>
    /// Size of the screen.
    /// </summary>
    private Size screenSize;

    /// <summary>
    /// Size of the drawing surface.
    /// </summary>
    private Size surfaceSize;

    /// <summary>
    /// Half of the size of the drawing surface.
    /// </summary>
    private Size halfSize;

    /// <summary>
    /// Number of levels.
    /// </summary>
    private Int32 levelCount;

    /// <summary>
    /// Frames per second.
    /// </summary>
    private Int32 fps;

    /// <summary>
    /// Time between frames, in milliseconds.
    /// </summary>
    private Double frameDelay;

    /// <summary>
    /// Duration of a stage.
    /// </summary>
    private Int32 stageDuration;

    /// <summary>
    /// Delay between stages.
    /// </summary>
    private Int32 delay;

    /// <summary>
    /// Additional delay on the first stage.
    /// </summary>
    private Int32 firstStageDelay;

    /// <summary>
    /// Type of the animation.
    /// </summary>
    private AnimationType animationType;

    /// <summary>
    /// Number of columns (X) and rows (Y) per grid.
    /// </summary>
    private Point gridCount;

    /// <summary>
    /// Quality of the drawing.
    /// </summary>
    private ScreensaverQualities quality;

    /// <summary>
    /// Scale factor of the drawing.
    /// </summary>
    private Int32 scaleFactor;

    /// <summary>
    /// Determines whether the mosaic is scaled to cover the whole canvas rather than shrunk.
    /// </summary>
    private Boolean scaleToCover;

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="screenSize">Size of the screen.</param>
    /// <param name="surfaceSize">Size of the drawing surface.</param>
    /// <param name="halfSize">Half of the size of the drawing surface.</param>
    public AnimationSettings(Size screenSize, Size surfaceSize, Size halfSize, 
        Int32 fps, Int32 stageDuration, Int32 delay, AnimationType animationType,
        Boolean highQuality, Boolean scaleToCover)
    {
        this.SetFps(fps);
        // The frame delay is in milliseconds; for example, 25 fps gives 1000 / 25 = 40 ms. A zero
        // fps gives Infinity, not an exception, because the division is done in double.
        this.SetFrameDelay(1000d / fps);
        this.SetScreenSize(screenSize);

        this.SetSurfaceSize(surfaceSize);

        this.SetStageDuration(stageDuration);
        this.SetHalfSize(halfSize);

        // Surface over half size is integer division. With halfSize equal to half the surface this
        // gives 2x2; for example, 960 / 480 = 2. A zero half-size dimension throws
        // DivideByZeroException.
        this.SetGridCount(new Point(this.GetSurfaceSize().Width / this.GetHalfSize().Width, this.GetSurfaceSize().Height / this.GetHalfSize().Height));
        // The level count is ceil(log base n of the largest surface side) minus 1, where n is the
        // larger grid count. For example, with a 960-pixel side and n = 2: log2(960) ≈ 9.9, which
        // rounds up to 10, giving 9 levels. With n = 1 the logarithm's base is 1, so the result is
        // not a usable count.
        this.SetLevelCount((Int32)Math.Ceiling(Math.Log(Math.Max(surfaceSize.Width, surfaceSize.Height), Math.Max(GetGridCount().X, GetGridCount().Y))) - 1);

        this.SetDelay(delay);

        if (highQuality == false)
        {
            this.SetScaleFactor(1);
        }
        else
        {
            // In high quality, drawing is scaled by the larger grid count, for example 2;
            // otherwise it is drawn at 1:1.
            this.SetScaleFactor(Math.Max(GetGridCount().X, GetGridCount().Y));
        }
        this.SetAnimationType(animationType);
        this.SetScaleToCover(scaleToCover);
        // The quality is set to Best here, so callers must call SetQuality after construction to
        // change it, as the form does.
        this.SetQuality(ScreensaverQualities.Best);
    }

    /// <summary>
    /// Gets the size of the screen.
    /// </summary>
    public Size GetScreenSize()
    {
        return this.screenSize;
    }

    /// <summary>
    /// Sets the size of the screen.
    /// </summary>
    /// <param name="value">Size of the screen.</param>
    public void SetScreenSize(Size value)
    {
        this.screenSize = value;
    }

    /// <summary>
    /// Gets the size of the drawing surface.
    /// </summary>
    public Size GetSurfaceSize()
    {
        return this.surfaceSize;
    }

    /// <summary>
    /// Sets the size of the drawing surface.
    /// </summary>
    /// <param name="value">Size of the drawing surface.</param>
    public void SetSurfaceSize(Size value)
    {
        this.surfaceSize = value;
    }

    /// <summary>
    /// Gets half of the size of the drawing surface.
    /// </summary>
    public Size GetHalfSize()
    {
        return this.halfSize;
    }

    /// <summary>
    /// Sets half of the size of the drawing surface.
    /// </summary>
    /// <param name="value">Half of the size of the drawing surface.</param>
    public void SetHalfSize(Size value)
    {
        this.halfSize = value;
    }

    /// <summary>
    /// Gets the number of levels.
    /// </summary>
    public Int32 GetLevelCount()
    {
        return this.levelCount;
    }

    /// <summary>
    /// Sets the number of levels.
    /// </summary>
    /// <param name="value">Number of levels.</param>
    public void SetLevelCount(Int32 value)
    {
        this.levelCount = value;
    }

    /// <summary>
    /// Gets the frames per second.
    /// </summary>
    public Int32 GetFps()
    {
        return this.fps;
    }

    /// <summary>
    /// Sets the frames per second.
    /// </summary>
    /// <param name="value">Frames per second.</param>
    public void SetFps(Int32 value)
    {
        this.fps = value;
    }

    /// <summary>
    /// Gets the time between frames.
    /// </summary>
    public Double GetFrameDelay()
    {
        return this.frameDelay;
    }

    /// <summary>
    /// Sets the time between frames.
    /// </summary>
    /// <param name="value">milliseconds.</param>
    public void SetFrameDelay(Double value)
    {
        this.frameDelay = value;
    }

    /// <summary>
    /// Gets the duration of a stage.
    /// </summary>
    public Int32 GetStageDuration()
    {
        return this.stageDuration;
    }

    /// <summary>
    /// Sets the duration of a stage.
    /// </summary>
    /// <param name="value">Animation duration on milliseconds.</param>
    public void SetStageDuration(Int32 value)
    {
        this.stageDuration = value;
    }

    /// <summary>
    /// Gets the delay between stages.
    /// </summary>
    public Int32 GetDelay()
    {
        return this.delay;
    }

    /// <summary>
    /// Sets the delay between stages.
    /// </summary>
    /// <param name="value">Delay between stages.</param>
    public void SetDelay(Int32 value)
    {
        this.delay = value;
    }

    /// <summary>
    /// Gets the delay on the first stage.
    /// </summary>
    public Int32 GetFirstStageDelay()
    {
        return this.firstStageDelay;
    }

    /// <summary>
    /// Sets the delay on the first stage.
    /// </summary>
    /// <param name="value">Additional delay on the first stage.</param>
    public void SetFirstStageDelay(Int32 value)
    {
        this.firstStageDelay = value;
    }

    /// <summary>
    /// Gets the type of the animation.
    /// </summary>
    public AnimationType GetAnimationType()
    {
        return this.animationType;
    }

    /// <summary>
    /// Sets the type of the animation.
    /// </summary>
    /// <param name="value">The type of animation.</param>
    public void SetAnimationType(AnimationType value)
    {
        this.animationType = value;
    }

    /// <summary>
    /// Gets the number of columns and rows per grid.
    /// </summary>
    public Point GetGridCount()
    {
        return this.gridCount;
    }

    /// <summary>
    /// Sets the number of columns and rows per grid.
    /// </summary>
    public void SetGridCount(Point value)
    {
        this.gridCount = value;
    }

    /// <summary>
    /// Gets the quality of the drawing.
    /// </summary>
    public ScreensaverQualities GetQuality()
    {
        return this.quality;
    }

    /// <summary>
    /// Sets the quality of the drawing.
    /// </summary>
    /// <param name="value">The quality of the drawing.</param>
    public void SetQuality(ScreensaverQualities value)
    {
        this.quality = value;
    }

    /// <summary>
    /// Gets the scale factor of the drawing.
    /// </summary>
    public Int32 GetScaleFactor()
    {
        return this.scaleFactor;
    }

    /// <summary>
    /// Sets the scale factor of the drawing.
    /// </summary>
    /// <param name="value">The scale factor.</param>
    public void SetScaleFactor(Int32 value)
    {
        this.scaleFactor = value;
    }

    /// <summary>
    /// Gets whether the mosaic is scaled to cover the whole canvas.
    /// </summary>
    public Boolean GetScaleToCover()
    {
        return this.scaleToCover;
    }

    /// <summary>
    /// Sets whether the mosaic is scaled to cover the whole canvas.
    /// </summary>
    /// <param name="value">True to scale the mosaic to cover the canvas.</param>
    private void SetScaleToCover(Boolean value)
    {
        this.scaleToCover = value;
    }

    /// <summary>
    /// Transforms a linear progress value according to the easing of the 
    /// given animation type.
    /// </summary>
    /// <param name="value">Value to be transfrmed. Must be between 0 and 1 inclusive.</param>
    /// <param name="animationType">Type of the animation if the transformation.</param>
    /// <returns>Interpolated transformed value.</returns>
    public static float ApplyEasing(float value, AnimationType animationType)
    {
        switch (animationType)
        {
            case AnimationType.Linear:
                return value;
            case AnimationType.EaseOut:
                // This is 1 - (1 - v)^2, which starts fast and slows down. Abs has no effect on an
                // even power; for example, v = 0.5 gives 0.75.
                return (float)(-Math.Abs(Math.Pow(value - 1, 2)) + 1);
            case AnimationType.EaseIn:
                return (float)Math.Pow(value, 2);
            case AnimationType.FastEaseOut:
                // This is 1 - (1 - v)^4, a sharper version of the curve above; for example, v =
                // 0.5 gives 0.9375.
                return (float)(-Math.Abs(Math.Pow(value - 1, 4)) + 1);
            case AnimationType.FastEaseIn:
                return (float)Math.Pow(value, 4);
            case AnimationType.EaseInOut:
                // The value is split at the halfway point, and each half is remapped to 0 to 1,
                // eased, then scaled back into its half. At 0.5 both branches meet at 0.5, so the
                // curve has no jump.
                if (value <= 0.5)
                    return ApplyEasing(value * 2, AnimationType.EaseOut) / 2;
                else
                    return ApplyEasing((value - 0.5f) * 2, AnimationType.EaseIn) / 2 + 0.5f;

            case AnimationType.EaseOutIn:
                // This reverses EaseInOut: it is slow at both ends, fast through the middle, and
                // passes through 0.5 at 0.5. For example, v = 0.25 gives 0.5^2 / 2 = 0.125.
                if (value <= 0.5)
                    return ApplyEasing(value * 2, AnimationType.EaseIn) / 2;
                else
                    return ApplyEasing((value - 0.5f) * 2, AnimationType.EaseOut) / 2 + 0.5f;
            default:
                // EaseInOut and EaseOutIn call back into this method only with the four phase
                // types, so the recursion always ends.
                throw new Exception("Not valid animation type");
        }
    }
}
