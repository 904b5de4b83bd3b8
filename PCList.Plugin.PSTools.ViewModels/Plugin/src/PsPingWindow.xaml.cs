using Microsoft.UI.Xaml;
using PCList.Plugin.PSTools.ViewModels;
using Windows.Graphics;

namespace PCList.Plugin.PSTools;

/// <summary>
/// Separate window that pings one device with psping: ICMP, or TCP connects to the port entered.
/// </summary>
internal sealed partial class PsPingWindow : Window
{
    internal PsPingViewModel ViewModel { get; }

    public PsPingWindow(PsPingViewModel viewModel)
    {
        // Set before InitializeComponent, so the x:Bind bindings start from this view model.
        ViewModel = viewModel;
        InitializeComponent();

        this.Title = viewModel.DialogTitle;
        this.AppWindow.Resize(new SizeInt32(560, 640));
    }
}
