using System;
using System.Drawing;
using ZaldeZo;
using System.Windows.Forms;
using BravaFen.Properties;
using System.Threading;

/// <summary>
/// Draws the screensaver onto a WinForms control through a DirectXEngine. Dispatch moves calls onto
/// the control's thread, claims the render with TryBeginRender, records which kind of target to
/// draw, runs the handler and forces an immediate repaint. The control's Paint handler then draws a
/// zoomed frame, a black loading screen or a caption according to Target, and calls EndRender.
/// PreProcess and ReleaseResources load and clear engine images for a mosaic builder, and
/// OnContextAttached clears the surface and sets the clip bounds.
/// </summary>
internal sealed class ScreensaverView : ViewBase
{
    /// <summary>
    /// Set once in AttachEngine from the constructor, so every later member can use it.
    /// </summary>
    private DirectXEngine engine;

    private Control targetControl;

    private readonly ManualResetEvent eventStop = new ManualResetEvent(false);

    public ScreensaverView(Control target)
    {
        // CanvasSize is taken once here; later resizes only reset the engine's device.
        CanvasSize = target.Size;
        targetControl = target;
        AttachEngine();
    }

    private void AttachEngine()
    {
        engine = new DirectXEngine();
        engine.InitializeEngine(targetControl);
        // EndRender runs on every Paint, including when Target matches no case or a draw method
        // returns early because the view is not ready.
        targetControl.Paint += new PaintEventHandler((object eventSender, PaintEventArgs eventArgs) =>
        {
            switch (Target)
            {
                case RenderTargetKind.Frame:
                    OnDrawFrame(eventArgs);
                    break;
                case RenderTargetKind.Photo:
                    OnDrawLoadingScreen(eventArgs);
                    break;
                case RenderTargetKind.Text:
                    OnDrawText(eventArgs);
                    break;
            }
            EndRender();
        });
        targetControl.Resize += new EventHandler(OnTargetResize);
    }

    private void OnTargetResize(object eventSender, EventArgs eventArgs)
    {
        if (engine != null)
        {
            // Resizing resets the device but leaves CanvasSize unchanged.
            engine.ResetDevice();
        }
    }

    private void OnDrawText(PaintEventArgs eventArgs)
    {
        if (!IsReady())
        {
            return;
        }
        SizeF clip = engine.ClipBounds.Size;
        float max = System.Math.Max(clip.Width, clip.Height);
        // Font size follows the larger clip side: a 1920 by 1080 clip gives 1920 / 45, about 42.7.
        float ptSize = (max / 45F);
        engine.PrePaint(eventArgs);
        engine.PaintBackground(eventArgs, Brushes.Black);
        System.Drawing.Font font = new Font(FontFamily.GenericSansSerif, ptSize, FontStyle.Regular);
        eventArgs.Graphics.MeasureString(GetCaption(), font);
        engine.PaintText(eventArgs, GetCaption(), font, GetTint(), new PointF(0.5F, 0.5F), true, Color.FromArgb(40, 255, 255, 255), new Point(1, 1), 1F, 0F, IsRightToLeft());
        engine.PostPaint(eventArgs);
    }

    private void OnDrawLoadingScreen(PaintEventArgs eventArgs)
    {
        if (!IsReady())
        {
            return;
        }
        engine.PrePaint(eventArgs);
        // The loading screen is only a black fill, with no image or text.
        engine.PaintBackground(eventArgs, Brushes.Black);
        engine.PostPaint(eventArgs);
    }

    /// <summary>
    /// Paints only when the frame source's level equals this view's level. Views at other levels
    /// leave the surface as it was.
    /// </summary>
    private void OnDrawFrame(PaintEventArgs eventArgs)
    {
        if (!IsReady())
        {
            return;
        }
        if (GetFrameSource() != null && GetLevel() == GetFrameSource().GetLevel())
        {
            engine.PrePaint(eventArgs);
            float drawingScale = GetContext().GetAnimationSettings().GetScaleFactor();
            float viewScale = ScaleFactor;
            PointF cellRatio = GetFrameSource().GetCellRatio();
            // Each zoom factor moves from 1 toward the cell ratio as GetZoom grows, then is
            // divided by the drawing scale. For example, ratio 4, zoom 0.5 and scale 1 give (3 *
            // 0.5 + 1) = 2.5 before the division.
            float zoomX = viewScale * ((cellRatio.X - 1F) * GetZoom() + 1F) / drawingScale;
            // Same formula as zoomX, applied to the Y cell ratio.
            float zoomY = ScaleFactor * ((GetFrameSource().GetCellRatio().Y - 1F) * GetZoom() + 1F) / drawingScale;
            Rectangle selection = GetFrameSource().GetSelection();
            Point selectionLocation = selection.Location;
            // The selection's top-left is scaled by the full cell ratio times the zoom, so the
            // selected cell slides from its place at zoom 0 onto GetOrigin at zoom 1, where it fills
            // the view.
            Point anchorPoint = new Point(
                (int)(-selectionLocation.X * (ScaleFactor * GetFrameSource().GetCellRatio().X * GetZoom()) + GetOrigin().X),
                (int)(-GetFrameSource().GetSelection().Location.Y * (ScaleFactor * GetFrameSource().GetCellRatio().Y * GetZoom())) + GetOrigin().Y);
            if (GetFrameSource().GetCroppedPhoto() != null)
            {
                // Cross-fade between the two images. GetProgress 0.3 gives alpha 76, so the cropped
                // photo draws at 179 and the thumbnail at 76. Values of 1 or more clamp to 255.
                int alpha = Math.Min((int)(255F * GetProgress()), 255);
                // The cropped photo is drawn first, so the thumbnail at the given alpha blends
                // over it.
                engine.PaintImage(eventArgs, GetFrameSource().GetCroppedPhoto().RawImage, anchorPoint, 255 - alpha, zoomX, zoomY, 0F);
                engine.PaintImage(eventArgs, GetFrameSource().GetThumbnail().RawImage, anchorPoint, alpha, zoomX, zoomY, 0F);
            }
            else
            {
                // With no cropped photo there is nothing to fade from, so the thumbnail draws
                // fully opaque.
                engine.PaintImage(eventArgs, GetFrameSource().GetThumbnail().RawImage, anchorPoint, 255, zoomX, zoomY, 0F);
            }
            engine.PostPaint(eventArgs);
        }
    }

    public override void PreProcess(MosaicBuilder builder)
    {
        // The cropped photo is optional and preloaded only when present; the thumbnail is always
        // preloaded, so it must be non-null.
        if (builder.GetCroppedPhoto() != null)
        {
            engine.PreProcessImage(builder.GetCroppedPhoto().RawImage);
        }
        engine.PreProcessImage(builder.GetThumbnail().RawImage);
    }

    public override void ReleaseResources(MosaicBuilder builder)
    {
        // Clears all engine resources, whichever builder is passed.
        engine.ClearResources();
    }

    protected override void OnContextAttached()
    {
        base.OnContextAttached();
        engine.ClearSurface();
        // OnDrawText later reads these bounds back through engine.ClipBounds to size its font.
        engine.SetClipBounds(GetBounds());
    }

    protected override void DisposeState()
    {
        base.DisposeState();
        // The engine is finalized after the base state has been disposed.
        engine.FinalizeEngine();
    }

    protected override void Dispatch(ArgsHandler handler, RenderTargetKind target, params object[] arguments)
    {
        // Nothing is dispatched before the view is ready.
        if (!IsReady())
        {
            return;
        }
        // Any exception from marshalling, the handler or painting is swallowed, so that dispatch
        // is simply skipped.
        try
        {
            if (targetControl != null && targetControl.InvokeRequired)
            {
                // A call from another thread is sent synchronously to the control's thread with
                // the same arguments, and this call returns once that one finishes.
                targetControl.Invoke(new RenderHandler(Dispatch), new object[] { handler, target, arguments });
                return;
            }
            // When TryBeginRender refuses, the call is dropped, not queued.
            if (!TryBeginRender())
            {
                return;
            }
            // Target must be set before the repaint so the Paint handler picks the matching draw
            // method.
            Target = target;
            handler.Invoke(arguments);
            // Invalidate followed by Update paints synchronously, so the Paint handler and its
            // EndRender run before Dispatch returns.
            targetControl.Invalidate(false);
            targetControl.Update();
        }
        catch
        {
        }
    }
}
