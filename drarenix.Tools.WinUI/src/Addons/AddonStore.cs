using System.Text.Json;
using Windows.Security.Credentials;

namespace drarenix.Tools.Addons
{
    /// <summary>
    /// Windows-only <see cref="IAddonStore"/> backed by Windows Credential Locker
    /// (<see cref="PasswordVault"/>).
    ///
    /// Scope: <c>norraRia.Addons.{appScope}</c> — keyed by the target
    /// app so one norraRia app can't collide with another.
    /// </summary>
    public sealed class AddonStore : IAddonStore
    {
        /// <summary>
        /// One fixed user name means each app scope holds a single add-on account state.
        /// </summary>
        private const string UserName = "wallet";

        private static string Resource => "norraRia.Addons." + GetAppScope();

        public Task<AddonAccountState?> LoadAsync()
        {
            var vault = new PasswordVault();
            try
            {
                // Retrieve throws when nothing is stored; that and unreadable JSON both end as
                // null below.
                var cred = vault.Retrieve(Resource, UserName);
                cred.RetrievePassword();
                return Task.FromResult<AddonAccountState?>(
                    JsonSerializer.Deserialize<AddonAccountState>(cred.Password));
            }
            catch (Exception)
            {
                return Task.FromResult<AddonAccountState?>(null);
            }
        }

        public Task SaveAsync(AddonAccountState state)
        {
            var vault = new PasswordVault();
            // The existing entry is dropped first so Add replaces it instead of duplicating the
            // single slot.
            RemoveExisting(vault);
            var json = JsonSerializer.Serialize(state);
            vault.Add(new PasswordCredential(Resource, UserName, json));
            return Task.CompletedTask;
        }

        public Task ClearAsync()
        {
            var vault = new PasswordVault();
            RemoveExisting(vault);
            return Task.CompletedTask;
        }

        private static void RemoveExisting(PasswordVault vault)
        {
            try { var existing = vault.Retrieve(Resource, UserName); vault.Remove(existing); }
            catch (Exception) { /* nothing stored yet */ }
        }

        /// <summary>
        /// AppId, when above zero, replaces the name-based scope, so setting one later hides state
        /// saved under the old name.
        /// </summary>
        private static string GetAppScope()
        {
            // Prefer the numeric AppId when configured — survives developer tag
            // renames. Fall back to the slug-form EventAppName when the host
            // hasn't set an AppId.
            if (AppControlCenterConfiguration.AppId > 0)
                return $"app-{AppControlCenterConfiguration.AppId}";

            var s = AppControlCenterConfiguration.EventAppName;
            if (string.IsNullOrWhiteSpace(s))
                s = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "default";
            foreach (var ch in Path.GetInvalidFileNameChars())
                s = s.Replace(ch, '_');
            return s.Trim().Replace(' ', '_').ToLowerInvariant();
        }
    }
}
