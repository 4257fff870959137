using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ZaldeZo;
using ZaldeZo.Properties;

/// <summary>
/// Windows Form for the Elsalor TrayApp
/// </summary>
internal sealed class WallpaperTrayForm : System.Windows.Forms.Form
{
	private IPhotoFactory galleryPhotoFactory = CoreConfigurationManager.GetPhotoFactory();
	private IPhotoFactory repositoryPhotoFactory = CoreConfigurationManager.GetPhotoFactory();
	private IStatisticsFactory statsFactory = CoreConfigurationManager.GetStatisticsFactory();
	/// <summary>
	/// Seeded from the tick count, so photo choice and share target differ between launches.
	/// </summary>
	private Random random = new Random(Environment.TickCount);
	private ElsalorSoftwareUpdater updater = ElsalorSoftwareUpdater.Instance;

	/// <summary>
	/// List of menu items that represent piece sizes in the context menu.
	/// </summary>
	private Dictionary<StillMosaicPieceSizeType, ToolStripMenuItem> pieceSizeMenuItems = new Dictionary<StillMosaicPieceSizeType, ToolStripMenuItem>();

	/// <summary>
	/// List of menu items that represent styles in the context menu.
	/// </summary>
	private Dictionary<StillMosaicStylers, ToolStripMenuItem> stylerMenuItems = new Dictionary<StillMosaicStylers, ToolStripMenuItem>();

	/// <summary>
	/// Component builder required by designer.
	/// </summary>
	private System.ComponentModel.IContainer components;

	/// <summary>
	/// The NotifyIcon used for displaying information to the user.
	/// </summary>
	private System.Windows.Forms.NotifyIcon touchyIcon;

	/// <summary>
	/// The context menu of the notify icon.
	/// </summary>
	private System.Windows.Forms.ContextMenuStrip contextMenu;
	private System.Windows.Forms.ToolStripMenuItem refreshMenuItem;
	private System.Windows.Forms.ToolStripMenuItem quitMenuItem;
	private System.Windows.Forms.ToolStripMenuItem fromFileMenuItem;
	private System.Windows.Forms.ToolStripMenuItem enableAutoRefreshMenuItem;
	private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
	private System.Windows.Forms.ToolStripMenuItem launchScreenSaverMenuItem;
	private System.Windows.Forms.ToolStripMenuItem configureScreenSaverMenuItem;
	private System.Windows.Forms.ToolStripMenuItem styleToolStripMenuItem1;
	private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
	private System.Windows.Forms.ToolStripMenuItem installUpdateMenuItem;
	private System.Windows.Forms.ToolStripMenuItem sizeMenuItem;
	private System.Windows.Forms.ToolStripMenuItem shareMenuItem;

	/// <summary>
	/// The reference to the local repository whose photos are the wallpaper's mosaic pieces.
	/// </summary>
	private LocalRepository repository;

	/// <summary>
	/// The repository of the photos a wallpaper is made from.
	/// </summary>
	private LocalRepository photoRepository;

	/// <summary>
	/// The thread used to process and generate a new background image.
	/// </summary>
	private Thread wallpaperGenerationThread;

	/// <summary>
	/// Thread where the repository is initialized.
	/// </summary>
	private Thread repositoryInitializationThread;

	/// <summary>
	/// Indicates whether a wallpaper generation process is running.
	/// </summary>
	private bool wallpaperGenerationRunning = false;

	/// <summary>
	/// Reference to the wallpaper generator.
	/// </summary>
	private WallpaperGenerator generator = null;

	/// <summary>
	/// Arguments for the program.
	/// </summary>
	private StartupFlags programArguments;

	/// <summary>
	/// Various reasons why the balloon could be showing.
	/// </summary>
	private enum BalloonAction
	{
		/// <summary>
		/// Used when the balloon is not visible.
		/// </summary>
		None,

		/// <summary>
		/// A new wallpaper is running.
		/// </summary>
		NewWallpaperGenerated,

		/// <summary>
		/// Refresh is inhibited.
		/// </summary>
		RefreshInhibited,

		/// <summary>
		/// Available software update.
		/// </summary>
		UpdateAvailable,

		/// <summary>
		/// Promotes sharing on a social network.
		/// </summary>
		PromoteSharing,
	}

	/// <summary>
	/// The current reason why the balloon is showing if any.
	/// </summary>
	private BalloonAction balloonReason = BalloonAction.None;

	/// <summary>
	/// Timer to handle the automatic refresh of the wallpaper.
	/// </summary>
	private System.Threading.Timer timer;

	/// <summary>
	/// Indicates whether the repositories must be rebuilt before the next generation.
	/// </summary>
	private bool rebuildRepositories = false;

	/// <summary>
	/// The user provided photo temporarily for wallpaper generation.
	/// </summary>
	private Bitmap providedPhoto = null;

	/// <summary>
	/// Wallpaper first time dialog.
	/// </summary>
	private WallpaperFirstTimeDialog wallpaperFirstTimeDialog = null;

	/// <summary>
	/// Indicates whether the close process has started.
	/// </summary>
	private bool closeStarted = false;

	/// <summary>
	/// Indicates whether a wallpaper config dialog is currently shown.
	/// </summary>
	private bool showingWallpaperConfig = false;

	/// <summary>
	/// Back up the currently selected mosaic size.
	/// </summary>
	private ToolStripMenuItem currentSizeMenuItem;

	/// <summary>
	/// Back up the currently selected mosaic style.
	/// </summary>
	private ToolStripMenuItem currentStyleMenuItem;

	/// <summary>
	/// Delegate for BeginInvoke for the generation of the wallpaper.
	/// </summary>
	/// <param name="silent">Indicates whether to skip the progress balloon.</param>
	/// <param name="force">Indicates whether to generate even if the automatic refresh is disabled.</param>
	private delegate void WallpaperRefreshCallback(bool silent, bool force);

	/// <summary>
	/// Delegate to run generation methods as separate threads.
	/// </summary>
	/// <param name="state">State of the execution.</param>
	private delegate void ObjectCallback(object state);

	/// <summary>
	/// Delegate for invoking the first time dialog check on the form thread.
	/// </summary>
	private delegate void FirstTimeDialogCallback();

	/// <summary>
	/// Delegate for invoking the icon update on the form thread.
	/// </summary>
	private delegate void RedrawCallback();

	/// <summary>
	/// Initializes a new instance of the <see cref="WallpaperTrayForm"/> class.
	/// </summary>
	/// <param name="args">The command line arguments.</param>
	public WallpaperTrayForm(StartupFlags args)
	{
		this.InitializeComponent();
		this.programArguments = args;
		// The thumbnails are the cached pieces and the cached photo data; both are rebuilt as the
		// repositories load.
		if ((args & StartupFlags.ClearThumbnails) != 0)
		{
			System.IO.Directory.Delete(Configuration.CachedPiecesFolder, true);
			System.IO.Directory.Delete(Configuration.CachedDataFolder, true);
			Configuration.InitializeFolders();
		}
		this.Text = SingleInstance.WindowTitle;
		this.CreateIcon();
		this.InitializeTimer();
		this.Text = SingleInstance.WindowTitle;

		// Initialize updater events.
		this.updater.UpdateDetailsFound += delegate(object sender, UpdateDetailsEventArgs e)
		{
			if (e.HasUpdate)
			{
				// A found update is downloaded at once. InstallerReady then decides whether to
				// show the balloon.
				this.updater.BeginUpdate(e.Details);
			}
		};
		this.updater.InstallerReady += this.UpdaterInstallerReady;

		this.CreateMenuItems();
		this.UpdateMenus();
	}

	/// <summary>
	/// Dispose method.
	/// </summary>
	/// <param name="disposing">Indicates whether we are disposing.</param>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (this.components != null)
			{
				this.components.Dispose();
			}
		}

		base.Dispose(disposing);
	}

	/// <summary>
	/// Deals with initializing all the classes and components.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WallpaperTrayForm));
		this.touchyIcon = new System.Windows.Forms.NotifyIcon(this.components);
		this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
		this.refreshMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.styleToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
		this.sizeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.enableAutoRefreshMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.fromFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
		this.launchScreenSaverMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.configureScreenSaverMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
		this.installUpdateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.shareMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.quitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.contextMenu.SuspendLayout();
		this.SuspendLayout();

		// 
		// touchyIcon
		// 
		resources.ApplyResources(this.touchyIcon, "touchyIcon");
		this.touchyIcon.ContextMenuStrip = this.contextMenu;
		this.touchyIcon.BalloonTipClicked += new System.EventHandler(this.TouchyIconBalloonClicked);
		this.touchyIcon.BalloonTipClosed += delegate(object o, EventArgs e) { this.balloonReason = BalloonAction.None; };
		this.touchyIcon.DoubleClick += new System.EventHandler(this.TouchyIconDoubleClick);

		// 
		// contextMenu
		// 
		resources.ApplyResources(this.contextMenu, "contextMenu");
		this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
			{
				this.refreshMenuItem,
				this.styleToolStripMenuItem1,
				this.sizeMenuItem,
				this.enableAutoRefreshMenuItem,
				this.fromFileMenuItem,
				this.toolStripSeparator1,
				this.launchScreenSaverMenuItem,
				this.configureScreenSaverMenuItem,
				this.toolStripSeparator2,
				this.installUpdateMenuItem,
				this.shareMenuItem,
				this.quitMenuItem
			});
		this.contextMenu.Name = "contextMenu";

		// 
		// refreshMenuItem
		// 
		resources.ApplyResources(this.refreshMenuItem, "refreshMenuItem");
		this.refreshMenuItem.Image = EmbeddedImages.RefreshIcon();
		this.refreshMenuItem.Name = "refreshMenuItem";
		this.refreshMenuItem.Click += delegate(object o, EventArgs e)
		{
			this.RefreshWallpaper(false, true);
		};

		// 
		// styleToolStripMenuItem1
		// 
		resources.ApplyResources(this.styleToolStripMenuItem1, "styleToolStripMenuItem1");
		this.styleToolStripMenuItem1.Image = EmbeddedImages.StyleIcon();
		this.styleToolStripMenuItem1.Name = "styleToolStripMenuItem1";

		// 
		// sizeMenuItem
		// 
		resources.ApplyResources(this.sizeMenuItem, "sizeMenuItem");
		this.sizeMenuItem.Image = EmbeddedImages.SizeIcon();
		this.sizeMenuItem.Name = "sizeMenuItem";

		// 
		// enableAutoRefreshMenuItem
		// 
		resources.ApplyResources(this.enableAutoRefreshMenuItem, "enableAutoRefreshMenuItem");
		this.enableAutoRefreshMenuItem.Image = EmbeddedImages.SwitchOffIcon();
		this.enableAutoRefreshMenuItem.Name = "enableAutoRefreshMenuItem";
		this.enableAutoRefreshMenuItem.CheckedChanged += delegate(object o, EventArgs e)
		{
			Configuration.Instance.EnableWallpaperRefresh = !this.enableAutoRefreshMenuItem.Checked;
			this.enableAutoRefreshMenuItem.Image = this.enableAutoRefreshMenuItem.Checked ? EmbeddedImages.SwitchOnIcon() : EmbeddedImages.SwitchOffIcon();
			Configuration.Instance.Save();
		};
		this.enableAutoRefreshMenuItem.Click += this.EnableAutoRefreshMenuItemClick;

		// 
		// fromFileMenuItem
		// 
		resources.ApplyResources(this.fromFileMenuItem, "fromFileMenuItem");
		this.fromFileMenuItem.Image = EmbeddedImages.FolderIcon();
		this.fromFileMenuItem.Name = "fromFileMenuItem";
		this.fromFileMenuItem.Click += new System.EventHandler(this.SelectPhotoMenuItemClick);

		// 
		// toolStripSeparator1
		// 
		resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
		this.toolStripSeparator1.Name = "toolStripSeparator1";

		// 
		// launchScreenSaverMenuItem
		// 
		resources.ApplyResources(this.launchScreenSaverMenuItem, "launchScreenSaverMenuItem");
		this.launchScreenSaverMenuItem.Image = EmbeddedImages.ScreenSaverIcon();
		this.launchScreenSaverMenuItem.Name = "launchScreenSaverMenuItem";
		this.launchScreenSaverMenuItem.Click += delegate(object o, EventArgs e)
		{
			this.CleanUp();
			this.InitializeTimer();
			ElsalorUtilities.StartScreenSaver(this, true);
		};

		// 
		// configureScreenSaverMenuItem
		// 
		resources.ApplyResources(this.configureScreenSaverMenuItem, "configureScreenSaverMenuItem");
		this.configureScreenSaverMenuItem.Image = EmbeddedImages.SettingsIcon();
		this.configureScreenSaverMenuItem.Name = "configureScreenSaverMenuItem";
		this.configureScreenSaverMenuItem.Click += new EventHandler(this.SettingsMenuItemClick);

		// 
		// toolStripSeparator2
		// 
		resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
		this.toolStripSeparator2.Name = "toolStripSeparator2";

		// 
		// installUpdateMenuItem
		// 
		resources.ApplyResources(this.installUpdateMenuItem, "installUpdateMenuItem");
		this.installUpdateMenuItem.Image = EmbeddedImages.UpdateAvailableIcon();
		this.installUpdateMenuItem.Name = "installUpdateMenuItem";
		this.installUpdateMenuItem.Click += delegate(object o, EventArgs e)
		{
			this.BeginUpdate();
		};

		// 
		// shareMenuItem
		// 
		resources.ApplyResources(this.shareMenuItem, "shareMenuItem");
		this.shareMenuItem.Image = EmbeddedImages.ShareIcon();
		this.shareMenuItem.Name = "shareMenuItem";
		this.shareMenuItem.Click += delegate(object o, EventArgs e)
		{
			if (this.CanShowWallpaperConfigurationDialog())
			{
				AppShareForm appShare = new AppShareForm();
				appShare.ShowDialog(this);
				this.WallpaperConfigurationDialogClosed();
			}
		};

		// 
		// quitMenuItem
		// 
		resources.ApplyResources(this.quitMenuItem, "quitMenuItem");
		this.quitMenuItem.Image = EmbeddedImages.QuitIcon();
		this.quitMenuItem.Name = "quitMenuItem";
		this.quitMenuItem.Click += new EventHandler(this.QuitMenuItemClick);

		// 
		// WallpaperTrayForm
		// 
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
		this.Name = "MainForm";
		this.ShowInTaskbar = false;
		this.WindowState = FormWindowState.Minimized;
		this.FormClosing += delegate(object o, FormClosingEventArgs e)
		{
			this.closeStarted = true;
			Configuration.Instance.Save();
			this.CleanUp();
		};
		this.Load += new System.EventHandler(this.Form1Load);
		this.contextMenu.ResumeLayout(false);
		this.ResumeLayout(false);
	}

	/// <summary>
	/// Creates the notification icon and shows it.
	/// </summary>
	private void CreateIcon()
	{
		this.touchyIcon.Text = AppText.ApplicationName();
		this.touchyIcon.Icon = EmbeddedImages.AppIcon();
	}

	/// <summary>
	/// Creates the style and size menu entries.
	/// </summary>
	private void CreateMenuItems()
	{
		this.AddStylerMenuItems();
		this.AddPieceSizeMenuItems();
	}

	/// <summary>
	/// Updates the menus to reflect the current settings.
	/// </summary>
	private void UpdateMenus()
	{
		// The menu item is checked when auto refresh is locked, the inverse of the setting. Its
		// CheckedChanged handler writes the inverse back and saves.
		this.enableAutoRefreshMenuItem.Checked = !Configuration.Instance.EnableWallpaperRefresh;
		this.CheckConfiguredStyleMenuItem();
		this.CheckConfiguredSizeMenuItem();
	}

	/// <summary>
	/// Adds the entries that represent the size of the mosaic pieces.
	/// </summary>
	private void AddPieceSizeMenuItems()
	{
		// Create Menu Items for mosaic sizes.
		TranslatedValue[] translations = LanguageUtils.GetTranslationsForEnum<StillMosaicPieceSizeType>(Strings.ResourceManager, typeof(ScreenSaverConfigurationDialog).Name);
		foreach (TranslatedValue translation in translations)
		{
			ToolStripMenuItem sizeItem = new ToolStripMenuItem(translation.TranslatedString);
			sizeItem.Tag = translation;
			sizeItem.Click += delegate(object sender, EventArgs e)
			{
				ToolStripMenuItem clickedItem = sender as ToolStripMenuItem;

				// Clicking the size that is already checked does nothing: no save and no refresh.
				if (this.currentSizeMenuItem != null && this.currentSizeMenuItem == clickedItem)
				{
					return;
				}

				TranslatedValue selected = (TranslatedValue)clickedItem.Tag;
				StillMosaicPieceSizeType newSetting = LanguageUtils.GetEnumFromTranslation<StillMosaicPieceSizeType>(selected);

				UsageStatisticsManager.AddUsageInformation(8, 1, 2, new UsageParameter("size", ((int)newSetting).ToString()));
				Configuration.Instance.MosaicSize = newSetting;
				Configuration.Instance.Save();

				// The new item is checked before the previous one is unchecked and replaced.
				clickedItem.Checked = true;

				this.currentSizeMenuItem.Checked = false;
				this.currentSizeMenuItem = clickedItem;

				// Update our wallpaper too...
				this.RefreshWallpaper(false, true);
			};

			StillMosaicPieceSizeType elem = LanguageUtils.GetEnumFromTranslation<StillMosaicPieceSizeType>(translation);
			if (elem == Configuration.Instance.MosaicSize)
			{
				sizeItem.Checked = true;
				this.currentSizeMenuItem = sizeItem;
			}

			// Add throws if two translations map to the same size value.
			this.pieceSizeMenuItems.Add(elem, sizeItem);
			this.sizeMenuItem.DropDownItems.Add(sizeItem);
		}
	}

	/// <summary>
	/// Adds the styler components to the menu.
	/// </summary>
	private void AddStylerMenuItems()
	{
		// Create Menu Items for mosaic styles.
		TranslatedValue[] translations = LanguageUtils.GetTranslationsForArray<StillMosaicStylers>(Strings.ResourceManager, typeof(ScreenSaverConfigurationDialog).Name, StillMosaicStylersManager.Stylers);
		foreach (TranslatedValue translation in translations)
		{
			ToolStripMenuItem styleItem = new ToolStripMenuItem(translation.TranslatedString);
			styleItem.Tag = translation;
			styleItem.Click += delegate(object sender, EventArgs e)
			{
				ToolStripMenuItem clickedItem = sender as ToolStripMenuItem;

				// Clicking the style that is already checked does nothing: no save and no refresh.
				if (this.currentStyleMenuItem != null && this.currentStyleMenuItem == clickedItem)
				{
					return;
				}

				TranslatedValue selected = (TranslatedValue)clickedItem.Tag;
				StillMosaicStylers newSetting = LanguageUtils.GetEnumFromTranslation<StillMosaicStylers>(selected);

				UsageStatisticsManager.AddUsageInformation(8, 1, 1, new UsageParameter("style", ((int)newSetting).ToString()));
				Configuration.Instance.StillMosaicStyle = newSetting;
				Configuration.Instance.Save();

				clickedItem.Checked = true;

				this.currentStyleMenuItem.Checked = false;
				this.currentStyleMenuItem = clickedItem;

				// Update our wallpaper too...
				this.RefreshWallpaper(false, true);
			};

			StillMosaicStylers elem = LanguageUtils.GetEnumFromTranslation<StillMosaicStylers>(translation);
			if (elem == Configuration.Instance.StillMosaicStyle)
			{
				styleItem.Checked = true;
				this.currentStyleMenuItem = styleItem;
			}

			// Add throws if two translations map to the same style value.
			this.stylerMenuItems.Add(elem, styleItem);
			this.styleToolStripMenuItem1.DropDownItems.Add(styleItem);
		}
	}

	/// <summary>
	/// Automatically refreshes the wallpaper.
	/// </summary>
	private void AutoRefreshWallpaper()
	{
		// Ignored once closing has begun, so no work restarts during shutdown.
		if (!this.closeStarted)
		{
			this.UpdateMenus();
			this.CleanUp();

			// Forces the repositories to be rebuilt so changed folder settings take effect.
			this.rebuildRepositories = true;
			// Silent except on the first run, when the progress balloon is shown.
			this.RefreshWallpaper(!Configuration.Instance.FirstRun, false);
		}
	}

	/// <summary>
	/// Called when the user clicks the configuration menu item.
	/// </summary>
	/// <param name="sender">The class that handled this click event.</param>
	/// <param name="e">Any extra event arguments.</param>
	private void SettingsMenuItemClick(object sender, EventArgs e)
	{
		this.ShowConfigurationDialog();
	}

	/// <summary>
	/// Shows the configuration dialog and refreshes the wallpaper when it is accepted.
	/// </summary>
	private void ShowConfigurationDialog()
	{
		if (ElsalorUtilities.ShowConfigDialog(this) == DialogResult.OK)
		{
			this.AutoRefreshWallpaper();
		}
	}

	/// <summary>
	/// Initializes the timed events to ensure that the background keeps updating.
	/// </summary>
	private void InitializeTimer()
	{
		this.DisposeTimer();

		// The refresh interval is configured in minutes.
		int interval = Configuration.Instance.WallpaperRefreshInterval * 60 * 1000;

		// Due time and period are both the interval, so there is no tick at start. For example, 30
		// minutes gives 1,800,000 ms. Intervals above 35,791 minutes overflow int. An interval of
		// zero fires once at once and never repeats.
		this.timer = new System.Threading.Timer(
			new TimerCallback(this.AutoRefreshWallpaperCallback),
			null,
			interval,
			interval);
	}

	/// <summary>
	/// Deals with changing the notification background image periodically.
	/// </summary>
	/// <param name="state">Status of the timer.</param>
	private void AutoRefreshWallpaperCallback(object state)
	{
		this.RefreshWallpaper(true, false);
	}

	/// <summary>
	/// Called when the user clicks the quit menu item.
	/// </summary>
	/// <param name="sender">The class that handled this click event.</param>
	/// <param name="e">Any extra event arguments.</param>
	private void QuitMenuItemClick(object sender, EventArgs e)
	{
		if (!this.CanShowWallpaperConfigurationDialog())
		{
			return;
		}

		DialogResult result = MessageBox.Show(this, AppText.QuitMessage(), AppText.QuitCaption(), MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, Configuration.Instance.RtlMessageBoxOptions);
		// The gate is released right after the message box, before any quit work.
		this.WallpaperConfigurationDialogClosed();

		if (result == DialogResult.OK)
		{
			this.QuitProgramConfirm();
		}
	}

	/// <summary>
	/// Deals with confirming the program quit, cleaning up and updating if we need to.
	/// </summary>
	private void QuitProgramConfirm()
	{
		// Background work is stopped before the updater is aborted and the message loop ends.
		this.CleanUp();
		if (this.updater != null)
		{
			this.updater.Abort();
		}

		Application.Exit();
	}

	/// <summary>
	/// Stops the running processes and resets the notification icon.
	/// </summary>
	private void CleanUp()
	{
		// The initialization thread is stopped first so it cannot build new repositories after
		// they are disposed. The generator is aborted by DisposeRepository before its thread is
		// aborted.
		this.DisposeRepositoryInitializationThread();
		this.DisposeRepository();
		this.AbortWallpaperGenerationThread();
		this.CreateIcon();
		// Reset here because an aborted generation thread skips its own reset.
		this.wallpaperGenerationRunning = false;
	}

	/// <summary>
	/// Select photo menu item handler.
	/// </summary>
	/// <param name="sender">Instance that called this.</param>
	/// <param name="e">Event arguments.</param>
	private void SelectPhotoMenuItemClick(object sender, EventArgs e)
	{
		this.ShowWallpaperFromSelectedPhoto();
	}

	/// <summary>
	/// Shows the wallpaper from the area of a photo selected by the user.
	/// </summary>
	private void ShowWallpaperFromSelectedPhoto()
	{
		if (!this.CanShowWallpaperConfigurationDialog())
		{
			return;
		}

		ImageViewerForm viewer = new ImageViewerForm();
		DialogResult result = viewer.ShowDialog(this);
		this.WallpaperConfigurationDialogClosed();
		if (result == DialogResult.OK)
		{
			Bitmap source = viewer.GetBitmap();
			Rectangle area = viewer.GetVisibleArea();
			// The visible area is copied pixel for pixel. An 800x600 area at (100,50) gives an
			// 800x600 bitmap taken from that offset. A zero width or height makes the Bitmap
			// constructor throw ArgumentException.
			Bitmap photo = new Bitmap(area.Width, area.Height);
			using (Graphics graphics = Graphics.FromImage(photo))
			{
				graphics.DrawImage(source, new Rectangle(0, 0, area.Width, area.Height), area, GraphicsUnit.Pixel);
			}

			this.providedPhoto = photo;
			// Locks auto refresh so the timer does not replace the wallpaper made from the user's
			// photo.
			this.enableAutoRefreshMenuItem.Checked = true;
			UsageStatisticsManager.AddUsageInformation(8, 1, 3);
			this.RefreshWallpaper(false, true);
		}
	}

	/// <summary>
	/// Generates a new wallpaper from the current settings.
	/// </summary>
	/// <param name="silent">Indicates whether to skip the progress balloon.</param>
	/// <param name="force">Indicates whether to generate even if the automatic refresh is disabled.</param>
	private void RefreshWallpaper(bool silent, bool force)
	{
		if (this.InvokeRequired)
		{
			// Timer ticks arrive on a thread-pool thread, so the call is posted to the form thread
			// before the UI and the flags are touched.
			this.BeginInvoke(new WallpaperRefreshCallback(this.RefreshWallpaper), new object[] { silent, force });
			return;
		}

		lock (this)
		{
			// && binds tighter than ||, so a running screen saver blocks the refresh even when
			// force is true. Without force, disabled auto refresh also blocks it.
			if (this.wallpaperGenerationRunning
				|| (!force
					&& !Configuration.Instance.EnableWallpaperRefresh
					|| ElsalorUtilities.IsScreenSaverRunning()))
			{
				return;
			}

			// The timer is stopped for the whole generation and recreated when GenerateWallpaper
			// ends, so the next interval counts from the end of the last generation.
			this.DisposeTimer();

			// Do some updating...
			this.refreshMenuItem.Enabled = false;
			this.refreshMenuItem.Text = AppText.ContextMenuUpdating();
			this.wallpaperGenerationRunning = true;
			// Runs before the new wallpaper is applied, so the wallpaper from before the first
			// generation is what gets recorded. It keeps being recorded until the welcome dialog
			// has been shown.
			UpdateBackupWallpaperPath();

			if (!silent)
			{
				this.ShowPopup(1000, AppText.WallpaperUpdateInProgress(), AppText.WallpaperUpdateDescription(), ToolTipIcon.Info, BalloonAction.NewWallpaperGenerated);
			}

			// Here on we want to run this in a thread
			this.RunWhenRepositoriesReady(new ObjectCallback(this.InitializeWallpaperGenerationLogic), silent);
		}
	}

	/// <summary>
	/// Disposes the current timer.
	/// </summary>
	private void DisposeTimer()
	{
		if (this.timer != null)
		{
			this.timer.Dispose();
			this.timer = null;
		}
	}

	/// <summary>
	/// Updates the backup wallpaper path file to the latest wallpaper.
	/// </summary>
	private static void UpdateBackupWallpaperPath()
	{
		if (!Configuration.Instance.WelcomeDialogShown)
		{
			string path;
			int wallpaperStyle, wallpaperTile;

			ElsalorUtilities.GetCurrentWallpaperSettings(out path, out wallpaperStyle, out wallpaperTile);

			Configuration.Instance.OriginalWallpaperPath = path;
			Configuration.Instance.OriginalWallpaperStyle = wallpaperStyle;
			Configuration.Instance.OriginalWallpaperTile = wallpaperTile;
		}
	}

	/// <summary>
	/// Indicates whether it is first backup.
	/// </summary>
	/// <returns>True if its the first automatic backup.</returns>
	private bool IsFirstBackup()
	{
		string originalPath = Configuration.Instance.OriginalWallpaperPath;
		string currentPath = WallpaperGenerator.GetCurrentWallpaperPath();

		return
			originalPath != currentPath
			&& !Configuration.Instance.WelcomeDialogShown;
	}

	/// <summary>
	/// Starts the wallpaper generation thread.
	/// </summary>
	/// <param name="state">Boxed boolean passed on to the generation thread.</param>
	private void InitializeWallpaperGenerationLogic(object state)
	{
		if (this.InvokeRequired)
		{
			// Called from the repository initialization thread, so it is marshalled synchronously
			// to the form thread before the generation thread starts.
			this.Invoke(new ObjectCallback(this.InitializeWallpaperGenerationLogic), new object[] { state });
			return;
		}

		bool silent = (bool)state;
		this.wallpaperGenerationThread = new Thread(new ParameterizedThreadStart(this.GenerateWallpaper));
		this.wallpaperGenerationThread.Start(silent);
	}

	/// <summary>
	/// Generates the wallpaper.
	/// </summary>
	/// <param name="state">Parameter send by ParametrizedThreadStart. Ignores this.</param>
	private void GenerateWallpaper(object state)
	{
		// Always make sure!
		ElsalorUtilities.SetLanguage();

		// One generator is kept across runs so it can reuse source pieces. InitializeRepository
		// and DisposeRepository null it whenever the repository changes.
		if (this.generator == null)
		{
			// Create a new wallpaper generator for the whole application, so it can reuse source pieces.
			this.generator = new WallpaperGenerator(this.galleryPhotoFactory, this.statsFactory, this.repository);
			this.generator.Progress += delegate(object sender, MultiThreadedObject.ProgressEventArgs e)
			{
				// Always make sure!
				ElsalorUtilities.SetLanguage();

				// Progress runs from 0 to 1; for example, 0.427 shows as 42 percent because of
				// truncation.
				this.touchyIcon.Text = string.Format(AppText.WallpaperOperationPercentInProgress(), (int)(e.Progress * 100f));
				this.UpdateIconFromTimedProcess(e.Progress);
			};

			if (this.wallpaperFirstTimeDialog != null)
			{
				this.wallpaperFirstTimeDialog.AttachToWallpaperProgressEvent(this.generator);
			}
		}

		try
		{
			IPhoto photo = null;
			if (this.providedPhoto != null)
			{
				// A clone is passed so the stored photo outlives this run and can be retried if
				// generation fails.
				photo = this.galleryPhotoFactory.GetPhoto(this.providedPhoto.Clone() as Bitmap);
				if (photo.RawImage == null)
				{
					throw new Exception(AppText.UserPhotoNotLoaded());
				}
			}
			else
			{
				if (this.photoRepository.Count > 0)
				{
					// Random.Next() is never negative, so the index is always in 0..Count-1; the
					// Count > 0 check avoids a modulo by zero. With 10 photos and Next() =
					// 1234567, the index is 7.
					int idx = this.random.Next() % this.photoRepository.Count;
					photo = this.photoRepository[idx];

					// Persist
					Configuration.Instance.LastWallpaperPhotoIndex = idx;
				}
			}

			if (photo == null)
			{
				throw new Exception(AppText.NoPhotoAvailable());
			}

			this.generator.GenerateWallpaper(photo);
			// Cleared only after success, so a failed run uses the same user photo again on the
			// next refresh.
			this.providedPhoto = null;
		}
		catch (Exception e)
		{
			// ThreadAbortException is raised again at the end of this catch, so on abort the
			// cleanup below never runs. CleanUp resets wallpaperGenerationRunning itself for that
			// reason.
			if (e is ThreadAbortException)
			{
				if (this.generator != null)
				{
					this.generator.AbortProcess(false);
					this.generator = null;
				}
			}
			else
			{
				// If the debugger is attached we want to have this cleanly caught.
				// Otherwise just shut-up.
				if (Debugger.IsAttached)
				{
					// Outside the debugger every other failure is dropped, and the steps below
					// still run, so the menu is re-enabled and the timer restarted after a failed
					// generation.
					throw;
				}
			}
		}

		// Restart our queue processors to free-up resources.
		this.photoRepository.InitializeQueueProcessor();
		this.repository.InitializeQueueProcessor();

		// Flush statistics.
		this.statsFactory.Flush();

		// Compact the cache folder.
		PiecesCacheManager.CompactCacheFolder();

		// Same monitor as RefreshWallpaper, so the running flag and thread reference change
		// together.
		lock (this)
		{
			this.wallpaperGenerationRunning = false;
			this.wallpaperGenerationThread = null;
		}

		// Invoke blocks until the menu is restored. The first-time dialog check that follows is
		// only posted.
		this.WallpaperGenerationCompleted(this, EventArgs.Empty);
		this.CreateIcon();
		this.ExecuteFirstTimeDialogIfNecessary();
		this.InitializeTimer();
	}

	/// <summary>
	/// Aborts the wallaper generation thread.
	/// </summary>
	private void AbortWallpaperGenerationThread()
	{
		if (this.wallpaperGenerationThread != null)
		{
			// Waits at most three seconds. The reference is dropped even if the thread has not
			// finished by then.
			this.wallpaperGenerationThread.Abort();
			this.wallpaperGenerationThread.Join(3000);
			this.wallpaperGenerationThread = null;
		}
	}

	/// <summary>
	/// Shows a popup balloon from the notification icon (Shell Notify API).
	/// </summary>
	/// <param name="timeout">Time-out of the balloon visibility, in milliseconds.</param>
	/// <param name="tipTitle">Title to display in the balloon.</param>
	/// <param name="tiptext">Tip to display in the balloon.</param>
	/// <param name="icon">Icon representing the type of balloon.</param>
	/// <param name="reason">Reason why the balloon is showing.</param>
	private void ShowPopup(int timeout, string tipTitle, string tiptext, ToolTipIcon icon, BalloonAction reason)
	{
		this.balloonReason = reason;

		// Show the balloon tip from the tray icon
		this.touchyIcon.ShowBalloonTip(timeout, tipTitle, tiptext, icon);
	}

	/// <summary>
	/// Called when a new wallpaper has been generated.
	/// </summary>
	/// <param name="sender">Instance that called this.</param>
	/// <param name="e">Events.</param>
	private void WallpaperGenerationCompleted(object sender, EventArgs e)
	{
		if (this.InvokeRequired)
		{
			this.Invoke(new EventHandler(this.WallpaperGenerationCompleted), new object[] { sender, e });
			return;
		}

		this.refreshMenuItem.Text = AppText.ContextMenuRefresh();
		this.refreshMenuItem.Enabled = true;
	}

	/// <summary>
	/// Executes the first time dialog if the necessary.
	/// </summary>
	private void ExecuteFirstTimeDialogIfNecessary()
	{
		if (this.InvokeRequired)
		{
			this.BeginInvoke(new FirstTimeDialogCallback(this.ExecuteFirstTimeDialogIfNecessary));
			return;
		}

		// IsFirstBackup is true only once a generated wallpaper has replaced the recorded original
		// and the welcome dialog has not been shown.
		if (this.IsFirstBackup() && this.wallpaperFirstTimeDialog == null)
		{
			// The dialog needs a generator to attach its progress event to.
			if (this.generator == null)
			{
				return;
			}

			// On a separate dialog.
			Configuration.Instance.WelcomeDialogShown = true;

			// Disable context menu.
			this.contextMenu.Enabled = false;

			this.wallpaperFirstTimeDialog = new WallpaperFirstTimeDialog();
			this.wallpaperFirstTimeDialog.TopMost = true;
			this.wallpaperFirstTimeDialog.AttachToWallpaperProgressEvent(this.generator);

			this.wallpaperFirstTimeDialog.SwitchRequested += this.RefreshRequestedFromFirstTimeDialog;
			this.wallpaperFirstTimeDialog.FormClosed += delegate(object sender, FormClosedEventArgs e)
			{
				// Cleared so GenerateWallpaper stops attaching a disposed dialog to new
				// generators.
				this.wallpaperFirstTimeDialog.Dispose();
				this.wallpaperFirstTimeDialog = null;

				// Restore context menu.
				this.contextMenu.Enabled = true;
				this.UpdateMenus();

				this.UpdateFirstRunFromExternalApplication();
			};

			this.ShowWelcomePopup();
			this.wallpaperFirstTimeDialog.Show(this);
		}
	}

	/// <summary>
	/// Shows the welcome popup.
	/// </summary>
	private void ShowWelcomePopup()
	{
		try
		{
			object shell = null;
			// Late-bound COM call by ProgID. GetTypeFromProgID returns null when the component is
			// not registered, and every failure is ignored.
			Type objType = Type.GetTypeFromProgID("ELSALORHELPERS.ElsalorShellExtensionsManaged");
			shell = Activator.CreateInstance(objType);
			objType.InvokeMember("ShowWelcomePopup", BindingFlags.InvokeMethod, null, shell, null);
		}
		catch { }
	}

	/// <summary>
	/// Notifies the shell extensions that the first run has completed.
	/// </summary>
	private void UpdateFirstRunFromExternalApplication()
	{
		try
		{
			object shell = null;
			Type objType = Type.GetTypeFromProgID("ELSALORHELPERS.ElsalorShellExtensionsManaged");
			shell = Activator.CreateInstance(objType);
			objType.InvokeMember("UpdateFirstRunFromExternalApplication", BindingFlags.InvokeMethod, null, shell, null);
		}
		catch { }
	}

	/// <summary>
	/// Called when the first time dialog requests a new wallpaper.
	/// </summary>
	/// <param name="sender">Instance that called this.</param>
	/// <param name="e">Event arguments.</param>
	private void RefreshRequestedFromFirstTimeDialog(object sender, EventArgs e)
	{
		this.RefreshWallpaper(true, true);
	}

	/// <summary>
	/// Checks the menu item of the configured mosaic style.
	/// </summary>
	private void CheckConfiguredStyleMenuItem()
	{
		if (this.currentStyleMenuItem != null)
		{
			this.currentStyleMenuItem.Checked = false;
		}

		StillMosaicStylers style = Configuration.Instance.StillMosaicStyle;
		// The configured style must have a menu item from AddStylerMenuItems. Otherwise the
		// indexer throws KeyNotFoundException. This must run after CreateMenuItems.
		this.currentStyleMenuItem = this.stylerMenuItems[style];
		this.currentStyleMenuItem.Checked = true;
	}

	/// <summary>
	/// Checks the menu item of the configured mosaic size.
	/// </summary>
	private void CheckConfiguredSizeMenuItem()
	{
		if (this.currentSizeMenuItem != null)
		{
			this.currentSizeMenuItem.Checked = false;
		}

		StillMosaicPieceSizeType size = Configuration.Instance.MosaicSize;
		// The configured size must have a menu item from AddPieceSizeMenuItems. Otherwise the
		// indexer throws KeyNotFoundException.
		this.currentSizeMenuItem = this.pieceSizeMenuItems[size];
		this.currentSizeMenuItem.Checked = true;
	}

	/// <summary>
	/// Called when the user clicks the notification icon.
	/// </summary>
	/// <param name="sender">The class that handled this event.</param>
	/// <param name="e">Any extra event arguments.</param>
	private void TouchyIconDoubleClick(object sender, EventArgs e)
	{
		this.ShowConfigurationDialog();
	}

	/// <summary>
	/// Overrides the WndProc method to quit when the shared custom message arrives.
	/// </summary>
	/// <param name="m">Message from Windows.</param>
	protected override void WndProc(ref Message m)
	{
		// This registered message quits this instance instead of reaching the base handler.
		if (m.Msg == SingleInstance.ActivateMessageId)
		{
			this.QuitProgramConfirm();
		}
		else
		{
			base.WndProc(ref m);
		}
	}

	/// <summary>
	/// Called when the app is being loaded.
	/// </summary>
	/// <param name="sender">The class that handled this event.</param>
	/// <param name="e">Any extra event arguments.</param>
	private void Form1Load(object sender, EventArgs e)
	{
		// From now on keep us hidden.
		this.Visible = false;

		ElsalorUtilities.NotifyLaunch();

		bool firstRun = Configuration.Instance.FirstRun;
		bool forceConfig = (this.programArguments & StartupFlags.ForceConfig) != 0;
		bool forceImmediateRefresh = (this.programArguments & StartupFlags.GenerateWallpaper) != 0;

		// Accepting the dialog starts its own refresh through AutoRefreshWallpaper.
		if (firstRun || forceConfig)
		{
			this.ShowConfigurationDialog();
		}

		// Is there some directive to force an immediate refresh?
		if (forceImmediateRefresh && !forceConfig)
		{
			// Skipped when configuration is forced, because the dialog refreshes on OK. force is
			// false, so a disabled auto refresh still blocks it.
			this.RefreshWallpaper(false, false);
		}

		// Promote sharing every now and then.
		if ((Configuration.Instance.TotalApplicationLaunches - 3) % 45 == 0)
		{
			// Shown on launches 3, 48, 93 and so on. The int.MaxValue timeout is the longest
			// available.
			this.ShowPopup(int.MaxValue, AppText.RibbonTitle(), AppText.RibbonDetail(), ToolTipIcon.Info, BalloonAction.PromoteSharing);
		}

		// Cleared after the dialog, so AutoRefreshWallpaper above still sees the first run.
		Configuration.Instance.FirstRun = false;

		// Update checks are skipped under the debugger.
		if (!Debugger.IsAttached)
		{
			this.updater.BeginCheckForUpdates((this.programArguments & StartupFlags.UpdateCheck) != 0);
		}
	}

	/// <summary>
	/// Deals with updating the icon in the system tray so that it
	/// reflects the correct status of the program.
	/// </summary>
	private void UpdateIcon()
	{
		if (this.InvokeRequired)
		{
			this.Invoke(new RedrawCallback(this.UpdateIcon));
			return;
		}

		this.CreateIcon();
	}

	/// <summary>
	/// Initializes the current repository.
	/// </summary>
	/// <param name="state">Status for this method.</param>
	private void InitializeRepository(object state)
	{
		try
		{
			// Always make sure!
			ElsalorUtilities.SetLanguage();

			// The previous repositories and generator are discarded first. rebuildRepositories is
			// cleared so the next refresh reuses what is built here.
			this.DisposeRepository();
			this.rebuildRepositories = false;

			RepositorySettings defaultThumbnailRepositorySettings = this.CreateDefaultThumbnailRepositorySettings();
			this.repository = new LocalRepository(defaultThumbnailRepositorySettings);
			this.repository.QueueProcessingMode = QueueProcessingMode.Backlog;
			this.repository.QueueProcessingDueTime = 30000;

			RepositorySettings defaultPhotoSettings = this.CreateDefaultPhotoRepositorySettings();
			this.photoRepository = new LocalRepository(defaultPhotoSettings);
			this.photoRepository.QueueProcessingMode = QueueProcessingMode.Backlog;
			this.photoRepository.QueueProcessingDueTime = 120000;

			this.repository.Progress += delegate(object sender, MultiThreadedObject.ProgressEventArgs e)
			{
				// Always make sure!
				ElsalorUtilities.SetLanguage();
				this.touchyIcon.Text = AppText.IndexingInProgress();
				this.UpdateIconFromTimedProcess(e.Progress);
			};

			// Forces GenerateWallpaper to build a new generator bound to the new repository.
			this.generator = null;

			// Run a the required maintenance.
			IPiecesMap map = CoreConfigurationManager.GetPiecesMap();
			map.Clear();

			Configuration config = Configuration.Instance;

			// Add the photos from the designated photo configuration.
			this.repository.Clear();
			this.repository.AddFromPaths(config.PicturesFolders.Folders, Configuration.StandardPictureTypes, config.PicturesFolders.IncludeSubFolders, false);

			// 192 matches the MinimumPhotos of the settings this repository was built with. Below
			// it, the sample pieces folder tops the repository up.
			if (this.repository.Count < Configuration.WallpaperMinPiecesRepositorySize)
			{
				this.repository.AddFromPath(Configuration.SamplePiecesFolder, Configuration.StandardPictureTypes, config.PicturesFolders.IncludeSubFolders, true);
			}

			this.photoRepository.Clear();
			this.photoRepository.AddFromPaths(config.PicturesFolders.Folders, Configuration.StandardPictureTypes, config.PicturesFolders.IncludeSubFolders, false);

			// 8 matches the MinimumPhotos of this repository's settings. Below it, the sample
			// photos are added so there is always a photo to pick.
			if (this.photoRepository.Count < Configuration.WallpaperMinPhotosRepositorySize)
			{
				this.photoRepository.AddFromPath(Configuration.SamplePhotosFolder, Configuration.StandardPictureTypes, config.PicturesFolders.IncludeSubFolders, true);
			}

			this.UpdateIcon();

			// Process extra delegates.
			object[] args = state as object[];
			// State is the { callback, argument } pair built by RunWhenRepositoriesReady. The
			// callback runs only after both repositories are filled.
			ObjectCallback method = args[0] as ObjectCallback;
			if (method != null)
			{
				method(args[1]);
			}
		}
		catch (Exception e)
		{
			// On any failure the repositories are dropped and the refresh menu is restored. The
			// callback is not run. Unless aborted, refreshes are taken again and the timer restarts,
			// as at the end of a generation.
			this.DisposeRepository();
			this.WallpaperGenerationCompleted(this, EventArgs.Empty);
			if (!(e is ThreadAbortException))
			{
				lock (this)
				{
					this.wallpaperGenerationRunning = false;
				}
				this.InitializeTimer();
			}
		}
	}

	/// <summary>
	/// Creates a default repository settings instance.
	/// </summary>
	/// <returns>Default repository settings with photos.</returns>
	private RepositorySettings CreateDefaultPhotoRepositorySettings()
	{
		RepositorySettings config = new RepositorySettings();

		// Create with stock setttings.
		config.PhotoFactory = this.repositoryPhotoFactory;
		config.StatsFactory = this.statsFactory;
		config.Criterias = new IRepositoryCriteria[]
		{
			new ElsalorMosaicCriteria()
		};

		// Make the repository having a minimum of 8 pieces.
		// A maximum minimum would result in crashes for monitors with a wide resolution.
		config.MinimumPhotos = Configuration.WallpaperMinPhotosRepositorySize;
		config.MaximumPhotos = Configuration.WallpaperMaxPhotosRepositorySize;
		config.MaximumLoadingTime = Configuration.MaxRepositoryLoadingTimeMs;
		config.Mode = RepositoryMode.Gentle;

		return config;
	}

	/// <summary>
	/// Creates a default repository settings instance.
	/// </summary>
	/// <returns>Default repository settings with no criteria.</returns>
	private RepositorySettings CreateDefaultThumbnailRepositorySettings()
	{
		RepositorySettings config = new RepositorySettings();

		// Create with stock setttings.
		config.PhotoFactory = this.repositoryPhotoFactory;
		config.StatsFactory = this.statsFactory;

		config.MinimumPhotos = Configuration.WallpaperMinPiecesRepositorySize;
		config.MaximumPhotos = Configuration.WallpaperMaxPiecesRepositorySize;
		config.MaximumLoadingTime = Configuration.MaxRepositoryLoadingTimeMs;

		return config;
	}

	/// <summary>
	/// Deals with disposing of the repository.
	/// </summary>
	private void DisposeRepository()
	{
		if (this.generator != null)
		{
			this.generator.AbortProcess();
			this.generator = null;
		}

		if (this.photoRepository != null)
		{
			this.photoRepository.AbortProcess();
			this.photoRepository = null;
		}

		if (this.repository != null)
		{
			this.repository.AbortProcess();
			this.repository = null;
		}
	}

	/// <summary>
	/// Runs the method once the repositories are ready, initializing them first if needed.
	/// </summary>
	/// <param name="method">Method to execute.</param>
	/// <param name="state">State for the method to execute.</param>
	private void RunWhenRepositoriesReady(ObjectCallback method, object state)
	{
		// Repositories are rebuilt when forced by AutoRefreshWallpaper or when either one is
		// missing. Otherwise the method runs at once on the calling thread.
		if (this.rebuildRepositories || this.photoRepository == null || this.repository == null)
		{
			// The off icon marks indexing until progress events replace it.
			this.touchyIcon.Icon = EmbeddedImages.AppIconOff();
			this.DisposeRepositoryInitializationThread();

			this.repositoryInitializationThread = new Thread(new ParameterizedThreadStart(this.InitializeRepository));
			// Initialization runs off the form thread, so folder scanning does not block the tray
			// menu.
			this.repositoryInitializationThread.Start(new object[] { new ObjectCallback(method.Invoke), state });
		}
		else
		{
			method(state);
		}
	}

	/// <summary>
	/// Disposes the repository initialization thread.
	/// </summary>
	private void DisposeRepositoryInitializationThread()
	{
		if (this.repositoryInitializationThread != null)
		{
			// Abort lands in InitializeRepository's catch, which disposes whatever repositories it
			// had built.
			this.repositoryInitializationThread.Abort();
			this.repositoryInitializationThread.Join(3000);
			this.repositoryInitializationThread = null;
		}
	}

	/// <summary>
	/// Updates the icon in a timed process.
	/// </summary>
	/// <param name="progress">Value ranging between 0 to 1.</param>
	private void UpdateIconFromTimedProcess(float progress)
	{
		// In the range 0.0 - 0.125
		if (progress < 0.125)
		{
			// Eight bands of 0.125 each. For example, 0.3 shows ProgressIcon2, values below 0 show
			// the off icon, and 1.0 or more restores the normal icon.
			this.touchyIcon.Icon = EmbeddedImages.AppIconOff();
		}
		else if (progress < 0.25)
		{
			this.touchyIcon.Icon = EmbeddedImages.ProgressIcon1();
		}
		else if (progress < 0.375)
		{
			this.touchyIcon.Icon = EmbeddedImages.ProgressIcon2();
		}
		else if (progress < 0.5)
		{
			this.touchyIcon.Icon = EmbeddedImages.ProgressIcon3();
		}
		else if (progress < 0.625)
		{
			this.touchyIcon.Icon = EmbeddedImages.ProgressIcon4();
		}
		else if (progress < 0.75)
		{
			this.touchyIcon.Icon = EmbeddedImages.ProgressIcon5();
		}
		else if (progress < 0.875)
		{
			this.touchyIcon.Icon = EmbeddedImages.ProgressIcon6();
		}
		else if (progress < 1.0f)
		{
			this.touchyIcon.Icon = EmbeddedImages.ProgressIcon7();
		}
		else
		{
			this.touchyIcon.Icon = EmbeddedImages.AppIcon();
		}
	}

	/// <summary>
	/// Called when the user clicks one of the balloons.
	/// </summary>
	/// <param name="sender">Instance that called this.</param>
	/// <param name="e">Event arguments.</param>
	private void TouchyIconBalloonClicked(object sender, EventArgs e)
	{
		switch (this.balloonReason)
		{
			case BalloonAction.UpdateAvailable:
				this.BeginUpdate();
				break;

			case BalloonAction.PromoteSharing:
				// Picks either network with even odds.
				SharingManager.Share(this.random.Next() % 2 == 0 ? SocialNetworks.Facebook : SocialNetworks.Twitter, SharingManager.Sources.TrayIcon);
				break;

			case BalloonAction.RefreshInhibited:
			case BalloonAction.NewWallpaperGenerated:
			case BalloonAction.None:
			default:
				break;
		}
	}

	/// <summary>
	/// Shows that an update is available.
	/// </summary>
	private void ShowUpdateAvailable()
	{
		this.installUpdateMenuItem.Visible = true;

		this.ShowPopup(
			int.MaxValue,
			AppText.NewVersionDetectedTitle(),
			AppText.NewVersionDetectedCaption(),
			ToolTipIcon.Info,
			BalloonAction.UpdateAvailable
		);
	}

	/// <summary>
	/// Begins the application update.
	/// </summary>
	private void BeginUpdate()
	{
		// Shares the monitor with RefreshWallpaper, so an install never overlaps a refresh
		// decision.
		lock (this)
		{
			this.installUpdateMenuItem.Enabled = false;
			this.updater.InstallUpdate();
			this.installUpdateMenuItem.Enabled = true;
		}
	}

	/// <summary>
	/// Called when installer update is ready.
	/// </summary>
	/// <param name="sender">Instance that called this.</param>
	/// <param name="e">Event arguments.</param>
	private void UpdaterInstallerReady(object sender, InstallerReadyEventArgs e)
	{
		if (this.InvokeRequired)
		{
			this.Invoke(new EventHandler<InstallerReadyEventArgs>(this.UpdaterInstallerReady), new object[] { sender, e });
			return;
		}

		// Auto-start installers proceed without the balloon.
		if (!e.AutoStart)
		{
			this.ShowUpdateAvailable();
		}
	}

	/// <summary>
	/// Warns a wallpaper configuration dialog has closed.
	/// </summary>
	private void WallpaperConfigurationDialogClosed()
	{
		this.showingWallpaperConfig = false;
	}

	/// <summary>
	/// Checks whether if it can show the application configuration dialog.
	/// </summary>
	/// <returns>True if it can.</returns>
	private bool CanShowWallpaperConfigurationDialog()
	{
		// Acts as a one-at-a-time gate: it returns true and takes the flag. Callers must call
		// WallpaperConfigurationDialogClosed after their dialog closes, or every later dialog is
		// refused.
		if (this.showingWallpaperConfig)
		{
			return false;
		}

		this.showingWallpaperConfig = true;

		return true;
	}

	/// <summary>
	/// Toggles the automatic refresh lock and drops the user provided photo when it is released.
	/// </summary>
	/// <param name="sender">Instance that called this.</param>
	/// <param name="e">Event arguments.</param>
	private void EnableAutoRefreshMenuItemClick(object sender, EventArgs e)
	{
		this.enableAutoRefreshMenuItem.Checked = !this.enableAutoRefreshMenuItem.Checked;
		// Unlocking drops the user photo, so the next refresh picks a random photo from the
		// repository again.
		if (!this.enableAutoRefreshMenuItem.Checked)
		{
			if (this.providedPhoto != null)
			{
				this.providedPhoto.Dispose();
			}

			this.providedPhoto = null;
		}
	}
}
