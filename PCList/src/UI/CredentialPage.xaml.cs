/*
 * The credential page's list events and buttons open an edit dialog or a delete confirmation, and
 * only confirmed results reach CredentialListManager to add, update or remove a credential. The
 * Edit button and a double-tap share one edit path, so both behave the same.
 */
using drarenix.PCList.Classes;
using drarenix.PCList.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;

namespace drarenix.PCList.UI;

/// <summary>
/// The credential list: search, add, edit and delete through CredentialListManager.
/// </summary>
public sealed partial class CredentialPage : Page
{
	public CredentialViewModel ViewModel { get; } = new();

	private NetworkDeviceCredentials? Selected => lvCredentials.SelectedItem as NetworkDeviceCredentials;

	public CredentialPage()
	{
		this.InitializeComponent();
	}

	/// <summary>
	/// Every navigation creates a new page, so the view model is released when its page is left.
	/// </summary>
	protected override void OnNavigatedFrom(NavigationEventArgs e)
	{
		base.OnNavigatedFrom(e);
		ViewModel.Cleanup();
	}

	public static string TypeText(CredentialTypes type) => type.ToString();

	/// <summary>
	/// One chained assignment keeps Edit and Delete enabled together, exactly while a row is
	/// selected.
	/// </summary>
	private void lvCredentials_SelectionChanged(object sender, SelectionChangedEventArgs e)
		=> btnEdit.IsEnabled = btnDelete.IsEnabled = Selected is not null;

	private async void BtnAdd_Click(object sender, RoutedEventArgs e)
	{
		var dialog = new EditCredentialDialog(new EditCredentialViewModel()) { XamlRoot = XamlRoot };
		// A credential is added only when Save was pressed and the dialog produced a Result;
		// Cancel or a null Result changes nothing.
		if (await dialog.ShowAsync() == ContentDialogResult.Primary && dialog.ViewModel.Result is not null)
			CredentialListManager.AddCredential(dialog.ViewModel.Result);
	}

	private async void BtnEdit_Click(object sender, RoutedEventArgs e) => await EditSelectedAsync();

	private async void lvCredentials_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e) => await EditSelectedAsync();

	private async Task EditSelectedAsync()
	{
		// With no selected row, neither the Edit button nor a double-tap opens a dialog.
		if (Selected is not { } credential) return;
		// Save writes the edits into the listed credential itself; the table row follows.
		var dialog = new EditCredentialDialog(new EditCredentialViewModel(credential)) { XamlRoot = XamlRoot };
		if (await dialog.ShowAsync() == ContentDialogResult.Primary)
			CredentialListManager.UpdateCredential(credential);
	}

	private async void BtnDelete_Click(object sender, RoutedEventArgs e)
	{
		if (Selected is not { } credential) return;
		// Close is the default button, so pressing Enter cancels instead of deleting.
		var confirm = new ContentDialog
		{
			Title = "Delete Credential",
			Content = "Delete credential '" + credential.Name + "'?",
			PrimaryButtonText = "Delete",
			CloseButtonText = "Cancel",
			DefaultButton = ContentDialogButton.Close,
			XamlRoot = XamlRoot
		};
		if (await confirm.ShowAsync() == ContentDialogResult.Primary)
			CredentialListManager.RemoveCredential(credential);
	}
}
