using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace drarenix.PCList.Helper;

/// <summary>
/// Hosts the console window of a started program (conhost running an SSH or PowerShell session):
/// the window loses its frame, is owned by the session window and is kept over the placeholder.
/// Disposing ends the program and the programs it started.
/// </summary>
public sealed class ProcessHostControl : ITabHostControl
{
    private const int GWL_STYLE       = -16;
    private const int GWLP_HWNDPARENT = -8;
    private const long WS_CAPTION     = 0x00C00000;
    private const long WS_THICKFRAME  = 0x00040000;
    private const uint SWP_NOZORDER_NOACTIVATE_FRAMECHANGED = 0x0004 | 0x0010 | 0x0020;

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
    private static extern nint GetWindowLongPtr(nint hwnd, int index);
    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    private static extern nint SetWindowLongPtr(nint hwnd, int index, nint value);
    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(nint hwnd, nint insertAfter, int x, int y, int w, int h, uint flags);
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(nint hwnd, int cmd);

    private readonly Process _process;
    private readonly nint _ownerHwnd;
    private nint _hwnd;
    private (int X, int Y, int W, int H) _bounds;
    private bool _visible = true;
    private bool _disposed;

    public string Label { get; }

    public ProcessHostControl(string label, ProcessStartInfo psi, IntPtr ownerHwnd, int x, int y, int w, int h)
    {
        Label      = label;
        _ownerHwnd = ownerHwnd;
        _bounds    = (x, y, w, h);
        _process   = Process.Start(psi) ?? throw new InvalidOperationException($"{psi.FileName} did not start.");
        _ = AttachWindowAsync();
    }

    /// <summary>
    /// The console window appears shortly after the start; it is looked for for up to ten seconds.
    /// Runs on the caller's (UI) thread between the waits, like Resize, Show and Hide.
    /// </summary>
    private async Task AttachWindowAsync()
    {
        for (int i = 0; i < 100 && !_disposed; i++)
        {
            _process.Refresh();
            if (_process.HasExited) return;
            if (_process.MainWindowHandle != 0)
            {
                _hwnd = _process.MainWindowHandle;
                var style = GetWindowLongPtr(_hwnd, GWL_STYLE);
                SetWindowLongPtr(_hwnd, GWL_STYLE, (nint)((long)style & ~(WS_CAPTION | WS_THICKFRAME)));
                SetWindowLongPtr(_hwnd, GWLP_HWNDPARENT, _ownerHwnd);
                Resize(_bounds.X, _bounds.Y, _bounds.W, _bounds.H);
                ShowWindow(_hwnd, _visible ? 5 /* SW_SHOW */ : 0 /* SW_HIDE */);
                return;
            }
            await Task.Delay(100);
        }
    }

    public void Resize(int x, int y, int w, int h)
    {
        _bounds = (x, y, w, h);
        if (_hwnd != 0) SetWindowPos(_hwnd, 0, x, y, w, h, SWP_NOZORDER_NOACTIVATE_FRAMECHANGED);
    }

    public void Show()
    {
        _visible = true;
        if (_hwnd != 0) ShowWindow(_hwnd, 5 /* SW_SHOW */);
    }

    public void Hide()
    {
        _visible = false;
        if (_hwnd != 0) ShowWindow(_hwnd, 0 /* SW_HIDE */);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        try
        {
            if (!_process.HasExited) _process.Kill(entireProcessTree: true);
        }
        catch { /* already ended */ }
        _process.Dispose();
    }
}
