/*
 * Routes remote-desktop and process sessions into one shared tab window. The window is created on
 * first use and dropped when it closes, so the next session opens a new one. Every request also
 * brings the window to the foreground.
 */
using Microsoft.UI.Xaml;
using drarenix.PCList.UI;
using Windows.UI.Core;
using WinRT.Interop;

namespace drarenix.PCList.Helper;

public sealed class RdpTabManager
{
    public static RdpTabManager Instance { get; } = new();

    private RdpTabWindow? _window;

    private RdpTabManager() { }

    public void AddRdpSession(
        string server, string label,
        string? username, string? password, string? domain,
        int? port,
        int? resolutionWidth = null, int? resolutionHeight = null,
        string? clientHostname = null,
        bool useFreeRdpEngine = false)
    {
        // A port is appended to the host, so server "pc01" with port 3390 gives "pc01:3390";
        // without a port the host is passed unchanged.
        string rdpServer = port.HasValue ? $"{server}:{port}" : server;
        EnsureWindow().AddRdpSession(rdpServer, label, username, password, domain, resolutionWidth, resolutionHeight, clientHostname, useFreeRdpEngine);
    }

    public void AddProcessSession(string label, System.Diagnostics.ProcessStartInfo psi)
        => EnsureWindow().AddProcessSession(label, psi);

    private RdpTabWindow EnsureWindow()
    {
        if (_window is null)
        {
            _window = new RdpTabWindow();
            // Clearing the field on close makes the next EnsureWindow call build a new window
            // instead of reusing a closed one.
            _window.Closed += (_, _) => _window = null;
        }

        _window.Activate();
        var hwnd = WindowNative.GetWindowHandle(_window);
        BringWindowToTop(hwnd);          // no-op if already on top, brings forward if below
        SetForegroundWindow(hwnd);

        return _window;
    }

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint hwnd);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool BringWindowToTop(nint hwnd);
}
