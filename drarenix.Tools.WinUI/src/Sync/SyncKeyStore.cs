using System.Text.Json;
using Windows.Security.Credentials;

namespace drarenix.Tools.Sync
{
    /// <summary>
    /// Windows-only <see cref="ISyncKeyStore"/> backed by Windows Credential Locker
    /// (<see cref="PasswordVault"/>).
    ///
    /// Scope: <c>norraRia.Sync.{appScope}</c>, which prevents one norraRia app
    /// shipping on Windows from colliding with another's vault entries.
    /// </summary>
    public sealed class SyncKeyStore : ISyncKeyStore
    {
        /// <summary>
        /// The resource name is recomputed on every access, so a change to AppId or EventAppName at
        /// runtime moves later reads and writes to a different vault scope.
        /// </summary>
        private static string Resource => "norraRia.Sync." + GetAppScope();

        public Task StoreGroupSecretAsync(string logicalGroupKey, SyncGroupSecret secret)
        {
            var vault = new PasswordVault();
            // PasswordVault.Add keeps one entry per resource and user name, so any old entry is
            // removed first to make a store act as an overwrite.
            RemoveExisting(vault, logicalGroupKey);
            var json = JsonSerializer.Serialize(secret);
            vault.Add(new PasswordCredential(Resource, logicalGroupKey, json));
            return Task.CompletedTask;
        }

        public Task<SyncGroupSecret?> LoadGroupSecretAsync(string logicalGroupKey)
        {
            var vault = new PasswordVault();
            try
            {
                // Retrieve returns the credential without its password; RetrievePassword must run
                // before Password is read.
                var cred = vault.Retrieve(Resource, logicalGroupKey);
                cred.RetrievePassword();
                return Task.FromResult<SyncGroupSecret?>(
                    JsonSerializer.Deserialize<SyncGroupSecret>(cred.Password));
            }
            catch (Exception)
            {
                // A missing entry, unreadable JSON or any vault failure all come back as null, so
                // callers cannot tell "never stored" from "broken".
                return Task.FromResult<SyncGroupSecret?>(null);
            }
        }

        public Task DeleteGroupSecretAsync(string logicalGroupKey)
        {
            var vault = new PasswordVault();
            RemoveExisting(vault, logicalGroupKey);
            return Task.CompletedTask;
        }

        public Task<IReadOnlyList<string>> ListKnownGroupIdsAsync()
        {
            // PasswordVault.FindAllByResource throws when the resource doesn't exist,
            // so wrap it and return an empty list on the first-run path.
            var vault = new PasswordVault();
            try
            {
                var creds = vault.FindAllByResource(Resource);
                // User names are the logical group keys passed to StoreGroupSecretAsync, so this
                // lists keys as they were stored.
                return Task.FromResult<IReadOnlyList<string>>(
                    creds.Select(c => c.UserName).ToList());
            }
            catch (Exception)
            {
                return Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());
            }
        }

        private static void RemoveExisting(PasswordVault vault, string logicalGroupKey)
        {
            try
            {
                var existing = vault.Retrieve(Resource, logicalGroupKey);
                vault.Remove(existing);
            }
            catch (Exception)
            {
                // Nothing stored under this user name — fine.
            }
        }

        /// <summary>
        /// Example: AppId 42 gives "app-42"; with no AppId, EventAppName "My App" gives "my_app".
        /// Lowercasing means names differing only by case share a scope.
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
            foreach (var ch in Path.GetInvalidFileNameChars())
                name = name.Replace(ch, '_');
            return name.Trim().Replace(' ', '_').ToLowerInvariant();
        }
    }
}
