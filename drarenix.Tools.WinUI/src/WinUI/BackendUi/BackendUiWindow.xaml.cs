/*
 * Hosts a backend diagnostics window whose panels each show one part of a single
 * BackendUiViewModel. The constructor binds each panel to its matching sub-view-model, and every
 * click handler forwards straight to a method on that sub-view-model. The rating-prompt handler
 * asks StoreReviewService whether to show a prompt, shows a dialog, turns the button pressed into
 * a StoreReviewPromptChoice, passes it back to the service, and reports the outcome through the
 * Sonstiges status.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using drarenix.Tools.BackendUi;
using drarenix.Tools.StoreReview;
using drarenix.Tools.WinUI.Licensing;

namespace drarenix.Tools.WinUI.BackendUi;

public sealed partial class BackendUiWindow : Window
{
    /// <summary>
    /// Created together with the window, so each window has its own view model; the panels below
    /// all share its sub-view-models.
    /// </summary>
    public BackendUiViewModel ViewModel { get; } = new();

    public BackendUiWindow()
    {
        // Must run first, because it creates the named panels used on the following lines; before
        // it they are null.
        this.InitializeComponent();
        MonitoringPanel.DataContext = ViewModel.Monitoring;
        LoggingPanel.DataContext = ViewModel.Logging;
        // The license panel is built in code and gets its view model through a property rather
        // than DataContext, then is placed into the host.
        LicensePanelHost.Content = new LicenseStatusPanel { ViewModel = ViewModel.License };
        AccPanel.DataContext = ViewModel.AccConnection;
        SyncGroupsPanel.DataContext = ViewModel.SyncGroups;
        StoragePanel.DataContext = ViewModel.Storage;
        SonstigesPanel.DataContext = ViewModel.Sonstiges;
        // Hands the window itself to the Sonstiges view model as its Owner.
        ViewModel.Sonstiges.Owner = this;
    }

    /// <summary>
    /// Builds the window, registers it with WindowHelper, activates it, and returns it to the
    /// caller.
    /// </summary>
    public static BackendUiWindow ShowNew()
    {
        var window = new BackendUiWindow();
        WindowHelper.TrackWindow(window);
        window.Activate();
        return window;
    }

    private void MonitoringRefresh_Click(object sender, RoutedEventArgs e)
        => ViewModel.Monitoring.Refresh();

    /// <summary>
    /// Async handlers await the view-model task, so the click returns at once and the rest runs
    /// later on the UI thread.
    /// </summary>
    private async void MonitoringAddTestEvent_Click(object sender, RoutedEventArgs e)
        => await ViewModel.Monitoring.SendTestEventAsync();

    private void MonitoringClear_Click(object sender, RoutedEventArgs e)
        => ViewModel.Monitoring.Clear();

    private void LoggingRefresh_Click(object sender, RoutedEventArgs e)
        => ViewModel.Logging.Refresh();

    private void LoggingOpenFolder_Click(object sender, RoutedEventArgs e)
        => ViewModel.Logging.OpenLogFolder();

    private void LoggingPause_Click(object sender, RoutedEventArgs e)
        => ViewModel.Logging.Pause();

    private void LoggingContinue_Click(object sender, RoutedEventArgs e)
        => ViewModel.Logging.Continue();

    private void AccRefresh_Click(object sender, RoutedEventArgs e)
        => ViewModel.AccConnection.Refresh();

    private async void AccEnsureLifecycle_Click(object sender, RoutedEventArgs e)
        => await ViewModel.AccConnection.EnsureLifecycleStartedAsync();

    private async void AccSendTestEvent_Click(object sender, RoutedEventArgs e)
        => await ViewModel.AccConnection.SendTestEventAsync();

    private async void StorageRefresh_Click(object sender, RoutedEventArgs e)
        => await ViewModel.Storage.RefreshAsync();

    private async void TestOpenStoreSubscriptionManagement_Click(object sender, RoutedEventArgs e)
        => await ViewModel.License.OpenMicrosoftStoreSubscriptionManagementAsync();

    private async void TestOpenWebsiteSubscriptionManagement_Click(object sender, RoutedEventArgs e)
        => await ViewModel.License.OpenSubscriptionManagementAsync();

    private async void SonstigesMotd_Click(object sender, RoutedEventArgs e)
        => await ViewModel.Sonstiges.RefreshMotdAsync();

    private async void SonstigesUpdateCheck_Click(object sender, RoutedEventArgs e)
        => await ViewModel.Sonstiges.CheckForUpdatesAsync();

    private async void SonstigesNotifications_Click(object sender, RoutedEventArgs e)
        => await ViewModel.Sonstiges.RefreshNotificationsAsync();

    private async void SonstigesRateApp_Click(object sender, RoutedEventArgs e)
        => await ViewModel.Sonstiges.RateAppAsync();

    private async void SonstigesRatePrompt_Click(object sender, RoutedEventArgs e)
    {
        // The check comes first, so once the prompt has been switched off no dialog is shown; only
        // a status message appears.
        if (!await StoreReviewService.ShouldShowPromptAsync())
        {
            ViewModel.Sonstiges.ReportStatus("Bewertungs-Dialog wurde bereits dauerhaft deaktiviert.");
            return;
        }

        // XamlRoot is taken from the window content, which ContentDialog needs before ShowAsync
        // can place the dialog.
        ContentDialog dialog = new()
        {
            XamlRoot = Content.XamlRoot,
            Title = "Gefällt dir die App?",
            Content = "Wir würden uns über eine Bewertung im Store freuen.",
            PrimaryButtonText = "Jetzt bewerten",
            SecondaryButtonText = "Später",
            CloseButtonText = "Nicht mehr fragen",
            DefaultButton = ContentDialogButton.Primary
        };

        ContentDialogResult result = await dialog.ShowAsync();

        // Anything other than Primary or Secondary, including the close button, which returns
        // None, counts as NeverAskAgain.
        var choice = result switch
        {
            ContentDialogResult.Primary => StoreReviewPromptChoice.RateNow,
            ContentDialogResult.Secondary => StoreReviewPromptChoice.Later,
            _ => StoreReviewPromptChoice.NeverAskAgain
        };

        // The choice is handed to the service in every case, not only RateNow, so Later and
        // the opt-out are recorded too; "opened" matters only for RateNow.
        bool opened = await StoreReviewService.HandlePromptChoiceAsync(choice);
        // With RateNow, the message depends on whether the service reported the page as opened;
        // the other two choices each have a fixed message.
        ViewModel.Sonstiges.ReportStatus(choice switch
        {
            StoreReviewPromptChoice.RateNow => opened ? "Store-Bewertungsseite geöffnet." : "Öffnen der Store-Bewertungsseite fehlgeschlagen.",
            StoreReviewPromptChoice.NeverAskAgain => "Bewertungs-Dialog dauerhaft deaktiviert.",
            _ => "Später erneut fragen."
        });
    }

}
