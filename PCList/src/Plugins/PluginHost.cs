/*
 * Gives one plugin its view of the host app. Status and hint updates are queued onto the UI thread
 * and return at once. Confirm, error and info dialogs are shown one at a time through a lock
 * shared by every host instance. Custom property and setting calls pass this host's plugin ID to
 * the managers, so each plugin reads and writes only entries tagged with its own ID. Credentials
 * are looked up by name with case ignored, and log lines are prefixed with the plugin ID.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using drarenix.PCList.Classes;
using drarenix.Tools;
using PCList.PluginContract;

namespace drarenix.PCList.Plugins;

/// <summary>
/// Main app implementation of <see cref="IPluginHost"/>.
/// Bridges plugin calls to UI dialogs, custom properties, settings, and credentials.
/// </summary>
internal sealed class PluginHost : IPluginHost
{
    /// <summary>
    /// Static, so one lock covers every plugin's host. WinUI allows only one open ContentDialog at
    /// a time, so later dialog requests wait here until the current one closes.
    /// </summary>
    private static readonly SemaphoreSlim _dialogLock = new(1, 1);
    private readonly XamlRoot _xamlRoot;
    private readonly DispatcherQueue _dispatcherQueue;
    private readonly Action<string, int, int> _showStatus;
    private readonly Action _hideStatus;
    private readonly Action<string> _showBackgroundHint;
    private readonly string _pluginId;

    /// <param name="xamlRoot">XAML root for ContentDialog display.</param>
    /// <param name="dispatcherQueue">Queue for marshalling status updates to the UI thread.</param>
    /// <param name="showStatus">Shows the status bar with message and optional progress bar.</param>
    /// <param name="hideStatus">Hides the status bar.</param>
    /// <param name="showBackgroundHint">Shows background hint text.</param>
    /// <param name="pluginId">This plugin's ID (used to tag registered custom property definitions).</param>
    public PluginHost(XamlRoot xamlRoot, DispatcherQueue dispatcherQueue,
        Action<string, int, int> showStatus, Action hideStatus,
        Action<string> showBackgroundHint, string pluginId)
    {
        _xamlRoot = xamlRoot;
        _dispatcherQueue = dispatcherQueue;
        _showStatus = showStatus;
        _hideStatus = hideStatus;
        _showBackgroundHint = showBackgroundHint;
        _pluginId = pluginId;
    }

    private async Task ShowDialogAsync(ContentDialog dialog)
    {
        // The release sits in finally, so a ShowAsync that throws still frees the lock and does
        // not block every later dialog.
        await _dialogLock.WaitAsync();
        try { await dialog.ShowAsync(); }
        finally { _dialogLock.Release(); }
    }

    /// <summary>
    /// Same locking as ShowDialogAsync, but it passes back which button closed the dialog.
    /// </summary>
    private async Task<ContentDialogResult> ShowDialogWithResultAsync(ContentDialog dialog)
    {
        await _dialogLock.WaitAsync();
        try { return await dialog.ShowAsync(); }
        finally { _dialogLock.Release(); }
    }

    public Task ShowStatusAsync(string message, int current = 0, int total = 0)
    {
        // The returned task completes as soon as the update is queued, not when it appears.
        // Callers may therefore be on any thread.
        _dispatcherQueue.TryEnqueue(() => _showStatus(message, current, total));
        return Task.CompletedTask;
    }

    public Task HideStatusAsync()
    {
        _dispatcherQueue.TryEnqueue(() => _hideStatus());
        return Task.CompletedTask;
    }

    public Task ShowBackgroundHintAsync(string message)
    {
        _dispatcherQueue.TryEnqueue(() => _showBackgroundHint(message));
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public async Task<bool> ConfirmAsync(string title, string message)
    {
        // Setting DefaultButton to Close makes Enter pick Cancel, so a stray keypress does not
        // confirm.
        var dialog = new ContentDialog
        {
            Title = title,
            Content = message,
            PrimaryButtonText = "Yes",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = _xamlRoot
        };

        // Only the Yes button yields true. Cancel, Escape or any other dismissal yields false.
        return await ShowDialogWithResultAsync(dialog) == ContentDialogResult.Primary;
    }

    public Task ShowErrorAsync(string title, string message)
    {
        var dialog = new ContentDialog
        {
            Title = title,
            Content = message,
            CloseButtonText = "OK",
            XamlRoot = _xamlRoot
        };

        // The dialog task is returned without awaiting it, so the caller's task finishes when the
        // dialog closes.
        return ShowDialogAsync(dialog);
    }

    public Task ShowInfoAsync(string title, string message)
    {
        var dialog = new ContentDialog
        {
            Title = title,
            Content = message,
            CloseButtonText = "OK",
            XamlRoot = _xamlRoot
        };

        return ShowDialogAsync(dialog);
    }

    /// <inheritdoc/>
    public void RegisterCustomProperty(string name, string displayName, CustomPropertyDataType dataType,
        string[]? selectOptions = null)
    {
        // Avoid duplicate registrations
        if (CustomPropertyManager.Definitions.Any(d => d.Name == name && d.PluginId == _pluginId))
            return;

        // Tagging the definition with the plugin ID lets the value lookups below filter by owner.
        // Two plugins can then each register a property with the same name.
        var def = new CustomPropertyDefinition
        {
            Name = name,
            DisplayName = displayName,
            DataType = dataType,
            PluginId = _pluginId
        };

        // Null leaves the select options unset. An empty array is still passed on.
        if (selectOptions != null)
            def.SetSelectOptions(selectOptions);

        CustomPropertyManager.AddDefinition(def);
    }

    /// <inheritdoc/>
    public string? GetCustomPropertyValue(int deviceId, string propertyName)
        => CustomPropertyManager.GetValueForDevice(deviceId, propertyName, _pluginId);

    /// <inheritdoc/>
    public async Task SetCustomPropertyValueAsync(int deviceId, string propertyName, string? value)
    {
        // Looks up this plugin's own property, so a same-named property from another plugin is
        // never matched. An unknown name is ignored without error.
        var def = CustomPropertyManager.Definitions
            .FirstOrDefault(d => d.Name == propertyName && d.PluginId == _pluginId);
        if (def == null) return;

        // The value is stored against the definition's database ID rather than its name.
        await CustomPropertyManager.SetValueAsync(deviceId, def.DBID, value);
    }

    /// <inheritdoc/>
    public void RegisterSetting(string name, string displayName, CustomPropertyDataType dataType,
        string defaultValue = "", string[]? selectOptions = null)
        => PluginSettingsManager.Register(_pluginId, name, displayName, dataType, defaultValue, selectOptions);

    /// <inheritdoc/>
    public string? GetSetting(string name, string defaultValue = "")
        => PluginSettingsManager.GetValue(_pluginId, name, defaultValue);

    /// <inheritdoc/>
    public Task SetSettingAsync(string name, string value)
        => PluginSettingsManager.SetValueImmediateAsync(_pluginId, name, value);

    /// <summary>
    /// This check is not tied to this host's plugin ID, so any plugin can query the grant state of
    /// any add-on.
    /// </summary>
    public bool IsAddOnLicensed(string addOnId)
        => LicenseState.IsAddOnGranted(addOnId);

    /// <inheritdoc/>
    public IReadOnlyList<string> GetCredentialNames()
        => CredentialListManager.Credentials.Select(c => c.Name).ToList();

    /// <inheritdoc/>
    public (string username, string password)? TryGetCredential(string credentialName)
    {
        // Case is ignored, so "Admin" matches "admin". If several names differ only by case, the
        // first in list order wins.
        var cred = CredentialListManager.Credentials
            .FirstOrDefault(c => string.Equals(c.Name, credentialName, StringComparison.OrdinalIgnoreCase));
        // Returns null when no credential has that name.
        return cred != null ? (cred.Username, cred.Password) : null;
    }

    /// <inheritdoc/>
    public void Log(string message)
        => Logger.Log("[Plugin:" + _pluginId + "] " + message, LogLevel.Debug);

    /// <inheritdoc/>
    public string StorageRoot => Tools.StorageRoot;

    /// <inheritdoc/>
    public string PsToolsPath
    {
        get
        {
            // This reads from a fixed plugin ID rather than this host's ID, so every plugin gets
            // the path stored under that one ID.
            var path = PluginSettingsManager.GetValue("com.drarenix.pclist.pstools", "PsToolsPath", string.Empty);
            // A null or empty value becomes an empty string, so callers never receive null.
            return string.IsNullOrEmpty(path) ? string.Empty : path;
        }
    }
}
