using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;

namespace drarenix.Tools.WinUI;

/// <summary>
/// Keeps the app's secondary windows (backend, bug report, review) referenced while they are open,
/// and reaches a window's <see cref="AppWindow"/> for size and title-bar colours.
/// </summary>
public static class WindowHelper
{
    private static readonly List<Window> OpenWindows = new();

    public static void TrackWindow(Window window)
    {
        window.Closed += (_, _) => OpenWindows.Remove(window);
        OpenWindows.Add(window);
    }

    public static AppWindow GetAppWindow(Window window) => window.AppWindow;
}
