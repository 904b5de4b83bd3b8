using System.Text.Json;
using Windows.Security.Credentials;

namespace drarenix.Tools.Storage
{
    /// <summary>
    /// Windows-only <see cref="IStorageCredentialStore"/> backed by
    /// <see cref="PasswordVault"/>. Each owner is a separate vault entry
    /// (user name = ownerId) under the `norraRia.Storage.{appScope}`
    /// resource so different norraRia apps on the same machine don't collide.
    /// </summary>
    public sealed class StorageCredentialStore : IStorageCredentialStore
    {
        /// <summary>
        /// Uses the same scope rule as the sync store but a separate "Storage" prefix, so owner ids
        /// never mix with sync group keys.
        /// </summary>
        private static string Resource => "norraRia.Storage." + GetAppScope();

        public Task StoreOwnerStateAsync(string ownerId, StorageOwnerState state)
        {
            var vault = new PasswordVault();
            // Removing first lets Add act as an overwrite, since the vault holds one entry per
            // resource and owner id.
            RemoveExisting(vault, ownerId);
            var json = JsonSerializer.Serialize(state);
            vault.Add(new PasswordCredential(Resource, ownerId, json));
            return Task.CompletedTask;
        }

        public Task<StorageOwnerState?> LoadOwnerStateAsync(string ownerId)
        {
            var vault = new PasswordVault();
            try
            {
                var cred = vault.Retrieve(Resource, ownerId);
                // The password has to be fetched explicitly before Password holds the stored JSON.
                cred.RetrievePassword();
                return Task.FromResult<StorageOwnerState?>(
                    JsonSerializer.Deserialize<StorageOwnerState>(cred.Password));
            }
            catch (Exception) { return Task.FromResult<StorageOwnerState?>(null); }
        }

        public Task DeleteOwnerStateAsync(string ownerId)
        {
            var vault = new PasswordVault();
            RemoveExisting(vault, ownerId);
            return Task.CompletedTask;
        }

        private static void RemoveExisting(PasswordVault vault, string ownerId)
        {
            try { var existing = vault.Retrieve(Resource, ownerId); vault.Remove(existing); }
            catch (Exception) { /* fine */ }
        }

        /// <summary>
        /// AppId, when above zero, wins over the name, so setting an AppId later moves all owner
        /// state to a new scope.
        /// </summary>
        private static string GetAppScope()
        {
            // Prefer the numeric AppId when configured — survives developer tag
            // renames. Fall back to the slug-form EventAppName when the host
            // hasn't set an AppId.
            if (AppControlCenterConfiguration.AppId > 0)
                return $"app-{AppControlCenterConfiguration.AppId}";

            var name = AppControlCenterConfiguration.EventAppName;
            if (string.IsNullOrWhiteSpace(name))
                name = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "default";
            foreach (var ch in Path.GetInvalidFileNameChars()) name = name.Replace(ch, '_');
            return name.Trim().Replace(' ', '_').ToLowerInvariant();
        }
    }
}
