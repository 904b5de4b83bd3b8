using drarenix.PCList.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace drarenix.PCList.UI;

/// <summary>
/// Adds or edits one credential; on Save, ViewModel.Result holds it.
/// </summary>
public sealed partial class EditCredentialDialog : ContentDialog
{
	public EditCredentialViewModel ViewModel { get; }

	public EditCredentialDialog(EditCredentialViewModel viewModel)
	{
		ViewModel = viewModel;
		this.InitializeComponent();
		this.Title = viewModel.DialogTitle;
		// Filled here, before the bindings start, so the current type is selected.
		cmbType.ItemsSource = viewModel.CredentialTypeItems;
		cmbType.SelectedIndex = Array.IndexOf(viewModel.CredentialTypeItems, viewModel.CredentialType);
	}

	private void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (cmbType.SelectedIndex >= 0)
			ViewModel.CredentialType = ViewModel.CredentialTypeItems[cmbType.SelectedIndex];
	}

	/// <summary>
	/// Keeps the dialog open while the input does not validate.
	/// </summary>
	private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
	{
		args.Cancel = !ViewModel.TrySave();
		ValidationInfoBar.IsOpen = args.Cancel;
	}
}
