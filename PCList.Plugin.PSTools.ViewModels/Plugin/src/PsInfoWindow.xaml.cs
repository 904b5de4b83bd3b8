using Microsoft.UI.Xaml;
using PCList.Plugin.PSTools.ViewModels;
using Windows.Graphics;

namespace PCList.Plugin.PSTools;

/// <summary>
/// Separate window with psinfo's system information of one device.
/// </summary>
internal sealed partial class PsInfoWindow : Window
{
    internal PsInfoViewModel ViewModel { get; }

    public PsInfoWindow(PsInfoViewModel viewModel)
    {
        // Set before InitializeComponent, so the x:Bind bindings start from this view model.
        ViewModel = viewModel;
        InitializeComponent();

        this.Title = viewModel.DialogTitle;
        this.AppWindow.Resize(new SizeInt32(560, 640));
    }
}
