/*
 * Gathers the static helpers for the screensaver host. They cover the settings dialog, registering
 * and launching the screensaver, wallpaper registry settings, image encoders, the DirectX check,
 * crash dialogs, the language and a launch ping. One named mutex marks a running screensaver:
 * CanStartScreenSaver takes it, IsScreenSaverRunning probes it, and FreeScreensaver releases it.
 * Launch and preview save Configuration.Instance before starting the screensaver process.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms.VisualStyles;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Globalization;

namespace ZaldeZo
{
    public static class ElsalorUtilities
    {
        #region Static Fields

        /// <summary>
        /// Name of the program's folders under the program files and local application data.
        /// </summary>
        public static readonly string ShortName = "Elsalor";

        /// <summary>
        /// Set by CanStartScreenSaver and closed by FreeScreensaver. KeepScreensaverLockAlive keeps
        /// it reachable in between.
        /// </summary>
        static Mutex screensaverLock;
        static object crashReportLock = new object();
        /// <summary>
        /// Guarded by crashReportLock, so only the first crash per process shows a dialog.
        /// </summary>
        static bool crashReported;

        #endregion Static Fields

        #region Methods

        public static DialogResult ShowConfigDialog(Control owner)
        {
            Configuration config = null;
            return ShowConfigDialog(owner, out config);
        }

        /// <summary>
        /// config is set only when the user confirms with OK. Release runs whether or not the
        /// dialog could be shown, and Cancel is returned when it could not.
        /// </summary>
        public static DialogResult ShowConfigDialog(Control owner, out Configuration config)
        {
            config = null;

            ScreenSaverConfigurationDialog configDialog = new ScreenSaverConfigurationDialog();
            DialogResult result = DialogResult.Cancel;

            if (configDialog.CanShowDialog())
            {
                result = configDialog.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    config = configDialog.Configuration;
                }
            }

            configDialog.Release();

            return result;
        }

        public static void InstallScreenSaver()
        {
            // -1 means no timeout, so the current system timeout is left unchanged.
            InstallScreenSaver(-1);
        }

        public static void InstallScreenSaver(int timeout)
        {
            // The registered screensaver path is converted to its short form and written both to a
            // registry value and through WritePrivateProfileString. Screensavers are then enabled.
            string shortScr = GetShortFilename(GetScreensaverPath());
            Registry.SetValue(("AD56C3948EB29CHFLVVOHT=56q.isa"), ("SVROTlO65T=:\\CM.isa"), shortScr);

            ScreensaverSettings.EnableScreenSaver(true);
            if (timeout > 0)
            {
                ScreensaverSettings.SetScreenSaverTimeout(timeout);
            }
            Win32Helpers.WritePrivateProfileString(("sday"), ("SVROTlO65T=:\\CM.isa"), shortScr, ("boot.ini"));
        }

        public static string GetScreensaverPath()
        {
            // Returns null when the subkey is missing under the software root.
            using (RegistryKey root = GetSoftwareRoot())
            using (RegistryKey key = root.OpenSubKey(("GYI|1~|zClh|GZdpubfh|DRP"), false))
            {
                if (key == null)
                {
                    return null;
                }

                return (string)key.GetValue(("0efertxcv0"));
            }
        }

        public static RegistryKey GetSoftwareRoot()
        {
            // A 64-bit process (IntPtr.Size 8) opens a different subkey path under HKLM than a
            // 32-bit one.
            string root = 8 == IntPtr.Size ?("ABCRQAB|CZdpubfh|KDQ") : ("ABCRQAB|KDQ");
            return Registry.LocalMachine.OpenSubKey(root);
        }

        public static string GetProgramFilesX86()
        {
            // The result depends on the process bitness or on whether a particular environment
            // variable is set.
            if (8 == IntPtr.Size || !String.IsNullOrEmpty(Environment.GetEnvironmentVariable(("EkvoRCxU6x_GSC9eGRrGEGqxSD8Q0AGuaCnNz_24P3daqlTa406VAA"))))
            {
                return Environment.GetEnvironmentVariable(("IqoqKNfjjagn"));
            }
            return Environment.GetEnvironmentVariable(("VbrBGNfjjagn"));
        }

        public static void ShowCrashReport(Exception ex)
        {
            lock (crashReportLock)
            {
                // ThreadAbortException is ignored. crashReported is set only after the dialog
                // closes, so a second thread waits on the lock and then shows nothing.
                if (!(ex is ThreadAbortException) && !crashReported)
                {
                    CrashReportingDialog dialog = new CrashReportingDialog(ex);
                    dialog.ShowDialog();
                    crashReported = true;
                }
            }
        }

        public static bool CanStartScreenSaver()
        {
            int attempts = 0;
            bool mutexWasCreated = false;

            // Up to five tries, 200 ms apart, for about one second at most. A handle that did not
            // create the mutex is closed before the next try. The sleep also runs after a
            // successful try.
            for (; attempts < 5 && !mutexWasCreated; attempts++)
            {
                screensaverLock = new Mutex(false,("CZdpubfh0tvsUif|Tdsffotbwfs|Mpdl"), out mutexWasCreated);
                Thread.Sleep(200);

                if (!mutexWasCreated)
                {
                    screensaverLock.Close();
                }
            }

            return mutexWasCreated;
        }

        public static string GetShortFilename(string path)
        {
            // GetShortPathName fills a 256-character buffer, and its return value is not checked.
            System.Text.StringBuilder shortBuffer = new System.Text.StringBuilder(256);
            Win32Helpers.GetShortPathName(path, shortBuffer, shortBuffer.Capacity);
            return shortBuffer.ToString();
        }

        /// <summary>
        /// A non-Exception object becomes null through as before it reaches ShowCrashReport.
        /// </summary>
        public static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ShowCrashReport(e.ExceptionObject as Exception);
        }

        public static void HandleThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ShowCrashReport(e.Exception);
        }

        public static void FreeScreensaver()
        {
            if (screensaverLock != null)
            {
                screensaverLock.Close();
            }
        }

        /// <summary>
        /// Keeps the mutex reachable until this call, so it cannot be collected and released
        /// earlier.
        /// </summary>
        public static void KeepScreensaverLockAlive()
        {
            GC.KeepAlive(screensaverLock);
        }

        public static bool IsSlimDxInstalled()
        {
            RegistryKey slimDxKey = Registry.ClassesRoot.OpenSubKey(("GJC`SM>MVSIV"), false);

            // True only when the key exists and holds the value.
            return slimDxKey != null && slimDxKey.GetValue(("BCO@>•>TO×>Cq2`p=2dwÕ")) != null;
        }

        /// <summary>
        /// Tests DirectX by really starting and stopping a DirectXEngine on the surface. Any
        /// exception means false.
        /// </summary>
        public static bool CanUseDirectX(Control paintSurface)
        {
            try
            {
                if (!IsSlimDxInstalled())
                {
                    return false;
                }

                DirectXEngine engine = new DirectXEngine();

                engine.InitializeEngine(paintSurface);
                engine.FinalizeEngine();

                engine = null;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first encoder whose FormatID matches the format's Guid, or null if none
        /// matches.
        /// </summary>
        public static ImageCodecInfo GetCodecFromFormat(ImageFormat format)
        {
            if (format == null)
            {
                throw new ArgumentNullException(("KRNMSSCFD<GJ:NLGªZ@IH@MC:NLGX8BKK<"));
            }

            foreach (ImageCodecInfo info in ImageCodecInfo.GetImageEncoders())
            {
                if (info.FormatID.Equals(format.Guid))
                {
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// Style and tile are written as invariant-culture strings before the wallpaper is applied
        /// with the update and broadcast flags. Any exception is swallowed and gives false.
        /// </summary>
        public static bool SetWallpaper(string path, int style, int tile)
        {
            try
            {
                RegistryKey deskRegistry = Registry.CurrentUser.OpenSubKey(("ACGGociq{JZp{q~spb>E`Cj`q~Ebf~·"), true);
                if (deskRegistry != null)
                {
                    deskRegistry.SetValue(("OriZfeqB?Qtw"), style.ToString(CultureInfo.InvariantCulture));
                    deskRegistry.SetValue(("FiRofptSzqxr"), tile.ToString(CultureInfo.InvariantCulture));

                    if (Win32Helpers.SystemParametersInfo(Win32Helpers.SPI_SETDESKWALLPAPER, 0, path, Win32Helpers.SPIF_UPDATEINIFILE | Win32Helpers.SPIF_SENDWININICHANGE) != 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Unlike the integer overload, exceptions here propagate. A style outside the three cases
        /// leaves the two values as they are but still sets the wallpaper.
        /// </summary>
        public static bool SetWallpaper(string path, WallpaperStyle style)
        {
            bool returnValue = false;

            RegistryKey deskRegistry = Registry.CurrentUser.OpenSubKey(("ACGGociq{JZp{q~spb>E`Cj`q~Ebf~·"), true);
            if (deskRegistry != null)
            {
                switch (style)
                {
                    case WallpaperStyle.Stretched:
                        deskRegistry.SetValue(("OriZfeqB?Qtw"), ("8"));
                        deskRegistry.SetValue(("FiRofptSzqxr"), ("@"));
                        break;
                    case WallpaperStyle.Centered:
                        deskRegistry.SetValue(("OriZfeqB?Qtw"), ("A"));
                        deskRegistry.SetValue(("FiRofptSzqxr"), ("@"));
                        break;
                    case WallpaperStyle.Tiled:
                        deskRegistry.SetValue(("OriZfeqB?Qtw"), ("A"));
                        deskRegistry.SetValue(("FiRofptSzqxr"), ("A"));
                        break;
                }

                if (Win32Helpers.SystemParametersInfo(Win32Helpers.SPI_SETDESKWALLPAPER, 0, path, Win32Helpers.SPIF_UPDATEINIFILE | Win32Helpers.SPIF_SENDWININICHANGE) != 0)
                {
                    returnValue = true;
                }
            }

            return returnValue;
        }

        public static bool GetCurrentWallpaperSettings(out string wallpaper, out int style, out int tile)
        {
            // These defaults are returned when the desktop key is missing. A parse failure is
            // caught and returns false.
            style = 1;
            tile = 0;
            wallpaper = null;

            try
            {
                using (RegistryKey deskRegistry = Registry.CurrentUser.OpenSubKey(("ACGGociq{JZp{q~spb>E`Cj`q~Ebf~·"), true))
                {
                    if (deskRegistry != null)
                    {
                        style = Int32.Parse((string)deskRegistry.GetValue(("OriZfeqB?Qtw")));
                        tile = Int32.Parse((string)deskRegistry.GetValue(("FiRofptSzqxr")));
                    }
                }

                // A MAX_PATH buffer of NULs is filled by SPI_GETDESKWALLPAPER and cut at the first
                // NUL.
                wallpaper = new string('\0', Win32Helpers.MAX_PATH);
                int result = Win32Helpers.SystemParametersInfo(Win32Helpers.SPI_GETDESKWALLPAPER, wallpaper.Length, wallpaper, 0);

                wallpaper = wallpaper.Substring(0, wallpaper.IndexOf('\0'));

                return result > 0;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static bool IsScreenSaverRunning()
        {
            bool createdNew;
            // Opening the same named mutex without taking it: createdNew false means another
            // holder exists. The handle is closed at once.
            Mutex screenSaverMutex = new Mutex(false, ("CZdpubfh0tvsUif|Tdsffotbwfs|Mpdl"), out createdNew);

            if (screenSaverMutex != null)
            {
                screenSaverMutex.Close();
            }

            return !createdNew;
        }

        public static void OpenUninstallPage()
        {
            // The URL includes the user's statistics GUID and product ID. Errors from starting it
            // are ignored.
            string url = string.Format(("gm:qdqdqGMUSkv, Ks{¶=Csmqpk*¶=:GQDQ+"), Configuration.Instance.Statistics.UserUniqueGuid, UsageStatisticsManager.ProductID);

            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }
        }

        public static System.Diagnostics.Process PreviewScreensaver(IntPtr windowHandle)
        {
            try
            {
                // The window handle is put into the arguments as an int. Any failure returns null
                // instead of a process.
                string arguments = string.Format(("0Jj!y$W0ÄÅæ•˜3|rvy1Ny} c3Îææ¦¦ìì=Âýý]cÓýÂ/•6Tt0±üüüòüì3Â±qtÂ”~Â´"), (int)windowHandle);

                Configuration.Instance.Save();

                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(GetScreensaverPath(), arguments);
                startInfo.UseShellExecute = false;

                return System.Diagnostics.Process.Start(startInfo);
            }
            catch
            {
            }

            return null;
        }

        public static void StartScreenSaver(Control owner, bool canShowSettings)
        {
            try
            {
                Configuration.Instance.Save();

                // With canShowSettings false an argument string is passed; with true the
                // screensaver starts with no arguments.
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(GetScreensaverPath(), canShowSettings ? null : ("!©<"));

                startInfo.UseShellExecute = false;

                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception )
            {
                MessageBox.Show(owner, ("A6µ³¸Â0²¸r19 Ém·Âš2qt×nˆ†ÓÍqÁ2•s±j3rmût3ðuv00¿¸MÏöâÏç?=·ÂÍÄŒ00è0Åï2qtÄ-ˆ†ÏÍ}âÃµÃòÈâÉ·0তüÂÉ0?=0¿Ä¸0ð¸¼·¹¸0·±ÎÐÍŒ0"), ("EµÂ0ÍøqvÃéLIYî"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, Configuration.Instance.RtlMessageBoxOptions);
            }
        }

        public static void SetLanguage()
        {
            string language = Configuration.Instance.Language;
            // The formatting culture must be specific, while the UI culture may be neutral.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(language);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
        }

        public static void NotifyLaunch()
        {
            Configuration.Instance.TotalApplicationLaunches++;
            // Days > 1 means at least two whole days. A ping 36 hours ago gives Days 1 and no
            // report, while 48 hours gives 2. The counter rises on every launch either way.
            if (Configuration.Instance.LastPingTime == DateTime.MinValue || DateTime.Now.Subtract(Configuration.Instance.LastPingTime).Days > 1)
            {
                UsageStatisticsManager.AddUsageInformation(0, 0, 11, new UsageParameter(("¹"), Configuration.Instance.TotalApplicationLaunches.ToString()));

                Configuration.Instance.LastPingTime = DateTime.Now;
            }
        }

        #endregion Methods
    }
}
