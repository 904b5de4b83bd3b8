namespace PCList.PluginContract;

/// <summary>
/// What the host offers a plug-in: status bar, dialogs, custom properties, settings, credentials and log.
/// </summary>
public interface IPluginHost
{
    Task ShowStatusAsync(string message, int current = 0, int total = 0);
    Task HideStatusAsync();

    /// <summary>
    /// Shows a hint next to the status bar; null clears it.
    /// </summary>
    Task ShowBackgroundHintAsync(string? message);

    Task<bool> ConfirmAsync(string title, string message);
    Task ShowErrorAsync(string title, string message);
    Task ShowInfoAsync(string title, string message);

    void RegisterCustomProperty(string name, string displayName,
        CustomPropertyDataType dataType = CustomPropertyDataType.Text, string[]? selectOptions = null);
    string? GetCustomPropertyValue(int deviceId, string propertyName);
    Task SetCustomPropertyValueAsync(int deviceId, string propertyName, string? value);

    void RegisterSetting(string name, string displayName, CustomPropertyDataType dataType,
        string defaultValue = "", string[]? selectOptions = null);
    string? GetSetting(string name, string defaultValue = "");
    Task SetSettingAsync(string name, string value);

    bool IsAddOnLicensed(string addOnId);
    IReadOnlyList<string> GetCredentialNames();
    (string username, string password)? TryGetCredential(string credentialName);

    void Log(string message);
    string StorageRoot { get; }
    string PsToolsPath { get; }
}
