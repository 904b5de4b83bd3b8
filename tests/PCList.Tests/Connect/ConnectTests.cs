using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using drarenix.PCList;
using drarenix.PCList.Classes;
using drarenix.PCList.ViewModels;
using PCList.Tests.Core;
using Xunit;
using static drarenix.PCList.Classes.CredentialListManager;

namespace PCList.Tests.Connect;

/// <summary>
/// The Connect panel's view model as the panel drives it. Each connection ends in a started program,
/// a URI or a session tab; the recording view model writes those down instead of launching them.
/// </summary>
public sealed class ConnectTests : CoreDatabase
{
    private const int Ssh = 1, Vnc = 2, Http = 3, Https = 4, PowerShell = 5;

    private sealed class RecordingConnect(IReadOnlyList<NetworkDevice> devices) : ConnectToPanelViewModel(devices)
    {
        public List<string> Launched { get; } = [];
        protected override void StartProcess(ProcessStartInfo psi) => Launched.Add($"{psi.FileName} {psi.Arguments}");
        protected override void LaunchUri(string uri) => Launched.Add(uri);
        protected override void AddProcessTab(string label, ProcessStartInfo psi) => Launched.Add($"[{label}] {psi.FileName} {psi.Arguments}");
    }

    private static RecordingConnect Panel(params NetworkDevice[] devices) => new(devices);

    private static void EnterManually(ConnectToPanelViewModel vm, string user, string password = "", string domain = "")
    {
        vm.SelectedCredentialIndex = vm.CredentialOptions.FindIndex(o => o.IsAdhoc);
        (vm.AdhocUsername, vm.AdhocPassword, vm.AdhocDomain) = (user, password, domain);
    }

    [Fact]
    public void Ssh_in_a_tab_needs_a_username_and_switches_to_manual_entry()
    {
        var vm = Panel(Device("srv", "10.0.0.5"));
        vm.SelectedConnectionIndex = Ssh;
        Assert.False(vm.TryValidateForConnect());
        Assert.True(vm.IsAdhocMode);
        Assert.True(vm.HasValidationMessage);

        vm.AdhocUsername = "admin";
        Assert.True(vm.TryValidateForConnect());
        Assert.False(vm.HasValidationMessage);

        // Outside a tab the ssh:// handler asks for the user itself.
        vm.AdhocUsername = "";
        vm.UseRdpTabView = false;
        Assert.True(vm.TryValidateForConnect());
    }

    [Fact]
    public async Task Rdp_outside_a_tab_starts_mstsc_with_port_and_resolution()
    {
        var vm = Panel(Device("srv", "10.0.0.5"));
        vm.UseRdpTabView = false;
        vm.IsOverrideActive = true;
        vm.CustomPort = 3390;
        vm.SelectedResolutionIndex = 2;
        await vm.ConnectAsync();
        vm.IsOverrideActive = false;
        vm.SelectedResolutionIndex = 0;
        await vm.ConnectAsync();
        Assert.Equal(["mstsc.exe /v:10.0.0.5:3390 /w:1600 /h:900", "mstsc.exe /v:10.0.0.5"], vm.Launched);

        // The resolution is kept in the settings; a stale mode is clamped to "Custom…".
        SQLBasedSettings.Current.RdpResolutionMode = 99;
        SQLBasedSettings.Current.RdpResolutionCustomWidth = 1280;
        SQLBasedSettings.Current.RdpResolutionCustomHeight = 1024;
        vm = Panel(Device("srv", "10.0.0.5"));
        vm.UseRdpTabView = false;
        await vm.ConnectAsync();
        Assert.Equal("mstsc.exe /v:10.0.0.5 /w:1280 /h:1024", Assert.Single(vm.Launched));
        Assert.Equal(5, SQLBasedSettings.Current.RdpResolutionMode);
    }

    [Fact]
    public async Task Ssh_in_a_tab_runs_ssh_in_conhost_with_the_quoted_user_and_port()
    {
        var vm = Panel(Device("srv", "10.0.0.5"));
        vm.SelectedConnectionIndex = Ssh;
        EnterManually(vm, "ad\"min");
        vm.IsOverrideActive = true;
        vm.CustomPort = 2222;
        await vm.ConnectAsync();
        Assert.Equal("[srv (10.0.0.5) - ad\"min] conhost.exe cmd.exe /k ssh \"admin@10.0.0.5\" -p 2222", Assert.Single(vm.Launched));
    }

    [Fact]
    public async Task Ssh_outside_a_tab_vnc_and_web_open_uris_for_each_device()
    {
        Credentials.Add(new NetworkDeviceCredentials { Name = "ops", Username = "ops", Password = "pw" });
        var vm = Panel(Device("a", "10.0.0.5"), Device("b", "10.0.0.6"));
        vm.UseRdpTabView = false;
        vm.SelectedCredentialIndex = 1;

        vm.SelectedConnectionIndex = Ssh;
        await vm.ConnectAsync();
        vm.SelectedConnectionIndex = Vnc;
        vm.IsOverrideActive = true;
        await vm.ConnectAsync();
        // Web connections take no credentials, even with a stored one chosen.
        vm.SelectedConnectionIndex = Http;
        await vm.ConnectAsync();
        vm.SelectedConnectionIndex = Https;
        vm.IsOverrideActive = false;
        await vm.ConnectAsync();

        Assert.Equal([
            "ssh://ops@10.0.0.5", "ssh://ops@10.0.0.6",
            "vnc://ops:pw@10.0.0.5:5900", "vnc://ops:pw@10.0.0.6:5900",
            "http://10.0.0.5:80", "http://10.0.0.6:80",
            "https://10.0.0.5", "https://10.0.0.6"], vm.Launched);
    }

    [Fact]
    public async Task Remote_PowerShell_enters_a_session_through_an_encoded_command()
    {
        var vm = Panel(Device("srv", "10.0.0.5"));
        vm.SelectedConnectionIndex = PowerShell;
        EnterManually(vm, "o'brien", domain: "CORP");
        await vm.ConnectAsync();
        vm.UseRdpTabView = false;
        vm.IsOverrideActive = true;
        vm.CustomPort = 5986;
        await vm.ConnectAsync();

        static string Decoded(string line) => Regex.Replace(
            Encoding.Unicode.GetString(Convert.FromBase64String(line[(line.LastIndexOf(' ') + 1)..])), " +", " ").Trim();
        Assert.StartsWith("[srv (10.0.0.5) - o'brien] conhost.exe powershell.exe -NoExit -EncodedCommand ", vm.Launched[0]);
        Assert.Equal("Enter-PSSession -ComputerName '10.0.0.5' -Credential 'CORP\\o''brien'", Decoded(vm.Launched[0]));
        Assert.StartsWith("powershell.exe -NoExit -EncodedCommand ", vm.Launched[1]);
        Assert.Equal("Enter-PSSession -ComputerName '10.0.0.5' -Port 5986 -Credential 'CORP\\o''brien'", Decoded(vm.Launched[1]));
    }

    [Fact]
    public async Task An_entered_credential_is_saved_under_its_name_only_when_asked()
    {
        SQLBasedSettings.Current.CredentialStorageMode = CredentialStorageMode.PlainText;
        var vm = Panel(Device("srv", "10.0.0.5"));
        vm.SelectedConnectionIndex = Vnc;
        EnterManually(vm, "viewer", "p@ss:w/rd#1");
        vm.SaveCredential = true;
        vm.SaveCredentialName = " lab ";
        await vm.ConnectAsync();
        // User and password are escaped, so the URI parses and keeps them.
        Assert.Equal("vnc://viewer:p%40ss%3Aw%2Frd%231@10.0.0.5", Assert.Single(vm.Launched));
        Assert.Equal("viewer:p@ss:w/rd#1", Uri.UnescapeDataString(new Uri(vm.Launched[0]).UserInfo));
        LoadFromDB();
        var saved = Assert.Single(Credentials);
        Assert.Equal(("lab", "viewer", "p@ss:w/rd#1", CredentialTypes.Other), (saved.Name, saved.Username, saved.Password, saved.CredentialType));

        // Leaving manual entry drops the save request.
        vm = Panel(Device("srv", "10.0.0.5"));
        EnterManually(vm, "other");
        vm.SaveCredential = true;
        vm.SaveCredentialName = "x";
        vm.SelectedCredentialIndex = 0;
        Assert.False(vm.SaveCredential);
        vm.UseRdpTabView = false;
        await vm.ConnectAsync();
        Assert.Single(Credentials);
    }

    [Fact]
    public async Task Detected_tools_choose_the_type_and_unknown_open_tcp_ports_are_offered()
    {
        var device = Device("sw", "10.0.0.9");
        device.AccessTools = DeviceAccessTools.SSH | DeviceAccessTools.WebInterface;
        device.OpenPorts = "8443/tcp, 22 (ssh), 161/udp, 8080, 0, 70000, 8443";
        var vm = Panel(device);
        Assert.Equal(("SSH", 22), (vm.SelectedConnectionType, vm.CustomPort));
        Assert.Equal([false, true, false, true, true, true], vm.ConnectionTypeItems.Select(i => i.IsDetected));
        Assert.True(vm.ShowOverrideButton);
        Assert.Equal([8080, 8443], vm.UnknownOpenPortItems.Select(p => p.Port));

        // Picking a detected port turns the override on: every type is offered and the port stays.
        vm.SelectedUnknownOpenPortIndex = 1;
        Assert.All(vm.ConnectionTypeItems, i => Assert.True(i.IsDetected));
        Assert.False(vm.ShowOverrideButton);
        vm.SelectedConnectionIndex = Https;
        await vm.ConnectAsync();
        Assert.Equal("https://10.0.0.9:8443", Assert.Single(vm.Launched));

        // A port picked for one host would not fit the others.
        Assert.Empty(Panel(device, Device("b", "10.0.0.10")).UnknownOpenPortItems);
    }
}
