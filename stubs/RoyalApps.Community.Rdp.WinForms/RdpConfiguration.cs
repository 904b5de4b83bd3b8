// Stands in for the configuration types of the package RoyalApps.Community.Rdp.WinForms: the settings
// RdpWinFormsHost gives the RDP control, kept as plain values.
using RoyalApps.Community.Rdp.WinForms.Configuration.Connection;
using RoyalApps.Community.Rdp.WinForms.Configuration.Display;

namespace RoyalApps.Community.Rdp.WinForms.Configuration
{
    public class RdpConfiguration
    {
        public string Server { get; set; } = string.Empty;
        public RdpSessionMode SessionMode { get; set; }
        public CredentialConfiguration Credentials { get; } = new();
        public DisplayConfiguration Display { get; } = new();
        public SecurityConfiguration Security { get; } = new();
    }

    public enum RdpSessionMode { NodeManaged }

    /// <summary>A password kept apart from the plain settings.</summary>
    public sealed class SensitiveString(string value)
    {
        internal string Value { get; } = value;
    }
}

namespace RoyalApps.Community.Rdp.WinForms.Configuration.Connection
{
    public class CredentialConfiguration
    {
        public string? Username { get; set; }
        public SensitiveString? Password { get; set; }
        public string? Domain { get; set; }
        public bool NetworkLevelAuthentication { get; set; }
    }

    public class SecurityConfiguration
    {
        public AuthenticationLevel AuthenticationLevel { get; set; }
    }

    public enum AuthenticationLevel { WarnIfAuthenticationFails }
}

namespace RoyalApps.Community.Rdp.WinForms.Configuration.Display
{
    public class DisplayConfiguration
    {
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public ResizeBehavior ResizeBehavior { get; set; }
    }

    public enum ResizeBehavior { SmartSizing, Scrollbars }
}
