/*
 * Draws each mosaic piece through a tile-shaped mask so that the finished mosaic looks like a grid
 * of tiles. PrepareMosaic must run first: it reads the row and column counts from the piece array,
 * sets the tile size and loads every tile image at that size into the tiles dictionary. DrawPiece
 * then picks one tile for the piece's grid offset through GetTile, multiplies that tile pixel by
 * pixel with the photo piece, and draws the result centred over the piece's cell. FinalizeMosaic
 * disposes the loaded tiles.
 */
using ZaldeZo;
using System;
using System.Collections.Generic;
using System.Drawing;

internal sealed partial class GridMosaicStyler : IStillMosaicStyler
{
  /// <summary>
  /// Set from GetLength(1) and GetLength(0) of the piece array; GetTile tests offset.X against
  /// rowCount and offset.Y against columnCount.
  /// </summary>
  private int columnCount;
  private int rowCount;
  /// <summary>
  /// Shared by LoadTile, the GetPiece request and the pixel loop in DrawPiece, so each mask and
  /// each piece image is at least this size and every pixel pointer stays inside it.
  /// </summary>
  private Size tileSize;
  /// <summary>
  /// Filled by PrepareMosaic, read by GetTile and disposed by FinalizeMosaic; GetTile throws
  /// KeyNotFoundException if PrepareMosaic has not run.
  /// </summary>
  private Dictionary<GridMosaicStyler.TilePosition, IPhoto> tiles;

  public void PrepareMosaic(
    Rectangle grid_area,
    Size pieceSize,
    PositionedPiece[,] mosaic_pieces_positions)
  {
    this.rowCount = mosaic_pieces_positions.GetLength(0);
    this.columnCount = mosaic_pieces_positions.GetLength(1);
    // Tiles are 1.6 times pieceSize; the factor is float 1.6 widened to double. With 50x50 the
    // tile is 80x80, and centring it overhangs the piece by 15 px on every side.
    this.tileSize = new Size((int) (pieceSize.Width * 1.60000002384186), (int) (pieceSize.Height * 1.60000002384186));
    this.tiles = new Dictionary<GridMosaicStyler.TilePosition, IPhoto>(14);
    // Each entry is a resource bitmap that LoadTile wraps and clones at tileSize.
    this.tiles[GridMosaicStyler.TilePosition.TopLeft] = this.LoadTile(ImageResources.GetGridTileTopLeft(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.Top] = this.LoadTile(ImageResources.GetGridTileTop(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.TopRight] = this.LoadTile(ImageResources.GetGridTileTopRight(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.HorizontalEvenTop] = this.LoadTile(ImageResources.GetGridTileHorizontalEvenTop(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.HorizontalOddTop] = this.LoadTile(ImageResources.GetGridTileHorizontalOddTop(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.HorizontalOddCenter] = this.LoadTile(ImageResources.GetGridTileHorizontalOddCenter(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.HorizontalEvenCenter] = this.LoadTile(ImageResources.GetGridTileHorizontalEvenCenter(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.HorizontalOddBottom] = this.LoadTile(ImageResources.GetGridTileHorizontalOddBottom(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.HorizontalEvenBottom] = this.LoadTile(ImageResources.GetGridTileHorizontalEvenBottom(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.VerticalEvenLeft] = this.LoadTile(ImageResources.GetGridTileVerticalEvenLeft(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.VerticalEvenRight] = this.LoadTile(ImageResources.GetGridTileVerticalEvenRight(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.VerticalOddLeft] = this.LoadTile(ImageResources.GetGridTileVerticalOddLeft(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.VerticalOddRight] = this.LoadTile(ImageResources.GetGridTileVerticalOddRight(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.BottomLeft] = this.LoadTile(ImageResources.GetGridTileBottomLeft(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.Bottom] = this.LoadTile(ImageResources.GetGridTileBottom(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.BottomRight] = this.LoadTile(ImageResources.GetGridTileBottomRight(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.Center] = this.LoadTile(ImageResources.GetGridTileCenter(), this.tileSize);
    this.tiles[GridMosaicStyler.TilePosition.Common] = this.LoadTile(ImageResources.GetGridTileCommon(), this.tileSize);
  }

  public unsafe void DrawPiece(
    Graphics g,
    Point location,
    Point offset,
    Size size,
    LabColor color,
    IStylerPiecesHandler pieces)
  {
    // The mask is chosen only by grid offset, so cells in matching positions share one mask image.
    IPhoto mask = this.GetTile(offset);
    IPhoto piece = pieces.GetPiece(location, new Size(this.tileSize.Width, this.tileSize.Height));
    // The output is a new tileSize bitmap, not the piece image, so the piece from the handler is
    // only read.
    Bitmap bitmap = new Bitmap(this.tileSize.Width, this.tileSize.Height);
    IPhoto photo = CoreConfigurationManager.GetPhotoFactory().GetPhoto(bitmap);
    photo.EnterProtectedMode();
    piece.EnterProtectedMode();
    // Walks every pixel of the tile, 80 x 80 = 6400 pixels for an 80x80 tile.
    for (int x = 0; x < this.tileSize.Width; ++x)
    {
      for (int y = 0; y < this.tileSize.Height; ++y)
      {
        byte* maskPixel = mask.GetPixelPointer(x, y);
        byte* piecePixel = piece.GetPixelPointer(x, y);
        // Alpha comes straight from byte 3 of the mask; bytes 2, 1 and 0 are each mask times piece
        // over 255, truncated. For example, mask 128 and piece 200 give 128 * 200 / 255 = 100.39,
        // stored as 100; mask 255 keeps the piece value.
        photo.SetPixel(x, y, maskPixel[3], (byte) ((double) maskPixel[2] * piecePixel[2] / byte.MaxValue), (byte) ((double) maskPixel[1] * piecePixel[1] / byte.MaxValue), (byte) ((double) *maskPixel * *piecePixel / byte.MaxValue));
      }
    }
    piece.ExitProtectedMode(false);
    photo.Release();
    // The image is moved left and up by half the size gap so it sits centred on the cell; with a
    // 50 px cell and an 80 px tile, location.X 200 draws at 185.
    g.DrawImageUnscaled(bitmap, new Point(location.X - (this.tileSize.Width - size.Width) / 2, location.Y - (this.tileSize.Height - size.Height) / 2));
    photo.ExitProtectedMode(true);
  }

  public void DecorateMosaic(
    IPhoto photo,
    IPhoto mosaic,
    Rectangle grid_area,
    Size pieceSize)
  {
  }

  public Size DetectPieceSize(
    Size photo_size,
    StillMosaicPieceSizeType size_selected)
  {
    // The size choice is looked up in this class's own table, not the one PieceStylerBase builds.
    return PieceSizing.DetectPieceSize(photo_size, size_selected, this.GetDefaultSizeTable());
  }

  /// <summary>
  /// Tiny maps to the largest number, 120, and Huge to the smallest, 20.
  /// </summary>
  protected PieceSizer GetDefaultSizeTable()
  {
    PieceSizer sizer = new PieceSizer();
    sizer.Tiny = 120;
    sizer.Small = 90;
    sizer.Medium = 60;
    sizer.Big = 40;
    sizer.Huge = 20;
    return sizer;
  }

  public void FinalizeMosaic()
  {
    // Returns early when PrepareMosaic never ran or loaded nothing.
    if (this.tiles == null || this.tiles.Count <= 0)
      return;
    foreach (KeyValuePair<GridMosaicStyler.TilePosition, IPhoto> keyValuePair in this.tiles)
      keyValuePair.Value.Dispose();
  }

  public bool UseRandomness => true;

  /// <summary>
  /// Corner and edge cells are tested before parity. For a grid with rowCount 4 and columnCount 5,
  /// offset (3, 2) takes the offset.X == rowCount - 1 branch; Y is even and not an edge, and
  /// rowCount is even, so the result is HorizontalOddBottom.
  /// </summary>
  private IPhoto GetTile(Point offset)
  {
    if (offset.X == 0)
    {
      if (offset.Y == 0)
        return this.tiles[GridMosaicStyler.TilePosition.TopLeft];
      if (offset.Y == this.columnCount - 1)
        return this.tiles[GridMosaicStyler.TilePosition.VerticalEvenRight];
      return offset.Y % 2 == 1 ? this.tiles[GridMosaicStyler.TilePosition.HorizontalOddTop] : this.tiles[GridMosaicStyler.TilePosition.HorizontalEvenBottom];
    }
    if (offset.X == this.rowCount - 1)
    {
      if (offset.Y == 0)
        return offset.X % 2 == 0 ? this.tiles[GridMosaicStyler.TilePosition.HorizontalEvenTop] : this.tiles[GridMosaicStyler.TilePosition.Common];
      if (offset.Y == this.columnCount - 1)
        return offset.X % 2 == 0 ? this.tiles[GridMosaicStyler.TilePosition.BottomLeft] : this.tiles[GridMosaicStyler.TilePosition.Center];
      if (offset.Y % 2 == 1)
        return this.rowCount % 2 != 0 ? this.tiles[GridMosaicStyler.TilePosition.HorizontalOddBottom] : this.tiles[GridMosaicStyler.TilePosition.VerticalEvenLeft];
      return this.rowCount % 2 != 0 ? this.tiles[GridMosaicStyler.TilePosition.VerticalEvenLeft] : this.tiles[GridMosaicStyler.TilePosition.HorizontalOddBottom];
    }
    // Interior rows alternate: odd X maps odd Y to HorizontalOddCenter, while even X swaps the two
    // centre tiles, giving a checkerboard.
    if (offset.X % 2 == 1)
    {
      if (offset.Y == 0)
        return this.tiles[GridMosaicStyler.TilePosition.Top];
      if (offset.Y == this.columnCount - 1)
        return this.tiles[GridMosaicStyler.TilePosition.VerticalOddLeft];
      return offset.Y % 2 == 1 ? this.tiles[GridMosaicStyler.TilePosition.HorizontalOddCenter] : this.tiles[GridMosaicStyler.TilePosition.HorizontalEvenCenter];
    }
    if (offset.Y == 0)
      return this.tiles[GridMosaicStyler.TilePosition.TopRight];
    if (offset.Y == this.columnCount - 1)
      return this.tiles[GridMosaicStyler.TilePosition.VerticalOddRight];
    return offset.Y % 2 == 1 ? this.tiles[GridMosaicStyler.TilePosition.HorizontalEvenCenter] : this.tiles[GridMosaicStyler.TilePosition.HorizontalOddCenter];
  }

  private IPhoto LoadTile(Bitmap bitmap, Size size)
  {
    // Scales each resource bitmap once, at load time, so DrawPiece can index mask pixels at tile
    // coordinates.
    return CoreConfigurationManager.GetPhotoFactory().GetPhoto(bitmap).Clone(size);
  }

  private enum TilePosition
  {
    TopLeft,
    Top,
    TopRight,
    HorizontalEvenTop,
    HorizontalOddTop,
    HorizontalOddCenter,
    HorizontalEvenCenter,
    HorizontalOddBottom,
    HorizontalEvenBottom,
    VerticalEvenLeft,
    VerticalEvenRight,
    VerticalOddLeft,
    VerticalOddRight,
    BottomLeft,
    Bottom,
    BottomRight,
    Center,
    Common,
  }
}
