/*
 * Styles and drives a licence panel from a LicenseStatusViewModel. Assigning ViewModel moves the
 * PropertyChanged subscription to the new model, makes it the DataContext of Root for the XAML
 * bindings, and recomputes which optional buttons and sections are visible. Later property changes
 * re-run that visibility pass on the panel's dispatcher, so it stays current whichever thread the
 * model reports from. ApplyOptions only restyles the panel. The click handlers route each action
 * through Run, which does nothing while no model is set.
 */
using System.ComponentModel;
using drarenix.Tools.Licensing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace drarenix.Tools.WinUI.Licensing;

/// <summary>
/// The shared licence panel: Microsoft Store licence, website licence (refresh, subscription,
/// deactivation), key activation, purchase options, effective licence and the last operation's status,
/// all from its <see cref="ViewModel"/>; its texts come from the view model's Texts. The host refreshes
/// the view model (RefreshAsync) when the panel is shown.
/// </summary>
public sealed partial class LicenseStatusPanel : UserControl
{
    private LicenseStatusViewModel? _viewModel;

    public LicenseStatusPanel()
    {
        InitializeComponent();
        // With no view model yet, every condition in UpdateSections is false, so the four optional
        // parts start collapsed.
        UpdateSections();
    }

    public LicenseStatusViewModel? ViewModel
    {
        get => _viewModel;
        set
        {
            // Detaching the old model first keeps a replaced model from still updating this panel.
            // Assigning the same instance again just resubscribes it once.
            if (_viewModel != null)
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            _viewModel = value;
            if (value != null)
                value.PropertyChanged += ViewModel_PropertyChanged;
            // A null value clears the DataContext, so bound texts lose their source.
            Root.DataContext = value;
            UpdateSections();
        }
    }

    /// <summary>Unset options keep the panel's defaults.</summary>
    public void ApplyOptions(LicenseStatusPanelOptions options)
    {
        if (options.Padding.HasValue) Root.Padding = options.Padding.Value;
        if (options.Background != null) Root.Background = options.Background;
        if (options.CardBackground != null) Card.Background = options.CardBackground;
        if (options.CardBorderBrush != null) Card.BorderBrush = options.CardBorderBrush;
        if (options.CardPadding.HasValue) Card.Padding = options.CardPadding.Value;
        if (options.CardCornerRadius.HasValue) Card.CornerRadius = options.CardCornerRadius.Value;
        // Unlike the settings above, MaxWidth is always assigned, so every call replaces the
        // current width with the option's value.
        Card.MaxWidth = options.MaxContentWidth;

        // Foreground is inherited by every text and control inside; the specific brushes below win.
        if (options.Foreground != null) Foreground = options.Foreground;
        // These three texts are set after Foreground, so they keep the secondary brush instead of
        // inheriting the primary one.
        if (options.SecondaryForeground != null)
        {
            WebsiteDetailsText.Foreground = options.SecondaryForeground;
            LicenseKeyIntroText.Foreground = options.SecondaryForeground;
            OperationStatusText.Foreground = options.SecondaryForeground;
        }

        if (options.InputBackground != null) LicenseKeyBox.Background = options.InputBackground;
        if (options.InputForeground != null) LicenseKeyBox.Foreground = options.InputForeground;
        if (options.InputBorderBrush != null) LicenseKeyBox.BorderBrush = options.InputBorderBrush;

        // The six ordinary buttons share one brush pair. ActivateButton gets the accent pair, so
        // it stands out.
        foreach (var button in new[] { OpenStoreButton, OpenWebsiteButton, RefreshButton, ManageSubscriptionButton, DeactivateButton, SessionTrialButton })
            ApplyButtonBrushes(button, options.ButtonBackground, options.ButtonForeground);
        ApplyButtonBrushes(ActivateButton, options.AccentButtonBackground, options.AccentButtonForeground);
    }

    private static void ApplyButtonBrushes(Button button, Brush? background, Brush? foreground)
    {
        if (background != null) button.Background = background;
        if (foreground != null) button.Foreground = foreground;
    }

    /// <summary>Operations may report from any thread; the sections are updated on the panel's.</summary>
    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        => DispatcherQueue.TryEnqueue(UpdateSections);

    /// <summary>Shows only the buttons and sections that apply to the current licence state.</summary>
    private void UpdateSections()
    {
        // A null view model makes each "== true" test false, which collapses the part.
        var viewModel = ViewModel;
        DeactivateButton.Visibility = Shown(viewModel?.IsWebsiteLicensed == true);
        ManageSubscriptionButton.Visibility = Shown(viewModel?.CanManageSubscription == true);
        PurchaseSection.Visibility = Shown(viewModel?.HasPurchaseOptions == true);
        SessionTrialButton.Visibility = Shown(viewModel?.ShowSessionTrialModeButton == true);
    }

    private static Visibility Shown(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Returning a completed task lets every click handler await safely before a view model is
    /// assigned.
    /// </summary>
    private Task Run(Func<LicenseStatusViewModel, Task> operation)
        => ViewModel is { } viewModel ? operation(viewModel) : Task.CompletedTask;

    private async void OpenStore_Click(object sender, RoutedEventArgs e) => await Run(vm => vm.OpenStoreAsync());

    private async void OpenWebsite_Click(object sender, RoutedEventArgs e) => await Run(vm => vm.OpenWebsiteAsync());

    private async void Refresh_Click(object sender, RoutedEventArgs e) => await Run(vm => vm.RefreshAsync(true));

    private async void ManageSubscription_Click(object sender, RoutedEventArgs e)
        => await Run(vm => vm.OpenSubscriptionManagementAsync());

    private async void Deactivate_Click(object sender, RoutedEventArgs e) => await Run(vm => vm.DeactivateAsync());

    private async void Activate_Click(object sender, RoutedEventArgs e) => await Run(vm => vm.ActivateAsync());

    private async void Buy_Click(object sender, RoutedEventArgs e)
    {
        // The chosen option travels in the clicked element's Tag. Any other Tag, or a sender that
        // is not a FrameworkElement, is ignored.
        if ((sender as FrameworkElement)?.Tag is PurchaseOption option)
            await Run(vm => vm.BuyAsync(option));
    }

    private async void SessionTrial_Click(object sender, RoutedEventArgs e) => await Run(vm => vm.UseSessionTrialModeAsync());
}
