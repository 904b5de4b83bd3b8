using drarenix.PCList;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using drarenix.PCList.ViewModels;
using PCList.Tests.Core;
using Xunit;
using static drarenix.PCList.Classes.CredentialListManager;

namespace PCList.Tests.CredentialsAndDevices;

/// <summary>
/// The credentials page as it runs: its list and search (CredentialViewModel), the edit dialog's
/// view model, and CredentialListManager storing what the dialog saved.
/// </summary>
public sealed class CredentialPageTests : CoreDatabase
{
    private static EditCredentialViewModel Saved(EditCredentialViewModel dialog)
    {
        Assert.True(dialog.TrySave());
        return dialog;
    }

    [Fact]
    public void Credentials_are_added_edited_searched_and_deleted_through_the_page()
    {
        // DPAPI (the default mode) exists on Windows only; elsewhere the plain mode stores the password as entered.
        bool dpapi = OperatingSystem.IsWindows();
        SQLBasedSettings.Current.CredentialStorageMode = dpapi ? CredentialStorageMode.DpapiUser : CredentialStorageMode.PlainText;
        var page = new CredentialViewModel();
        AddCredential(Saved(new EditCredentialViewModel { Name = " web ", Username = "admin", Password = "pw1", Domain = "LAB", CredentialType = "Other" }).Result!);
        AddCredential(Saved(new EditCredentialViewModel { Name = "db", Username = "sa" }).Result!);
        Assert.Equal(["db", "web"], page.FilteredCredentials.Select(c => c.Name));
        Assert.Equal(dpapi, DBConn.CreateNew().Credentials.Single(c => c.Name == "web").Password != "pw1");

        page.SearchText = "a";
        var web = page.FilteredCredentials[1];
        var edit = new EditCredentialViewModel(web) { Name = "archive", Password = "pw2" };
        Assert.Equal(("admin", "LAB", "Other"), (edit.Username, edit.Domain, edit.CredentialType));
        UpdateCredential(Saved(edit).Result!);
        // An edited credential is sorted and searched again, as an added one is.
        Assert.Equal(["archive", "db"], page.FilteredCredentials.Select(c => c.Name));
        UpdateCredential(Saved(new EditCredentialViewModel(page.FilteredCredentials[1]) { Username = "root" }).Result!);
        Assert.Same(web, Assert.Single(page.FilteredCredentials));

        LoadFromDB();
        var stored = Assert.Single(page.FilteredCredentials);
        Assert.Equal(("archive", "pw2", CredentialTypes.Other), (stored.Name, stored.Password, stored.CredentialType));

        RemoveCredential(stored);
        Assert.Empty(page.FilteredCredentials);
        page.SearchText = "";
        Assert.Equal("db", Assert.Single(page.FilteredCredentials).Name);
        Assert.Equal(1, DBConn.CreateNew().Credentials.Count());

        // Once the page is left its list no longer follows the credentials.
        page.Cleanup();
        RemoveCredential(Credentials[0]);
        Assert.Single(page.FilteredCredentials);
    }

    [Fact]
    public void A_credential_without_a_name_is_not_saved()
    {
        var dialog = new EditCredentialViewModel { Name = "  ", Username = "admin" };
        Assert.False(dialog.TrySave());
        Assert.Equal(("Name is required.", null), (dialog.ValidationError, dialog.Result));

        dialog.Name = "router";
        Assert.True(dialog.TrySave());
        Assert.Null(dialog.ValidationError);
    }
}
