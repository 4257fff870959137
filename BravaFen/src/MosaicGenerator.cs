/*
 * Drives the screensaver's mosaic animation. Start runs BravaFen_Init on its own thread, which
 * builds the first MosaicBuilder from a random repository photo, renders it through the base
 * class's threaded processing and starts the timer. Each tick pans the renderer with an eased
 * progression, and at the end of a stage it waits for the background render, advances the builder
 * with PlaceAuto using that rendered picture, and starts rendering the next one. The builder,
 * picture and the waiting and stopped flags are shared between the init thread, timer ticks and
 * render threads, and Stop halts the timer and aborts the threads.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using ZaldeZo;

/// <summary>
/// Screensaver-dedicated mosaic generator with Elsalor Technology.
/// </summary>
sealed class MosaicGenerator : MultiThreadedObject
{
	#region Variables
	private ISceneRenderer bravaFen;
	private IPhotoRepository elsalorPhotoRepository;
	private FactoryContainer elsalorFactories;
	private System.Threading.Timer elsalorUpdaterTimer;

	private int lastScroll;
	private IPhoto picture;
	private MosaicBuilder elsalorMosaic;
	private bool waitNextMosaicTime;
	private bool isProcessingPicture;
	private Thread bravaFenThread;

	private bool isTickRunning;
	private bool bravaFenStopped;

	private Random rand = new Random(Environment.TickCount);
	private int totalCores = Environment.ProcessorCount;
	#endregion

	#region Constructors
	public MosaicGenerator(ISceneRenderer bravaFen, IPhotoRepository elsalorPhotoRepository, FactoryContainer elsalorFactories)
		: base(false)
	{
		this.bravaFen = bravaFen;
		this.elsalorPhotoRepository = elsalorPhotoRepository;
		this.elsalorFactories = elsalorFactories;

		// Updater for screensaver advancement
		elsalorUpdaterTimer = new System.Threading.Timer(new TimerCallback(elsalorUpdaterTimer_TimerFunction), null, Timeout.Infinite, Timeout.Infinite);
	}
	#endregion

	#region Timer function
	/// <summary>
	/// Animates the current mosaic and moves to the next one when enough time has passed.
	/// </summary>
	private void elsalorUpdaterTimer_TimerFunction(object state)
	{
		// The lock guards only the flag, so a tick arriving while another is still running returns
		// at once and is skipped instead of overlapping.
		lock (this)
		{
			// If function is already called, just return
			if (isTickRunning)
				return;
			isTickRunning = true;
		}
		try
		{
			int tick = Environment.TickCount;
			double elapsed = tick - lastScroll;

			// isProcessingPicture is still true from init during the first wait, so that wait uses
			// the first stage delay and later waits use the normal delay; resetting lastScroll
			// when the wait ends makes panning start from zero.
			if (waitNextMosaicTime)
			{
				// Wait before animating
				int addedTimeToUse = isProcessingPicture ? elsalorFactories.GetAnimationSettings().GetFirstStageDelay() : elsalorFactories.GetAnimationSettings().GetDelay();
				if (elapsed >= addedTimeToUse)
				{
					waitNextMosaicTime = false;
					lastScroll = Environment.TickCount;
				}
			}
			else
			{
				// Clamping to the stage duration keeps mosaicProgression between 0 and 1; with a
				// 4000 ms duration and 1000 ms elapsed it is 0.25 before easing.
				double progression = Math.Min(elapsed, elsalorFactories.GetAnimationSettings().GetStageDuration());
				float mosaicProgression = (float)(progression / elsalorFactories.GetAnimationSettings().GetStageDuration());
				float mosaicScroll = AnimationSettings.ApplyEasing(mosaicProgression, elsalorFactories.GetAnimationSettings().GetAnimationType());

				bravaFen.Pan(elsalorMosaic, mosaicScroll, mosaicProgression);

				// Go to next mosaic
				if (progression >= elsalorFactories.GetAnimationSettings().GetStageDuration())
				{
					if (mosaicProgression < 1f)
						bravaFen.Pan(elsalorMosaic, 1f, 1f);

					bravaFen.ReleaseResources(elsalorMosaic);
					// Blocks until the render started by the previous ComputeNewMosaic finishes,
					// so picture holds the finished mosaic before PlaceAuto uses it as the source
					// of the next level.
					WaitForProcess();
					isProcessingPicture = false;

					// Computes a new mosaic.
					if (!bravaFenStopped)
					{
						// The builder advances first so that PreProcess and the new background
						// render both use the new layout while the next stage animates.
						elsalorMosaic.PlaceAuto(picture);
						bravaFen.PreProcess(elsalorMosaic);
						ComputeNewMosaic(totalCores);

						// With a zero delay the flag stays false and the next tick starts panning
						// right away.
						if (elsalorFactories.GetAnimationSettings().GetDelay() > 0)
							waitNextMosaicTime = true;
						lastScroll = Environment.TickCount;
					}
				}
			}
		}
		catch
		{
			// Drop odd technical issue
		}
		finally
		{
			// Reset in finally so that an exception swallowed above does not block every later
			// tick.
			lock (this)
				isTickRunning = false;
		}
	}

	/// <summary>
	/// Starts building the next mosaic picture on several threads.
	/// </summary>
	private void ComputeNewMosaic(int processorCores)
	{
		if (picture != null)
			picture.Dispose();

		AnimationSettings settings = elsalorFactories.GetAnimationSettings();
		Size structure = settings.GetSurfaceSize();
		// The shared output bitmap is the surface size times the scale factor, and each render
		// thread fills one horizontal band of it.
		Bitmap bitmap = new Bitmap(structure.Width * settings.GetScaleFactor(), structure.Height * settings.GetScaleFactor(), PixelFormat.Format32bppRgb);
		BeginProcess(bitmap, Environment.ProcessorCount, false);
	}

	private Point GetRandomPoint()
	{
		Size structure = elsalorFactories.GetAnimationSettings().GetSurfaceSize();

		// Random.Next excludes its upper bound, so coordinates fall in 0 to width minus 2.
		int x = rand.Next(0, structure.Width - 1);
		int y = rand.Next(0, structure.Height - 1);

		return new Point(x, y);
	}
	#endregion

	#region Screensaver Init
	/// <summary>
	/// Initializes the screensaver content, such as timers and first mosaics.
	/// </summary>
	private void BravaFen_Init()
	{
		ElsalorUtilities.SetLanguage();

		// Start to build mosaics
		isProcessingPicture = true;

		// Gets thread progression
		if (elsalorPhotoRepository is MultiThreadedObject)
			(elsalorPhotoRepository as MultiThreadedObject).Progress += delegate (object sender, ProgressEventArgs pe)
			{
				ElsalorUtilities.SetLanguage();
				bravaFen.DrawText(string.Format(LocalizedStrings.GetLocalizedString2(), (int)(pe.Progress * 100f)), Color.White);
			};

		// Loading from repository
		bravaFen.DrawText(LocalizedStrings.GetLocalizedString1(), Color.White);

		// Gets first picture
		int index = new Random(Environment.TickCount).Next(0, elsalorPhotoRepository.Count - 1);
		elsalorMosaic = new MosaicBuilder(elsalorPhotoRepository[index], elsalorFactories, elsalorPhotoRepository.PiecesMap, GetRandomPoint());

		// The first render runs synchronously on the init thread, so the timer only starts once a
		// picture exists.
		ComputeNewMosaic(totalCores);
		WaitForProcess();

		if (!bravaFenStopped)
		{
			bravaFen.PreProcess(elsalorMosaic);

			lastScroll = Environment.TickCount;
			if (elsalorFactories.GetAnimationSettings().GetFirstStageDelay() > 0)
			{
				// With a first stage delay, the start frame is shown while the timer waits.
				bravaFen.Pan(elsalorMosaic, 0f, 0f);
				waitNextMosaicTime = true;
			}

			elsalorUpdaterTimer.Change(0, (int)elsalorFactories.GetAnimationSettings().GetFrameDelay());
		}
	}
	#endregion

	#region Public MosaicMaker methods
	public void Start()
	{
		// Update mosaics
		bravaFenStopped = false;
		// Init runs on its own thread so that Start returns immediately.
		bravaFenThread = new Thread(new ThreadStart(BravaFen_Init));
		bravaFenThread.Start();
	}

	public void Stop()
	{
		bravaFenStopped = true;

		// The thread is aborted only while init is still running, and Join waits up to 3 seconds
		// for it.
		if (bravaFenThread != null)
			if (bravaFenThread.ThreadState == ThreadState.Running)
			{
				bravaFenThread.Abort();
				bravaFenThread.Join(3000);
				bravaFenThread = null;
			}

		elsalorUpdaterTimer.Change(Timeout.Infinite, Timeout.Infinite);
		bravaFen.Reset();

		if (elsalorPhotoRepository is MultiThreadedObject)
			(elsalorPhotoRepository as MultiThreadedObject).AbortProcess();

		AbortProcess();
	}
	#endregion

	#region Threaded MosaicMaker methods
	/// <summary>
	/// Returns a ThreadedSectionData object describing the horizontal section built by the given thread.
	/// </summary>
	protected override object GenerateThreadData(GlobalData data, int threadIndex)
	{
		ElsalorUtilities.SetLanguage();

		AnimationSettings settings = elsalorFactories.GetAnimationSettings();
		Size structure = settings.GetSurfaceSize();
		// Band height is the scaled surface height divided by the thread count; a height of 600,
		// scale 2 and 4 threads gives 300 pixels per band.
		Size bandSize = new Size(structure.Width * settings.GetScaleFactor(), settings.GetSurfaceSize().Height * settings.GetScaleFactor() / data.TotalThreads);

		int sectionHeight = elsalorMosaic.GetSelection().Height / data.TotalThreads;
		int bandTop = threadIndex * (settings.GetSurfaceSize().Height / data.TotalThreads);
		// Offset from the band top back to the nearest piece boundary, zero or negative: a band
		// top of 150 with 40-pixel pieces gives 120 - 150 = -30.
		int pieceOffset = bandTop / elsalorMosaic.GetPieceSize().Height * elsalorMosaic.GetPieceSize().Height - bandTop;

		Bitmap threadBitmap = new Bitmap(bandSize.Width, bandSize.Height, PixelFormat.Format32bppRgb);
		Rectangle scrollBounds = elsalorMosaic.GetSelection();
		return new ThreadedSectionData(Rectangle.FromLTRB(scrollBounds.Left, scrollBounds.Top + sectionHeight * threadIndex, scrollBounds.Right, scrollBounds.Top + sectionHeight * (threadIndex + 1)), threadBitmap, data.TotalThreads, threadIndex, new Point(0, pieceOffset));
	}

	/// <summary>
	/// Processes one thread, rendering its section and copying it into the mosaic picture.
	/// </summary>
	protected override void ProcessThread(GlobalData globalData, ThreadData threadData)
	{
		Bitmap mosaicBitmap = globalData.Data as Bitmap;
		// Every thread wraps the same shared bitmap, so picture refers to the full mosaic once all
		// bands are drawn.
		picture = elsalorFactories.GetPhotoFactory().GetPhoto(mosaicBitmap);
		ThreadedSectionData data = threadData.Data as ThreadedSectionData;

		IPhoto result = elsalorFactories.GetPhotoProvider().GetPhoto(elsalorMosaic, elsalorFactories, data);

		// Draw new picture to sections
		lock (mosaicBitmap)
		{
			Graphics elsalorGraphics = Graphics.FromImage(mosaicBitmap);
			elsalorGraphics.DrawImageUnscaled(result.RawImage, new Point(0, data.OutputSurface.Height * data.SectionId));

			// Clear buffer
			elsalorGraphics.Dispose();
			result.Dispose();
		}
	}
	#endregion
}
