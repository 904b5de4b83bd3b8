using System;

namespace drarenix.PCList.Helper;

/// <summary>
/// Host for the FreeRDP engine. That engine is switched off
/// (ConnectToPanelViewModel.FreeRdpEngineAvailable is false) and not part of the build, so opening
/// a session through this host fails, and RdpTabWindow shows that as a connection error.
/// </summary>
public sealed class FreeRdpWinFormsHost : LayeredPopupHostBase
{
    public FreeRdpWinFormsHost(string label, string server, string username, string password, string domain,
        string? clientHostname, IntPtr ownerHwnd, int screenX, int screenY, int w, int h,
        int? fixedWidth, int? fixedHeight, bool scaleToFit)
        : base(label, ownerHwnd, screenX, screenY, w, h, fixedWidth, fixedHeight, scaleToFit)
        => throw new NotSupportedException("The FreeRDP engine is not available in this build.");

    protected override void DisconnectCore() { }
}
