using Microsoft.UI.Xaml;
using PCList.Plugin.PSTools.ViewModels;
using Windows.Graphics;

namespace PCList.Plugin.PSTools;

/// <summary>
/// Separate window with the newest events of one log of one device, filtered by text and type.
/// </summary>
internal sealed partial class EventLogWindow : Window
{
    internal EventLogViewModel ViewModel { get; }

    public EventLogWindow(EventLogViewModel viewModel)
    {
        // Set before InitializeComponent, so the x:Bind bindings start from this view model.
        ViewModel = viewModel;
        InitializeComponent();

        this.Title = viewModel.DialogTitle;
        this.AppWindow.Resize(new SizeInt32(960, 720));
    }
}
