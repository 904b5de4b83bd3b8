using Microsoft.UI.Xaml;
using Windows.Graphics;

namespace PCList.Plugin.CherryST1506;

/// <summary>
/// Separate window that edits the network settings of the terminal's ethernet interface; Save hands the
/// settings to the callback, which sends them in a fresh session.
/// </summary>
internal sealed partial class CherryNetworkConfigWindow : Window
{
    internal CherryNetworkConfigViewModel ViewModel { get; }

    public CherryNetworkConfigWindow(string deviceName, GetNetworkConfigurationResponse config,
        Func<SetNetworkConfigurationRequest, Task> save)
    {
        // Set before InitializeComponent, so the x:Bind bindings start from the terminal's values.
        ViewModel = new CherryNetworkConfigViewModel("ethernet", config, save);
        InitializeComponent();

        this.Title = $"Cherry ST-1506 – {deviceName} – Network Settings";
        this.AppWindow.Resize(new SizeInt32(480, 640));
    }
}
