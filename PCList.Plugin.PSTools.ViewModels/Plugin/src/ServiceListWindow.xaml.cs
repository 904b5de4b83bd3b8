using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using PCList.Plugin.PSTools.ViewModels;
using Windows.Graphics;

namespace PCList.Plugin.PSTools;

/// <summary>
/// Separate window with the services of one device; start, stop and restart are confirmed in a dialog
/// over this window.
/// </summary>
internal sealed partial class ServiceListWindow : Window
{
    internal ServiceListViewModel ViewModel { get; }

    public ServiceListWindow(ServiceListViewModel viewModel)
    {
        // Set before InitializeComponent, so the x:Bind bindings start from this view model.
        ViewModel = viewModel;
        ViewModel.ConfirmActionAsync = ConfirmActionAsync;
        InitializeComponent();

        this.Title = viewModel.DialogTitle;
        this.AppWindow.Resize(new SizeInt32(800, 720));
    }

    /// <summary>
    /// Cancel is the default button, so pressing Enter does not run the action by accident.
    /// </summary>
    private async Task<bool> ConfirmActionAsync(ServiceEntry service, string action)
    {
        var dialog = new ContentDialog
        {
            Title = $"{action} service",
            Content = $"{action} '{service.DisplayName}' ({service.ServiceName})?",
            PrimaryButtonText = action,
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = Content.XamlRoot
        };
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }
}
