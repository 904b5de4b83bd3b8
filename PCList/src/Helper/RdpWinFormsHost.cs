/*
 * Hosts a WinForms RDP control in the popup form supplied by LayeredPopupHostBase. The constructor
 * hands a connect routine to the base StartConnect. That routine configures the server,
 * credentials and display, places the control in the form, shows it and then starts the
 * connection. DisconnectCore ends the session.
 */
using RoyalApps.Community.Rdp.WinForms;
using RoyalApps.Community.Rdp.WinForms.Configuration;
using RoyalApps.Community.Rdp.WinForms.Configuration.Connection;
using RoyalApps.Community.Rdp.WinForms.Configuration.Display;
using RoyalApps.Community.Rdp.WinForms.Controls.Events;
using System;
using System.Windows.Forms;
using drarenix.Tools;

namespace drarenix.PCList.Helper;

public sealed class RdpWinFormsHost : LayeredPopupHostBase
{
    private RdpControl? _rdp;

    public RdpWinFormsHost(string label, string server,
        string? username, string? password, string? domain,
        nint ownerHwnd, int screenX, int screenY, int w, int h,
        int? fixedWidth = null, int? fixedHeight = null,
        bool scaleToFit = true)
        : base(label, ownerHwnd, screenX, screenY, w, h, fixedWidth, fixedHeight, scaleToFit)
    {
        StartConnect(() => CreateAndConnectCore(server, username, password, domain));
    }

    private void CreateAndConnectCore(string server, string? username, string? password, string? domain)
    {
        _rdp = new RdpControl { Dock = DockStyle.Fill };
        _rdp.RdpConfiguration.Server = server;
        _rdp.RdpConfiguration.SessionMode = RdpSessionMode.NodeManaged;
        // Null or empty credential parts are not assigned, so only the supplied parts reach the
        // configuration.
        if (!string.IsNullOrEmpty(username)) _rdp.RdpConfiguration.Credentials.Username = username;
        if (!string.IsNullOrEmpty(password)) _rdp.RdpConfiguration.Credentials.Password = new SensitiveString(password);
        if (!string.IsNullOrEmpty(domain)) _rdp.RdpConfiguration.Credentials.Domain = domain;
        // A fixed size overrides the popup size, so fixedWidth 1920 with w 800 gives a 1920-wide
        // desktop. With scaleToFit, SmartSizing shrinks that desktop to the window instead of
        // showing scrollbars.
        _rdp.RdpConfiguration.Display.DesktopWidth = _fixedWidth ?? _w;
        _rdp.RdpConfiguration.Display.DesktopHeight = _fixedHeight ?? _h;
        _rdp.RdpConfiguration.Display.ResizeBehavior = _scaleToFit ? ResizeBehavior.SmartSizing : ResizeBehavior.Scrollbars;
        _rdp.RdpConfiguration.Credentials.NetworkLevelAuthentication = true;
        _rdp.RdpConfiguration.Security.AuthenticationLevel = AuthenticationLevel.WarnIfAuthenticationFails;

        _rdp.OnConnected += (_, _) => { };
        _rdp.OnDisconnected += (_, e) => { };

        SetupLayeredPopupForm(_rdp);
        _form!.Show();
        _rdp.Connect();
    }

    protected override void DisconnectCore()
    {
        // Disconnect errors are discarded so teardown is not interrupted.
        try { _rdp?.Disconnect(); } catch { }
    }
}
