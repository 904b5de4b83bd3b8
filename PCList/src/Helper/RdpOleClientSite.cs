using System.Runtime.InteropServices;

namespace drarenix.PCList.Helper;

/// <summary>
/// Client and in-place site that RdpActiveXHost gives the MsTscAx control: the control asks it for
/// its container window and position, and the host resizes the control through it.
/// </summary>
[ComVisible(true)]
internal sealed class RdpOleClientSite : IOleClientSite, IOleInPlaceSite
{
    private const int S_OK = 0;
    private const int E_NOTIMPL = unchecked((int)0x80004001);
    private const int E_NOINTERFACE = unchecked((int)0x80004002);

    private readonly IntPtr _containerHwnd;
    private IOleInPlaceObject? _inPlaceObject;

    public RdpOleClientSite(IntPtr containerHwnd) => _containerHwnd = containerHwnd;

    public void SetInPlaceObject(IOleInPlaceObject inPlaceObject) => _inPlaceObject = inPlaceObject;

    /// <summary>Fits the control to a w by h area at the container's origin.</summary>
    public void Resize(int w, int h)
    {
        var rect = new RECT(0, 0, w, h);
        _inPlaceObject?.SetObjectRects(ref rect, ref rect);
    }

    // ---- IOleClientSite -------------------------------------------------
    public int SaveObject() => E_NOTIMPL;
    public int GetMoniker(int dwAssign, int dwWhichMoniker, out object? ppmk) { ppmk = null; return E_NOTIMPL; }
    public int GetContainer(out object? ppContainer) { ppContainer = null; return E_NOINTERFACE; }
    public int ShowObject() => S_OK;
    public int OnShowWindow(bool fShow) => S_OK;
    public int RequestNewObjectLayout() => E_NOTIMPL;

    // ---- IOleInPlaceSite ------------------------------------------------
    public int GetWindow(out nint phwnd) { phwnd = _containerHwnd; return S_OK; }
    public int ContextSensitiveHelp(bool fEnterMode) => E_NOTIMPL;
    public int CanInPlaceActivate() => S_OK;
    public int OnInPlaceActivate() => S_OK;
    public int OnUIActivate() => S_OK;

    /// <summary>
    /// The control takes the whole client area of the container; there is no frame or document
    /// window of its own.
    /// </summary>
    public int GetWindowContext(out nint ppFrame, out nint ppDoc, ref RECT lprcPosRect,
        ref RECT lprcClipRect, ref OLEINPLACEFRAMEINFO lpFrameInfo)
    {
        ppFrame = 0;
        ppDoc   = 0;
        RdpActiveXHost.NativeGetClientRect(_containerHwnd, out var client);
        lprcPosRect  = client;
        lprcClipRect = client;
        lpFrameInfo.fMDIApp       = false;
        lpFrameInfo.hwndFrame     = _containerHwnd;
        lpFrameInfo.haccel        = 0;
        lpFrameInfo.cAccelEntries = 0;
        return S_OK;
    }

    public int Scroll(SIZE scrollExtant) => E_NOTIMPL;
    public int OnUIDeactivate(bool fUndoable) => S_OK;
    public int OnInPlaceDeactivate() => S_OK;
    public int DiscardUndoState() => E_NOTIMPL;
    public int DeactivateAndUndo() => E_NOTIMPL;

    public int OnPosRectChange(ref RECT lprcPosRect)
    {
        _inPlaceObject?.SetObjectRects(ref lprcPosRect, ref lprcPosRect);
        return S_OK;
    }
}
