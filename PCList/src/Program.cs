/*
 * Starts the process: it applies command-line arguments, logs the startup environment, initializes
 * the WinRT COM wrappers and runs the WinUI application on this thread. A normal exit returns 0.
 * Any exception thrown during startup or the run is logged, shown in a native message box and
 * returns exit code 1.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace drarenix.PCList;

public static class Program
{
    /// <summary>
    /// Called directly through user32, so an error can be shown even when the XAML application
    /// never started.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = false)]
    private static extern int MessageBoxW(IntPtr hWnd, string text, string caption, uint type);

    /// <summary>
    /// The XAML UI thread requires a single-threaded apartment.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
        Tools.ApplyCommandLineArgs(args);
        App.EarlyLog($"=== PCList {(Tools.IsPortable ? "Portable" : "Installer")} starting ===");
        App.EarlyLog("BaseDirectory: " + AppContext.BaseDirectory);
        App.EarlyLog("StorageRoot: " + Tools.StorageRoot);
        App.EarlyLog($"IsPortable: {Tools.IsPortable}");

        try
        {
            App.EarlyLog("Initializing COM wrappers...");
            // Has to run before Application.Start, which relies on the WinRT interop layer.
            WinRT.ComWrappersSupport.InitializeComWrappers();
            App.EarlyLog("COM wrappers OK");

            App.EarlyLog("Starting Application (activation-free via embedded manifest)...");
            Microsoft.UI.Xaml.Application.Start(_ =>
            {
                // The context is installed before App is constructed, so awaits in app code resume
                // on the UI thread.
                var context = new Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext(
                    Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
                SynchronizationContext.SetSynchronizationContext(context);
                new App();
            });
            // Application.Start blocks until the application exits.
            App.EarlyLog("Application exited normally");
            return 0;
        }
        catch (Exception ex)
        {
            App.EarlyLog($"FATAL: {ex}");
            ShowError(ex.ToString());
            return 1;
        }
    }

    internal static void ShowError(string message)
    {
        // Combined, these give a message box with a single OK button and an error icon. The text
        // ends with the log path so the user can find details.
        const uint MB_OK = 0x00000000;
        const uint MB_ICONERROR = 0x00000010;
        _ = MessageBoxW(IntPtr.Zero,
            "PCList could not be started:\n\n" + message + "\n\nDetails: " + App.LogPath,
            "PCList - Startup Error",
            MB_OK | MB_ICONERROR);
    }
}
