using System.Runtime.InteropServices;

namespace drarenix.PCList.Helper;

/// <summary>
/// Hosts the MsTscAx remote desktop ActiveX control in a native Win32 window
/// owned by the given HWND.
/// </summary>
public sealed class RdpActiveXHost : ITabHostControl, IDisposable
{
    // ---- Win32 -------------------------------------------------------
    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern IntPtr CreateWindowEx(
        int exStyle, string lpClassName, string lpWindowName,
        int dwStyle, int x, int y, int nWidth, int nHeight,
        IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);
    [DllImport("user32.dll")] private static extern bool DestroyWindow(IntPtr hwnd);
    [DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr hwnd, int nCmd);
    [DllImport("user32.dll")] private static extern bool MoveWindow(
        IntPtr hwnd, int x, int y, int w, int h, bool repaint);
    [DllImport("user32.dll", EntryPoint = "GetClientRect")]
    internal static extern bool NativeGetClientRect(IntPtr hwnd, out RECT r);

    // ---- window class & simple WndProc -------------------------------
    private static string? _windowClass;
    private delegate IntPtr WndProc(IntPtr hwnd, uint msg, IntPtr w, IntPtr l);
    /// <summary>
    /// Kept in a static field so the delegate outlives the registered class; the native window
    /// class holds only a raw function pointer and never roots the delegate itself.
    /// </summary>
    private static readonly WndProc _wndProcDelegate = DefWindowProc;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WNDCLASSEX
    {
        public int cbSize; public int style; public IntPtr lpfnWndProc;
        public int cbClsExtra; public int cbWndExtra; public IntPtr hInstance;
        public IntPtr hIcon; public IntPtr hCursor; public IntPtr hbrBackground;
        [MarshalAs(UnmanagedType.LPWStr)] public string? lpszMenuName;
        [MarshalAs(UnmanagedType.LPWStr)] public string lpszClassName;
        public IntPtr hIconSm;
    }
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern ushort RegisterClassEx(ref WNDCLASSEX lpwcx);
    [DllImport("kernel32.dll")] private static extern IntPtr GetModuleHandle(string? lpModuleName);
    [DllImport("user32.dll")] private static extern IntPtr DefWindowProc(IntPtr hwnd, uint msg, IntPtr w, IntPtr l);

    private static string EnsureWindowClass()
    {
        // Registration happens once per process; a second RegisterClassEx with the same name would
        // fail, so the cached name is returned instead.
        if (_windowClass is not null) return _windowClass;
        _windowClass = "PCListRdpHost";
        var wc = new WNDCLASSEX
        {
            cbSize      = Marshal.SizeOf<WNDCLASSEX>(),
            lpfnWndProc = Marshal.GetFunctionPointerForDelegate(_wndProcDelegate),
            hInstance   = GetModuleHandle(null),
            lpszClassName = _windowClass,
        };
        // The return value is not checked; if registration fails, CreateWindowEx below returns
        // zero and the constructor throws.
        RegisterClassEx(ref wc);
        return _windowClass;
    }

    // ---- state -------------------------------------------------------
    private IntPtr _containerHwnd;
    private object? _rdpClient;
    private RdpOleClientSite? _clientSite;
    private bool _disposed;

    public string Server { get; }
    public string Label  { get; }

    public RdpActiveXHost(string server, string label,
        string username, string password, string domain,
        IntPtr ownerHwnd, int screenX, int screenY, int w, int h)
    {
        Server = server;
        Label  = label;

        // 1. Create an owned popup window as the COM container.
        _containerHwnd = CreateWindowEx(
            0,
            EnsureWindowClass(), "",
            unchecked((int)0x82000000u),   // WS_POPUP | WS_CLIPCHILDREN
            screenX, screenY, w, h,
            ownerHwnd, IntPtr.Zero, GetModuleHandle(null), IntPtr.Zero);

        if (_containerHwnd == IntPtr.Zero)
            throw new InvalidOperationException("Failed to create container HWND.");

        // 2. Create MsRdpClient COM object (ProgID first, then CLSID).
        _clientSite = new RdpOleClientSite(_containerHwnd);

        try
        {
            var progId = Type.GetTypeFromProgID("MsTscAx.MsTscAx")
                         ?? Type.GetTypeFromCLSID(
                                new Guid("301B94BA-5D25-4A12-BFFE-3B6E7A616585"));

            // If both the ProgID and CLSID lookups return null, the null-forgiving operator lets
            // the null through and CreateInstance throws, which the catch below handles.
            _rdpClient = Activator.CreateInstance(progId!)
                         ?? throw new InvalidOperationException(
                                "Could not create MsRdpClient COM object.");

            // 3. Configure via dynamic dispatch.
            dynamic rdp = _rdpClient;
            // Settings must be applied before Connect; desktop size set afterwards only takes
            // effect on a later connection.
            ConfigureClient(rdp, server, username, password, domain, w, h);

            // 4. IOleObject activation inside the container window.
            ActivateInPlace(w, h);

            // 5. SW_SHOW the container – MsRdpClient child is now live.
            ShowWindow(_containerHwnd, 5);  // SW_SHOW = 5

            // 6. Kick off the RDP connection.
            rdp.Connect();
        }
        catch
        {
            // Dispose runs on a half-built instance, so every step there must tolerate a null
            // client, null site or zero HWND; the original exception is then rethrown unchanged.
            Dispose();
            throw;
        }
    }

    // ---- configuration helper ----------------------------------------

    private static void ConfigureClient(
        dynamic rdp,
        string server, string username, string password, string domain,
        int w, int h)
    {
        rdp.Server       = server;
        // Empty username or domain is left unset so the control keeps its own defaults rather than
        // an empty value.
        if (!string.IsNullOrEmpty(username)) rdp.UserName   = username;
        if (!string.IsNullOrEmpty(domain))   rdp.Domain     = domain;

        rdp.DesktopWidth  = w;
        rdp.DesktopHeight = h;

        try { rdp.AdvancedSettings2.SmartSizing = true; }
        catch { /* property absent on some SDK versions */ }

        try { rdp.AdvancedSettings7.EnableCredSspSupport = true; }
        catch { /* MsRdpClient7 interface absent – fine */ }

        // Store the password so MSTSC authenticates silently without any UI.
        if (!string.IsNullOrEmpty(password))
        {
            // Without a stored password the control may show its own credential prompt when
            // connecting.
            try { rdp.AdvancedSettings2.ClearTextPassword = password; }
            catch { /* property absent in some SDK versions */ }
        }
    }

    // ---- in-place activation -----------------------------------------
    /// <summary>
    /// Sets our client site on the ActiveX control and activates it inside
    /// the container window.
    /// </summary>
    private void ActivateInPlace(int w, int h)
    {
        var oleObj = (IOleObject)_rdpClient!;

        // Give MsRdpClient a real site so it can query for IOleInPlaceSite.
        oleObj.SetClientSite(_clientSite!);

        // Activate inside _containerHwnd (the lpWindowRect tells it where to go).
        var posRect = new RECT(0, 0, w, h);
        // The verb needs a client site object, not a window handle; the HWND goes in the separate
        // parent argument, and posRect is relative to that window, so it starts at 0,0.
        oleObj.DoVerb(
            -4,            // OLEIVERB_UIACTIVATE
            IntPtr.Zero,
            _clientSite,   // IOleClientSite — NOT a HWND!
            0,
            _containerHwnd,
            ref posRect);

        // Give our site a reference to the control's in-place object for resize.
        // Only set the typed reference if the cast succeeds (avoids NRE when the
        // control doesn't expose IOleInPlaceObject directly).
        var inPlaceObj = _rdpClient as IOleInPlaceObject;
        // When the control lacks IOleInPlaceObject, the site gets no in-place reference, so later
        // site resizes cannot reposition the control.
        if (inPlaceObj is not null)
            _clientSite!.SetInPlaceObject(inPlaceObj);
    }

    // ---- resize -------------------------------------------------------

    public void Resize(int screenX, int screenY, int w, int h)
    {
        // Calls after Dispose, or on a host whose window was never created, are ignored rather
        // than touching a destroyed handle.
        if (_disposed || _containerHwnd == IntPtr.Zero) return;

        MoveWindow(_containerHwnd, screenX, screenY, w, h, repaint: true);

        // The container is moved first, then the site resizes the control within it, so both end
        // at the same w by h.
        _clientSite?.Resize(w, h);

        if (_rdpClient is not null)
        {
            try
            {
                dynamic rdp = _rdpClient;
                // Desktop size changes may be rejected while connected; errors are swallowed so
                // the window resize still stands.
                rdp.DesktopWidth  = w;
                rdp.DesktopHeight = h;
            }
            catch { /* best-effort */ }
        }
    }

    // ---- visibility --------------------------------------------------

    public void Show() => ShowWindow(_containerHwnd, 5 /* SW_SHOW */);
    /// <summary>
    /// Hiding keeps the session connected; only Disconnect or Dispose end it.
    /// </summary>
    public void Hide() => ShowWindow(_containerHwnd, 0 /* SW_HIDE */);

    // ---- disconnect / dispose ----------------------------------------

    public void Disconnect()
    {
        // Any failure from the control is ignored, so this can be called repeatedly or on a
        // session that never connected.
        if (_rdpClient is null || _disposed) return;
        try { dynamic rdp = _rdpClient; rdp.Disconnect(); } catch { }
    }

    public void Dispose()
    {
        if (_disposed) return;
        // Disconnect must run before _disposed is set, because Disconnect returns early once
        // _disposed is true and the session would never be ended.
        Disconnect();
        _disposed = true;

        // Close (OLECLOSE_SAVEIFDIRTY = 0) comes before ReleaseComObject so the control can tear
        // down while the reference is still valid; failures are ignored so cleanup always
        // continues.
        if (_rdpClient is IOleObject oleObj)
        {
            try { oleObj.Close(0); } catch { }
        }

        if (_rdpClient is not null)
        {
            Marshal.ReleaseComObject(_rdpClient);
            _rdpClient = null;
        }

        if (_containerHwnd != IntPtr.Zero)
        {
            // The window is destroyed last, after the control that lives inside it has been closed
            // and released.
            DestroyWindow(_containerHwnd);
            _containerHwnd = IntPtr.Zero;
        }
    }
}
