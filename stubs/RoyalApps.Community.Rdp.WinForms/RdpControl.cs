// Stands in for RdpControl of the package RoyalApps.Community.Rdp.WinForms (an embedded remote desktop
// client): a plain control that shows which server it was asked for and opens no connection.
using RoyalApps.Community.Rdp.WinForms.Configuration;
using RoyalApps.Community.Rdp.WinForms.Controls.Events;

namespace RoyalApps.Community.Rdp.WinForms
{
    public class RdpControl : UserControl
    {
        private readonly Label _status = new() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public RdpConfiguration RdpConfiguration { get; } = new();

#pragma warning disable CS0067 // no session is ever opened, so it never connects
        public event EventHandler<ConnectedEventArgs>? OnConnected;
#pragma warning restore CS0067
        public event EventHandler<DisconnectedEventArgs>? OnDisconnected;

        public RdpControl() => Controls.Add(_status);

        /// <summary>Opens no session: reports at once that the server was not connected.</summary>
        public void Connect()
        {
            if (string.IsNullOrWhiteSpace(RdpConfiguration.Server))
                throw new InvalidOperationException("No server is set.");
            var description = $"{RdpConfiguration.Server}: no remote desktop client in this build.";
            _status.Text = description;
            OnDisconnected?.Invoke(this, new DisconnectedEventArgs(description));
        }

        public void Disconnect() => _status.Text = string.Empty;
    }
}

namespace RoyalApps.Community.Rdp.WinForms.Controls.Events
{
    public class ConnectedEventArgs : EventArgs;

    public class DisconnectedEventArgs(string description) : EventArgs
    {
        public string Description { get; } = description;
    }
}
