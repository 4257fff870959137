/*
 * Starts the tray application. It sets up UI rendering and language, and installs global exception
 * handlers when no debugger is attached. It then walks the command-line switches in order; each
 * one may run a one-off task, record and send usage data, or change whether and how the tray form
 * starts. Switches that finish the process's work clear loadTrayApp. Otherwise the tray form runs
 * only if SingleInstance obtains the machine-wide mutex, which is released once the form's message
 * loop returns. SingleInstance uses the entry assembly's GUID from AppIdentity for both the mutex
 * name and the window message that wakes a running copy.
 */
using System;
using System.Windows.Forms;
using ZaldeZo;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args) 
    {
        // These two calls come before any window is created, because
        // SetCompatibleTextRenderingDefault throws once a window exists.
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        UsageStatisticsManager.ProductID = 2;
        bool loadTrayApp = true;
        // Task passed to the tray form at startup; when both /startwithupdate and /clearthumbnails
        // appear, the later one wins.
        StartupFlags jumpListTask = StartupFlags.None;

        ElsalorUtilities.SetLanguage();

        //Only trap exceptions if we aren't debugging
        if (!Debugger.IsAttached)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ElsalorUtilities.HandleUnhandledException);
            Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.ThrowException);
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ElsalorUtilities.HandleThreadException);
        }

        try
        {
            // Runs ahead of the switch loop, so every switch and the tray form start after the
            // folders are set up.
            Configuration.InitializeFolders();

            //Process input.
            if (args.Length > 0)
            {
                // Switches match exactly after trimming and are case-sensitive; unknown ones fall
                // to default and are ignored. Switches that take values advance i themselves so
                // those values are not read as switches. For example, "/updateresults 5 2 1"
                // consumes four entries and the loop resumes after the 1.
                for (int i = 0; i < args.Length; i++)
                {
                    string arg = args[i].Trim();

                    switch (arg)
                    {
                        case "/checkdx":
                            if (!ElsalorUtilities.IsSlimDxInstalled())
                            {
                                SlimDXDownloadDialog dialog = new SlimDXDownloadDialog();
                                dialog.ShowDialog();
                            }

                            break;

                        case "/createguid":
                            Configuration.Instance.Statistics.UserUniqueGuid = Statistics.GenerateUniqueID();
                            break;

                        case "/deletestats": //Clears any pending statistics data
                            UsageStatisticsManager.ClearUsageInformation();
                            break;

                        case "/sendstats": //Send data
                            UsageStatisticsManager.SendUsageInformation();
                            break;

                        case "/successfulinstall": //Record a successful install
                            UsageStatisticsManager.AddUsageInformation((int)InfoType.Install, 0, 1);
                            // The entry after /successfulinstall is always consumed here, so it is
                            // never handled as a switch of its own, even when it is not /launch.
                            if (args[++i].Trim() == "/launch")
                            {
                                UsageStatisticsManager.AddUsageInformation((int)InfoType.Install, 0, (int)InstallStates.LaunchApp);
                            }
                            UsageStatisticsManager.SendUsageInformation(true);

                            break;

                        case "/successfuluninstall": //Record a successful uninstall
                            ElsalorUtilities.OpenUninstallPage();
                            UsageStatisticsManager.AddUsageInformation((int)InfoType.Install, 0, (int)InstallStates.SuccessfulUninstall);
                            UsageStatisticsManager.SendUsageInformation(true);
                            loadTrayApp = false;
                            break;

                        case "/updateresults":
                            // Three integers follow the switch; a non-numeric one makes int.Parse
                            // throw, and the outer catch turns that into a crash report.
                            int code = int.Parse(args[++i]);
                            int updateStageNum = int.Parse(args[++i]);
                            int updateSubStageNum = int.Parse(args[++i]);

                            UsageStatisticsManager.AddUsageInformation((int)InfoType.Install, (int)InstallStates.Update, 1, new UsageParameter(UsageParameters.UpdateCode, code.ToString()), new UsageParameter(UsageParameters.UpdateStageNum, updateStageNum.ToString()), new UsageParameter(UsageParameters.UpdateSubStageNum, updateSubStageNum.ToString()));
                            UsageStatisticsManager.SendUsageInformation(true);
                            loadTrayApp = false;
                            break;

                        case "/deleteupdater":
                            SoftwareUpdater.DeleteUpdater(Configuration.Instance.UpdaterPath);
                            break;

                        case "/installscreensaver":
                            ElsalorUtilities.InstallScreenSaver();
                            break;

                        case "/startwithupdate":
                            jumpListTask = StartupFlags.UpdateCheck;
                            break;

                        case "/showstoreoffers":
                            // Sends the registered message to the running copy's window and skips
                            // starting a second tray form.
                            SingleInstance.ActivateExistingInstance();
                            loadTrayApp = false;
                            break;

                        case "/clearthumbnails":
                            jumpListTask = StartupFlags.ClearThumbnails;
                            break;

                        case "/startup":
                            Configuration configuration = Configuration.Instance;
                            // The tray loads only when a configuration exists and LoadOnStartup is
                            // set. No later switch sets loadTrayApp back to true, so a false here
                            // is final.
                            if (configuration == null || !configuration.LoadOnStartup)
                            {
                                loadTrayApp = false;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }

            // The && short-circuits, so no mutex is created when a switch has already cancelled
            // the tray. Application.Run blocks until the form closes, and only then is the lock
            // released.
            if (loadTrayApp && SingleInstance.TryAcquireLock())
            {
                Application.Run(new WallpaperTrayForm(jumpListTask));
                SingleInstance.ReleaseInstanceLock();
            }
        }
        catch (Exception ex)
        {
            if (Debugger.IsAttached)
                throw ex;

            ElsalorUtilities.ShowCrashReport(ex);
        }
    }
}

public static class SingleInstance
{
    /// <summary>
    /// ActivateExistingInstance looks up the running window by this title, so it has to match the
    /// tray form's caption.
    /// </summary>
    public static readonly string WindowTitle = "Elsalor";
    /// <summary>
    /// Computed once, when the class is first used; this is the id that ActivateExistingInstance
    /// sends to the running window.
    /// </summary>
    public static readonly int ActivateMessageId = Win32Helpers.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|{0}", AppIdentity.GetAssemblyGuid());

    /// <summary>
    /// Held in a static field so the mutex stays referenced while the tray form runs and
    /// ReleaseInstanceLock can reach it.
    /// </summary>
    private static Mutex mutex; 

    //Return true if this is the first instance, false otherwise.
    public static bool TryAcquireLock()
    {
        bool aIsFirstInstance;

        // get application GUID as defined in AssemblyInfo.cs
        // unique id for global mutex - Global prefix means it is global to the machine
        string lMutexId = string.Format("Global\\{0}", AppIdentity.GetAssemblyGuid());

        // With initiallyOwned true, the calling thread owns the mutex only when it is newly
        // created; the out value is false when another process already holds that name. The
        // "Global\" prefix makes the name visible across sessions.
        mutex = new Mutex(true, lMutexId, out aIsFirstInstance);
        return aIsFirstInstance;  
    }

    public static void ReleaseInstanceLock()
    {
        // ReleaseMutex must run on the owning thread. In Main it runs on the same thread that
        // called TryAcquireLock, and only after that call returned true.
        mutex.ReleaseMutex();
    }

    public static void ActivateExistingInstance()
    {
        IntPtr hWnd = Win32Helpers.FindWindow(null, WindowTitle);
        Win32Helpers.SendMessage(hWnd, ActivateMessageId, IntPtr.Zero, IntPtr.Zero);
    }
}

public static class AppIdentity
{
    public static string GetAssemblyGuid()
    {
        // Reads the attribute from the entry assembly, not the one declaring this class, and
        // ignores inherited attributes; when several exist, the first one is used.
        object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
        if (attributes.Length == 0)
        {
            return string.Empty;
        }
        return ((GuidAttribute)attributes[0]).Value;
    }
}
