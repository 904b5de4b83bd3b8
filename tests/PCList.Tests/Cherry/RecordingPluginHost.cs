/*
 * Forwards properties, settings, credentials, licensing and logging to a real PluginHost for the
 * given plug-in id. The UI calls only record their arguments or return fixed answers. Tests read
 * Messages, Hints and Writes afterwards, and set Confirm before any action that asks.
 */
using drarenix.PCList.Plugins;
using PCList.PluginContract;

namespace PCList.Tests.Cherry;

/// <summary>
/// Host of the plug-in tests: properties, settings, credentials and log go through PCList's own PluginHost;
/// what it would show with WinUI (status, dialogs, background hint, confirmation) is recorded here.
/// </summary>
internal sealed class RecordingPluginHost(string pluginId) : IPluginHost
{
    /// <summary>
    /// Built with null window arguments and no-op callbacks, as StartTests also builds one.
    /// </summary>
    private readonly PluginHost _host = new(null!, null!, (_, _, _) => { }, () => { }, _ => { }, pluginId);

    public List<string> Messages { get; } = [];
    /// <summary>
    /// A null entry records the hint being cleared; tests check the last entry.
    /// </summary>
    public List<string?> Hints { get; } = [];
    public List<(int DeviceId, string Name, string? Value)> Writes { get; } = [];
    public bool Confirm { get; set; } = true;

    public Task ShowStatusAsync(string message, int current = 0, int total = 0) => Task.CompletedTask;
    public Task HideStatusAsync() => Task.CompletedTask;
    /// <summary>
    /// Background refresh probes several terminals at once, so Hints and Writes are only added to
    /// under a lock.
    /// </summary>
    public Task ShowBackgroundHintAsync(string? message) { lock (Hints) Hints.Add(message); return Task.CompletedTask; }
    /// <summary>
    /// Every confirmation gets the same answer, which is true unless a test sets Confirm to false.
    /// </summary>
    public Task<bool> ConfirmAsync(string title, string message) => Task.FromResult(Confirm);
    /// <summary>
    /// Errors and infos go into one list in call order, so tests index it by position.
    /// </summary>
    public Task ShowErrorAsync(string title, string message) { Messages.Add(message); return Task.CompletedTask; }
    public Task ShowInfoAsync(string title, string message) { Messages.Add(message); return Task.CompletedTask; }

    public void RegisterCustomProperty(string name, string displayName,
        CustomPropertyDataType dataType = CustomPropertyDataType.Text, string[]? selectOptions = null)
        => _host.RegisterCustomProperty(name, displayName, dataType, selectOptions);
    public string? GetCustomPropertyValue(int deviceId, string propertyName) => _host.GetCustomPropertyValue(deviceId, propertyName);
    public Task SetCustomPropertyValueAsync(int deviceId, string propertyName, string? value)
    {
        // Recorded before forwarding, so the write appears even if the stored update then fails.
        lock (Writes) Writes.Add((deviceId, propertyName, value));
        return _host.SetCustomPropertyValueAsync(deviceId, propertyName, value);
    }

    public void RegisterSetting(string name, string displayName, CustomPropertyDataType dataType,
        string defaultValue = "", string[]? selectOptions = null)
        => _host.RegisterSetting(name, displayName, dataType, defaultValue, selectOptions);
    public string? GetSetting(string name, string defaultValue = "") => _host.GetSetting(name, defaultValue);
    public Task SetSettingAsync(string name, string value) => _host.SetSettingAsync(name, value);

    public bool IsAddOnLicensed(string addOnId) => _host.IsAddOnLicensed(addOnId);
    public IReadOnlyList<string> GetCredentialNames() => _host.GetCredentialNames();
    public (string username, string password)? TryGetCredential(string credentialName) => _host.TryGetCredential(credentialName);
    public void Log(string message) => _host.Log(message);
    public string StorageRoot => _host.StorageRoot;
    public string PsToolsPath => _host.PsToolsPath;
}
