/*
 * Keeps one license state per Windows user as a file under roaming AppData, serialized to JSON and
 * encrypted with DPAPI for the current user. LoadAsync returns null when the file is missing or
 * cannot be read, decrypted or parsed, and logs the failure. SaveAsync overwrites the file, and
 * ClearAsync deletes it.
 */
using System.Text.Json;

namespace drarenix.Tools.Licensing
{
    public sealed class LicenseStore : ILicenseStore
    {
        /// <summary>
        /// Every access creates the folder, so loading or clearing also creates it even when
        /// nothing was ever saved.
        /// </summary>
        private static string FilePath
        {
            get
            {
                var root = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "DrareNix",
                    GetAppFolderName());
                Directory.CreateDirectory(root);
                return Path.Combine(root, "license.dat");
            }
        }

        public async Task<LicenseState?> LoadAsync()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    var protectedBytes = await File.ReadAllBytesAsync(FilePath);
                    // CurrentUser scope means only the same Windows user can decrypt the file;
                    // other users or damaged bytes throw here, and the catch turns that into null.
                    var unprotected = System.Security.Cryptography.ProtectedData.Unprotect(
                        protectedBytes, null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                    var json = System.Text.Encoding.UTF8.GetString(unprotected);
                    return JsonSerializer.Deserialize<LicenseState>(json);
                }
            }
            catch (Exception ex)
            {
                drarenix.Tools.Logger.Log(
                    "[License] Failed to load AppData license store: " + ex.Message,
                    drarenix.Tools.LogLevel.Warning);
            }

            return null;
        }

        /// <summary>
        /// No catch here, so serialization, encryption or write errors reach the caller.
        /// </summary>
        public async Task SaveAsync(LicenseState state)
        {
            var json = JsonSerializer.Serialize(state);
            var protectedBytes = System.Security.Cryptography.ProtectedData.Protect(
                System.Text.Encoding.UTF8.GetBytes(json),
                null,
                System.Security.Cryptography.DataProtectionScope.CurrentUser);
            await File.WriteAllBytesAsync(FilePath, protectedBytes);
        }

        public Task ClearAsync()
        {
            try
            {
                if (File.Exists(FilePath))
                    File.Delete(FilePath);
            }
            catch (Exception ex)
            {
                drarenix.Tools.Logger.Log(
                    "[License] Failed to clear AppData license store: " + ex.Message,
                    drarenix.Tools.LogLevel.Warning);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Example: EventAppName " My App " becomes "My_App" after trimming and replacing spaces.
        /// Unlike a lowercased scope, the case is kept. A blank name with no entry assembly gives
        /// "default".
        /// </summary>
        private static string GetAppFolderName()
        {
            var s = drarenix.Tools.AppControlCenterConfiguration.EventAppName;
            if (string.IsNullOrWhiteSpace(s))
                s = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "default";
            foreach (var ch in Path.GetInvalidFileNameChars())
                s = s.Replace(ch, '_');
            return s.Trim().Replace(' ', '_');
        }
    }
}
