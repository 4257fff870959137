/*
 * Entry point that reads command-line switches and then runs the configuration dialog, a preview
 * hosted in a given window, or the full-screen saver. Each argument is trimmed, cut at a ':' after
 * its first character, and compared with strings from StringTable. The dialog and preview switches
 * run their own message loop and then clear runSaver, so the default saver does not follow.
 * Without a debugger, failures go to crash handlers; with one, they propagate.
 */
using System;
using System.Threading;
using ZaldeZo;
using BravaFen.Properties;
using System.Windows.Forms;

internal static class ScreensaverLauncher
{
    [STAThreadAttribute()]
    private static void Main(string[] args)
    {
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        UsageStatisticsManager.ProductID = 2;
        bool runSaver = true;
        bool canShowSettings = true;
        // With a debugger attached no handlers are hooked, so exceptions reach the debugger.
        if (!System.Diagnostics.Debugger.IsAttached)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ElsalorUtilities.HandleUnhandledException);
            // ThrowException lets UI-thread exceptions propagate as unhandled, where the AppDomain
            // handler sees them.
            System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.ThrowException);
            System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ElsalorUtilities.HandleThreadException);
        }
        try
        {
            ZaldeZo.Configuration.InitializeFolders();
            string switchName;
            int colonIndex;
            System.IntPtr parentHandle;
            ScreensaverForm form;
            if (args.Length > 0)
            {
                for (int p = 0; p < args.Length; p++)
                {
                    switchName = args[p].Trim();
                    colonIndex = switchName.IndexOf(':');
                    // A ':' at index 0 leaves the switch whole, so only a colon after the first
                    // character splits off a value.
                    if (colonIndex > 0)
                    {
                        switchName = switchName.Substring(0, colonIndex);
                    }
                    if (switchName != null)
                    {
                        // This switch only clears canShowSettings; the full-screen saver still
                        // starts afterwards unless another switch stops it.
                        if (switchName == StringTable.LookupString(1264246976))
                        {
                            canShowSettings = false;
                        }
                        else if (switchName == StringTable.LookupString(1264247031))
                        {
                            // Runs the dialog to completion; clearing runSaver keeps the
                            // full-screen saver from starting after it closes.
                            System.Windows.Forms.Application.Run(new ScreenSaverConfigurationDialog());
                            runSaver = false;
                        }
                        else if (switchName == StringTable.LookupString(1264247022))
                        {
                            // Reads the host window handle after the ':' of the switch, or else
                            // from the argument that follows it.
                            parentHandle = new System.IntPtr(int.Parse(colonIndex > 0 ? args[p].Trim().Substring(colonIndex + 1) : args[p + 1].Trim()));
                            // int.Parse throws on a non-numeric handle, and a bare switch in last
                            // position indexes past args; either failure lands in the catch below
                            // and shows a crash report.
                            System.Windows.Forms.Application.Run(new ScreensaverForm(parentHandle));
                            runSaver = false;
                        }
                    }
                }
            }
            // The full-screen saver starts only when no dialog or preview switch ran and
            // CanStartScreenSaver agrees.
            if (runSaver && ElsalorUtilities.CanStartScreenSaver())
            {
                form = new ScreensaverForm();
                form.SetCanShowSettings(canShowSettings);
                System.Windows.Forms.Application.Run(form);
            }
            ElsalorUtilities.FreeScreensaver();
        }
        catch (System.Exception ex)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Under a debugger the exception is rethrown instead of reported.
                throw ex;
            }
            ElsalorUtilities.ShowCrashReport(ex);
        }
        // Runs after normal completion and after a reported crash, but not when the exception is
        // rethrown.
        ElsalorUtilities.KeepScreensaverLockAlive();
    }
}
