using drarenix.PCList.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace drarenix.PCList.UI;

/// <summary>
/// Adds or edits a custom property definition; saving goes through the view model's TrySave, which
/// leaves the definition in its Result.
/// </summary>
public sealed partial class EditCustomPropertyDialog : ContentDialog
{
    public EditCustomPropertyDialogViewModel ViewModel { get; }

    public EditCustomPropertyDialog(EditCustomPropertyDialogViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        Title = viewModel.DialogTitle;
    }

    /// <summary>Shows the editor over the main window; true when it was saved.</summary>
    public static async Task<bool> EditAsync(EditCustomPropertyDialogViewModel viewModel)
    {
        var dialog = new EditCustomPropertyDialog(viewModel) { XamlRoot = App.Current.MainWindow?.Content?.XamlRoot };
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Blank names keep the dialog open with a hint.
        args.Cancel = !ViewModel.TrySave();
        txtError.Visibility = args.Cancel ? Visibility.Visible : Visibility.Collapsed;
    }

    private void AddOption_Click(object sender, RoutedEventArgs e)
    {
        var option = txtNewOption.Text.Trim();
        if (option.Length > 0 && !ViewModel.SelectOptions.Contains(option))
            ViewModel.SelectOptions.Add(option);
        txtNewOption.Text = "";
    }

    private void RemoveOption_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string option })
            ViewModel.SelectOptions.Remove(option);
    }
}
