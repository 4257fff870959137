using System;
using System.Collections.Generic;
using System.Drawing;
using ZaldeZo;

/// <summary>
/// Screensaver-dedicated mosaic class. Builds the mosaic of a photo level by level and chooses the area to zoom into.
/// </summary>
internal sealed partial class MosaicBuilder
{
	#region Variables
	private FactoryContainer factories;
	private IPiecesMap elsalorPiecesMap;
	private Size previousTileSize;
	private Size previousPieceSize;

	private Point elsalorScrollOffsetPoint;
	private IPhoto[,] elsalorPieceStructure;
	private Size elsalorAreaStructure;
	private int[,] elsalorPieceEnvironment;

	private AnimationSettings elsalorSettings;
	private PiecesCacheManager piecesManager;

	private IPhoto croppedPhoto;
	private IPhoto thumbnail;
	private int level;
	private Size tileSize;
	private Size pieceSize;
	private Rectangle elsalorSelection;
	private PointF elsalorCellRatio;

	private Random rand = new Random(Environment.TickCount);
	private Queue<ScoredCell> indexPointsBuffer = new Queue<ScoredCell>(5);
	private object syncLock = new Object();
	private readonly static Point InvalidPoint = new Point(-1, -1);

	public IPhoto GetCroppedPhoto()
	{
		return croppedPhoto;
	}
	internal void SetCroppedPhoto(IPhoto value)
	{
		this.croppedPhoto = value;
	}

	public IPhoto GetThumbnail()
	{
		return thumbnail;
	}
	internal void SetThumbnail(IPhoto value)
	{
		this.thumbnail = value;
	}

	public int GetLevel()
	{
		return level;
	}
	internal void SetLevel(int value)
	{
		this.level = value;
	}

	public Size GetTileSize()
	{
		return tileSize;
	}
	internal void SetTileSize(Size value)
	{
		this.tileSize = value;
	}

	public Size GetPieceSize()
	{
		return pieceSize;
	}
	internal void SetPieceSize(Size value)
	{
		this.pieceSize = value;
	}

	public Rectangle GetSelection()
	{
		return this.elsalorSelection;
	}
	internal void SetSelection(Rectangle value)
	{
		this.elsalorSelection = value;
	}

	public PointF GetCellRatio()
	{
		return this.elsalorCellRatio;
	}
	internal void SetCellRatio(PointF value)
	{
		this.elsalorCellRatio = value;
	}
	#endregion

	#region Constructors

	public MosaicBuilder(IPhoto sourcePhoto, FactoryContainer factories, IPiecesMap piecesMap, Point startPoint)
	{
		elsalorPiecesMap = piecesMap;
		this.factories = factories;

		// Animation settings
		this.elsalorSettings = factories.GetAnimationSettings();

		// Piece size
		SetPieceSize(new Size(1, 1));

		// Pieces cache manager 
		piecesManager = new PiecesCacheManager(factories.GetPhotoFactory());

		// Initialize first mosaic
		StartAt(sourcePhoto, startPoint);
	}
	#endregion

	#region Elsalor Mosaic

	/// <summary>
	/// Returns the thumbnail corresponding to the specified point in input.
	/// </summary>
	public IPhoto GetPieceAtPoint(Point point)
	{
		return GetPieceInArea(point, GetSelection());
	}

	/// <summary>
	/// Returns the thumbnail corresponding to the specified point and rectangle in input.
	/// </summary>
	public IPhoto GetPieceInArea(Point point, Rectangle rectangle)
	{
		// Integer division maps a pixel inside the rectangle to its grid cell. A point left of or
		// above the rectangle gives a negative index and throws.
		return this.elsalorPieceStructure[(point.X - rectangle.Left) / GetTileSize().Width,
									(point.Y - rectangle.Top) / GetTileSize().Height];
	}

	/// <summary>
	/// Goes to the next level of the mosaic at a chosen location, or starts over with the given photo.
	/// </summary>
	public bool PlaceAuto(IPhoto source)
	{
		return PlaceAt(source, InvalidPoint);
	}

	/// <summary>
	/// Goes to the next level of the mosaic at the given location; starts over with the given photo when there is no next level.
	/// </summary>
	public bool PlaceAt(IPhoto source, Point movePosition)
	{
		bool gridChanged = ComputeStructureDetails(GetLevel() + 1, movePosition);
		if (gridChanged)
			CreateMosaic(source);
		else
			gridChanged = StartAt(source, movePosition);

		return gridChanged;
	}

	/// <summary>
	/// Starts a new mosaic with the given photo at a chosen location.
	/// </summary>
	public void StartWithPhoto(IPhoto source)
	{
		StartAt(source, InvalidPoint);
	}

	/// <summary>
	/// Starts a new mosaic with the given photo at its first level.
	/// </summary>
	public bool StartAt(IPhoto source, Point movePosition)
	{
		Size structure = elsalorSettings.GetSurfaceSize();
		Point gridCount = elsalorSettings.GetGridCount();
		// Grid cells at the start: surface size divided by grid count raised to the quality exponent.
		// With a 1024-wide surface, grid count X of 2 and quality 3, that gives 1024 / 8 = 128 cells
		// across.
		elsalorAreaStructure = new Size((int)(structure.Width / Math.Pow(gridCount.X, (int)elsalorSettings.GetQuality())),
			(int)(elsalorSettings.GetSurfaceSize().Height / Math.Pow(elsalorSettings.GetGridCount().Y, (int)elsalorSettings.GetQuality())));

		bool gridChanged = ComputeStructureDetails(1, movePosition);
		CreateMosaic(source);
		return gridChanged;
	}

	public RectangleF GetPieceBounds(Rectangle rectangle, int left, int top, Point offsetPoint)
	{
		int scale = elsalorSettings.GetScaleFactor();

		return new RectangleF((offsetPoint.X + (left - rectangle.Left) * GetCellRatio().X) * scale,
							(offsetPoint.Y + (top - rectangle.Top) * GetCellRatio().Y) * scale,
							GetPieceSize().Width * scale, GetPieceSize().Height * scale);
	}

	/// <summary>
	/// Crops the selected area of the thumbnail at full scale when the second level is reached.
	/// </summary>
	private void RefreshCroppedPhoto()
	{
		DisposeCroppedPhotoIfNeeded();
		// The full-scale crop is made only when entering level 2. At every other level the
		// previous crop is only disposed.
		if (GetLevel() == 2)
		{
			int scale = elsalorSettings.GetScaleFactor();
			Size structure = elsalorSettings.GetSurfaceSize();
			Bitmap croppedBitmap = new Bitmap(structure.Width * scale, structure.Height * scale);
			using (Graphics graphics = Graphics.FromImage(croppedBitmap))
			{
				Rectangle selection = GetSelection();
				graphics.DrawImage(GetThumbnail().RawImage, new Rectangle(0, 0, croppedBitmap.Width, croppedBitmap.Height),
					new Rectangle(new Point(selection.Location.X * scale, selection.Location.Y * scale), new Size(selection.Size.Width * scale, selection.Size.Height * scale)),
					GraphicsUnit.Pixel);
			}
			SetCroppedPhoto(factories.GetPhotoFactory().GetPhoto(croppedBitmap));
		}
	}

	/// <summary>
	/// Disposes of actual cropped photo if needed then sets it to null.
	/// </summary>
	private void DisposeCroppedPhotoIfNeeded()
	{
		if (GetCroppedPhoto() != null)
		{
			GetCroppedPhoto().Dispose();
			SetCroppedPhoto(null);
		}
	}

	/// <summary>
	/// Computes the grid of the given level and selects the area to show.
	/// </summary>
	/// <param name="newLevel">Level to compute the grid for.</param>
	/// <param name="indexPoint">Location to select, or InvalidPoint for a chosen one.</param>
	private bool ComputeStructureDetails(int newLevel, Point indexPoint)
	{
		Size structure = elsalorSettings.GetSurfaceSize();
		Size displayStructure = elsalorSettings.GetHalfSize();

		// Levels run from 1 to level count minus quality. Anything outside that range returns
		// false without touching state.
		if (newLevel > 0 && newLevel <= elsalorSettings.GetLevelCount() - (int)elsalorSettings.GetQuality())
		{
			SetLevel(newLevel);
			// The level must be set first, because the crop checks for level 2.
			RefreshCroppedPhoto();

			Size previousAreaStructure = elsalorAreaStructure;

			// Get adaptated grid regarding current level
			elsalorAreaStructure = new Size((int)(displayStructure.Width / Math.Pow(elsalorSettings.GetGridCount().X, newLevel - 1 + (int)elsalorSettings.GetQuality())),
				(int)(displayStructure.Height / Math.Pow(elsalorSettings.GetGridCount().Y, newLevel - 1 + (int)elsalorSettings.GetQuality())));

			// Clamp to at least one cell so that the tile and piece divisions below never divide
			// by zero.
			if (elsalorAreaStructure.Height == 0)
				elsalorAreaStructure.Height = 1;
			if (elsalorAreaStructure.Width == 0)
				elsalorAreaStructure.Width = 1;

			// If this is the same structure, no update needed
			if (previousAreaStructure == elsalorAreaStructure)
				return false;

			// The previous piece size must be saved before the new sizes are set.
			// GetOffsetPointFromPoint and the level copy in CreateMosaic index into the old grid
			// with it.
			previousTileSize = GetTileSize();
			previousPieceSize = GetPieceSize();

			SetTileSize(new Size(displayStructure.Width / elsalorAreaStructure.Width, displayStructure.Height / elsalorAreaStructure.Height));
			SetPieceSize(new Size(structure.Width / elsalorAreaStructure.Width, structure.Height / elsalorAreaStructure.Height));
			// Ratio of old cells to new cells per axis. Going from 64 to 32 cells gives 2, so each
			// old piece spans two new cell widths when bounds are computed.
			SetCellRatio(new PointF((float)previousAreaStructure.Width / (float)elsalorAreaStructure.Width, (float)previousAreaStructure.Height / (float)elsalorAreaStructure.Height));

			// Selects closest mosaic grid position regarding pointIndex reference
			if (indexPoint == InvalidPoint)
				elsalorScrollOffsetPoint = GetRandomElsalorScrollOffsetPoint();
			else
				elsalorScrollOffsetPoint = GetOffsetPointFromPoint(indexPoint.X, indexPoint.Y);

			SetSelection(new Rectangle(elsalorScrollOffsetPoint, elsalorSettings.GetHalfSize()));
			return true;
		}

		return false;
	}

	/// <summary>
	/// Builds the mosaic pieces of the selected area from the specified photo.
	/// </summary>
	/// <param name="sourcePhoto">Source Photo object to analyse.</param>
	private void CreateMosaic(IPhoto sourcePhoto)
	{
		// The previous thumbnail is disposed before its replacement is made, so between the two
		// the field holds a disposed photo.
		if (GetThumbnail() != null)
			GetThumbnail().Dispose();

		// Protected mode is held while the photo is rotated and resized, and released at the end
		// of this method.
		sourcePhoto.EnterProtectedMode();

		// Photo to analyse
		Size surfaceSize = elsalorSettings.GetSurfaceSize();

		// Photo resized and converted
		IPhotoFactory photoFactory = factories.GetPhotoFactory();
		ImageHelper.FixPhotoRotation(ref sourcePhoto, factories.GetPhotoFactory());
		IPhoto photoConvert = photoFactory.GetPhoto(ThumbnailCreator.FromImage(sourcePhoto.RawImage, new ThumbnailAttributes(surfaceSize, ThumbnailFitTypes.Fill)));

		Rectangle selection = GetSelection();
		// The cell count in the selection comes from integer division by the tile size, so any
		// remainder pixels are not analysed.
		Size sizeToAnalyse = new Size(selection.Width / GetTileSize().Width, selection.Height / GetTileSize().Height);

		// Gets piece matching each grid cell and the contrast around it
		IPhoto[,] pieceStructure = new IPhoto[sizeToAnalyse.Width, sizeToAnalyse.Height];

		int[,] pieceContrast = new int[sizeToAnalyse.Width, sizeToAnalyse.Height];
		int[,] pieceEnvironment = new int[sizeToAnalyse.Width, sizeToAnalyse.Height];

		// Only level 1 samples the photo. Deeper levels reuse the pieces and contrast scores of
		// the previous level's grid.
		if (GetLevel() == 1)
		{
			for (int x = 0, x_ind = 0; x < selection.Width; x += GetTileSize().Width, x_ind++)
			{
				for (int y = 0, y_ind = 0; y < selection.Height; y += GetTileSize().Height, y_ind++)
				{
					IStatisticsFactory statisticsFactory = factories.GetStatisticsFactory();
					LabColor environmentColorDisplayed = statisticsFactory.ComputeAreaColor(photoConvert, new Rectangle(x + selection.Left, y + selection.Top, GetTileSize().Width, GetTileSize().Height));
					ExtendedColor photoConvert00Pixel = photoConvert.GetPixelColor(new Point(x + selection.Left, y + selection.Top));
					// Neighbour samples are clamped to the selection's last row or column, so edge
					// cells compare against themselves and score low.
					ExtendedColor photoConvert01Pixel = photoConvert.GetPixelColor(new Point(Math.Min(x + selection.Left + GetTileSize().Width, selection.Right - 1), y + selection.Top));
					ExtendedColor photoConvert10Pixel = photoConvert.GetPixelColor(new Point(x + selection.Left, Math.Min(y + selection.Top + GetTileSize().Height, selection.Bottom - 1)));

					pieceStructure[x_ind, y_ind] = elsalorPiecesMap.GetSimilarPiece(environmentColorDisplayed, true);

					int greyRightOffset = Math.Abs(photoConvert00Pixel.ToGreyscale() - photoConvert01Pixel.ToGreyscale());
					int greyBottomOffset = Math.Abs(photoConvert00Pixel.ToGreyscale() - photoConvert10Pixel.ToGreyscale());
					// Contrast is the Euclidean length of the right and bottom grey differences.
					// Differences of 3 and 4 give 5.
					int greyOffset = (int)Math.Sqrt(greyRightOffset * greyRightOffset + greyBottomOffset * greyBottomOffset);
					pieceContrast[x_ind, y_ind] = greyOffset;
				}
			}
			int windowHalfSize = 5;
			for (int x = 0; x < sizeToAnalyse.Width; x++)
			{
				for (int y = 0; y < sizeToAnalyse.Height; y++)
				{
					int nearSum = 0;
					// Sums a 10x10 window (from -5 to +4) of cell contrast values. Indices are
					// clamped, so border cells count edge values several times.
					for (int xx = x - windowHalfSize; xx < x + windowHalfSize; xx++)
					{
						for (int yy = y - windowHalfSize; yy < y + windowHalfSize; yy++)
						{
							int clampedX = Math.Min(Math.Max(xx, 0), sizeToAnalyse.Width - 1);
							int clampedY = Math.Min(Math.Max(yy, 0), sizeToAnalyse.Height - 1);

							nearSum += pieceContrast[clampedX, clampedY];
						}
					}

					pieceEnvironment[x, y] = nearSum;
				}
			}
		}
		else
		{
			// Pieces are copied from the old grid starting at the selection origin divided by the
			// previous piece size. The selection was aligned to that size in
			// GetOffsetPointFromPoint.
			int minX = selection.X / previousPieceSize.Width;
			int minY = selection.Y / previousPieceSize.Height;
			int maxX = minX + selection.Width / GetTileSize().Width;
			int maxY = minY + selection.Height / GetTileSize().Height;
			for (int x = minX; x < maxX; x++)
				for (int y = minY; y < maxY; y++)
				{
					pieceStructure[x - minX, y - minY] = this.elsalorPieceStructure[x, y];
					pieceEnvironment[x - minX, y - minY] = this.elsalorPieceEnvironment[x, y];
				}
		}

		// The new grid replaces the old one only after the copy, because the copy reads from the
		// old grid.
		this.elsalorPieceStructure = pieceStructure;
		this.elsalorPieceEnvironment = pieceEnvironment;

		// With a scale above 1, the analysis-size image is discarded and a second, scaled
		// thumbnail is made for drawing. At scale 1 the analysis image itself becomes the
		// thumbnail.
		if (elsalorSettings.GetScaleFactor() > 1)
		{
			// Dispose of useless objects
			photoConvert.Dispose();
			photoConvert = null;

			// Thumbnail at full scale
			SetThumbnail(photoFactory.GetPhoto(ThumbnailCreator.FromImage(sourcePhoto.RawImage, new ThumbnailAttributes(new Size(surfaceSize.Width * elsalorSettings.GetScaleFactor(), surfaceSize.Height * elsalorSettings.GetScaleFactor()), ThumbnailFitTypes.Fill))));
		}
		else
		{
			SetThumbnail(photoConvert);
		}

		sourcePhoto.ExitProtectedMode(false);
	}

	/// <summary>
	/// Returns a new Point location inside Mosaic structure workspace, chosen among the most contrasted areas.
	/// </summary>
	private Point GetRandomElsalorScrollOffsetPoint()
	{
		Size structure = elsalorSettings.GetSurfaceSize();
		int x, y;
		// Before any contrast map exists, a uniformly random point is used.
		if (this.elsalorPieceEnvironment == null)
		{
			x = this.rand.Next(0, structure.Width - 1);
			y = this.rand.Next(0, structure.Height - 1);
			return GetOffsetPointFromPoint(x, y);
		}

		List<ScoredCell> environmentBuffer = new List<ScoredCell>();
		for (x = 0; x < elsalorPieceEnvironment.GetLength(0); x++)
		{
			for (y = 0; y < elsalorPieceEnvironment.GetLength(1); y++)
			{
				environmentBuffer.Add(new ScoredCell(this.elsalorPieceEnvironment[x, y], new Point(x, y)));
			}
		}
		// The sort is ascending by score, so the last entries are the most contrasted cells.
		environmentBuffer.Sort();

		// Get one of the highest spots in list, avoiding recently used ones
		int maxSample = Math.Min(environmentBuffer.Count, 5);
		ScoredCell selection = null;
		for (int i = 0; i < 5; i++)
		{
			// The exclusive upper bound means the very last entry is never picked. The draw
			// retries up to 5 times to avoid the last 5 picks, but keeps the final pick even if it
			// is a repeat.
			selection = environmentBuffer[rand.Next(environmentBuffer.Count - maxSample, environmentBuffer.Count - 1)];
			if (!indexPointsBuffer.Contains(selection))
				break;
		}
		// Clear buffer
		environmentBuffer.Clear();
		environmentBuffer = null;

		// Keep track of pieces indexes
		indexPointsBuffer.Enqueue(selection);
		// Only the 5 most recent picks are remembered.
		if (indexPointsBuffer.Count > 5)
			indexPointsBuffer.Dequeue();

		int randMovementMin = -5;
		int randMovementMax = 5;
		// Random jitter of -5% to +4% of the surface size, added to the centred spot.
		int jitterX = (int)(((float)rand.Next(randMovementMin, randMovementMax)) / 100 * structure.Width);
		int jitterY = (int)(((float)rand.Next(randMovementMin, randMovementMax)) / 100 * structure.Height);
		Point spot = new Point(selection.GetCell().X * previousPieceSize.Width - GetSelection().Width / 2 + jitterX,
										selection.GetCell().Y * previousPieceSize.Height - GetSelection().Height / 2 + jitterY);

		return GetOffsetPointFromPoint(spot.X, spot.Y);
	}

	/// <summary>
	/// Converts a specified point to a point inside Mosaic structure workspace, aligned on the piece grid.
	/// </summary>
	private Point GetOffsetPointFromPoint(int x, int y)
	{
		Size structure = elsalorSettings.GetSurfaceSize();
		Size rectangleStructure = elsalorSettings.GetHalfSize();

		// Clamp the point so the half-size window stays inside the surface, then snap it down to a
		// multiple of the previous piece size.
		int alignedX = (Math.Min(Math.Max(x, 0), structure.Width - rectangleStructure.Width) / previousPieceSize.Width) * previousPieceSize.Width;
		int alignedY = (Math.Min(Math.Max(y, 0), structure.Height - rectangleStructure.Height) / previousPieceSize.Height) * previousPieceSize.Height;

		return new Point(alignedX, alignedY);
	}

	/// <summary>
	/// Returns the piece located at the given point, buffered with the given number of pieces.
	/// </summary>
	/// <param name="point">Point location of a piece. This should be up-left edge of piece grid.</param>
	/// <param name="pieceBufferSize">Number of pieces to buffer.</param>
	public IPhoto GetPieceFromCache(Point point, int pieceBufferSize)
	{
		return piecesManager.GetPiece(GetPieceSize(), new GetPieceFromPointHandler(GetPieceAtPoint), point, pieceBufferSize);
	}
	#endregion

	private sealed partial class ScoredCell : IComparable<ScoredCell>
	{
		private int score;
		private Point cell;

		public ScoredCell(int score, Point cell)
		{
			this.score = score;
			this.cell = cell;
		}

		public int GetScore()
		{
			return score;
		}
		internal void SetScore(int value)
		{
			score = value;
		}

		public Point GetCell()
		{
			return cell;
		}
		internal void SetCell(Point value)
		{
			cell = value;
		}

		public int CompareTo(ScoredCell other)
		{
			return GetScore().CompareTo(other.GetScore());
		}
	}
}
