using System.Reflection;
using Windows.Security.Credentials;

namespace drarenix.Tools
{
    /// <summary>
    /// WinUI implementation of <see cref="IInstallTokenStore"/> backed by the
    /// Windows Credential Locker (PasswordVault) scoped to the current Windows user.
    /// One credential per app so tokens for different apps don't collide.
    /// </summary>
    public sealed class InstallTokenStore : IInstallTokenStore
    {
        private const string UserName = "install";

        /// <summary>
        /// Computed on every access, so the key follows the AppId once it is resolved; a token
        /// saved under the fallback name is not found after that.
        /// </summary>
        private static string Resource => "pmTools.InstallToken." + GetAppScope();

        public Task<string?> LoadAsync()
        {
            var vault = new PasswordVault();
            try
            {
                // Retrieve throws when no credential exists, which the catch below turns into
                // null.
                var credential = vault.Retrieve(Resource, UserName);
                // The password is only filled in after RetrievePassword; without this call
                // Password comes back empty.
                credential.RetrievePassword();
                // An empty stored password counts as no token.
                return Task.FromResult<string?>(string.IsNullOrEmpty(credential.Password) ? null : credential.Password);
            }
            catch (Exception)
            {
                return Task.FromResult<string?>(null);
            }
        }

        public Task SaveAsync(string token)
        {
            var vault = new PasswordVault();
            // Adding a credential whose resource and user name already exist does not overwrite
            // it, so the old entry is removed first.
            RemoveExisting(vault);
            vault.Add(new PasswordCredential(Resource, UserName, token));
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
            // Retrieve throws when there is nothing to remove; that case is ignored so that Save
            // and Clear work on an empty vault.
            try { vault.Remove(vault.Retrieve(Resource, UserName)); }
            catch (Exception) { }
        }

        private static string GetAppScope()
        {
            if (AppControlCenterConfiguration.AppId > 0)
                return "app-" + AppControlCenterConfiguration.AppId;
            // Fallback when the App ID hasn't been resolved yet — use the app name or
            // assembly name so different apps on the same machine don't share a token.
            var name = AppControlCenterConfiguration.EventAppName;
            if (string.IsNullOrWhiteSpace(name))
                name = Assembly.GetEntryAssembly()?.GetName().Name ?? "default";
            // Characters that are invalid in file names become '_', then spaces too, and the
            // result is lowercased, so "My App" gives "my_app".
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name.Trim().Replace(' ', '_').ToLowerInvariant();
        }
    }
}
