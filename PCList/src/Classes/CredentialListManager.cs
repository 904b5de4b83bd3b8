using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text;
using Microsoft.EntityFrameworkCore;
using drarenix.PCList.Database;
using drarenix.Tools;

namespace drarenix.PCList.Classes;

/// <summary>
/// Keeps the in-memory credential list in step with the Credentials table. In memory a password
/// is plain; in the table it is kept as SQLBasedSettings.CredentialStorageMode says when the row
/// is written (DPAPI-encrypted for the current user, or as entered). Rows of either form are read.
/// </summary>
public static class CredentialListManager
{
    private const string DpapiPrefix = "dpapi:";

    public static ObservableCollection<NetworkDeviceCredentials> Credentials { get; } = [];

    public static void LoadFromDB()
    {
        if (!DBConn.Initialized)
        {
            Logger.Log("CredentialListManager.LoadFromDB skipped: database not initialized", LogLevel.Warning);
            return;
        }
        Credentials.Clear();
        using var conn = DBConn.CreateNew();
        foreach (var credential in conn.Credentials.AsNoTracking().OrderBy(c => c.Name))
        {
            credential.Password = Unprotect(credential.Password);
            Credentials.Add(credential);
        }
    }

    public static void AddCredential(NetworkDeviceCredentials credential)
    {
        using var conn = DBConn.CreateNew();
        var row = ToStoredRow(credential);
        conn.Credentials.Add(row);
        conn.SaveChanges();
        credential.DBID = row.DBID;
        Credentials.Add(credential);
    }

    /// <summary>
    /// Saves an edited credential of the list and stamps its LastChange; the list reports it as
    /// replaced, so views filter and sort it again.
    /// </summary>
    public static void UpdateCredential(NetworkDeviceCredentials credential)
    {
        credential.LastChange = DateTime.UtcNow;
        using var conn = DBConn.CreateNew();
        conn.Credentials.Update(ToStoredRow(credential));
        conn.SaveChanges();
        Credentials[Credentials.IndexOf(credential)] = credential;
    }

    public static void RemoveCredential(NetworkDeviceCredentials credential)
    {
        using var conn = DBConn.CreateNew();
        conn.Credentials.Remove(ToStoredRow(credential));
        conn.SaveChanges();
        Credentials.Remove(credential);
    }

    /// <summary>
    /// The row as written: a copy whose password is kept as the storage mode says.
    /// </summary>
    private static NetworkDeviceCredentials ToStoredRow(NetworkDeviceCredentials c) => new()
    {
        DBID = c.DBID,
        Name = c.Name,
        Description = c.Description,
        CredentialType = c.CredentialType,
        Username = c.Username,
        Password = Protect(c.Password),
        Domain = c.Domain,
        Created = c.Created,
        LastChange = c.LastChange,
        LastUse = c.LastUse
    };

    private static string Protect(string password)
    {
        if (password.Length == 0 || SQLBasedSettings.Current.CredentialStorageMode != CredentialStorageMode.DpapiUser)
            return password;
        byte[] cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
        return DpapiPrefix + Convert.ToBase64String(cipher);
    }

    private static string Unprotect(string stored)
    {
        if (!stored.StartsWith(DpapiPrefix, StringComparison.Ordinal)) return stored;
        try
        {
            byte[] cipher = Convert.FromBase64String(stored[DpapiPrefix.Length..]);
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(cipher, null, DataProtectionScope.CurrentUser));
        }
        catch (Exception ex)
        {
            // Another Windows user's or machine's row cannot be read; its password is left empty.
            Logger.Logexception("Cannot decrypt a credential password", ex);
            return string.Empty;
        }
    }
}
