/*
 * Drives a dialog that opens remote connections (RDP, SSH, VNC, HTTP, HTTPS, Remote PowerShell) to
 * one or more network devices. The constructor picks a starting type, port, credential choice and
 * RDP resolution from the first device's detected tools, its open-port list and the stored
 * settings. Observable-property change handlers keep the derived flags, the port and the settings
 * in step as the user edits. A caller is expected to run TryValidateForConnect, then ConnectAsync.
 * ConnectAsync resolves credentials and looks up the handler for the selected type's label. It
 * runs that handler once per device, in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using drarenix.PCList.Classes;
using drarenix.PCList.Helper;
using drarenix.Tools;

namespace drarenix.PCList.ViewModels;

public partial class ConnectToPanelViewModel : ObservableObject
{
  /// <summary>
  /// Being a constant false, this keeps useFreeRdp in LaunchRDPAsync false whatever
  /// UseFreeRdpEngine holds, so clientHostname stays null as well.
  /// </summary>
  private const bool FreeRdpEngineAvailable = false;

  public IReadOnlyList<NetworkDevice> Devices { get; }
  /// <summary>
  /// Needs at least one device: detection, the initial selection and the single-device title all
  /// read index 0.
  /// </summary>
  public NetworkDevice                Device => Devices[0];

  public string DialogTitle =>
    Devices.Count == 1 ? $"Connect to {Device.Name}" : $"Connect to {Devices.Count} devices";

  public ConnectToPanelViewModel(IReadOnlyList<NetworkDevice> devices)
  {
    Devices = devices;
    // Built before anything else so that ConnectAsync can look up handlers by the labels used in
    // the items below.
    _connectionHandlers = CreateConnectionHandlers();

    // Always include all tools; detection results drive auto-select and warning, not visibility.
    bool hasFlags = Device.AccessTools != DeviceAccessTools.None;
    // With no flags at all every item counts as detected; Remote PowerShell always does, so a
    // later FindIndex for a detected item cannot come back empty.
    _baseConnectionTypeItems = new[]
    {
      new ConnectionTypeItem("RDP",               !hasFlags || Device.AccessTools.HasFlag(DeviceAccessTools.RDP),           3389),
      new ConnectionTypeItem("SSH",               !hasFlags || Device.AccessTools.HasFlag(DeviceAccessTools.SSH),             22),
      new ConnectionTypeItem("VNC",               !hasFlags || Device.AccessTools.HasFlag(DeviceAccessTools.VNC),            5900),
      new ConnectionTypeItem("HTTP",              !hasFlags || Device.AccessTools.HasFlag(DeviceAccessTools.WebInterface),    80),
      new ConnectionTypeItem("HTTPS",             !hasFlags || Device.AccessTools.HasFlag(DeviceAccessTools.WebInterface),    443),
      new ConnectionTypeItem("Remote PowerShell", true,                                                                      5985),
    };

    HasDisabledTypes   = _baseConnectionTypeItems.Any(i => !i.IsDetected);
    ConnectionTypeItems = _baseConnectionTypeItems;
    // Open ports are only offered for a single device, since a chosen port would be applied to
    // every target.
    UnknownOpenPortItems = Devices.Count == 1
      ? GetUnknownTcpOpenPorts(Device.OpenPorts)
      : Array.Empty<UnknownOpenPortItem>();

    // The list is laid out as "No credentials" at index 0, stored credentials next, and manual
    // entry last. TryValidateForConnect finds the manual entry by its IsAdhoc flag, not by its
    // position.
    var options = new List<CredentialOption>
    {
      new("No credentials", null, false),
    };
    options.AddRange(CredentialListManager.Credentials.Select(c => new CredentialOption(c.Name, c, false)));
    options.Add(new CredentialOption("Enter manually…", null, true));
    CredentialOptions = options;

    int initial = 0;
    // Index mapping into the items above: 1 SSH, 2 VNC, 4 HTTPS, else 0 RDP. Example: a device
    // flagged only VNC picks 2, which is detected, so CustomPort becomes 5900.
    if      (Device.AccessTools.HasFlag(DeviceAccessTools.SSH))          initial = 1;
    else if (Device.AccessTools.HasFlag(DeviceAccessTools.VNC))          initial = 2;
    else if (Device.AccessTools.HasFlag(DeviceAccessTools.WebInterface))  initial = 4;

    // If the preferred item is not detected, the first detected one is taken instead. For example,
    // flags naming none of RDP, SSH, VNC or WebInterface fall through to Remote PowerShell at
    // index 5.
    if (!ConnectionTypeItems[initial].IsDetected)
      initial = Array.FindIndex(ConnectionTypeItems, i => i.IsDetected);
    SelectedConnectionIndex = initial >= 0 ? initial : 0;
    CustomPort = ConnectionTypeItems[SelectedConnectionIndex].DefaultPort;

    var settings = SQLBasedSettings.Current;
    // The stored mode is clamped to 0..5 so a bad setting cannot index outside ResolutionOptions.
    // Assigning through the generated setters runs the change handlers below, which save settings
    // whenever a value differs from the current one.
    SelectedResolutionIndex  = Math.Clamp(settings.RdpResolutionMode, 0, ResolutionOptions.Length - 1);
    CustomResolutionWidth    = settings.RdpResolutionCustomWidth;
    CustomResolutionHeight   = settings.RdpResolutionCustomHeight;
    UseFreeRdpEngine         = false;
    OverrideClientHostname   = settings.RdpOverrideClientHostname;
    UpdateCredentialsEnabled();
  }

  /// <summary>
  /// The Show* properties are computed from SelectedConnectionType, so nothing notifies them on its
  /// own. This raises their changes by hand, and web types turn the credentials section off.
  /// </summary>
  private void UpdateCredentialsEnabled()
  {
    IsCredentialsEnabled = SelectedConnectionType is not ("HTTP" or "HTTPS");
    OnPropertyChanged(nameof(ShowTabViewOption));
    OnPropertyChanged(nameof(ShowResolutionOption));
    OnPropertyChanged(nameof(ShowCustomResolution));
    OnPropertyChanged(nameof(ShowFreeRdpOptions));
  }

  // --- Connection type ---
  private readonly Dictionary<string, (Func<string, string, int?, string, string, string, Task> Launch, string FeatureName)> _connectionHandlers;

  /// <summary>
  /// Holds the detection-based list; the override rebuilds ConnectionTypeItems from it, so this
  /// copy keeps the original IsDetected values.
  /// </summary>
  private ConnectionTypeItem[]   _baseConnectionTypeItems = Array.Empty<ConnectionTypeItem>();

  [ObservableProperty] public partial ConnectionTypeItem[] ConnectionTypeItems { get; set; }
  public bool                                   HasDisabledTypes         { get; }
  /// <summary>
  /// The button is offered only while some type is undetected and the override is still off.
  /// </summary>
  public bool                                   ShowOverrideButton       => HasDisabledTypes && !IsOverrideActive;

  [ObservableProperty]
  public partial int SelectedConnectionIndex { get; set; } = 0;

  /// <summary>
  /// Falls back to "RDP" when the index is out of range, for example when a list control reports
  /// -1.
  /// </summary>
  public string SelectedConnectionType =>
    SelectedConnectionIndex >= 0 && SelectedConnectionIndex < ConnectionTypeItems.Length
      ? ConnectionTypeItems[SelectedConnectionIndex].Label
      : "RDP";

  /// <summary>
  /// Switching type normally moves CustomPort to that type's default. Example: picking SSH sets 22,
  /// but not while a port from the open-port list is selected, so that choice survives.
  /// </summary>
  partial void OnSelectedConnectionIndexChanged(int value)
  {
    if (value >= 0 && value < ConnectionTypeItems.Length)
    {
      // Only reset the port when no device-detected port option is selected
      bool portFromList = SelectedUnknownOpenPortIndex >= 0 && SelectedUnknownOpenPortIndex < UnknownOpenPortItems.Length;
      if (!portFromList)
        CustomPort = ConnectionTypeItems[value].DefaultPort;
    }
    UpdateCredentialsEnabled();
  }

  // --- Credentials ---
  public List<CredentialOption> CredentialOptions { get; }

  [ObservableProperty] public partial int    SelectedCredentialIndex { get; set; } = 0;
  [ObservableProperty] public partial bool   IsAdhocMode             { get; set; } = false;
  [ObservableProperty] public partial string AdhocUsername           { get; set; } = string.Empty;
  [ObservableProperty] public partial string AdhocPassword           { get; set; } = string.Empty;
  [ObservableProperty] public partial string AdhocDomain             { get; set; } = string.Empty;
  [ObservableProperty] public partial bool   SaveCredential          { get; set; } = false;
  [ObservableProperty] public partial string SaveCredentialName      { get; set; } = string.Empty;
  [ObservableProperty] public partial bool   IsCredentialsEnabled      { get; set; } = true;
  [ObservableProperty] public partial bool   UseRdpTabView             { get; set; } = true;
  public bool ShowTabViewOption => SelectedConnectionType is "RDP" or "SSH" or "Remote PowerShell";

  partial void OnSelectedCredentialIndexChanged(int value)
  {
    // Manual-entry mode follows the selected option's IsAdhoc flag. Leaving it clears the save
    // request so a stale name is never stored.
    IsAdhocMode = value >= 0 && value < CredentialOptions.Count && CredentialOptions[value].IsAdhoc;
    if (!IsAdhocMode)
    {
      SaveCredential      = false;
      SaveCredentialName  = string.Empty;
    }
  }

  // --- Custom port override ---
  [ObservableProperty]
  public partial bool IsOverrideActive { get; set; } = false;

  /// <summary>
  /// Only passed to a handler when IsOverrideActive is set; otherwise handlers fall back to the
  /// protocol's own default.
  /// </summary>
  [ObservableProperty] public partial int CustomPort { get; set; }

  public UnknownOpenPortItem[] UnknownOpenPortItems { get; }
  public bool                  ShowUnknownOpenPorts => UnknownOpenPortItems.Length > 0;

  [ObservableProperty]
  public partial int SelectedUnknownOpenPortIndex { get; set; } = -1;

  partial void OnIsOverrideActiveChanged(bool value)
  {
    // Turning the override on marks every type as detected, so undetected tools become selectable.
    // Only turning it on rebuilds the list.
    if (value)
      ConnectionTypeItems = _baseConnectionTypeItems
        .Select(i => new ConnectionTypeItem(i.Label, true, i.DefaultPort))
        .ToArray();
    OnPropertyChanged(nameof(ShowOverrideButton));
  }

  partial void OnSelectedUnknownOpenPortIndexChanged(int value)
  {
    // Choosing a device port switches the override on and takes that port, so it is actually used
    // by ConnectAsync.
    if (value < 0 || value >= UnknownOpenPortItems.Length) return;
    IsOverrideActive = true;
    CustomPort       = UnknownOpenPortItems[value].Port;
  }

  // --- RDP resolution ---
  private static readonly string[] _resolutionOptions =
    ["Fit window", "1920 x 1080", "1600 x 900", "1366 x 768", "1280 x 720", "Custom…"];

  public string[] ResolutionOptions => _resolutionOptions;
  public bool ShowResolutionOption  => SelectedConnectionType == "RDP";

  [ObservableProperty]
  public partial int SelectedResolutionIndex { get; set; }
  public bool ShowFreeRdpOptions   => false;

  // --- FreeRDP options ---
  [ObservableProperty] public partial bool UseFreeRdpEngine       { get; set; } = false;
  [ObservableProperty] public partial bool OverrideClientHostname { get; set; } = false;

  partial void OnUseFreeRdpEngineChanged(bool value)
  {
    SQLBasedSettings.Current.RdpUseFreeRdpEngine = value;
    SQLBasedSettings.SaveSettings();
  }

  partial void OnOverrideClientHostnameChanged(bool value)
  {
    SQLBasedSettings.Current.RdpOverrideClientHostname = value;
    SQLBasedSettings.SaveSettings();
  }
  /// <summary>
  /// True only for RDP with the last option, "Custom…", at index 5 selected.
  /// </summary>
  public bool ShowCustomResolution => ShowResolutionOption && SelectedResolutionIndex == ResolutionOptions.Length - 1;

  [ObservableProperty] public partial int CustomResolutionWidth  { get; set; }
  [ObservableProperty] public partial int CustomResolutionHeight { get; set; }

  partial void OnSelectedResolutionIndexChanged(int value)
  {
    SQLBasedSettings.Current.RdpResolutionMode = value;
    SQLBasedSettings.SaveSettings();
    OnPropertyChanged(nameof(ShowCustomResolution));
  }

  partial void OnCustomResolutionWidthChanged(int value)
  {
    SQLBasedSettings.Current.RdpResolutionCustomWidth = value;
    SQLBasedSettings.SaveSettings();
  }

  partial void OnCustomResolutionHeightChanged(int value)
  {
    SQLBasedSettings.Current.RdpResolutionCustomHeight = value;
    SQLBasedSettings.SaveSettings();
  }

  /// <summary>
  /// Index 0, "Fit window", yields nulls so no size is forced. Custom sizes are raised to at least
  /// 1; for example a width of 0 and a height of 800 give (1, 800).
  /// </summary>
  private (int? Width, int? Height) GetResolution() => SelectedResolutionIndex switch
  {
    1 => (1920, 1080),
    2 => (1600,  900),
    3 => (1366,  768),
    4 => (1280,  720),
    5 => (Math.Max(1, CustomResolutionWidth), Math.Max(1, CustomResolutionHeight)),
    _ => (null,  null),
  };

  /// <summary>
  /// Order of precedence: web types get no credentials, then a stored credential wins, then manual
  /// entry. "No credentials" and an out-of-range index both yield all nulls.
  /// </summary>
  private (string? Username, string? Password, string? Domain) ResolveCredentials()
  {
    if (!IsCredentialsEnabled) return (null, null, null);

    var selected = SelectedCredentialIndex >= 0 && SelectedCredentialIndex < CredentialOptions.Count
      ? CredentialOptions[SelectedCredentialIndex]
      : null;

    if (selected?.Credential is { } cred)
      return (cred.Username, cred.Password, cred.Domain);

    if (IsAdhocMode)
      return (AdhocUsername, AdhocPassword, AdhocDomain);

    return (null, null, null);
  }

  // --- Validation ---
  [ObservableProperty] public partial string? ValidationMessage { get; set; }
  public bool HasValidationMessage => !string.IsNullOrEmpty(ValidationMessage);

  partial void OnValidationMessageChanged(string? value) => OnPropertyChanged(nameof(HasValidationMessage));

  public bool TryValidateForConnect()
  {
    var (username, _, _) = ResolveCredentials();

    // SSH in a tab needs a user name for the ssh target. On failure the selection is moved to
    // manual entry, which through its change handler also turns on IsAdhocMode, and the message is
    // shown.
    if (SelectedConnectionType == "SSH" && UseRdpTabView && string.IsNullOrWhiteSpace(username))
    {
      SelectedCredentialIndex = CredentialOptions.FindIndex(o => o.IsAdhoc);
      ValidationMessage = "Enter a username to connect via SSH.";
      return false;
    }

    ValidationMessage = null;
    return true;
  }

  // --- Connect execution ---
  public async Task ConnectAsync()
  {
    // The manual credential is stored before the connection is launched, under its trimmed name,
    // and only when a name was given.
    if (IsAdhocMode && SaveCredential && !string.IsNullOrWhiteSpace(SaveCredentialName))
    {
      CredentialListManager.AddCredential(new NetworkDeviceCredentials
      {
        Name           = SaveCredentialName.Trim(),
        Username       = AdhocUsername,
        Password       = AdhocPassword,
        Domain         = AdhocDomain,
        CredentialType = CredentialTypes.Other,
      });
    }

    var (username, password, domain) = ResolveCredentials();
    int? port = IsOverrideActive ? CustomPort : null;

    if (_connectionHandlers.TryGetValue(SelectedConnectionType, out var handler))
    {
      // Devices are launched one after another, each awaited before the next.
      foreach (var dev in Devices)
        await handler.Launch(dev.Name, dev.IPAddress, port, username!, password!, domain!);
    }

    // Types without a handler entry are still tracked, under the PowerShell feature name.
    var feature = _connectionHandlers.TryGetValue(SelectedConnectionType, out var entry) ? entry.FeatureName : "ConnectPSRemote";
    Monitoring.TrackFeatureUsed(feature);
  }

  // Dictionary maps the SelectedConnectionType label to the handler method.
  // No switch required; adding a new connection type only requires adding an entry here.
  private static string BuildSessionLabel(string name, string ip, string username)
  {
    var host = string.IsNullOrWhiteSpace(name) ? ip : $"{name} ({ip})";
    return string.IsNullOrWhiteSpace(username) ? host : $"{host} - {username}";
  }

  /// <summary>
  /// Each entry pairs a launcher taking (name, ip, port, username, password, domain) with the
  /// feature name used for tracking. Synchronous launchers return a completed task so all of them
  /// share one signature.
  /// </summary>
  private Dictionary<string, (Func<string, string, int?, string, string, string, Task> Launch, string FeatureName)>
    CreateConnectionHandlers() => new()
    {
      ["RDP"]              = ((n, i, p, u, pass, d)              => LaunchRDPAsync(n, i, p, u, pass, d),  "ConnectRDP"),
      ["SSH"]              = ((n, i, p, u, _,    _)               => { LaunchSSH(n, i, p, u); return Task.CompletedTask; }, "ConnectSSH"),
      ["VNC"]              = ((_, i, p, u, pass, _)               => { LaunchVNC(i, p, u, pass); return Task.CompletedTask; }, "ConnectVNC"),
      ["HTTP"]             = ((_, i, p, u, _,    _)               => { LaunchWeb(i, p, useHttps: false); return Task.CompletedTask; }, "ConnectHTTP"),
      ["HTTPS"]            = ((_, i, p, u, _,    _)               => { LaunchWeb(i, p, useHttps: true); return Task.CompletedTask; },  "ConnectHTTPS"),
      ["Remote PowerShell"]= ((n, i, p, u, _,    d)               => { LaunchPSRemote(n, i, p, u, d); return Task.CompletedTask; }, "ConnectPSRemote"),
    };

  private Task LaunchRDPAsync(string name, string ip, int? port, string username, string? password, string? domain)
  {
    var (width, height) = GetResolution();
    // Tab view hands the session to RdpTabManager together with the credentials. Otherwise
    // mstsc.exe is started with only the target and size; credentials are not passed to it.
    if (UseRdpTabView)
    {
      var sessionLabel = BuildSessionLabel(name, ip, username);
      bool useFreeRdp = FreeRdpEngineAvailable && UseFreeRdpEngine;
      string? clientHostname = useFreeRdp && OverrideClientHostname ? name : null;
      RdpTabManager.Instance.AddRdpSession(ip, sessionLabel, username, password, domain, port, width, height, clientHostname, useFreeRdp);
      return Task.CompletedTask;
    }

    var target = port.HasValue ? $"{ip}:{port}" : ip;
    var args   = $"/v:{target}";
    if (width.HasValue && height.HasValue) args += $" /w:{width} /h:{height}";
    StartProcess(new ProcessStartInfo("mstsc.exe", args) { UseShellExecute = true });
    return Task.CompletedTask;
  }

  private void LaunchSSH(string name, string ip, int? port, string username)
  {
    if (UseRdpTabView)
    {
      var userAt  = !string.IsNullOrWhiteSpace(username) ? $"{username}@{ip}" : ip;
      var quoted  = $"\"{userAt.Replace("\"", string.Empty)}\"";
      var target  = port.HasValue ? $"{quoted} -p {port}" : quoted;
      var session = BuildSessionLabel(name, ip, username);
      // The /k switch keeps cmd open after ssh exits, so the tab does not vanish at once.
      AddProcessTab(session, new ProcessStartInfo("conhost.exe", $"cmd.exe /k ssh {target}") { UseShellExecute = true });
      return;
    }

    var user = !string.IsNullOrWhiteSpace(username) ? $"{username}@{ip}" : ip;
    // Outside tab view the ssh: URI is handed to whatever handler is registered for that scheme.
    var uri  = port.HasValue ? $"ssh://{user}:{port}" : $"ssh://{user}";
    LaunchUri(uri);
  }

  private void LaunchVNC(string ip, int? port, string username, string? password)
  {
    var target = port.HasValue ? $"{ip}:{port}" : ip;
    // User and password are escaped with Uri.EscapeDataString so characters such as '@' or ':' do
    // not break the URI. A password is only included together with a user name.
    var uri = !string.IsNullOrWhiteSpace(username)
             ? (!string.IsNullOrWhiteSpace(password) ? $"vnc://{Uri.EscapeDataString(username)}:{Uri.EscapeDataString(password)}@{target}" : $"vnc://{Uri.EscapeDataString(username)}@{target}")
             : $"vnc://{target}";
    LaunchUri(uri);
  }

  private void LaunchWeb(string ip, int? port, bool useHttps)
  {
    var scheme = useHttps ? "https" : "http";
    var uri    = port.HasValue ? $"{scheme}://{ip}:{port}" : $"{scheme}://{ip}";
    LaunchUri(uri);
  }

  private void LaunchPSRemote(string name, string ip, int? port, string username, string? domain)
  {
    var userArg = !string.IsNullOrWhiteSpace(username)
                 ? (!string.IsNullOrWhiteSpace(domain) ? $"{domain}\\{username}" : username)
                 : null;
    var credArg = userArg != null ? $"-Credential {QuotePowerShell(userArg)}" : string.Empty;
    var portArg = port.HasValue ? $"-Port {port}" : string.Empty;
    var command = $"Enter-PSSession -ComputerName {QuotePowerShell(ip)} {portArg} {credArg}";
    // -EncodedCommand expects Base64 of UTF-16LE text, which is what Encoding.Unicode gives; this
    // avoids quoting the command on the command line.
    var args    = $"-NoExit -EncodedCommand {Convert.ToBase64String(Encoding.Unicode.GetBytes(command))}";

    if (UseRdpTabView)
    {
      var session = BuildSessionLabel(name, ip, username);
      AddProcessTab(session, new ProcessStartInfo("conhost.exe", $"powershell.exe {args}") { UseShellExecute = true });
      return;
    }

    StartProcess(new ProcessStartInfo("powershell.exe", args) { UseShellExecute = true });
  }

  // --- Launch ---
  // Every connection ends in a started program, a URI for its protocol handler, or a session in
  // RdpTabManager's window.
  protected virtual void StartProcess(ProcessStartInfo psi) => Process.Start(psi);

  /// <summary>
  /// The launch task is discarded, so a failed launch is not reported back to ConnectAsync.
  /// </summary>
  protected virtual void LaunchUri(string uri) => _ = Windows.System.Launcher.LaunchUriAsync(new Uri(uri));

  /// <summary>
  /// These three launch methods are protected virtual, so a derived class can replace each side
  /// effect.
  /// </summary>
  protected virtual void AddProcessTab(string label, ProcessStartInfo psi) =>
    RdpTabManager.Instance.AddProcessSession(label, psi);

  // --- Helpers ---
  private static string QuotePowerShell(string value) =>
    "'" + Regex.Replace(value ?? string.Empty, "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";

  /// <summary>
  /// Example: "22/tcp, 8080, 8080/TCP, 53/udp, 443 (https)" yields ports 22 and 8080. The second
  /// 8080 is dropped as a duplicate, udp is not kept, and the entry with a parenthesis is skipped.
  /// The result is sorted by port.
  /// </summary>
  private static UnknownOpenPortItem[] GetUnknownTcpOpenPorts(string? openPorts)
  {
    if (string.IsNullOrWhiteSpace(openPorts)) return [];
    return openPorts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(ParseUnknownOpenPort)
                    .OfType<UnknownOpenPortItem>()
                    .GroupBy(p => p.Port)
                    .Select(g => g.First())
                    .OrderBy(p => p.Port)
                    .ToArray();
  }

  /// <summary>
  /// Entries containing '(' are skipped. The part after the first '/' is the protocol, defaulting
  /// to tcp, and ports outside 1..65535 are rejected. Example: "8080/tcp/x" has protocol "tcp/x"
  /// and returns null.
  /// </summary>
  private static UnknownOpenPortItem? ParseUnknownOpenPort(string entry)
  {
    if (entry.Contains('(')) return null;
    var parts = entry.Split('/', 2, StringSplitOptions.TrimEntries);
    if (parts.Length == 0 || !int.TryParse(parts[0], out int port) || port < 1 || port > 65535) return null;
    var protocol = parts.Length > 1 ? parts[1].ToLowerInvariant() : "tcp";
    return protocol == "tcp" ? new UnknownOpenPortItem(port, protocol) : null;
  }
}

/// <summary>One connection type of the panel; IsDetected says whether the device reports that tool.</summary>
public sealed record ConnectionTypeItem(string Label, bool IsDetected, int DefaultPort);

/// <summary>One credentials choice: none, a stored credential, or manual entry (IsAdhoc).</summary>
public sealed record CredentialOption(string Name, NetworkDeviceCredentials? Credential, bool IsAdhoc);

/// <summary>An open port of the device that no recognised service claims.</summary>
public sealed record UnknownOpenPortItem(int Port, string Protocol);
