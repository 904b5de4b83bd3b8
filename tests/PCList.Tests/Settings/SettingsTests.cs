/*
 * Drives SettingsViewModel through its commands and bound properties with a fresh database per
 * test, some tests with the licence server started by AppControlCenterStubHost. Saved values are
 * checked by reloading SQLBasedSettings or CustomPropertyManager and building a second view model,
 * so each check covers both the write and the read. The file picker, the confirmation and the
 * property editor are delegate properties that the tests set to fixed answers. Setup and teardown
 * reset LicenseService, clear the plugin setting definitions and dismiss toasts, because these are
 * static and outlive a test.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using drarenix.PCList;
using drarenix.PCList.Classes;
using drarenix.PCList.ViewModels;
using drarenix.Tools;
using drarenix.Tools.Licensing;
using PCList.PluginContract;
using PCList.Tests.Core;
using PCList.Tests.Tools;
using Xunit;
using PCListLicenseState = drarenix.PCList.LicenseState;

namespace PCList.Tests.Settings;

/// <summary>
/// What the settings page does through SettingsViewModel, as the page drives it: InitializeAsync when it
/// loads, the bound values and commands, SaveAsync when it is left. Dialogs and pickers are handed in.
/// </summary>
public sealed class SettingsTests : CoreDatabase
{
    /// <summary>
    /// LicenseService keeps static state, so it is reset after the base setup of each test.
    /// </summary>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        LicenseService.ResetForTests();
    }

    /// <summary>
    /// The plugin setting definitions are a static list, so those registered by a test are cleared
    /// here.
    /// </summary>
    public override Task DisposeAsync()
    {
        LicenseService.ResetForTests();
        PluginSettingsManager.Definitions.Clear();
        // The export's toasts would otherwise expire during a later test.
        foreach (var toast in ToastNotificationService.Current)
            ToastNotificationService.Dismiss(toast.Id);
        return base.DisposeAsync();
    }

    [Fact]
    public async Task Portable_key_activation_is_refused_with_the_servers_reason_and_the_device_limit_stays()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        var vm = new SettingsViewModel();
        // InitializeAsync runs before the activation, as when the page loads.
        await vm.InitializeAsync();

        vm.LicenseKeyInput = "ABCD-1234";
        await vm.ActivateLicenseCommand.ExecuteAsync(null);

        // The refusal text is both the status and the activation error, and the app stays limited:
        // purchase offered, device limit active.
        Assert.Equal("The license server refused the key (license_not_found).", vm.LicenseStatusMessage);
        Assert.Equal(vm.LicenseStatusMessage, vm.LicenseActivationError);
        Assert.False(vm.LicenseIsActive);
        Assert.True(vm.CanBuyLicense);
        Assert.True(PCListLicenseState.IsDeviceLimitActive);
    }

    [Fact]
    public async Task Key_pool_and_website_licence_calls_are_refused_with_their_messages()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        // An empty licence store, so the registration and website calls start unregistered.
        LicenseService.Store = new MemoryLicenseStore(null);
        var vm = new SettingsViewModel();

        vm.RegistrationEmail = "owner@example.org";
        await vm.RegisterWithServerCommand.ExecuteAsync(null);
        // A refused registration still shows the verification panel beside the register panel, and
        // not the registered one.
        Assert.Equal("The license server refused the registration.", vm.EmailVerificationMessage);
        Assert.True(vm.ShowVerificationPanel && vm.ShowRegisterPanel && !vm.ShowRegisteredPanel);

        vm.WebsiteLicenseKeyInput = "ABCD-1234";
        await vm.ActivateWebsiteLicenseCommand.ExecuteAsync(null);
        Assert.Equal("Activation refused: the license key is not known.", vm.WebsiteLicenseActivationError);
        Assert.False(vm.WebsiteLicenseIsActive);
        vm.RecoveryEmail = "owner@example.org";
        await vm.RequestRecoveryCommand.ExecuteAsync(null);
        // Without a recovery code from the server the code entry panel stays hidden.
        Assert.Equal("The license server sent no recovery code.", vm.WebsiteLicenseActivationError);
        Assert.False(vm.ShowRecoveryCodePanel);

        // A pool an earlier run registered, with one key issued from it.
        LicenseService.ResetForTests();
        // Fully qualified because PCListLicenseState aliases the app's own LicenseState. The state
        // has a pool token, a verified email and one issued key, KEY-7 with id 7, but no licence
        // key.
        LicenseService.Store = new MemoryLicenseStore(new drarenix.Tools.Licensing.LicenseState
        {
            LicenseKey = "", DeviceId = "device", PoolToken = "pool", PoolEmailVerified = true, IssuedPortableKeyIds = { ["KEY-7"] = 7 },
        });
        // The key list comes out as the one issued key from the stored state, and the registered
        // panel shows.
        await vm.RefreshPoolStatusCommand.ExecuteAsync(null);
        Assert.Equal((7, "KEY-7"), vm.GeneratedKeys.Select(k => (k.Id, k.Key)).Single());
        Assert.True(vm.ShowRegisteredPanel);
        await vm.GeneratePortableKeyCommand.ExecuteAsync(null);
        Assert.Equal("The license server issued no portable key.", vm.SlotsInfo);
        // Revoke and replace take the key id; after both refusals the key is still listed.
        await vm.RevokeKeyCommand.ExecuteAsync(7);
        Assert.Equal("The license server refused to revoke the key.", vm.SlotsInfo);
        await vm.ReplaceKeyCommand.ExecuteAsync(7);
        Assert.Equal("The license server refused to replace the key.", vm.SlotsInfo);
        Assert.Single(vm.GeneratedKeys);

        // The note on a key is kept in the settings and shown again.
        await vm.SetPortableKeyCommentAsync(7, " Laptop of the service desk ");
        // Reloading the settings before building a new view model shows the comment was stored,
        // trimmed.
        SQLBasedSettings.LoadSettings();
        var reloaded = new SettingsViewModel();
        await reloaded.InitializeAsync();
        Assert.Equal("Laptop of the service desk", reloaded.GeneratedKeys.Single().Comment);
    }

    [Fact]
    public async Task Settings_are_saved_when_the_page_is_left_and_read_again()
    {
        var vm = new SettingsViewModel();
        await vm.InitializeAsync();
        // Defaults on a fresh database: backup on keeping 5, alive check every 60 seconds.
        Assert.Equal((true, 5, 60), (vm.BackupEnabled, vm.BackupKeepCount, vm.AliveCheckIntervalSeconds));

        (vm.BackupEnabled, vm.BackupKeepCount) = (false, 9);
        (vm.AliveCheckEnabled, vm.AliveCheckIntervalSeconds, vm.AliveCheckParallelism) = (true, 120, 4);
        (vm.ThemeIndex, vm.TelemetryEnabled, vm.CredentialStorageModeIndex) = (2, false, 1);
        await vm.SaveAsync();

        SQLBasedSettings.LoadSettings();
        // ThemeIndex 2 maps to AppThemes.Light and storage mode index 1 to PlainText; the settings
        // hold the enum values, the view model the indexes.
        Assert.Equal((drarenix.PCList.Tools.AppThemes.Light, CredentialStorageMode.PlainText),
            (SQLBasedSettings.Current.GenRequestedTheme, SQLBasedSettings.Current.CredentialStorageMode));
        var reloaded = new SettingsViewModel();
        await reloaded.InitializeAsync();
        // A second view model reads every value back.
        Assert.Equal((false, 9, true, 120, 4, 2, false, 1),
            (reloaded.BackupEnabled, reloaded.BackupKeepCount, reloaded.AliveCheckEnabled, reloaded.AliveCheckIntervalSeconds,
             reloaded.AliveCheckParallelism, reloaded.ThemeIndex, reloaded.TelemetryEnabled, reloaded.CredentialStorageModeIndex));
    }

    [Fact]
    public async Task All_data_and_one_group_are_exported_to_JSON()
    {
        // pc1 goes into the Office group, printer into none.
        DeviceListManager.AddDeviceOrUpdate(Device("pc1", "127.0.9.1"), out var pc1);
        DeviceListManager.AddDeviceOrUpdate(Device("printer", "127.0.9.2"), out _);
        var office = new DeviceGroup { Name = "Office" };
        DeviceGroupManager.AddGroup(office);
        DeviceGroupManager.AddDeviceToGroup(pc1.DBID, office.DBID);
        var path = Path.Combine(Folder, "export.json");
        // The picker always returns the same path, so the group export below overwrites the full
        // one.
        var vm = new SettingsViewModel { PickExportFileAsync = _ => Task.FromResult<string?>(path) };

        await vm.ExportToJsonCommand.ExecuteAsync(null);
        var all = JsonNode.Parse(File.ReadAllText(path))!;
        // The full export lists all devices and, for each group, the group object and its member
        // device ids.
        Assert.Equal(["pc1", "printer"], all["Devices"]!.AsArray().Select(d => (string)d!["Name"]!));
        Assert.Equal("Office", (string)all["Groups"]![0]!["Group"]!["Name"]!);
        Assert.Equal([pc1.DBID], all["Groups"]![0]!["DeviceIds"]!.AsArray().Select(id => (int)id!));

        // A group export holds only that group's devices and that one group.
        vm.SelectedExportGroup = office;
        await vm.ExportGroupToJsonCommand.ExecuteAsync(null);
        var group = JsonNode.Parse(File.ReadAllText(path))!;
        Assert.Equal("pc1", (string)group["Devices"]!.AsArray().Single()!["Name"]!);
        Assert.Equal("Office", (string)group["Groups"]!.AsArray().Single()!["Group"]!["Name"]!);
    }

    [Fact]
    public async Task A_custom_property_is_added_edited_and_deleted_and_a_plugins_one_is_not_deletable()
    {
        // ConfirmAsync always agrees, so the delete below goes through.
        var vm = new SettingsViewModel { ConfirmAsync = (_, _) => Task.FromResult(true) };
        // Receives the editor the page would show; the returned bool is whether TrySave accepted
        // it.
        vm.EditCustomPropertyAsync = editor => { editor.DisplayName = "Rack Slot"; return Task.FromResult(editor.TrySave()); };
        await vm.AddCustomPropertyCommand.ExecuteAsync(null);
        var entry = Assert.Single(vm.UserCustomProperties);
        // The internal name is derived from the display name: "Rack Slot" becomes "rack_slot".
        Assert.Equal(("Rack Slot", "rack_slot"), (entry.DisplayName, entry.Name));

        // The edit changes the display name but the stored name stays rack_slot; DataTypeIndex
        // takes the enum's integer value.
        vm.EditCustomPropertyAsync = editor =>
        {
            (editor.DisplayName, editor.DataTypeIndex, editor.ShowInList) = ("Rack", (int)CustomPropertyDataType.Numeric, true);
            return Task.FromResult(editor.TrySave());
        };
        await entry.EditCommand.ExecuteAsync(null);
        CustomPropertyManager.LoadFromDB();
        var stored = Assert.Single(CustomPropertyManager.Definitions);
        Assert.Equal(("Rack", "rack_slot", CustomPropertyDataType.Numeric, true), (stored.DisplayName, stored.Name, stored.DataType, stored.ShowInList));

        // The list is rebuilt after the edit, and its one entry's delete command is run.
        vm.ReloadCustomProperties();
        await vm.UserCustomProperties.Single().DeleteCommand.ExecuteAsync(null);
        Assert.Empty(vm.UserCustomProperties);
        CustomPropertyManager.LoadFromDB();
        Assert.Empty(CustomPropertyManager.Definitions);

        // A definition with a PluginId is listed among the plugin properties, with its delete
        // command disabled.
        CustomPropertyManager.AddDefinition(new CustomPropertyDefinition { Name = "reader", DisplayName = "Reader", PluginId = "pclist.builtin.cherryst1506" });
        vm.ReloadCustomProperties();
        Assert.True(vm.HasPluginProperties);
        Assert.False(vm.PluginCustomProperties.Single().DeleteCommand.CanExecute(null));
    }

    [Fact]
    public async Task A_plugin_setting_changed_on_the_page_is_stored_when_it_is_left()
    {
        // Registers a text setting with a default value.
        PluginSettingsManager.Register("pclist.test", "path", "Path", CustomPropertyDataType.Text, "default", null);
        var vm = new SettingsViewModel();
        await vm.InitializeAsync();
        PluginSettingsManager.Definitions.Single().Value = @"C:\Tools"; // what the plug-in tab's text box does

        await vm.SaveAsync();
        // Clearing and registering again drops the value held in memory, so GetValue can return
        // C:\Tools only from what SaveAsync stored.
        PluginSettingsManager.Definitions.Clear();
        PluginSettingsManager.Register("pclist.test", "path", "Path", CustomPropertyDataType.Text, "default", null);
        Assert.Equal(@"C:\Tools", PluginSettingsManager.GetValue("pclist.test", "path"));
    }

    [Fact]
    public async Task The_update_check_and_the_notifications_come_from_the_backend()
    {
        await using var acc = await AppControlCenterStubHost.StartAsync();
        // Edits the JSON the host serves: one update entry and one notification for the app.
        acc.Data.Update("updates.json", apps => apps["PCList"] =
            new JsonObject { ["version"] = "0.7.0", ["downloadUrl"] = "https://example.org/PCList-0.7.0.zip" });
        acc.Data.Update("notifications.json", apps => apps["PCList"] =
            new JsonArray(new JsonObject { ["title"] = "Maintenance", ["message"] = "Sunday 2-4 am" }));
        var vm = new SettingsViewModel();

        await vm.InitializeAsync();

        // The reported version 0.6.5 is below the offered 0.7.0, so UpdateAvailable is set; the
        // status message serves as the assertion's failure text.
        Assert.Equal("0.6.5", vm.AppVersion);
        Assert.True(vm.UpdateAvailable, vm.UpdateStatusMessage);
        Assert.Equal(("0.7.0", "https://example.org/PCList-0.7.0.zip"), (vm.LatestVersion, vm.UpdateDownloadUrl));
        Assert.True(vm.HasNotifications);
        Assert.Equal(("Maintenance", "Sunday 2-4 am"), (vm.Notifications.Single().Title, vm.Notifications.Single().Message));
    }

    /// <summary>
    /// The state lives in the primary-constructor parameter; SaveAsync and ClearAsync reassign it,
    /// so LoadAsync returns the latest.
    /// </summary>
    private sealed class MemoryLicenseStore(drarenix.Tools.Licensing.LicenseState? state) : ILicenseStore
    {
        public Task<drarenix.Tools.Licensing.LicenseState?> LoadAsync() => Task.FromResult(state);
        public Task SaveAsync(drarenix.Tools.Licensing.LicenseState saved) { state = saved; return Task.CompletedTask; }
        public Task ClearAsync() { state = null; return Task.CompletedTask; }
    }
}
