/*
 * Stores one token string per Windows user in install.tok under the roaming application data
 * folder, encrypted with DPAPI in CurrentUser scope. Loading yields null when the file is missing
 * or cannot be read or decrypted, while saving and clearing swallow every exception. All three
 * methods do their work synchronously and return already-completed tasks.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Security.Cryptography;
using drarenix.Tools;


namespace drarenix.PCList;

public sealed class InstallTokenStore : IInstallTokenStore
{
    /// <summary>
    /// Every access creates the folder if it is missing, so even Load and Clear can create it.
    /// </summary>
    private static string FilePath
    {
        get
        {
            var dir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "DrareNix",
                "PCList");
            System.IO.Directory.CreateDirectory(dir);
            return System.IO.Path.Combine(dir, "install.tok");
        }
    }

    public Task<string?> LoadAsync()
    {
        try
        {
            if (!File.Exists(FilePath))
                return Task.FromResult<string?>(null);

            var cipher = File.ReadAllBytes(FilePath);
            // Data protected under another Windows account fails to decrypt here and ends in the
            // catch, which returns null.
            var plain = ProtectedData.Unprotect(cipher, null, DataProtectionScope.CurrentUser);
            return Task.FromResult<string?>(Encoding.UTF8.GetString(plain));
        }
        catch
        {
            // corrupted or deleted – treat as first run
            return Task.FromResult<string?>(null);
        }
    }

    public Task SaveAsync(string token)
    {
        try
        {
            var plain = Encoding.UTF8.GetBytes(token);
            var cipher = ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser);
            // Replaces any existing token file completely.
            File.WriteAllBytes(FilePath, cipher);
        }
        catch
        {
            // swallow – non-fatal
        }

        return Task.CompletedTask;
    }

    public Task ClearAsync()
    {
        try
        {
            if (File.Exists(FilePath))
                File.Delete(FilePath);
        }
        catch
        {
        }

        return Task.CompletedTask;
    }
}
