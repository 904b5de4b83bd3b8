/*
 * The settings page's view model. InitializeAsync copies the stored settings into observable
 * properties, fills the plug-in tabs, reads the licence state and, when an update backend is
 * configured, checks for updates and notifications; SaveAsync writes the properties back. The
 * licence commands run through wrappers: PoolCallAsync for the key pool, WebsiteCallAsync for the
 * website licence and ShowPortableLicenseResultAsync for this copy's key. Each wrapper turns the
 * outcome or an exception into a status message, then calls RefreshLicenseView, which rebuilds the
 * issued key list and tells bindings to re-read every computed licence flag. Dialogs and pickers
 * are settable delegates, so commands can run without the real UI.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using drarenix.PCList.Plugins;
using drarenix.PCList.UI;
using drarenix.Tools;
using drarenix.Tools.About;
using drarenix.Tools.Update;
using drarenix.Tools.WinUI.Paths;
using Microsoft.UI.Xaml.Controls;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using AppLicenseService = drarenix.Tools.Licensing.LicenseService;
using WebsiteActivationOutcome = drarenix.Tools.Licensing.LicenseActivationOutcome;

namespace drarenix.PCList.ViewModels;

/// <summary>
/// The settings page: licences (portable key, key pool, subscriptions, website licence, Microsoft Store),
/// backup and JSON export, custom properties, plug-ins and their settings, alive check, theme,
/// telemetry, credential storage, updates and notifications. Settings are read in
/// <see cref="InitializeAsync"/> and written in <see cref="SaveAsync"/> when the page is left.
/// </summary>
public partial class SettingsViewModel : ObservableObject
{
    private const string WebsiteUrl = "https://www.vendor.example/apps-software/windows/pclist/";
    private const string StoreSubscriptionsUrl = "https://account.microsoft.com/services";

    /// <summary>
    /// Enums are written as their names instead of numbers, and the file is indented for reading.
    /// </summary>
    private static readonly JsonSerializerOptions ExportJsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// The running assembly's version is what the check compares against; it falls back to 0.0 when
    /// the assembly reports none.
    /// </summary>
    private readonly UpdateCheckViewModel _updateCheck = new()
    {
        CurrentVersion = typeof(SettingsViewModel).Assembly.GetName().Version ?? new Version(0, 0)
    };

    // Set by a registration attempt, so its outcome shows in the verification panel even when the
    // server gave no pool token.
    private bool _registrationRequested;

    public SettingsViewModel()
    {
        // The update check's property names are mapped to this view model's wrapper names, so
        // bindings to UpdateCheckBusy, UpdateStatusMessage and UpdateDownloadUrl refresh. Other
        // names, such as UpdateAvailable and LatestVersion, pass through unchanged because the
        // wrappers reuse them.
        _updateCheck.PropertyChanged += (_, e) => OnPropertyChanged(e.PropertyName switch
        {
            nameof(UpdateCheckViewModel.IsBusy) => nameof(UpdateCheckBusy),
            nameof(UpdateCheckViewModel.StatusMessage) => nameof(UpdateStatusMessage),
            nameof(UpdateCheckViewModel.DownloadUrl) => nameof(UpdateDownloadUrl),
            _ => e.PropertyName
        });
        // Fills the plug-in tabs as soon as the page exists; InitializeAsync clears and fills them
        // again.
        LoadPlugins();
    }

    #region Dialogs and pickers (the defaults show them over the main window; tests hand in their own)
    /// <summary>Asks for the file an export is written to (suggested name); null when cancelled.</summary>
    public Func<string, Task<string?>> PickExportFileAsync { get; set; } =
        name => FileDialogs.ShowFileSavePickerAsync(MainWindowHandle, name);

    /// <summary>Asks for the folder a portable copy is created in; null when cancelled.</summary>
    public Func<Task<string?>> PickFolderAsync { get; set; } = () => FileDialogs.ShowFolderPickerAsync(MainWindowHandle);

    /// <summary>Shows the custom property editor; true when it was saved (Result set).</summary>
    public Func<EditCustomPropertyDialogViewModel, Task<bool>> EditCustomPropertyAsync { get; set; } = EditCustomPropertyDialog.EditAsync;

    /// <summary>Asks before something is deleted (title, question); true to go on.</summary>
    public Func<string, string, Task<bool>> ConfirmAsync { get; set; } = ShowConfirmationAsync;

    /// <summary>
    /// The pickers and the Store context are WinRT objects that need an owner window in a desktop
    /// app; this is the main window's handle.
    /// </summary>
    private static nint MainWindowHandle => WinRT.Interop.WindowNative.GetWindowHandle(App.Current.MainWindow);

    private static async Task<bool> ShowConfirmationAsync(string title, string message)
    {
        // DefaultButton is Close, so Enter cancels instead of deleting. A ContentDialog in WinUI 3
        // needs a XamlRoot to know which window it belongs to.
        var dialog = new ContentDialog
        {
            Title = title,
            Content = message,
            PrimaryButtonText = "Delete",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = App.Current.MainWindow?.Content?.XamlRoot
        };
        // Only the Delete button counts as yes; Cancel, Escape and closing the dialog all give
        // false.
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }
    #endregion

    #region Load and save
    /// <summary>Reads the settings, the plug-ins, the licence state and, with a backend, updates and notifications.</summary>
    public async Task InitializeAsync()
    {
        // Assigning ThemeIndex below also runs OnThemeIndexChanged, which applies the stored theme
        // again.
        var settings = SQLBasedSettings.Current;
        BackupEnabled = settings.BackupEnabled;
        BackupKeepCount = settings.BackupKeepCount;
        AliveCheckEnabled = settings.AliveCheckEnabled;
        AliveCheckIntervalSeconds = settings.AliveCheckIntervalSeconds;
        AliveCheckParallelism = settings.AliveCheckParallelism;
        ThemeIndex = settings.ThemeIndex;
        TelemetryEnabled = settings.TelemetryEnabled;
        // The enum becomes a combo-box index, which relies on CredentialStorageModes listing the
        // modes in enum order.
        CredentialStorageModeIndex = (int)settings.CredentialStorageMode;
        LoadPlugins();

        // The licence state is read first, because the status text and RefreshLicenseView both
        // read from it.
        await LicenseState.RefreshAsync();
        LicenseStatusMessage = PortableLicenseManager.IsActive
            ? "A portable license is active on this copy."
            : $"No portable license is active: PCList keeps at most {LicenseState.TrialDeviceLimit} devices.";
        RefreshLicenseView();

        // Without a configured backend, no update check or notification request is made.
        if (_updateCheck.IsAvailable)
            await CheckForUpdateAsync();
    }

    /// <summary>Writes the page's settings and the plug-in settings (Monitoring reads the telemetry choice from the settings).</summary>
    public async Task SaveAsync()
    {
        var settings = SQLBasedSettings.Current;
        settings.BackupEnabled = BackupEnabled;
        // An emptied number box gives NaN, cast to a negative count, which would delete every backup.
        settings.BackupKeepCount = Math.Max(1, BackupKeepCount);
        settings.AliveCheckEnabled = AliveCheckEnabled;
        settings.AliveCheckIntervalSeconds = AliveCheckIntervalSeconds;
        settings.AliveCheckParallelism = AliveCheckParallelism;
        settings.ThemeIndex = ThemeIndex;
        settings.TelemetryEnabled = TelemetryEnabled;
        // The selected index is cast back to the enum, in the same order as
        // CredentialStorageModes.
        settings.CredentialStorageMode = (CredentialStorageMode)CredentialStorageModeIndex;
        // SaveSettings stores the values set above; SaveAllAsync then stores the plug-in settings
        // edited in place through PluginEntryViewModel.Settings.
        await SQLBasedSettings.SaveSettings();
        await PluginSettingsManager.SaveAllAsync();
    }
    #endregion

    #region Backup, alive check, appearance, privacy, credentials
    [ObservableProperty]
    public partial bool BackupEnabled { get; set; }

    /// <summary>
    /// Values below 1 are raised to 1 when saved.
    /// </summary>
    [ObservableProperty]
    public partial int BackupKeepCount { get; set; }

    [ObservableProperty]
    public partial bool AliveCheckEnabled { get; set; }

    [ObservableProperty]
    public partial int AliveCheckIntervalSeconds { get; set; }

    [ObservableProperty]
    public partial int AliveCheckParallelism { get; set; }

    /// <summary>Index into <see cref="Themes"/>, the order of <see cref="Tools.AppThemes"/>.</summary>
    [ObservableProperty]
    public partial int ThemeIndex { get; set; }

    [ObservableProperty]
    public partial bool TelemetryEnabled { get; set; }

    /// <summary>Index into <see cref="CredentialStorageModes"/>, the order of <see cref="CredentialStorageMode"/>.</summary>
    [ObservableProperty]
    public partial int CredentialStorageModeIndex { get; set; }

    /// <summary>
    /// The order must match Tools.AppThemes, because ThemeIndex is cast straight to that enum.
    /// </summary>
    public string[] Themes { get; } = ["System default", "Dark", "Light"];

    /// <summary>
    /// The order must match the CredentialStorageMode values, because the index is cast to the
    /// enum.
    /// </summary>
    public string[] CredentialStorageModes { get; } = ["Encrypted for this Windows user (DPAPI)", "Plain text"];

    /// <summary>The chosen theme shows at once.</summary>
    partial void OnThemeIndexChanged(int value) => Tools.ApplyTheme((Tools.AppThemes)value);
    #endregion

    #region JSON export
    /// <summary>
    /// The manager's own collection is exposed here, so groups added elsewhere appear in the export
    /// picker without a reload.
    /// </summary>
    public ObservableCollection<DeviceGroup> Groups => DeviceGroupManager.Groups;

    /// <summary>
    /// Null until the user picks a group; ExportGroupToJsonAsync does nothing while it is null.
    /// </summary>
    [ObservableProperty]
    public partial DeviceGroup? SelectedExportGroup { get; set; }

    /// <summary>Every device and group, with the custom property definitions.</summary>
    [RelayCommand]
    private Task ExportToJsonAsync() =>
        ExportAsync("PCList.json", [.. DeviceGroupManager.Groups], [.. DeviceListManager.Devices]);

    /// <summary>The selected group and its devices: its members, and for a rule-based group the devices its rules match.</summary>
    [RelayCommand]
    private Task ExportGroupToJsonAsync()
    {
        // With no group selected, no file dialog opens.
        if (SelectedExportGroup is not { } group)
            return Task.CompletedTask;
        // These are the explicit members. Rule-based matches are added below, so a device that
        // only matches a rule-based group's rules is exported too.
        var memberIds = DeviceGroupManager.GetDeviceIds(group.DBID);
        // && binds tighter than ||, so a device is kept when it is a member, or when the group is
        // rule-based and its rules match the device.
        var devices = DeviceListManager.Devices
            .Where(d => memberIds.Contains(d.DBID)
                || group.GroupType == DeviceGroupType.RuleBased && DeviceGroupManager.EvaluateRules(d, group.DBID))
            .ToList();
        return ExportAsync($"PCList {group.Name}.json", [group], devices);
    }

    private async Task ExportAsync(string fileName, List<DeviceGroup> groups, List<NetworkDevice> devices)
    {
        // A cancelled picker gives null or empty, and then nothing is written and no toast
        // appears.
        var path = await PickExportFileAsync(fileName);
        if (string.IsNullOrEmpty(path))
            return;
        try
        {
            // Each group's member ids, rules and address ranges are looked up by its DBID; every
            // custom property definition is included, whichever devices are exported.
            var export = new JsonExport(
                groups.Select(g => new JsonExportGroup(g, DeviceGroupManager.GetDeviceIds(g.DBID),
                    DeviceGroupManager.GetRules(g.DBID), DeviceGroupManager.GetNetworkRanges(g.DBID))).ToList(),
                devices,
                [.. CustomPropertyManager.Definitions]);
            // File.Create replaces an existing file. The stream is closed before the success toast
            // is posted.
            await using (var stream = File.Create(path))
                await JsonSerializer.SerializeAsync(stream, export, ExportJsonOptions);
            ToastNotificationService.Post("Export", $"{devices.Count} device(s) and {groups.Count} group(s) exported to {path}.", ToastSeverity.Success);
        }
        catch (Exception ex)
        {
            // Any failure in building, creating or serialising is logged and shown as a toast, not
            // rethrown, so the command ends normally.
            Logger.Logexception("JSON export failed", ex);
            ToastNotificationService.Post("Export failed", ex.Message, ToastSeverity.Error);
        }
    }

    /// <summary>
    /// The record's property names become the top-level JSON names: Groups, Devices and
    /// CustomProperties.
    /// </summary>
    private sealed record JsonExport(List<JsonExportGroup> Groups, List<NetworkDevice> Devices, List<CustomPropertyDefinition> CustomProperties);

    /// <summary>A group with the ids of its explicit members, its rules and its address ranges.</summary>
    private sealed record JsonExportGroup(DeviceGroup Group, HashSet<int> DeviceIds, List<GroupRule> Rules, List<GroupNetworkRange> NetworkRanges);
    #endregion

    #region Custom properties
    /// <summary>The user's own properties; changed in place (the page binds it once).</summary>
    public ObservableCollection<CustomPropertyEntryViewModel> UserCustomProperties { get; } = [];

    /// <summary>Properties the plug-ins registered.</summary>
    public ObservableCollection<CustomPropertyEntryViewModel> PluginCustomProperties { get; } = [];

    /// <summary>
    /// Computed from the collection, so ReloadCustomProperties raises its change itself.
    /// </summary>
    public bool HasPluginProperties => PluginCustomProperties.Count > 0;

    /// <summary>
    /// Rebuilds both lists from CustomPropertyManager.Definitions in their order and splits them by
    /// PluginId. Each entry gets this view model's edit and delete methods as callbacks, so the
    /// entry's commands end up back here.
    /// </summary>
    public void ReloadCustomProperties()
    {
        UserCustomProperties.Clear();
        PluginCustomProperties.Clear();
        foreach (var definition in CustomPropertyManager.Definitions)
        {
            var entry = new CustomPropertyEntryViewModel(definition, EditCustomPropertyDefinitionAsync, DeleteCustomPropertyAsync);
            (definition.PluginId is null ? UserCustomProperties : PluginCustomProperties).Add(entry);
        }
        // HasPluginProperties is computed, so bindings learn of a change only through this
        // notification.
        OnPropertyChanged(nameof(HasPluginProperties));
    }

    [RelayCommand]
    private async Task AddCustomPropertyAsync()
    {
        // An editor with no definition starts a new property; on save it puts the new definition
        // in Result.
        var editor = new EditCustomPropertyDialogViewModel();
        // Both a cancelled dialog and a saved dialog without a Result stop here, before anything
        // is added.
        if (!await EditCustomPropertyAsync(editor) || editor.Result is null)
            return;
        CustomPropertyManager.AddDefinition(editor.Result);
        ReloadCustomProperties();
    }

    private async Task EditCustomPropertyDefinitionAsync(CustomPropertyEntryViewModel entry)
    {
        // The editor writes into the definition itself when it is saved.
        if (!await EditCustomPropertyAsync(new EditCustomPropertyDialogViewModel(entry.Definition)))
            return;
        // The editor has already changed the definition object; this stores that object and the
        // lists are rebuilt to show it.
        CustomPropertyManager.UpdateDefinition(entry.Definition);
        ReloadCustomProperties();
    }

    private async Task DeleteCustomPropertyAsync(CustomPropertyEntryViewModel entry)
    {
        if (!await ConfirmAsync("Delete custom property?", $"Delete \"{entry.DisplayName}\" and its value on every device?"))
            return;
        // Runs only after the user confirmed; the lists are rebuilt afterwards so the entry
        // disappears.
        CustomPropertyManager.RemoveDefinition(entry.Definition);
        ReloadCustomProperties();
    }
    #endregion

    #region Plug-ins and libraries
    /// <summary>Every loaded plug-in, licensed ones first; each gets a tab with its settings.</summary>
    public ObservableCollection<PluginEntryViewModel> Plugins { get; } = [];

    public bool HasPlugins => Plugins.Count > 0;

    /// <summary>
    /// Clears the list first, so calling this from both the constructor and InitializeAsync leaves
    /// no duplicates. Licensed plug-ins go in first, then unlicensed ones, each with the matching
    /// flag.
    /// </summary>
    private void LoadPlugins()
    {
        Plugins.Clear();
        foreach (var plugin in PluginLoader.ContextMenuPlugins)
            Plugins.Add(new PluginEntryViewModel(plugin, true));
        foreach (var plugin in PluginLoader.UnlicensedPlugins)
            Plugins.Add(new PluginEntryViewModel(plugin, false));
        OnPropertyChanged(nameof(HasPlugins));
    }

    /// <summary>
    /// Each version is read from the library's assembly once, when the view model is built.
    /// </summary>
    public IReadOnlyList<ThirdPartyLibraryInfo> ThirdPartyLibraries { get; } =
    [
        Library("CommunityToolkit.Mvvm", typeof(ObservableObject), "MIT License", "View models and commands", "https://github.com/CommunityToolkit/dotnet"),
        Library("Entity Framework Core (SQLite)", typeof(Microsoft.EntityFrameworkCore.DbContext), "MIT License", "Device database", "https://github.com/dotnet/efcore"),
        Library("DnsClient.NET", typeof(DnsClient.LookupClient), "Apache License 2.0", "DNS look-ups while scanning", "https://github.com/MichaCo/DnsClient.NET"),
        Library("Open XML SDK", typeof(DocumentFormat.OpenXml.Packaging.SpreadsheetDocument), "MIT License", "XLSX export", "https://github.com/dotnet/Open-XML-SDK"),
        Library("Windows App SDK (WinUI 3)", typeof(Microsoft.UI.Xaml.Window), "MIT License", "User interface", "https://github.com/microsoft/WindowsAppSDK"),
    ];

    /// <summary>
    /// The informational version is cut at '+', which drops build metadata, so "8.2.2+abc123"
    /// becomes "8.2.2". An assembly without the attribute gives an empty version.
    /// </summary>
    private static ThirdPartyLibraryInfo Library(string name, Type type, string license, string use, string projectUrl) =>
        new(name, type.Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? "",
            license, use, new Uri(projectUrl));
    #endregion

    #region Updates and notifications
    public string AppVersion { get; } = typeof(SettingsViewModel).Assembly.GetName().Version?.ToString(3) ?? "";

    /// <summary>
    /// These wrappers have no notifications of their own; the constructor's handler forwards the
    /// update check's changes to them.
    /// </summary>
    public bool UpdateAvailable => _updateCheck.UpdateAvailable;
    public string LatestVersion => _updateCheck.LatestVersion;
    public string? UpdateDownloadUrl => _updateCheck.DownloadUrl?.ToString();
    public bool UpdateCheckBusy => _updateCheck.IsBusy;
    public string UpdateStatusMessage => _updateCheck.StatusMessage;

    public ObservableCollection<AppNotificationItem> Notifications { get; } = [];

    public bool HasNotifications => Notifications.Count > 0;

    /// <summary>Asks the backend for a newer version, then for its notifications.</summary>
    [RelayCommand]
    private async Task CheckForUpdateAsync()
    {
        // The update check runs first. Notifications are then fetched whatever its result was.
        await _updateCheck.CheckForUpdatesAsync();
        try
        {
            // When this call throws, the catch below runs before Clear, so the notifications shown
            // earlier stay.
            var notifications = await AppControlCenterService.GetNotificationsAsync();
            Notifications.Clear();
            foreach (var notification in notifications)
                Notifications.Add(notification);
        }
        catch (Exception ex)
        {
            Logger.Log($"Notifications unavailable: {ex.Message}", LogLevel.Normal);
        }
        // Raised whether or not the notifications could be fetched, because HasNotifications is
        // computed from the collection.
        OnPropertyChanged(nameof(HasNotifications));
    }
    #endregion

    #region Licence state shown on the page
    /// <summary>
    /// An installed copy shows the shared licence panel and the key management; a portable copy
    /// shows only its own key activation.
    /// </summary>
    public bool ShowSharedLicensePanel => !Tools.IsPortable;

    /// <summary>A portable copy is activated with a portable key ...</summary>
    public bool ShowLicenseActivationSection => Tools.IsPortable;

    /// <summary>... that the installed program makes (portable copy, key pool).</summary>
    public bool ShowCreatePortableSection => !Tools.IsPortable;

    public bool ShowPortableManagementSection => !Tools.IsPortable;

    public bool LicenseIsActive => PortableLicenseManager.IsActive;

    /// <summary>
    /// A Store purchase or Store subscription counts only while licences are not disabled for the
    /// session.
    /// </summary>
    public bool StoreLicenseIsActive =>
        !AppLicenseService.LicensesDisabledForSession && (LicenseState.IsPackagedPurchased || LicenseState.IsStoreSubscriptionLicensed);

    /// <summary>
    /// When a Store subscription is active, its text is shown even if the app was also bought.
    /// </summary>
    public string StoreLicenseStatusMessage => LicenseState.IsStoreSubscriptionLicensed
        ? "Microsoft Store subscription active."
        : "Microsoft Store license active.";

    public bool ShowSupportPortalLink => StoreLicenseIsActive;

    /// <summary>Offered while the device limit holds.</summary>
    public bool CanBuyLicense => LicenseState.IsDeviceLimitActive;

    public string UnlimitedSubscriptionId => "REPLACE_STORE_SUBSCRIPTION_UNLIMITED";
    public string SubscriptionSlots50Id => "REPLACE_STORE_SUBSCRIPTION_SLOTS50";
    /// <summary>
    /// A subscription can be managed once one exists. The unlimited plan is offered until it is
    /// held; the 50-slot plan is offered only while no subscription is held.
    /// </summary>
    public bool ShowSubscriptionManagement => PortableLicenseManager.IsSubscription;
    public bool CanBuyUnlimitedSubscription => !PortableLicenseManager.IsUnlimitedSubscription;
    public bool CanBuySubscriptionSlots50 => !PortableLicenseManager.IsSubscription;

    /// <summary>
    /// Empty when no subscription is active, so the page shows no text.
    /// </summary>
    public string SubscriptionStatusText => PortableLicenseManager.IsUnlimitedSubscription
        ? "Unlimited subscription active."
        : PortableLicenseManager.IsSubscription ? "Subscription with 50 device slots active." : "";

    public bool WebsiteLicenseIsActive => AppLicenseService.IsLicensed;

    /// <summary>
    /// The licence type is compared without regard to case, so "Subscription" also counts.
    /// </summary>
    public bool WebsiteSubscriptionIsActive => WebsiteLicenseIsActive
        && string.Equals(AppLicenseService.CurrentLicense?.LicenseType, "subscription", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The next billing date appears only when the server sent one, as a short date in local time.
    /// </summary>
    public string WebsiteSubscriptionStatusText => AppLicenseService.CurrentLicense is { } license && WebsiteSubscriptionIsActive
        ? $"{license.PlanName} subscription" + (license.BillingNextAtUtc is DateTime next ? $", next billing {next.ToLocalTime():d}" : "")
        : "";

    /// <summary>
    /// Comparing with == true treats a missing licence or a missing flag as false.
    /// </summary>
    public bool CanManageWebsiteSubscription => WebsiteSubscriptionIsActive && AppLicenseService.CurrentLicense?.PaddleManagementAvailable == true;

    /// <summary>Reads the licence state again after the shared licence panel checked or changed the website licence.</summary>
    public async Task RefreshAfterSharedLicensePanelChangedAsync()
    {
        await LicenseState.RefreshAsync();
        RefreshLicenseView();
    }

    /// <summary>Rebuilds the key list and tells the page that every licence value may have changed.</summary>
    private void RefreshLicenseView()
    {
        // The notes are read again from the settings each time and matched to keys by id; keys
        // without a note get an empty comment.
        var comments = LoadKeyComments();
        GeneratedKeys.Clear();
        foreach (var (key, id) in AppLicenseService.IssuedPortableKeyIds)
            GeneratedKeys.Add(new PortableKeyInfo { Id = id, Key = key, Comment = comments.GetValueOrDefault(id, "") });
        // An empty property name tells bindings that every property may have changed, so all the
        // computed licence flags above are read again.
        OnPropertyChanged(string.Empty);
    }
    #endregion

    #region Portable licence of this copy
    [ObservableProperty]
    public partial string LicenseKeyInput { get; set; } = "";

    [ObservableProperty]
    public partial string LicenseStatusMessage { get; set; } = "";

    /// <summary>The last failure, null when the last operation succeeded.</summary>
    [ObservableProperty]
    public partial string? LicenseActivationError { get; set; }

    [RelayCommand]
    private async Task ActivateLicenseAsync()
    {
        // The typed key is cleared only on success, so a mistyped key can be corrected and tried
        // again.
        var (success, message) = await PortableLicenseManager.ActivateAsync(LicenseKeyInput);
        if (success)
            LicenseKeyInput = "";
        await ShowPortableLicenseResultAsync(success, message);
    }

    [RelayCommand]
    private async Task RefreshLicenseAsync()
    {
        // Always reported as a success; the message depends only on whether a licence is active
        // after revalidation.
        await PortableLicenseManager.RevalidateAsync();
        await ShowPortableLicenseResultAsync(true, PortableLicenseManager.IsActive
            ? "The license server confirmed the license."
            : "No valid portable license is stored on this copy.");
    }

    [RelayCommand]
    private async Task SelfRevokeAsync()
    {
        var (success, message) = await PortableLicenseManager.SelfRevokeAsync();
        await ShowPortableLicenseResultAsync(success, message);
    }

    /// <summary>
    /// The status always shows the message; the error is set only on failure and cleared on
    /// success. Then the licence state is read again and the view rebuilt.
    /// </summary>
    private async Task ShowPortableLicenseResultAsync(bool success, string message)
    {
        LicenseStatusMessage = message;
        LicenseActivationError = success ? null : message;
        await LicenseState.RefreshAfterPurchaseAsync();
        RefreshLicenseView();
    }
    #endregion

    #region Portable copy
    [ObservableProperty]
    public partial bool IsCreatingPortable { get; set; }

    [ObservableProperty]
    public partial string CreatePortableStatusMessage { get; set; } = "";

    /// <summary>
    /// Copies the program into a PCList folder in the chosen folder. Started there, the copy has no
    /// package identity and so keeps its settings beside itself (portable); it needs its own portable key.
    /// </summary>
    [RelayCommand]
    private async Task CreatePortableAsync()
    {
        // A cancelled folder picker gives null or empty, and nothing is copied.
        var folder = await PickFolderAsync();
        if (string.IsNullOrEmpty(folder))
            return;
        // The busy flag stays on until finally resets it, whether the copy succeeded or failed.
        IsCreatingPortable = true;
        CreatePortableStatusMessage = "Creating the portable copy…";
        try
        {
            // The source is the folder the running program was started from.
            var source = AppContext.BaseDirectory;
            var target = Path.Combine(folder, "PCList");
            // The copy runs on the thread pool, so the page stays responsive. Each file keeps its
            // relative path, so source\Assets\x.png becomes folder\PCList\Assets\x.png. Subfolders
            // are created as needed and existing files are overwritten.
            await Task.Run(() =>
            {
                foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
                {
                    var copy = Path.Combine(target, Path.GetRelativePath(source, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
                    File.Copy(file, copy, true);
                }
            });
            CreatePortableStatusMessage = $"Portable copy created in {target}. Activate it with a key from the key pool.";
        }
        catch (Exception ex)
        {
            // Any error aborts the rest of the copy; files already copied remain in place.
            Logger.Logexception("Creating the portable copy failed", ex);
            CreatePortableStatusMessage = $"The portable copy could not be created: {ex.Message}";
        }
        finally
        {
            IsCreatingPortable = false;
        }
    }
    #endregion

    #region Key pool (portable keys issued by the installed program)
    [ObservableProperty]
    public partial string RegistrationEmail { get; set; } = "";

    [ObservableProperty]
    public partial string VerificationCode { get; set; } = "";

    [ObservableProperty]
    public partial string EmailVerificationMessage { get; set; } = "";

    /// <summary>The device slots, or the outcome of the last key operation.</summary>
    [ObservableProperty]
    public partial string SlotsInfo { get; set; } = "";

    [ObservableProperty]
    public partial bool IsPortableKeyBeingGenerated { get; set; }

    public ObservableCollection<PortableKeyInfo> GeneratedKeys { get; } = [];

    /// <summary>
    /// There are three panels. The registered panel shows once a pool exists, and the register
    /// panel shows until a pool token exists. The verification panel shows in between, or after an
    /// attempt that produced no token.
    /// </summary>
    public bool ShowRegisteredPanel => AppLicenseService.HasPortableLicensePool;
    public bool ShowRegisterPanel => !AppLicenseService.HasPortableLicensePoolToken;
    public bool ShowVerificationPanel => !AppLicenseService.HasPortableLicensePool
        && (AppLicenseService.HasPortableLicensePoolToken || _registrationRequested);

    [RelayCommand]
    private async Task RegisterWithServerAsync()
    {
        // Set before the call, so the verification panel shows the outcome even when the server
        // gave no token.
        _registrationRequested = true;
        var email = RegistrationEmail.Trim();
        // There are three outcomes: the pool is ready; a token exists but the address is not yet
        // confirmed, so the code is asked for; or the server refused.
        EmailVerificationMessage = await PoolCallAsync(async () =>
            await AppLicenseService.EnsureStoreLicensePoolAsync(email) ? "Registered: portable keys can now be generated."
            : AppLicenseService.HasPortableLicensePoolToken ? $"Enter the code that was sent to {email}."
            : "The license server refused the registration.");
    }

    [RelayCommand]
    private async Task VerifyEmailAsync()
    {
        EmailVerificationMessage = await PoolCallAsync(async () =>
            await AppLicenseService.VerifyStorePoolEmailAsync(VerificationCode)
                ? "E-mail address confirmed: portable keys can now be generated."
                : "The license server did not accept the code.");
        // The code is cleared only once the pool exists, so a wrong code stays in the box to be
        // corrected.
        if (AppLicenseService.HasPortableLicensePool)
            VerificationCode = "";
    }

    [RelayCommand]
    private async Task ResendCodeAsync()
    {
        EmailVerificationMessage = await PoolCallAsync(async () =>
            await AppLicenseService.ResendStorePoolEmailAsync(RegistrationEmail.Trim())
                ? "A new code was sent."
                : "The license server sent no new code.");
    }

    [RelayCommand]
    private void CancelVerification()
    {
        // Clearing the flag hides the verification panel again, unless a pool token exists.
        _registrationRequested = false;
        VerificationCode = "";
        EmailVerificationMessage = "";
        RefreshLicenseView();
    }

    [RelayCommand]
    private async Task GeneratePortableKeyAsync()
    {
        // PoolCallAsync catches the call's exceptions, so the flag is also reset after a failed
        // request.
        IsPortableKeyBeingGenerated = true;
        // The pool gives the key to no particular device yet: the copy that activates it takes the slot.
        SlotsInfo = await PoolCallAsync(async () =>
            await AppLicenseService.TryIssuePortableLicenseKeyAsync(Guid.NewGuid().ToString("N"), "PCList portable") is { } key
                ? $"Portable key {key} generated."
                : "The license server issued no portable key.");
        IsPortableKeyBeingGenerated = false;
    }

    [RelayCommand]
    private async Task RefreshPoolStatusAsync()
    {
        SlotsInfo = await PoolCallAsync(async () =>
        {
            // forceOnline asks the server instead of a stored state. With slot numbers the result
            // reads, for example, "3 of 10 device slots in use."; without them it gives the count
            // of issued keys.
            await AppLicenseService.EnsureValidAsync(forceOnline: true);
            return AppLicenseService.CurrentLicense is { SlotsTotal: > 0 } license
                ? $"{license.SlotsUsed} of {license.SlotsTotal} device slots in use."
                : $"{AppLicenseService.IssuedPortableKeyIds.Count} portable key(s) issued.";
        });
    }

    [RelayCommand]
    private async Task RevokeKeyAsync(int keyId)
    {
        // The key id comes from the command parameter that the page's key list passes.
        SlotsInfo = await PoolCallAsync(async () => await AppLicenseService.RevokePortableKeyAsync(keyId)
            ? "The key was revoked; its device slot is free again."
            : "The license server refused to revoke the key.");
    }

    [RelayCommand]
    private async Task ReplaceKeyAsync(int keyId)
    {
        SlotsInfo = await PoolCallAsync(async () => await AppLicenseService.ReplacePortableKeyAsync(keyId) is { } key
            ? $"The key was replaced by {key}."
            : "The license server refused to replace the key.");
    }

    /// <summary>Keeps the user's note on a key (in the settings, by key id); an empty note removes it.</summary>
    public async Task SetPortableKeyCommentAsync(int keyId, string comment)
    {
        // The whole note dictionary is read, changed and written back as one JSON setting.
        var comments = LoadKeyComments();
        // A note of only whitespace removes the entry; other notes are stored trimmed.
        if (string.IsNullOrWhiteSpace(comment))
            comments.Remove(keyId);
        else
            comments[keyId] = comment.Trim();
        // The dictionary is serialised with the key ids as JSON property names, such as
        // {"12":"Office"}.
        var json = JsonSerializer.Serialize(comments);
        // The in-memory settings are updated first, then the value is stored through a new
        // database connection and saved.
        SQLBasedSettings.Current.PortableLicenseKeyComments = json;
        var conn = DBConn.CreateNew();
        await SQLBasedSettings.StoreSetting(conn, nameof(SQLBasedSettings.PortableLicenseKeyComments), json);
        await conn.SaveChangesAsync();
        // The listed entries for this key are updated too, so the page need not be rebuilt.
        foreach (var info in GeneratedKeys.Where(k => k.Id == keyId))
            info.Comment = comments.GetValueOrDefault(keyId, "");
    }

    /// <summary>
    /// Unreadable JSON, or JSON that deserialises to null, gives an empty dictionary, so no notes
    /// are shown.
    /// </summary>
    private static Dictionary<int, string> LoadKeyComments()
    {
        try
        {
            return JsonSerializer.Deserialize<Dictionary<int, string>>(SQLBasedSettings.Current.PortableLicenseKeyComments) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>Runs a licence-server call of the key pool; its message, or why it failed (e.g. no backend).</summary>
    private async Task<string> PoolCallAsync(Func<Task<string>> call)
    {
        string message;
        try
        {
            // Any exception from the call becomes the message that is shown; it is logged, not
            // rethrown.
            message = await call();
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] Key pool: {ex.Message}");
            message = ex.Message;
        }
        // The view is rebuilt after success and after failure alike, because a call may have
        // changed the pool state.
        RefreshLicenseView();
        return message;
    }
    #endregion

    #region Subscriptions and the Microsoft Store
    [RelayCommand]
    private Task OpenSubscriptionManagementAsync() => Loc.Url.OpenUrlAsync(StoreSubscriptionsUrl);

    [RelayCommand]
    private Task OpenSupportPortalAsync() => Loc.Url.OpenUrlAsync(WebsiteUrl);

    /// <summary>Buys PCList itself in the Microsoft Store.</summary>
    [RelayCommand]
    private Task PurchaseAsync() => PurchaseInStoreAsync(null);

    /// <summary>Buys an add-on or subscription (its Store id) in the Microsoft Store.</summary>
    [RelayCommand]
    private Task PurchaseAddOnAsync(string addOnId) => PurchaseInStoreAsync(addOnId);

    /// <summary>
    /// The Microsoft Store's own purchase dialog (Windows only, for the Store version); whatever it
    /// reports, the licence state is then read again. Elsewhere it fails and says so.
    /// </summary>
    private async Task PurchaseInStoreAsync(string? storeId)
    {
        try
        {
            // The Store context must be given the owner window before it can show its purchase
            // dialog in a desktop app.
            var context = Windows.Services.Store.StoreContext.GetDefault();
            WinRT.Interop.InitializeWithWindow.Initialize(context, MainWindowHandle);
            // Without an add-on id, the current app's own Store id is looked up and bought.
            storeId ??= (await context.GetStoreProductForCurrentAppAsync()).Product?.StoreId;
            var result = await context.RequestPurchaseAsync(storeId);
            // The reported status is shown whatever it is, including a purchase that did not
            // complete; the licence state is read again afterwards.
            ToastNotificationService.Post("Microsoft Store", $"Purchase: {result.Status}.", ToastSeverity.Info);
            await LicenseState.RefreshAfterPurchaseAsync();
        }
        catch (Exception ex)
        {
            Logger.Log($"Store purchase failed: {ex.Message}");
            ToastNotificationService.Post("Microsoft Store", $"The purchase could not be started: {ex.Message}", ToastSeverity.Error);
        }
        // Runs after success and failure alike, so the page reflects whatever the Store changed.
        RefreshLicenseView();
    }
    #endregion

    #region Website licence
    [ObservableProperty]
    public partial string WebsiteLicenseKeyInput { get; set; } = "";

    [ObservableProperty]
    public partial string WebsiteLicenseStatusMessage { get; set; } = "";

    /// <summary>The last failure, null when the last operation succeeded.</summary>
    [ObservableProperty]
    public partial string? WebsiteLicenseActivationError { get; set; }

    [ObservableProperty]
    public partial bool ShowRecoveryCodePanel { get; set; }

    [ObservableProperty]
    public partial string RecoveryEmail { get; set; } = "";

    [ObservableProperty]
    public partial string RecoveryCode { get; set; } = "";

    [RelayCommand]
    private Task ActivateWebsiteLicenseAsync() => WebsiteCallAsync(async () =>
    {
        var outcome = await AppLicenseService.ActivateAsync(WebsiteLicenseKeyInput);
        // Only the Activated outcome clears the typed key. Every other outcome maps to a refusal
        // text, and an unknown outcome falls to the default text.
        if (outcome == WebsiteActivationOutcome.Activated)
        {
            WebsiteLicenseKeyInput = "";
            return (true, "Website license activated.");
        }
        return (false, outcome switch
        {
            WebsiteActivationOutcome.InvalidKey => "Activation refused: the license key is not known.",
            WebsiteActivationOutcome.NoSlotsAvailable => "Activation refused: all device slots of this license are in use.",
            WebsiteActivationOutcome.Expired => "Activation refused: the license has expired.",
            WebsiteActivationOutcome.Revoked => "Activation refused: the license has been revoked.",
            _ => "Activation failed: the license server did not confirm the key.",
        });
    });

    [RelayCommand]
    private Task RefreshWebsiteLicenseAsync() => WebsiteCallAsync(async () =>
    {
        await AppLicenseService.EnsureValidAsync(forceOnline: true);
        // Counted as success even when no licence is active, since a confirmed "none" is not an
        // error.
        return (true, AppLicenseService.IsLicensed ? "The license server confirmed the website license." : "No website license is active.");
    });

    [RelayCommand]
    private Task DeactivateWebsiteLicenseAsync() => WebsiteCallAsync(async () =>
        await AppLicenseService.DeactivateAsync()
            ? (true, "Website license deactivated on this device.")
            : (false, "Deactivation failed: the license server could not be reached."));

    [RelayCommand]
    private Task OpenPaddleLicenseManagementAsync() => WebsiteCallAsync(async () =>
    {
        // A null URL means nothing to manage, so no browser opens.
        if (await AppLicenseService.CreateBillingPortalSessionUrlAsync() is not { } url)
            return (false, "There is no website subscription to manage.");
        await Loc.Url.OpenUrlAsync(url);
        return (true, "The subscription management opened in the browser.");
    });

    [RelayCommand]
    private Task OpenWebsitePurchaseAsync() => Loc.Url.OpenUrlAsync(WebsiteUrl);

    /// <summary>Asks the licence server to mail a recovery code for the licences bought with this address.</summary>
    [RelayCommand]
    private Task RequestRecoveryAsync() => WebsiteCallAsync(async () =>
    {
        var email = RecoveryEmail.Trim();
        if (!await AppLicenseService.RequestRecoveryAsync(email))
            return (false, "The license server sent no recovery code.");
        // The code panel opens only after the server confirmed that a code was sent.
        ShowRecoveryCodePanel = true;
        return (true, $"A recovery code was sent to {email}.");
    });

    /// <summary>With the mailed code, the first licence that is not revoked comes back as the key to activate.</summary>
    [RelayCommand]
    private Task ConfirmRecoveryAsync() => WebsiteCallAsync(async () =>
    {
        var licenses = await AppLicenseService.ConfirmRecoveryAsync(RecoveryEmail.Trim(), RecoveryCode.Trim());
        // A null result, or no licence that is not revoked and has a key, counts as failure.
        // Otherwise the first such licence, in the server's order, is used.
        if (licenses?.FirstOrDefault(l => !l.Revoked && !string.IsNullOrWhiteSpace(l.LicenseKey))?.LicenseKey is not { } key)
            return (false, "The license server recovered no license with this code.");
        // Hides the code panel and clears the code. The key is only put into the input here; the
        // user still activates it.
        CancelRecovery();
        WebsiteLicenseKeyInput = key;
        return (true, "Your license key was recovered: activate it on this device.");
    });

    [RelayCommand]
    private void CancelRecovery()
    {
        // The e-mail address is kept, so the same address can be used for another request.
        ShowRecoveryCodePanel = false;
        RecoveryCode = "";
    }

    /// <summary>Runs a website-licence call and shows its message (a failure also opens the error bar).</summary>
    private async Task WebsiteCallAsync(Func<Task<(bool Success, string Message)>> call)
    {
        (bool Success, string Message) result;
        try
        {
            // Any exception from the call becomes a failure carrying its message; it is logged,
            // not rethrown.
            result = await call();
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] Website license: {ex.Message}");
            result = (false, ex.Message);
        }
        // The status always shows the message, and the error bar only on failure; then the licence
        // state is read again and the whole view refreshed.
        WebsiteLicenseStatusMessage = result.Message;
        WebsiteLicenseActivationError = result.Success ? null : result.Message;
        await RefreshAfterSharedLicensePanelChangedAsync();
    }
    #endregion
}
