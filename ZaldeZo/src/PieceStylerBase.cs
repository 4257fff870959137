/*
 * Paints each mosaic piece as an ellipse in one of five styles, fixed at construction. PaintPiece
 * dispatches by that style to a drawing method. Color and Frame use only the piece colour. The
 * other three styles fetch the photo piece from the pieces handler by its source location and
 * paint it on the canvas at the given position. The overlay image is loaded once in the
 * constructor, and copies scaled to each piece size are kept in a cache shared by the clipped and
 * framed-colour styles. FinalizeMosaic disposes both and sets overlay to null, so it must come
 * after the last draw.
 */
using ZaldeZo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

internal abstract partial class PieceStylerBase : MosaicStylerBase, IStillMosaicStyler
{
  /// <summary>
  /// Read through GetStyle by PaintPiece on every call.
  /// </summary>
  private PieceStylerBase.PieceStyle style;
  private IPhoto overlay;
  /// <summary>
  /// Keyed by exact pixel size, so 30x30 and 30x31 pieces each get their own scaled copy; every
  /// entry is disposed in FinalizeMosaic.
  /// </summary>
  private Dictionary<Size, IPhoto> scaledOverlays = new Dictionary<Size, IPhoto>();

  public PieceStylerBase(PieceStylerBase.PieceStyle style) : base(true)
  {
    this.style = style;
    this.overlay = CoreConfigurationManager.GetPhotoFactory().GetPhoto(ImageResources.GetPieceOverlay());
  }

  /// <summary>
  /// location selects the source piece through pieces.GetPiece, and position is the top-left corner
  /// on the canvas; a style outside the five cases draws nothing.
  /// </summary>
  protected void PaintPiece(
    Graphics canvas,
    Point location,
    LabColor color,
    IStylerPiecesHandler pieces,
    Size pieceSize,
    Point position)
  {
    switch (this.GetStyle())
    {
      case PieceStylerBase.PieceStyle.Color:
        this.DrawColor(canvas, color, pieceSize, position);
        break;
      case PieceStylerBase.PieceStyle.Frame:
        this.DrawFrame(canvas, color, pieceSize, position);
        break;
      case PieceStylerBase.PieceStyle.FramedPiece:
        this.DrawFramedPiece(canvas, location, color, pieces, pieceSize, position);
        break;
      case PieceStylerBase.PieceStyle.FramedColorPiece:
        this.DrawFramedColorPiece(canvas, location, color, pieces, pieceSize, position);
        break;
      case PieceStylerBase.PieceStyle.ClippedPiece:
        this.DrawClippedPiece(canvas, location, color, pieces, pieceSize, position);
        break;
    }
  }

  /// <summary>
  /// The photo needs at least 8 px on the shorter side; below that the piece is a solid ellipse in
  /// its colour. Either way it gets a half-transparent outline at 0.9 of the colour's L (50 becomes
  /// 45) and a central dot at a quarter of the size: a 40x40 piece at (100,100) gets a 10x10 dot at
  /// (115,115).
  /// </summary>
  private void DrawClippedPiece(
    Graphics canvas,
    Point location,
    LabColor color,
    IStylerPiecesHandler pieces,
    Size pieceSize,
    Point position)
  {
    if (Math.Min(pieceSize.Width, pieceSize.Height) >= 8.0)
    {
      IPhoto piece = pieces.GetPiece(location, pieceSize);
      GraphicsPath path = new GraphicsPath();
      path.AddEllipse(new Rectangle(position, pieceSize));
      // The overlay is drawn onto a copy, so the image returned by GetPiece stays unchanged.
      Bitmap bitmap = piece.RawImage.Clone() as Bitmap;
      using (Graphics graphics = Graphics.FromImage(bitmap))
      {
        IPhoto scaledOverlay = null;
        // Scales the overlay only the first time a size is seen and reuses it for later pieces of
        // that size.
        if (this.scaledOverlays.ContainsKey(pieceSize))
        {
          scaledOverlay = this.scaledOverlays[pieceSize];
        }
        else
        {
          scaledOverlay = this.overlay.Clone(pieceSize);
          this.scaledOverlays.Add(pieceSize, scaledOverlay);
        }
        graphics.DrawImageUnscaled(scaledOverlay.RawImage, Point.Empty);
      }
      TextureBrush textureBrush = new TextureBrush(bitmap);
      // Moves the texture origin to the ellipse's corner; without this the texture would tile from
      // the canvas origin and the piece would appear shifted.
      textureBrush.TranslateTransform(position.X, position.Y);
      canvas.FillPath(textureBrush, path);
      path.Dispose();
      // Only the path and the copy are disposed here; the cached overlay must survive until
      // FinalizeMosaic.
      bitmap.Dispose();
    }
    else
      canvas.FillEllipse(new SolidBrush(color.ToRgb()), new Rectangle(position, pieceSize));
    LabColor outlineColor = LabColor.FromLab(color);
    outlineColor.SetL(outlineColor.L * 0.9);
    canvas.DrawEllipse(new Pen(new SolidBrush(Color.FromArgb(128, outlineColor.ToRgb()))), position.X, position.Y, pieceSize.Width, pieceSize.Height);
    Size size = new Size((int) (pieceSize.Width * 0.25), (int) (pieceSize.Height * 0.25));
    Point point = new Point(position.X + (pieceSize.Width - size.Width) / 2, position.Y + (pieceSize.Height - size.Height) / 2);
    canvas.FillEllipse(new SolidBrush(color.ToRgb()), new Rectangle(point, size));
    LabColor dotOutlineColor = LabColor.FromLab(color);
    dotOutlineColor.SetL(dotOutlineColor.L * 1.1);
    canvas.DrawEllipse(new Pen(new SolidBrush(Color.FromArgb(128, dotOutlineColor.ToRgb()))), point.X, point.Y, size.Width, size.Height);
  }

  private void DrawFramedPiece(
    Graphics canvas,
    Point location,
    LabColor color,
    IStylerPiecesHandler pieces,
    Size pieceSize,
    Point position)
  {
    LabColor outlineColor = LabColor.FromLab(color);
    outlineColor.SetL(outlineColor.L * 1.1);
    // Pieces with a side under 4 px get no photo, only the frame outline drawn below.
    if (Math.Min(pieceSize.Width, pieceSize.Height) >= 4.0)
    {
      IPhoto piece = pieces.GetPiece(location, pieceSize);
      GraphicsPath path = new GraphicsPath();
      path.AddEllipse(new Rectangle(position, pieceSize));
      // The raw piece image is used directly, with no overlay and no copy.
      TextureBrush textureBrush = new TextureBrush(piece.RawImage);
      textureBrush.TranslateTransform(position.X, position.Y);
      canvas.FillPath(textureBrush, path);
      path.Dispose();
    }
    // The outline is opaque and lighter, at 1.1 of the colour's L, and is drawn even when the
    // photo is skipped.
    canvas.DrawEllipse(new Pen(new SolidBrush(outlineColor.ToRgb())), position.X, position.Y, pieceSize.Width, pieceSize.Height);
  }

  /// <summary>
  /// A colour ring with a darker half-transparent outline surrounds a photo inset at 75%. For a 40
  /// px piece the inset is 30 px, offset 5 px. The 4 px test uses the inset size, so a 5 px piece
  /// (inset 3) shows no photo.
  /// </summary>
  private void DrawFramedColorPiece(
    Graphics canvas,
    Point location,
    LabColor color,
    IStylerPiecesHandler pieces,
    Size pieceSize,
    Point position)
  {
    canvas.FillEllipse(new SolidBrush(color.ToRgb()), new Rectangle(position, pieceSize));
    LabColor outlineColor = LabColor.FromLab(color);
    outlineColor.SetL(outlineColor.L * 0.9);
    canvas.DrawEllipse(new Pen(new SolidBrush(Color.FromArgb(128, outlineColor.ToRgb()))), position.X, position.Y, pieceSize.Width, pieceSize.Height);
    Size size = new Size((int) (pieceSize.Width * 0.75), (int) (pieceSize.Height * 0.75));
    Point point = new Point(position.X + (pieceSize.Width - size.Width) / 2, position.Y + (pieceSize.Height - size.Height) / 2);
    LabColor innerOutlineColor = LabColor.FromLab(color);
    innerOutlineColor.SetL(innerOutlineColor.L * 1.1);
    if (Math.Min(size.Width, size.Height) >= 4.0)
    {
      // The piece is requested at the inset size, not the full piece size.
      IPhoto piece = pieces.GetPiece(location, size);
      GraphicsPath path = new GraphicsPath();
      path.AddEllipse(new Rectangle(point, size));
      Bitmap bitmap = piece.RawImage.Clone() as Bitmap;
      using (Graphics graphics = Graphics.FromImage(bitmap))
      {
        IPhoto scaledOverlay = null;
        if (this.scaledOverlays.ContainsKey(size))
        {
          scaledOverlay = this.scaledOverlays[size];
        }
        else
        {
          scaledOverlay = this.overlay.Clone(size);
          this.scaledOverlays.Add(size, scaledOverlay);
        }
        graphics.DrawImageUnscaled(scaledOverlay.RawImage, Point.Empty);
      }
      TextureBrush textureBrush = new TextureBrush(bitmap);
      textureBrush.TranslateTransform(point.X, point.Y);
      canvas.FillPath(textureBrush, path);
      path.Dispose();
      bitmap.Dispose();
    }
    canvas.DrawEllipse(new Pen(new SolidBrush(innerOutlineColor.ToRgb())), point.X, point.Y, size.Width, size.Height);
  }

  /// <summary>
  /// Draws the colour ellipse with an inner ellipse at half size. Its fill is lightened to 1.2 of
  /// the L at half alpha, and its outline uses 1.1. For 41 px the inner size is 20 and the offset
  /// (41 - 20) / 2 = 10.
  /// </summary>
  private void DrawFrame(Graphics canvas, LabColor color, Size pieceSize, Point position)
  {
    canvas.FillEllipse(new SolidBrush(color.ToRgb()), new Rectangle(position, pieceSize));
    LabColor outlineColor = LabColor.FromLab(color);
    outlineColor.SetL(outlineColor.L * 0.9);
    canvas.DrawEllipse(new Pen(new SolidBrush(Color.FromArgb(128, outlineColor.ToRgb()))), position.X, position.Y, pieceSize.Width, pieceSize.Height);
    Size size = new Size((int) (pieceSize.Width * 0.5), (int) (pieceSize.Height * 0.5));
    Point point = new Point(position.X + (pieceSize.Width - size.Width) / 2, position.Y + (pieceSize.Height - size.Height) / 2);
    LabColor innerFillColor = LabColor.FromLab(color);
    innerFillColor.SetL(innerFillColor.L * 1.2);
    canvas.FillEllipse(new SolidBrush(Color.FromArgb(128, innerFillColor.ToRgb())), new Rectangle(point, size));
    LabColor innerOutlineColor = LabColor.FromLab(color);
    innerOutlineColor.SetL(innerOutlineColor.L * 1.1);
    canvas.DrawEllipse(new Pen(new SolidBrush(innerOutlineColor.ToRgb())), point.X, point.Y, size.Width, size.Height);
  }

  /// <summary>
  /// The simplest style: a filled ellipse with a half-transparent outline at 0.9 of the L.
  /// </summary>
  private void DrawColor(Graphics canvas, LabColor color, Size pieceSize, Point position)
  {
    canvas.FillEllipse(new SolidBrush(color.ToRgb()), new Rectangle(position, pieceSize));
    LabColor outlineColor = LabColor.FromLab(color);
    outlineColor.SetL(outlineColor.L * 0.9);
    canvas.DrawEllipse(new Pen(new SolidBrush(Color.FromArgb(128, outlineColor.ToRgb()))), position.X, position.Y, pieceSize.Width, pieceSize.Height);
  }

  public override void DecorateMosaic(IPhoto photo, IPhoto mosaic, Rectangle area, Size pieceSize)
  {
  }

  public override void FinalizeMosaic()
  {
    base.FinalizeMosaic();
    // The null check and reset let a second call skip the overlay instead of disposing it again.
    if (this.overlay != null)
    {
      this.overlay.Dispose();
      this.overlay = null;
    }
    foreach (KeyValuePair<Size, IPhoto> keyValuePair in this.scaledOverlays)
      keyValuePair.Value.Dispose();
    // Clearing leaves no disposed images in the cache for a later call or lookup.
    this.scaledOverlays.Clear();
  }

  /// <summary>
  /// Values run from 150 for Tiny down to 30 for Huge, each higher than the table GridMosaicStyler
  /// uses.
  /// </summary>
  protected override PieceSizer CreatePieceSizer()
  {
    PieceSizer sizer = new PieceSizer();
    sizer.Tiny = 150;
    sizer.Small = 120;
    sizer.Medium = 90;
    sizer.Big = 60;
    sizer.Huge = 30;
    return sizer;
  }

  public PieceStylerBase.PieceStyle GetStyle() => this.style;

  public enum PieceStyle
  {
    Color,
    Frame,
    FramedPiece,
    FramedColorPiece,
    ClippedPiece,
  }
}
