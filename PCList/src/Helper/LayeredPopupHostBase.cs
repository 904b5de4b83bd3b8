using System;
using System.Drawing;
using System.Windows.Forms;

namespace drarenix.PCList.Helper;

/// <summary>
/// Base of the hosts that show a WinForms control in a borderless, layered popup form owned by the
/// session window and laid over its placeholder. The form lives on WinFormsHost's STA thread, so
/// every call from the WinUI thread is posted there, in order.
/// </summary>
public abstract class LayeredPopupHostBase : ITabHostControl
{
    protected readonly int? _fixedWidth;
    protected readonly int? _fixedHeight;
    protected int _w;
    protected int _h;
    protected bool _scaleToFit;
    protected Form? _form;

    private readonly nint _ownerHwnd;
    private int _x;
    private int _y;
    private Control? _content;
    private bool _disposed;

    public string Label { get; }

    /// <summary>Raised on the STA thread when creating or connecting the control throws.</summary>
    public event Action<Exception>? ConnectFailed;

    protected LayeredPopupHostBase(string label, nint ownerHwnd, int screenX, int screenY, int w, int h,
        int? fixedWidth, int? fixedHeight, bool scaleToFit)
    {
        Label        = label;
        _ownerHwnd   = ownerHwnd;
        _x           = screenX;
        _y           = screenY;
        _w           = w;
        _h           = h;
        _fixedWidth  = fixedWidth;
        _fixedHeight = fixedHeight;
        _scaleToFit  = scaleToFit;
    }

    /// <summary>
    /// Runs connect on the STA thread. It is posted first, so the Resize, Show and Hide calls that
    /// follow find the form it creates.
    /// </summary>
    protected void StartConnect(Action connect) => Post(() =>
    {
        try { connect(); }
        catch (Exception ex) { ConnectFailed?.Invoke(ex); }
    });

    /// <summary>Creates the popup form at the host's bounds with content inside; the caller shows it.</summary>
    protected void SetupLayeredPopupForm(Control content)
    {
        _content = content;
        _form = new PopupForm(_ownerHwnd)
        {
            FormBorderStyle   = FormBorderStyle.None,
            ShowInTaskbar     = false,
            StartPosition     = FormStartPosition.Manual,
            AllowTransparency = true,
            Bounds            = new Rectangle(_x, _y, _w, _h),
        };
        _form.Controls.Add(content);
        ApplyContentLayout();
    }

    protected abstract void DisconnectCore();

    public void SetScaleToFit(bool scaleToFit)
    {
        _scaleToFit = scaleToFit;
        Post(ApplyContentLayout);
    }

    /// <summary>
    /// Scaled, the control fills the form. Unscaled with a fixed resolution, it keeps that size and
    /// the form scrolls.
    /// </summary>
    private void ApplyContentLayout()
    {
        if (_form is null || _content is null) return;
        bool keepSize = !_scaleToFit && _fixedWidth.HasValue && _fixedHeight.HasValue;
        _form.AutoScroll = keepSize;
        _content.Dock    = keepSize ? DockStyle.None : DockStyle.Fill;
        if (keepSize) _content.Size = new Size(_fixedWidth!.Value, _fixedHeight!.Value);
    }

    public void Resize(int x, int y, int w, int h)
    {
        (_x, _y, _w, _h) = (x, y, w, h);
        Post(() => _form?.SetBounds(x, y, w, h));
    }

    public void Show() => Post(() => _form?.Show());

    public void Hide() => Post(() => _form?.Hide());

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        Post(() =>
        {
            DisconnectCore();
            _form?.Close();
            _form?.Dispose();
            _form = null;
        });
    }

    private static void Post(Action action)
    {
        WinFormsHost.EnsureStarted();
        WinFormsHost.BeginInvoke(action);
    }

    /// <summary>
    /// A popup whose owner is the session window (a window of another thread), so it stays above
    /// that window and is minimized with it.
    /// </summary>
    private sealed class PopupForm(nint owner) : Form
    {
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.Style |= unchecked((int)0x80000000); // WS_POPUP
                cp.Parent = owner;
                return cp;
            }
        }
    }
}
