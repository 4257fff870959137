using System;
using System.ComponentModel;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ZaldeZo;

/// <summary>
/// The screensaver form.
/// </summary>
public sealed partial class ScreensaverForm : Form
{
    /// <summary>
    /// Components collection.
    /// </summary>
    private IContainer components = null;

    /// <summary>
    /// The configuration of the screensaver for this instance.
    /// </summary>
    private Configuration configuration;

    /// <summary>
    /// The mosaic generator.
    /// </summary>
    private MosaicGenerator mosaicGenerator;

    /// <summary>
    /// Thread to be used to load the mosaic generator.
    /// </summary>
    private Thread initializingThread;

    /// <summary>
    /// The drawer.
    /// </summary>
    private ISceneRenderer drawer;

    /// <summary>
    /// Determines whether the screensaver is closing.
    /// </summary>
    private Boolean isClosing = false;

    /// <summary>
    /// Determines whether the application is already being finalized.
    /// </summary>
    private Boolean isFinalizing = false;

    /// <summary>
    /// Determines whether a permanent full screen error message is being 
    /// shown.
    /// </summary>
    private Boolean showingErrorMessage = false;

    /// <summary>
    /// Determines whether DirectX is to be used for drawing.
    /// </summary>
    private Boolean useDirectXRendering = true;

    /// <summary>
    /// Determines whether the form is the preview window inside the 
    /// Screen Saver configuration dialog.
    /// </summary>
    private Boolean isPreview = false;

    /// <summary>
    /// Determines whether the screensaver may show the settings.
    /// </summary>
    private Boolean canShowSettings = false;

    /// <summary>
    /// Gets whether the screensaver may show the settings.
    /// </summary>
    /// <returns>True if the screensaver may show the settings, false otherwise.</returns>
    public Boolean CanShowSettings()
    {
        return this.canShowSettings;
    }

    /// <summary>
    /// Sets the value that determines whether the screensaver may show the settings.
    /// </summary>
    /// <param name="canShowSettings">True if the screensaver may show the settings.</param>
    public void SetCanShowSettings(Boolean canShowSettings)
    {
        this.canShowSettings = canShowSettings;
    }

    /// <summary>
    /// Initializes a new screen saver form.
    /// </summary>
    public ScreensaverForm()
    {
        // The full-screen constructor runs these steps in this order; the preview constructor
        // skips the window properties and the close handlers, so a preview never hides the cursor
        // or closes on input.
        this.InitializeComponent();
        this.CheckDirectXSupport();
        this.SetWindowProperties();
        this.AttachCloseHandlers();
    }

    /// <summary>
    /// Checks whether Direct Rendering should be used to draw the 
    /// screensaver.
    /// </summary>
    private void CheckDirectXSupport()
    {
        this.useDirectXRendering = ElsalorUtilities.CanUseDirectX(this);
    }

    #region APIFunctions

    /// <summary>
    /// Native function, used to set parent for preview mode.
    /// </summary>
    /// <param name="hWndChild"></param>
    /// <param name="hWndNewParent"></param>
    /// <returns></returns>
    [DllImport("user32.dll")]
    static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

    /// <summary>
    /// Native function, used to get and set window styles for preview mode.
    /// </summary>
    /// <param name="hWnd"></param>
    /// <param name="nIndex"></param>
    /// <param name="dwNewLong"></param>
    /// <returns></returns>
    [DllImport("user32.dll")]
    static extern int SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

    /// <summary>
    /// Native function, used to get window styles for preview mode.
    /// </summary>
    /// <param name="hWnd"></param>
    /// <param name="nIndex"></param>
    /// <returns></returns>
    [DllImport("user32.dll", SetLastError = true)]
    static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    /// <summary>
    /// Native function, used to get client rectangle for preview mode.
    /// </summary>
    /// <returns></returns>
    [DllImport("user32.dll")]
    static extern bool GetClientRect(IntPtr hWnd, out Rectangle lpRect);

    #endregion

    /// <summary>
    /// Sets this form as a preview form embebbed in a parent window.
    /// </summary>
    public ScreensaverForm(IntPtr parentHandle) 
    {
        this.InitializeComponent();
        this.isPreview = true;
        this.FormBorderStyle = FormBorderStyle.None;
        this.ShowInTaskbar = false;
        SetParent(this.Handle, parentHandle);
        // Index -16 selects the window style, and 0x40000000 is ORed into the current style so the
        // existing bits are kept; this runs after SetParent so the form is embedded in the preview
        // pane.
        SetWindowLong(this.Handle, (-16), new IntPtr(GetWindowLong(this.Handle, -16) | 0x40000000));

        Rectangle ParentRect;
        // The form is sized to the parent's client area and placed at its origin, so it fills the
        // pane exactly.
        GetClientRect(parentHandle, out ParentRect);
        this.Size = ParentRect.Size;
        this.Location = new System.Drawing.Point(0, 0);

        this.CheckDirectXSupport();
    }

    /// <summary>
    /// Closes the screensaver if it is not being closed aready.
    /// </summary>
    private Boolean CloseScreenSaver()
    {
        // The lock and flag make this run once; OnFormClosed and later calls return false and skip
        // the teardown.
        lock (this)
        {
            if (this.isClosing)
            {
                return false;
            }
            this.isClosing = true;
        }
        // Hiding first clears the screen before the abort, stop, cache compaction and save steps,
        // which can take several seconds.
        this.Hide();
        this.AbortInitializingThread();
        if (this.mosaicGenerator != null)
        {
            this.mosaicGenerator.Stop();
        }
        PiecesCacheManager.CompactCacheFolder();
        Configuration.Instance.Save();
        return true;
    }

    /// <summary>
    /// Occurs when the form has been closed.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // Only the first close passes the event to the base class, so FormClosed handlers fire
        // once.
        if (this.CloseScreenSaver())
        {
            base.OnFormClosed(e);
        }
    }


    /// <summary>
    /// Occurs when any key is pressed (when the application has fully 
    /// started.
    /// </summary>
    private void KeyPressed(Object sender, KeyPressEventArgs e)
    {
        this.FinalizeApplication();
    }

    /// <summary>
    /// Occurs when any button is clicked.
    /// </summary>
    private void ButtonClicked(Object sender, MouseEventArgs e)
    {
        this.FinalizeApplication();
    }

    /// <summary>
    /// Occurs when the form loses the focus.
    /// </summary>
    private void ApplicationLostFocus(Object sender, EventArgs e)
    {
        // Focus loss is ignored under a debugger, so that breaking into the code does not close
        // the screensaver.
        if (Debugger.IsAttached == false)
        {
            this.FinalizeApplication();
        }
    }

    /// <summary>
    /// Closes the application.
    /// </summary>
    private void FinalizeApplication()
    {
        // Key, click and focus loss can all arrive together; the flag lets only one of them
        // finalize. It is reset on every exit path, so a later event can finalize again.
        lock (this)
        {
            if (this.isFinalizing)
            {
                return;
            }
            this.isFinalizing = true;
        }
        // When the error screen is showing, input opens the settings dialog instead of closing.
        // Accepting restarts loading, and cancelling falls through to Close.
        if (this.showingErrorMessage)
        {
            //The error message was on screen and the user pressed a key or 
            //clicked the mouse.
            this.showingErrorMessage = false;
            this.AbortInitializingThread();
            Cursor.Show();
            if (this.ShowSettingsConfig())
            {
                this.GenerateThread();
                this.isFinalizing = false;
                return;
            }
        }
        this.Close();
        this.isFinalizing = false;
    }

    /// <summary>
    /// Occurs when the layout has been completly loaded.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // OnLoad can run again after the form is re-shown, and a loaded configuration means setup
        // has already happened.
        if (this.configuration != null)
        {
            //The configuration was already loaded.
            return;
        }
        if (this.LoadConfiguration() == false)
        {
            this.Close();
        }
    }

    /// <summary>
    /// Initializes the screensaver afte configuration rquirements have 
    /// been met.
    /// </summary>
    private void SetupScreensaver()
    {
        if (this.configuration == null)
        {
            throw new ArgumentNullException();
        }
        this.SetStyle();
        // Any earlier loader is aborted before a new one starts, so two loaders never share the
        // drawer.
        this.AbortInitializingThread();
        this.GenerateThread();
    }

    /// <summary>
    /// Shows the form, then generates and starts the thread that will load 
    /// the mosaic generator.
    /// </summary>
    private void GenerateThread()
    {
        base.Show();
        this.initializingThread = new Thread(new ThreadStart(this.InitializeMosaicGenerator));
        this.initializingThread.Start();
    }

    /// <summary>
    /// Aborts the loading thread, if it is running.
    /// </summary>
    private void AbortInitializingThread()
    {
        if (this.initializingThread != null)
        {
            this.initializingThread.Abort();
            // The join waits up to three seconds for the aborted thread to leave its catch block;
            // after that the reference is dropped even if the thread is still running.
            this.initializingThread.Join(3000);
            this.initializingThread = null;
        }
    }

    /// <summary>
    /// Initializes the mosaic generator.
    /// </summary>
    private void InitializeMosaicGenerator()
    {
        try
        {
            ElsalorUtilities.SetLanguage();

            // The player surface is half the optimal surface on each side; for example, 1920x1080
            // gives 960x540.
            Size surfaceSize = this.configuration.GetOptimalSurfaceSize(this.Size);
            Size playerSize = new Size(surfaceSize.Width / 2, surfaceSize.Height / 2);

            AnimationSettings settings = new AnimationSettings(this.Size, surfaceSize, playerSize,
                this.configuration.FPS, this.configuration.StageDuration, this.configuration.Delay,
                this.configuration.AnimationType, this.configuration.HighQuality, true);

            // The configured quality is shifted up by one.
            settings.SetQuality(this.configuration.ScreensaverQuality + 1);
            settings.SetFirstStageDelay(this.configuration.DelayOnFirstStage);

            IPhotoFactory photoFactory = CoreConfigurationManager.GetPhotoFactory();

            FactoryContainer factories = new FactoryContainer(CoreConfigurationManager.GetStatisticsFactory(),
                new TiledPhotoComposer(), photoFactory, settings);

            // The drawer is created before any photos load, so the loading text appears while
            // folders are scanned.
            this.InitializeDrawer();
            this.drawer.SetSource(factories);
            this.drawer.SetRightToLeft(this.configuration.IsRtlLanguage);
            this.drawer.DrawText(LocalizedStrings.GetLocalizedString6(), Color.White);

            RepositorySettings repSettings = new RepositorySettings
            {
                PhotoFactory = photoFactory,
                StatsFactory = CoreConfigurationManager.GetStatisticsFactory(),
                Criterias = new IRepositoryCriteria[] { new ScreenSaverCriteria() },
                MinimumPhotos = this.isPreview ? Configuration.ScreensaverPreviewMinRepositorySize : Configuration.ScreensaverMinPhotoRepositorySize,
                MaximumPhotos = this.isPreview ? Configuration.ScreensaverPreviewMaxRepositorySize : Configuration.ScreensaverMaxPhotoRepositorySize,
                MaximumLoadingTime = this.isPreview ? Configuration.MaxPreviewRepositoryLoadingTimeMs : Configuration.MaxRepositoryLoadingTimeMs,
            };

            LocalRepository repository = new LocalRepository(repSettings);

            repository.AddFromPaths(this.configuration.PicturesFolders.Folders, Configuration.StandardPictureTypes,
                this.configuration.PicturesFolders.IncludeSubFolders, false);

            //When having less than 16, use sample folder pictures.
            if (repository.Count < Configuration.ScreensaverMinPhotoRepositorySize)
            {
                if (this.isPreview == false)
                {
                    if (this.CanShowSettings())
                    {
                        this.showingErrorMessage = true;
                        this.drawer.DrawText(LocalizedStrings.GetLocalizedString9(), Color.FromArgb(255, 255, 0, 0));
                        Thread.Sleep(3000);
                        this.showingErrorMessage = false;
                    }
                }
                repository.AddFromPath(Configuration.SamplePhotosFolder, Configuration.StandardPictureTypes,
                    this.configuration.PicturesFolders.IncludeSubFolders, true);
            }

            //After trying to add the pictures from the sample folder, if 
            //there is still not enough photos, throw exception.
            if (repository.Count < Configuration.ScreensaverMinPhotoRepositorySize)
            {
                throw new NotEnoughPhotosException();
            }

            repository.InitializeQueueProcessor();

            this.mosaicGenerator = new MosaicGenerator(this.drawer, repository, factories);

            this.PerformSuccessfulInitializing(this, EventArgs.Empty);
        }
        catch (ThreadAbortException)
        {
            if (this.drawer != null)
            {
                this.drawer.Reset();
            }
        }
        catch (Exception ex)
        {
            if (this.drawer != null)
            {
                this.drawer.Reset();
            }
            // Any other exception is wrapped in a PlayerLoadException; the severity is kept if the
            // exception already is one, and otherwise defaults to Exclamation.
            SeverityLevel severity = ex is PlayerLoadException ? ((PlayerLoadException)ex).Severity : SeverityLevel.Exclamation;
            PlayerLoadException exception = new PlayerLoadException(ex.Message, severity);
            this.PerformUnsuccessfulInitializing(this, new PlayerLoadEventArgs(exception));
        }
    }

    /// <summary>
    /// Initializes the graphic drawer.
    /// </summary>
    private void InitializeDrawer()
    {
        // The drawer is built on the UI thread because it takes this form; the loader thread
        // reaches it through a synchronous Invoke.
        if (this.InvokeRequired)
        {
            this.Invoke(new InitializeCallback(InitializeDrawer));
            return;
        }
        if (this.useDirectXRendering)
        {
            this.drawer = new ScreensaverView(this);
        }
        else
        {
            this.drawer = new PreviewCanvas(this);
        }
    }

    /// <summary>
    /// A delegate of type void-void.
    /// </summary>
    private delegate void InitializeCallback();

    /// <summary>
    /// Occurs when the mosaic generator has been successfuly initialized.
    /// </summary>
    private void PerformSuccessfulInitializing(Object sender, EventArgs e)
    {
        if (this.InvokeRequired)
        {
            // BeginInvoke is used so the loader thread does not wait on the UI thread, which may
            // be the one aborting and joining it.
            this.BeginInvoke(new EventHandler(this.PerformSuccessfulInitializing), new Object[] { sender, e });
            return;
        }
        this.mosaicGenerator.Start();
    }

    /// <summary>
    /// Occurs when the mosaic generator failed to load.
    /// </summary>
    private void PerformUnsuccessfulInitializing(Object sender, PlayerLoadEventArgs e)
    {
        if (this.InvokeRequired)
        {
            this.BeginInvoke(new EventHandler<PlayerLoadEventArgs>(this.PerformUnsuccessfulInitializing), new Object[] { sender, e });
            return;
        }
        // If the user picks new settings, loading restarts through LoadConfiguration; otherwise
        // the form closes.
        if (this.HandleLoadException(e.GetError()))
        {
            this.LoadConfiguration();
        }
        else
        {
            this.Close();
        }
    }

    /// <summary>
    /// Arguments for the event that occurs when everything goes wrong.
    /// </summary>
    protected sealed partial class PlayerLoadEventArgs : EventArgs
    {
        /// <summary>
        /// The exception generated when things when wrong.
        /// </summary>
        private PlayerLoadException exception;

        public PlayerLoadEventArgs(PlayerLoadException exception)
        {
            this.SetException(exception);
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        public PlayerLoadException GetError()
        {
            return this.exception;
        }

        /// <summary>
        /// Sets the exception.
        /// </summary>
        /// <param name="value">The exception.</param>
        private void SetException(PlayerLoadException value)
        {
            this.exception = value;
        }
    }

    /// <summary>
    /// Sets the style of this form.
    /// </summary>
    private void SetStyle()
    {
        ControlStyles styles = ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint;
        this.SetStyle(styles, true);
        // Double buffering is turned on only for the non-DirectX canvas, since the DirectX view
        // presents its own frames.
        this.SetStyle(ControlStyles.OptimizedDoubleBuffer, !this.useDirectXRendering);
    }

    /// <summary>
    /// Attaches the mouse, keyboard and focus handlers that close the 
    /// screensaver.
    /// </summary>
    private void AttachCloseHandlers()
    {
        this.MouseClick += this.ButtonClicked;
        this.KeyPress += this.KeyPressed;
        // Deactivate applies the same debugger rule as ApplicationLostFocus.
        this.Deactivate += (s, e) =>
            {
                if (Debugger.IsAttached == false)
                {
                    this.FinalizeApplication();
                }
            };
    }

    /// <summary>
    /// Configures common properties of the form.
    /// </summary>
    private void SetWindowProperties()
    {
        this.FormBorderStyle = FormBorderStyle.None;
        this.WindowState = FormWindowState.Maximized;
        this.ControlBox = false;
        this.MinimizeBox = false;
        this.MaximizeBox = false;
        this.ShowInTaskbar = false;
        Cursor.Hide();
    }

    /// <summary>
    /// Loads the installation configuration, if it was not previously loaded.
    /// </summary>
    private Boolean LoadConfiguration()
    {
        try
        {
            this.LoadInstallationConfiguration();
        }
        catch (PlayerLoadException ex)
        {
            // Recursion continues only while the user keeps accepting the settings dialog;
            // declining returns false and stops it.
            if (this.HandleLoadException(ex))
            {
                //The next iteration of this method should succeed, because 
                //the startup dialog was shown.
                return this.LoadConfiguration();
            }
            return false;
        }

        try
        {
            //Shows the settings window, when this is the first execution.
            Boolean shouldInitializeScreensaver = true;
            // The first run shows settings before anything starts. Cancelling leaves the
            // screensaver uninitialized and returns false, so OnLoad closes the form.
            if (this.configuration.ConfigDialogShown == false)
            {
                Cursor.Show();
                ScreenSaverConfigurationDialog dialog = new ScreenSaverConfigurationDialog();
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.configuration = dialog.Configuration;
                    this.configuration.Save();
                }
                else
                {
                    shouldInitializeScreensaver = false;
                }
                Cursor.Hide();
            }

            if (shouldInitializeScreensaver)
            {
                this.SetupScreensaver();
                return true;
            }
        }
        catch (PlayerLoadException ex)
        {
            if (this.HandleLoadException(ex))
            {
                return this.LoadConfiguration();
            }
        }

        return false;
    }

    /// <summary>
    /// Occurs when an unsuccessful loading process has happened, and the 
    /// exception message should be shown to the user. If the exception is
    /// a LoadException, this method also tries to alert the user about the
    /// missing configuration.
    /// </summary>
    /// <param name="exception">The exception thrown by the loaders.</param>
    /// <returns>True if the configuration dialog should be shown, false
    /// otherwise.</returns>
    private Boolean HandleLoadException(PlayerLoadException exception)
    {
        // While closing, no dialog is shown, so a late failure from the loader cannot block
        // shutdown.
        if (this.isClosing)
        {
            return false;
        }

        Cursor.Show();
        DialogResult result = MessageBox.Show(this,
                                              String.Format(LocalizedStrings.GetLocalizedString8(), exception.Message),
                                              LocalizedStrings.GetLocalizedString7(),
                                              MessageBoxButtons.YesNo,
                                              PlayerLoadException.SeverityToIcon(exception.Severity),
                                              MessageBoxDefaultButton.Button1,
                                              Configuration.Instance.RtlMessageBoxOptions);

        if (result == DialogResult.Yes)
        {
            ScreenSaverConfigurationDialog dialog = new ScreenSaverConfigurationDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.configuration = dialog.Configuration;
                Cursor.Hide();
                return true;
            }
        }

        Cursor.Hide();
        return false;
    }

    /// <summary>
    /// Shows the settings dialog.
    /// </summary>
    private Boolean ShowSettingsConfig()
    {
        // The full-screen form is hidden so it does not cover the modal settings dialog. If the
        // dialog is cancelled the cursor stays visible, because the caller then closes.
        this.Hide();
        ScreenSaverConfigurationDialog dialog = new ScreenSaverConfigurationDialog();
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            this.configuration = dialog.Configuration;
            Cursor.Hide();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Loads the installation configuration.
    /// </summary>
    private void LoadInstallationConfiguration()
    {
        this.configuration = Configuration.Instance;
    }
}
