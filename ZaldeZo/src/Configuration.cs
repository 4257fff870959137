/*
 * Holds the user's settings as one XML-serialized object, along with static constants and folder
 * paths under the local application data folder. Instance loads the object lazily from
 * configuration.xml and falls back to defaults when the file is missing or cannot be read. Save
 * writes the object back and records an MD5 hash of what it wrote. A FileSystemWatcher on that
 * file compares each change against the stored hash, and when the content differs ForceReload
 * clears the cached instance so the next Instance call rereads the disk. InitializeFolders creates
 * the folder tree that the cache paths point to.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using ZaldeZo.Properties;
using System.Windows.Forms;
using System.Drawing;

namespace ZaldeZo
{
    [Serializable]
    public class Configuration
    {
        /// <summary>
        /// Loading time limits in milliseconds. MaxPreviewRepositoryLoadingTimeMs is also reused
        /// below as the High-speed stage duration and as the first-stage delay.
        /// </summary>
        public const int MaxRepositoryLoadingTimeMs = 3000;
        public const int MaxPreviewRepositoryLoadingTimeMs = 1000;
        /// <summary>
        /// Min/max pairs that bound the repository size settings below; for example,
        /// ScreensaverPhotoRepositorySize defaults to 128, which lies inside 16..1024.
        /// </summary>
        public const int ScreensaverPreviewMinRepositorySize = 16;
        public const int ScreensaverPreviewMaxRepositorySize = 256;
        public const int ScreensaverMinPhotoRepositorySize = 16;
        public const int ScreensaverMaxPhotoRepositorySize = 1024;
        public const int WallpaperMinPhotosRepositorySize = 8;
        public const int WallpaperMaxPhotosRepositorySize = 256;
        public const int WallpaperMinPiecesRepositorySize = 192;
        public const int WallpaperMaxPiecesRepositorySize = 4096;

        /// <summary>
        /// Static initializers run in textual order, so MinCachedPhotoLongestSide must stay above
        /// MinCachedPhotoPixels; with 128 the pixel floor is 16384.
        /// </summary>
        internal static int MinCachedPhotoLongestSide = 128;
        internal static int MinCachedPhotoPixels = MinCachedPhotoLongestSide * MinCachedPhotoLongestSide;

        /// <summary>
        /// JPEG encoder settings with a single quality parameter of 90, built once and used
        /// together with JpegCodecInfo when saving.
        /// </summary>
        internal static System.Drawing.Imaging.EncoderParameters JpegParameters = CreateJpegParameters();
        internal static System.Drawing.Imaging.EncoderParameters CreateJpegParameters()
        {
            System.Drawing.Imaging.EncoderParameters jpegParameters = new System.Drawing.Imaging.EncoderParameters(1);
            jpegParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 90L);
            return jpegParameters;
        }
        internal static System.Drawing.Imaging.ImageCodecInfo JpegCodecInfo = ElsalorUtilities.GetCodecFromFormat(System.Drawing.Imaging.ImageFormat.Jpeg);

        /// <summary>
        /// 512 * 512 = 262144 pixels.
        /// </summary>
        internal const int UseJpegPixelsThreshold = 512 * 512;
        /// <summary>
        /// Values returned by BrickHeightLevels and BrickHeightDiff: the Fine preset gets 4 levels
        /// with a difference of 4, and every other preset gets 2 levels with a difference of 10.
        /// </summary>
        private const int k_FineBrickLevels = 4;
        private const int k_FineBrickDiff = 4;
        private const int k_CoarseBrickLevels = 2;
        private const int k_CoarseBrickDiff = 10;

        public const int UpdateCheckInterval = 7;

        /// <summary>
        /// Language codes in match order; the first entry is the fallback that Language uses when
        /// the UI culture matches none of them.
        /// </summary>
        public static string[] SupportedLanguages = new string[] { "en", "he" };
        /// <summary>
        /// Keys are the right-to-left codes. IsRtlLanguage checks only whether a key is present and
        /// never reads the bool value.
        /// </summary>
        public static Dictionary<string, bool> RtlLanguages = GenerateRtlLanguages();
        private static Dictionary<string, bool> GenerateRtlLanguages()
        {
            Dictionary<string, bool> rtlLanguages = new Dictionary<string, bool>();
            rtlLanguages.Add("he", true);
            return rtlLanguages;
        }

        public const string ConfigurationShortName = "configuration.xml";
        /// <summary>
        /// Formatted once at type load with the screensaver minimum of 16.
        /// </summary>
        public static readonly string MinPhotosNotReachedMessages = string.Format(Strings.Configuration_MinPhotosNotReachedMessages, ScreensaverMinPhotoRepositorySize);

        public static readonly string ElsalorProgramFilesPath = Path.Combine(ElsalorUtilities.GetProgramFilesX86(), ElsalorUtilities.ShortName);

        public static readonly string CurrentWallpaperFilename = "Current_Elsalor_Wallpaper.eXtreme";
        private static readonly string s_SamplesFolder = Path.Combine(ElsalorUtilities.GetProgramFilesX86(), "Samples");
        /// <summary>
        /// Per-user root at LocalApplicationData\ShortName. It must be declared above Filename and
        /// s_Watcher, because their initializers read it through ConfigurationFolder.
        /// </summary>
        private static readonly string s_ConfigurationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ElsalorUtilities.ShortName);
        /// <summary>
        /// The pieces cache lives in the Version2 subfolder of CachedPieces; RemoveOldFolders
        /// deletes every other entry directly inside CachedPieces.
        /// </summary>
        private static readonly string s_CachedPiecesFolder = Path.Combine(s_ConfigurationFolder, Path.Combine("CachedPieces", "Version2"));
        private static readonly string s_CachedDataFolder = Path.Combine(s_ConfigurationFolder, "CachedData");
        private static readonly string s_WallpapersDataFolder = Path.Combine(s_ConfigurationFolder, "WallpapersData");

        public static readonly string SamplePhotosFolder = Path.Combine(s_SamplesFolder, "Photos");
        public static readonly string SamplePiecesFolder = Path.Combine(s_SamplesFolder, "Pieces");

        public static readonly string Filename = Path.Combine(ConfigurationFolder, Configuration.ConfigurationShortName);

        public static readonly string[] StandardPictureTypes = new string[]                     
        {                   
            "*.jpg",
            "*.jpeg",
            "*.png",
            "*.bmp" 
        };
        /// <summary>
        /// Dialog filter in "description|patterns" form: the localized description followed by
        /// *.jpg;*.jpeg;*.png;*.bmp.
        /// </summary>
        public static readonly string StandardPictureTypesFilter = string.Format("{0}|{1}",
            Strings.Configuration_SupportedImageTypes,
            String.Join(";", StandardPictureTypes));

        /// <summary>
        /// Created during type initialization. If the configuration folder does not exist yet at
        /// that point, the watcher constructor throws, GetWatcher returns null, and change
        /// detection stays off for the rest of the process.
        /// </summary>
        private static System.IO.FileSystemWatcher s_Watcher = GetWatcher();

        // Configuration stuff.
        public bool ConfigDialogShown;
        /// <summary>
        /// XmlSerializer writes the public instance fields and read/write properties to
        /// configuration.xml and reads them back. A field default applies when the file has no
        /// element for it or is not loaded at all.
        /// </summary>
        public bool LoadOnStartup = true;

        public bool EnableWallpaperRefresh = true;
        public int WallpaperRefreshInterval = 15;
        public StillMosaicPieceSizeType MosaicSize = StillMosaicPieceSizeType.Medium;
        public bool WallpaperOrientationAsDesktop = true;
        public float WallpaperGradientSpread = 0.4f;
        public GradientStyles WallpaperGradientStyle = GradientStyles.LeftToRight;
        public MosaicFitType WallpaperFitType = MosaicFitType.Center;
        public int LastWallpaperPhotoIndex = -1;

        private static string[] possiblePicturesFolderNames =
            new string[]
            {
                Environment.SpecialFolder.MyPictures.ToString(),
                Environment.SpecialFolder.Desktop.ToString(),
                Environment.SpecialFolder.MyDocuments.ToString(),
                Environment.SpecialFolder.CommonPictures.ToString()
            };

		/// <summary>
		/// Backing fields for PicturesFolders and Language; each getter fills its field lazily when
		/// it is null or empty.
		/// </summary>
		private FoldersCollection m_PicturesFolders = null;
        private string m_Language = String.Empty;
        public bool WelcomeDialogShown = false;
        public bool FirstRun = true;
        public bool BrickMode = true;
        public StillMosaicStylers StillMosaicStyle = StillMosaicStylers.ShadowedPhotosFiller;
        public BrickModePresets BrickModePreset = BrickModePresets.Fine;
        public string OriginalWallpaperPath = null;
        public int OriginalWallpaperStyle = 2;
        public int OriginalWallpaperTile = 0;
        public AnimationType AnimationType = AnimationType.EaseOutIn;
        public string UpdaterPath = null;
        public string UpdaterVersion = null;
        public DateTime LastUpdateCheck = DateTime.MinValue;

        public int TotalApplicationLaunches = 0;
        public DateTime LastPingTime = DateTime.MinValue;
        public DateTime LastCacheCompact = DateTime.MinValue;

        public Statistics Statistics = new Statistics();
        
        public int ScreensaverPhotoRepositorySize = 128;
        public int WallpaperPiecesRepositorySize = 256;
        public ScreensaverQualities ScreensaverQuality = ScreensaverQualities.Low;
        public ScreensaverSpeeds ScreensaverSpeed = ScreensaverSpeeds.Normal;
        public bool ScreensaverEnabled = true;
        public int ScreensaverWaitTime = 1;

        /// <summary>
        /// Save raises this only after the file has been written and closed, passing the saved
        /// instance as the sender.
        /// </summary>
        public event EventHandler ConfigurationSaved;
        protected void OnConfigurationSaved(object sender, EventArgs e)
        {
            if (ConfigurationSaved != null)
            {
                ConfigurationSaved(sender, e);
            }
        }

        /// <summary>
        /// Not persisted; Save resets it to false after a successful write.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool StatisticsDataChanged;

        /// <summary>
        /// Hash of configuration.xml as last written by Save or last seen by OnWatcherChanged. A
        /// change event whose file hash equals this value is treated as no change.
        /// </summary>
        private static string s_MD5Hash;

        /// <summary>
        /// Watches only configuration.xml in the configuration folder, and only for last-write
        /// changes. Any constructor failure, such as a missing folder, yields null, and every use
        /// of s_Watcher checks for null first.
        /// </summary>
        private static System.IO.FileSystemWatcher GetWatcher()
        {
            System.IO.FileSystemWatcher fsw = null;
            try
            {
                fsw = new System.IO.FileSystemWatcher(Configuration.ConfigurationFolder, Configuration.ConfigurationShortName);
                fsw.Changed += new FileSystemEventHandler(OnWatcherChanged);
                fsw.EnableRaisingEvents = true;
                fsw.IncludeSubdirectories = false;
                fsw.NotifyFilter = System.IO.NotifyFilters.LastWrite;
            }
            catch
            {
                return null;
            }
            return fsw;
        }

        /// <summary>
        /// Runs on a watcher thread. When s_Instance is null nothing is cached, so there is nothing
        /// to invalidate; otherwise the file's hash decides whether the cached object is stale.
        /// </summary>
        private static void OnWatcherChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (!File.Exists(Configuration.Filename) || (s_Instance == null))
                {
                    return;
                }
                // Equal hashes cover the write made by Save itself, and also any save that rewrote
                // identical content.
                string tempMD5 = Cryptography.GetMD5HashFromFile(Configuration.Filename);
                if (tempMD5 == s_MD5Hash)
                {
                    return; // We're OK.
                }
                s_MD5Hash = tempMD5;
                Configuration.ForceReload();
            }
            catch (Exception)
            {
                // If the file cannot be hashed, for example while another writer still holds it,
                // the cache is cleared anyway so the next read goes to disk.
                Configuration.ForceReload();
            }
        }

        /// <summary>
        /// Returns actual folder paths for My Pictures, Desktop and Personal; these seed the
        /// initial pictures folder list.
        /// </summary>
        private string[] GetPossiblePicturesFolderNames()
        {
            string[] specialPictureFolders =
            {
                Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            return specialPictureFolders;
        }

        /// <summary>
        /// When no value was deserialized, the getter builds a default collection from the three
        /// special folders on first access and keeps it.
        /// </summary>
        public FoldersCollection PicturesFolders
        {
            get
            {
                if (m_PicturesFolders == null)
                {
                    // Initial setup...
                    m_PicturesFolders = new FoldersCollection(GetPossiblePicturesFolderNames(), true);
                }
                return m_PicturesFolders;
            }
            set
            {
                m_PicturesFolders = value;
            }
        }

        /// <summary>
        /// An empty value, including one loaded from XML, is resolved on read from the current
        /// thread's UI culture and then stored, so later reads and Save keep it.
        /// </summary>
        public string Language
        {
            get
            {
                if (String.IsNullOrEmpty(m_Language))
                {
                    // Initial setup...
                    CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
                    string cultureName = ci.Name;
                    foreach (string lang in SupportedLanguages)
                    {
                        // Substring match on the culture name: "he-IL" gives "he", "en-US" gives
                        // "en", and "fr-FR" matches nothing and falls through to "en".
                        if (cultureName.Contains(lang))
                        {
                            m_Language = lang;
                            return m_Language;
                        }
                    }
                    m_Language = SupportedLanguages[0];
                }
                return m_Language;
            }
            set
            {
                m_Language = value;
            }
        }

        /// <summary>
        /// Starts from 32x32 and doubles each side only while that side is smaller than the
        /// owner's, stopping once neither doubled side would be below the owner's. For 1920x1080
        /// both sides go 32, 64, ..., 1024 and then stop, because 2048 is not below 1920 or 1080;
        /// the result is 1024x1024. An empty owner gives 32x32.
        /// </summary>
        private Size GetWorkingSurfaceSize(Size ownerSize)
        {
            int width = 32;
            int height = 32;

            while ((width * 2 < ownerSize.Width) || (height * 2 < ownerSize.Height))
            {
                if (width < ownerSize.Width)
                {
                    width *= 2;
                }
                if (height < ownerSize.Height)
                {
                    height *= 2;
                }
            }

            return new Size(width, height);
        }

        /// <summary>
        /// Scales the working size by quality: High keeps it, Medium halves each side and Low
        /// quarters each side. A 1920x1080 owner therefore gives 1024x1024, 512x512 or 256x256. An
        /// unlisted quality yields Size.Empty.
        /// </summary>
        public Size GetOptimalSurfaceSize(Size ownerSize)
        {
            Size createSize = GetWorkingSurfaceSize(ownerSize);
            switch (this.ScreensaverQuality)
            {
                case ScreensaverQualities.High:
                    return createSize;
                case ScreensaverQualities.Medium:
                    return new Size(createSize.Width / 2, createSize.Height / 2);
                case ScreensaverQualities.Low:
                    return new Size(createSize.Width / 4, createSize.Height / 4);
            }
            // Default - no surface size.
            return Size.Empty;
        }

        /// <summary>
        /// Frame rate by quality: 60, 24 or 16; any unlisted value gives -1.
        /// </summary>
        public int FPS
        {
            get
            {
                switch (this.ScreensaverQuality)
                {
                    case ScreensaverQualities.High:
                        return 60;
                    case ScreensaverQualities.Medium:
                        return 24;
                    case ScreensaverQualities.Low:
                        return 16;
                }
                return -1;
            }
        }

        /// <summary>
        /// Stage length in milliseconds by speed: 1000 for High (the preview loading limit), 2000
        /// for Normal and 4000 for Slow. An unlisted speed gives -1.
        /// </summary>
        public int StageDuration
        {
            get
            {
                switch (this.ScreensaverSpeed)
                {
                    case ScreensaverSpeeds.High:
                        return Configuration.MaxPreviewRepositoryLoadingTimeMs;
                    case ScreensaverSpeeds.Normal:
                        return 2000;
                    case ScreensaverSpeeds.Slow:
                        return 4000;
                }
                return -1;
            }
        }

        /// <summary>
        /// Pause in milliseconds by speed; unlike StageDuration, an unlisted speed yields 0.
        /// </summary>
        public int Delay
        {
            get
            {
                switch (this.ScreensaverSpeed)
                {
                    case ScreensaverSpeeds.High:
                        return 0;
                    case ScreensaverSpeeds.Normal:
                        return 250;
                    case ScreensaverSpeeds.Slow:
                        return 500;
                }
                return 0;
            }
        }

        /// <summary>
        /// Always the 1000 ms preview loading limit, whatever the speed.
        /// </summary>
        public int DelayOnFirstStage
        {
            get
            {
                return Configuration.MaxPreviewRepositoryLoadingTimeMs;
            }
        }

        /// <summary>
        /// True for High and Medium quality; Low and any unlisted value give false.
        /// </summary>
        public bool HighQuality
        {
            get
            {
                switch (this.ScreensaverQuality)
                {
                    case ScreensaverQualities.High:
                    case ScreensaverQualities.Medium:
                        return true;
                    case ScreensaverQualities.Low:
                        return false;
                }
                return false;
            }
        }

        /// <summary>
        /// The configuration folder is created first because everything else here sits inside it.
        /// Old cache entries are removed before the Version2 pieces folder is ensured, and each
        /// create is skipped when the folder already exists.
        /// </summary>
        public static void InitializeFolders()
        {
            if (!System.IO.Directory.Exists(s_ConfigurationFolder))
            {
                System.IO.Directory.CreateDirectory(s_ConfigurationFolder);
            }

            RemoveOldFolders();

            if (!System.IO.Directory.Exists(s_CachedPiecesFolder))
            {
                System.IO.Directory.CreateDirectory(s_CachedPiecesFolder);
            }

            if (!System.IO.Directory.Exists(s_CachedDataFolder))
            {
                System.IO.Directory.CreateDirectory(s_CachedDataFolder);
            }

            if (!System.IO.Directory.Exists(s_WallpapersDataFolder))
            {
                System.IO.Directory.CreateDirectory(s_WallpapersDataFolder);
            }
        }

        /// <summary>
        /// Deletes the files directly inside CachedPieces and every subfolder except the current
        /// Version2 one. Any exception, such as CachedPieces not existing on a first run, silently
        /// ends the cleanup at that point and leaves the remaining entries in place.
        /// </summary>
        private static void RemoveOldFolders()
        {
            try
            {
                string cachedPiecesFolder = Path.Combine(s_ConfigurationFolder, "CachedPieces");
                string[] cachedPiecesFolderFiles = Directory.GetFiles(cachedPiecesFolder, "*.*", SearchOption.TopDirectoryOnly);
                foreach (string file in cachedPiecesFolderFiles)
                {
                    File.Delete(file);
                }

                string[] cachedPiecesSubDirs = Directory.GetDirectories(cachedPiecesFolder);
                foreach (string cachedPiecesSubDir in cachedPiecesSubDirs)
                {
                    // GetDirectories returns paths built on cachedPiecesFolder, so the current
                    // folder's path compares equal to s_CachedPiecesFolder under this exact string
                    // comparison.
                    if (cachedPiecesSubDir != s_CachedPiecesFolder)
                    {
                        Directory.Delete(cachedPiecesSubDir, true);
                    }
                }
            }
            catch { }
        }

        [System.Xml.Serialization.XmlIgnore]
        public static string ConfigurationFolder
        {
            get { return s_ConfigurationFolder; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public static string CachedPiecesFolder
        {
            get { return s_CachedPiecesFolder; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public static string CachedDataFolder
        {
            get { return s_CachedDataFolder; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public static string WallpapersDataFolder
        {
            get { return s_WallpapersDataFolder; }
        }

        /// <summary>
        /// Reads the configuration without writing anything. A missing file yields defaults, and
        /// any failure to open or deserialize also yields a fresh default object, so those failures
        /// do not propagate to Instance.
        /// </summary>
        private static Configuration Load()
        {
            Configuration configuration = null;

            if (!File.Exists(Configuration.Filename))
            {
                configuration = new Configuration();
            }
            else
            {
                System.IO.FileStream fs = null;
                try
                {
                    fs = File.OpenRead(Configuration.Filename);
                    System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(Configuration));
                    configuration = xs.Deserialize(fs) as Configuration;
                }
                catch (Exception)
                {
                    // An exception would mean the file is corrupt - so return a new configuration object with its default values.
                    configuration = new Configuration();
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
            return configuration;
        }

        /// <summary>
        /// Suspends the watcher during the write so the write itself does not trigger a reload, and
        /// re-enables it afterward even when the write fails. FileMode.Create truncates any
        /// existing file, and FileShare.Read lets readers open it meanwhile. Any exception,
        /// including one thrown by a ConfigurationSaved handler, is swallowed and skips the
        /// remaining steps of the try block, such as the hash update.
        /// </summary>
        public void Save()
        {
            if (s_Watcher != null)
            {
                s_Watcher.EnableRaisingEvents = false;
            }
            System.IO.FileStream fs = null;
            try
            {
                fs = new System.IO.FileStream(Configuration.Filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(Configuration));
                xs.Serialize(fs, this);
                // Closed before hashing so that the hash covers the complete, flushed file.
                fs.Close();
                StatisticsDataChanged = false;
                OnConfigurationSaved(this, EventArgs.Empty);
                // Recorded so that a change event for this write, if one arrives after the watcher
                // is re-enabled, matches the hash and does not force a reload.
                s_MD5Hash = Cryptography.GetMD5HashFromFile(Configuration.Filename);
            }
            catch
            {
                // The operation has failed. Just let it go for now.
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                fs = null;
            }
            if (s_Watcher != null)
            {
                s_Watcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Loads on first access and again after ForceReload. The returned object is shared, so
        /// changes made through it reach the file only when Save is called.
        /// </summary>
        public static Configuration Instance
        {
            get
            {
                // Read once, so a ForceReload on another thread cannot make this return null.
                Configuration instance = s_Instance;
                if (instance == null)
                {
                    instance = s_Instance = Configuration.Load();
                }
                return instance;
            }
        }

        /// <summary>
        /// 4 levels for the Fine preset, 2 for any other preset.
        /// </summary>
        public int BrickHeightLevels
        {
            get
            {
                switch (this.BrickModePreset)
                {
                    case BrickModePresets.Fine:
                        return k_FineBrickLevels;
                    default:
                        return k_CoarseBrickLevels;
                }
            }
        }

        /// <summary>
        /// 4 for Fine, 10 for any other preset.
        /// </summary>
        public int BrickHeightDiff
        {
            get
            {
                switch (this.BrickModePreset)
                {
                    case BrickModePresets.Fine:
                        return k_FineBrickDiff;
                    default:
                        return k_CoarseBrickDiff;
                }
            }
        }

        /// <summary>
        /// Reads the backing field directly. Before Language has been read or assigned, the field
        /// is empty and this returns false.
        /// </summary>
        public bool IsRtlLanguage
        {
            get
            {
                return RtlLanguages.ContainsKey(m_Language);
            }
        }

        /// <summary>
        /// Flags for MessageBox so that text in a right-to-left language reads and aligns from the
        /// right; 0 means no options.
        /// </summary>
        public MessageBoxOptions RtlMessageBoxOptions
        {
            get
            {
                if (IsRtlLanguage)
                {
                    return MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
                }
                return 0;
            }
        }

        /// <summary>
        /// Cached instance. Null means it is not loaded yet or has been invalidated, and Instance
        /// then reloads it from disk on the next access.
        /// </summary>
        private static Configuration s_Instance;

        /// <summary>
        /// Only clears the cache. Objects already obtained from Instance keep their values, and
        /// unsaved changes on them are not carried into the reloaded object.
        /// </summary>
        public static void ForceReload()
        {
            // Next time we need the configuration, we'll reload it from file.
            s_Instance = null;
        }
    }
}
