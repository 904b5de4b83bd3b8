using System;
using System.Collections.Generic;
using drarenix.PCList.Classes;
using drarenix.PCList.ViewModels;
using drarenix.Tools;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace drarenix.PCList.UI;

/// <summary>
/// "Connect to" dialog for the devices selected in the list. Connect validates the choices and
/// then opens a session to each device; the dialog closes when all have been started.
/// </summary>
public sealed partial class ConnectToPanel : ContentDialog
{
    public ConnectToPanelViewModel ViewModel { get; }

    public ConnectToPanel(IReadOnlyList<NetworkDevice> devices)
    {
        ViewModel = new ConnectToPanelViewModel(devices);
        InitializeComponent();
    }

    /// <summary>NumberBox values are doubles; the view model keeps ints.</summary>
    public double ToDouble(int value) => value;

    private void ConnectionTypeRadios_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Replacing the items (all types shown) clears the control's selection; the view model
        // keeps the chosen type, so the control is set back to it.
        if (ConnectionTypeRadios.SelectedIndex < 0)
            ConnectionTypeRadios.SelectedIndex = ViewModel.SelectedConnectionIndex;
        else
            ViewModel.SelectedConnectionIndex = ConnectionTypeRadios.SelectedIndex;
    }

    private void OverrideButton_Click(object sender, RoutedEventArgs e) => ViewModel.IsOverrideActive = true;

    private void NumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        // A cleared box reports NaN; the view model keeps its value.
        if (double.IsNaN(args.NewValue)) return;
        int value = (int)args.NewValue;
        if (sender == PortBox) ViewModel.CustomPort = value;
        else if (sender == ResolutionWidthBox) ViewModel.CustomResolutionWidth = value;
        else ViewModel.CustomResolutionHeight = value;
    }

    private async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // An invalid choice keeps the dialog open with the view model's message.
        if (!ViewModel.TryValidateForConnect())
        {
            args.Cancel = true;
            return;
        }

        var deferral = args.GetDeferral();
        try
        {
            await ViewModel.ConnectAsync();
        }
        catch (Exception ex)
        {
            // A program or protocol handler that cannot be started keeps the dialog open with the
            // reason.
            Logger.Logexception("Connect failed", ex);
            ViewModel.ValidationMessage = ex.Message;
            args.Cancel = true;
        }
        finally
        {
            deferral.Complete();
        }
    }
}
