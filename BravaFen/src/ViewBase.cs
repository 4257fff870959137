/*
 * Holds the render state for a scene renderer that draws a mosaic, a photo or a tinted caption.
 * Pan, ShowPhoto and DrawText do not store their arguments directly: each packs them into an
 * object array and passes it, with a handler that stores them, to the subclass's Dispatch, which
 * decides when that handler runs. SetSource attaches the context, lays out the mosaic and then
 * marks the view ready. Reset clears the ready flag. The ready and rendering flags are read and
 * written under lock(this).
 */
using System;
using System.Drawing;
using ZaldeZo;

internal abstract class ViewBase : ISceneRenderer
{
  protected Size CanvasSize;
  protected RenderTargetKind Target;

  private bool ready;
  private bool rendering;
  private FactoryContainer context;
  private MosaicBuilder frameSource;
  private float zoom;
  private float progress;
  private int level;
  private Rectangle bounds;
  private IPhoto photo;
  private string caption;
  private Color tint;
  private Point origin;
  private bool rightToLeft;

  protected abstract void Dispatch(ArgsHandler handler, RenderTargetKind kind, object[] args);

  /// <summary>
  /// Stays 1 until UpdateLayout finds that the surface size differs from CanvasSize.
  /// </summary>
  protected float ScaleFactor = 1f;

  protected ViewBase()
  {
  }

  // -------------------------------------------------------
  protected FactoryContainer GetContext()
  {
    return this.context;
  }

  private void SetContext(FactoryContainer value)
  {
    context = value;
  }

  protected MosaicBuilder GetFrameSource()
  {
    return this.frameSource;
  }

  private void SetFrameSource(MosaicBuilder value)
  {
    frameSource = value;
  }

  protected float GetZoom()
  {
    return this.zoom;
  }

  private void SetZoom(float value)
  {
    zoom = value;
  }

  protected float GetProgress()
  {
    return this.progress;
  }

  private void SetProgress(float value)
  {
    progress = value;
  }

  protected int GetLevel()
  {
    return this.level;
  }

  private void SetLevel(int value)
  {
    level = value;
  }

  protected Rectangle GetBounds()
  {
    return this.bounds;
  }

  private void SetBounds(Rectangle value)
  {
    bounds = value;
  }

  protected IPhoto GetPhoto()
  {
    return this.photo;
  }

  private void SetPhoto(IPhoto value)
  {
    photo = value;
  }

  protected string GetCaption()
  {
    return this.caption;
  }

  private void SetCaption(string value)
  {
    caption = value;
  }

  protected Color GetTint()
  {
    return this.tint;
  }

  private void SetTint(Color value)
  {
    tint = value;
  }

  protected Point GetOrigin()
  {
    return this.origin;
  }

  private void SetOrigin(Point value)
  {
    origin = value;
  }

  // -------------------------------------------------------
  // Scales the mosaic to the canvas and centres it.
  protected void UpdateLayout()
  {
    Size size = GetContext().GetAnimationSettings().GetSurfaceSize();
    if (CanvasSize != size)
    {
      // The larger side is taken from the canvas and the smaller from the surface. For example,
      // with a canvas of 800x600, a surface of 400x300 and fit mode, the factor is 300/800 =
      // 0.375. The size becomes 150x112 and the origin becomes (325, 244).
      int larger = Math.Max(CanvasSize.Width, CanvasSize.Height);
      int smaller = Math.Min(size.Width, size.Height);
      if (GetContext().GetAnimationSettings().GetScaleToCover())
      {
        ScaleFactor = (float)larger / (float)smaller;
      }
      else
      {
        ScaleFactor = (float)smaller / (float)larger;
      }
      size = new Size((int)(size.Width * ScaleFactor), (int)(size.Height * ScaleFactor));
    }
    // In cover mode the scaled size can exceed the canvas, which makes the origin negative. Bounds
    // clips it to the canvas, and its right and bottom edges are inclusive, which is why 1 is
    // subtracted.
    SetOrigin(new Point((CanvasSize.Width - size.Width) / 2, (CanvasSize.Height - size.Height) / 2));
    SetBounds(Rectangle.FromLTRB(
      Math.Max(GetOrigin().X, 0),
      Math.Max(GetOrigin().Y, 0),
      Math.Min(GetOrigin().X + size.Width - 1, CanvasSize.Width - 1),
      Math.Min(GetOrigin().Y + size.Height - 1, CanvasSize.Height - 1)));
  }

  protected virtual void OnContextAttached()
  {
  }

  protected virtual void OnReset()
  {
  }

  protected virtual void DisposeState()
  {
  }

  protected void ApplyPhotoArgs(object[] args)
  {
    SetPhoto(args[0] as IPhoto);
  }

  // -------------------------------------------------------
  public void Pan(MosaicBuilder builder, float zoom, float progress)
  {
    // args[0] is read both as a MosaicBuilder and as an IPhoto. Because of the 'as' cast, the
    // photo becomes null when the builder does not implement IPhoto.
    ArgsHandler handler = new ArgsHandler((object[] args) =>
    {
      MosaicBuilder source = args[0] as MosaicBuilder;
      SetLevel(source.GetLevel());
      SetFrameSource(source);
      // Unboxing needs a boxed float, which the array built below provides.
      SetZoom((float)args[1]);
      SetProgress((float)args[2]);
      SetPhoto(args[0] as IPhoto);
    });
    object[] values = new object[3];
    values[0] = builder;
    values[1] = zoom;
    values[2] = progress;
    // The fields change only when Dispatch invokes the handler, not as a direct effect of this
    // call.
    this.Dispatch(handler, RenderTargetKind.Frame, values);
  }

  public void ShowPhoto(IPhoto photo)
  {
    // The handler takes args[0] as the photo; any value that is not an IPhoto leaves the photo
    // null.
    ArgsHandler handler = new ArgsHandler(ApplyPhotoArgs);
    object[] values = new object[1];
    values[0] = photo;
    this.Dispatch(handler, RenderTargetKind.Photo, values);
  }

  public void DrawText(string text, Color color)
  {
    ArgsHandler handler = new ArgsHandler((object[] args) =>
    {
      SetCaption(args[0] as string);
      SetTint((Color)args[1]);
    });
    object[] values = new object[2];
    values[0] = text;
    values[1] = color;
    this.Dispatch(handler, RenderTargetKind.Text, values);
  }

  public virtual void PreProcess(MosaicBuilder builder)
  {
  }

  public virtual void ReleaseResources(MosaicBuilder builder)
  {
  }

  // -------------------------------------------------------
  public void SetSource(FactoryContainer container)
  {
    // The context must be set first, because UpdateLayout reads the surface settings through
    // GetContext. Ready is set last, so IsReady returns true only after the layout and the hook
    // have run.
    SetContext(container);
    UpdateLayout();
    OnContextAttached();
    lock (this)
    {
      this.ready = true;
    }
  }

  public void Reset()
  {
    // The subclass hook runs while the view is still marked ready.
    OnReset();
    lock (this)
    {
      this.ready = false;
    }
  }

  /// <summary>
  /// Tests and sets the flag under one lock, so only one caller at a time gets true. A caller that
  /// gets true must call EndRender, or every later attempt returns false.
  /// </summary>
  protected bool TryBeginRender()
  {
    lock (this)
    {
      if (rendering)
      {
        return false;
      }
      this.rendering = true;
      return true;
    }
  }

  protected void EndRender()
  {
    lock (this)
    {
      this.rendering = false;
    }
  }

  protected bool IsReady()
  {
    lock (this)
    {
      return ready;
    }
  }

  public bool IsRightToLeft()
  {
    return this.rightToLeft;
  }

  public void SetRightToLeft(bool value)
  {
    rightToLeft = value;
  }

  // -------------------------------------------------------
  protected delegate void RenderHandler(ArgsHandler handler, RenderTargetKind kind, params object[] args);

  /// <summary>
  /// Tells Dispatch which public call produced the arguments.
  /// </summary>
  protected enum RenderTargetKind : int
  {
    None = 0,
    Frame = 1,
    Photo = 2,
    Text = 3,
  }

  protected delegate void ArgsHandler(params object[] args);
}
