/*
 * Code-behind for a settings page. The constructor builds a license status view model whose
 * callbacks read license state and call back into the page's view model, and it hands that model
 * to the shared license panel. It also builds the plugin tabs. On each load the page reloads and
 * initializes its view model, refreshes the panel's license and purchase data, and rebuilds the
 * tabs. Leaving the page saves the view model. Button and text box handlers read a key id, key or
 * add-on id from the control's Tag and pass it to view model commands.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using drarenix.PCList.ViewModels;
using AppLicenseService = drarenix.Tools.Licensing.LicenseService;
using SharedLicenseStatusViewModel = drarenix.Tools.Licensing.LicenseStatusViewModel;
using drarenix.Tools.WinUI.BackendUi;
using drarenix.Tools.WinUI.Paths;

namespace drarenix.PCList.UI;

public sealed partial class SettingsPage : Page
{
    /// <summary>
    /// Created with the page, so the license panel callbacks wired in the constructor and the load
    /// handler use the same instance.
    /// </summary>
    public SettingsViewModel ViewModel { get; } = new();

    public SettingsPage()
    {
        InitializeComponent();
        ConfigureSharedLicensePanel();
        SharedLicensePanel.PointerReleased += SharedLicensePanel_PointerReleased;
        BuildPluginTabs();
        // Tabs are built here and again after load, so they show the Plugins list both before and
        // after initialization.
        Loaded += OnPageLoaded;
    }

    /// <summary>
    /// Properties are reloaded before InitializeAsync awaits. The panel refresh and the second tab
    /// build run only after initialization completes.
    /// </summary>
    private async void OnPageLoaded(object sender, RoutedEventArgs e)
    {
        // Reload plugin-contributed properties whenever the page is loaded.
        ViewModel.ReloadCustomProperties();
        await ViewModel.InitializeAsync();

        // Null when the panel is absent or its view model cannot be read, in which case the
        // refresh is skipped.
        var sharedLicenseViewModel = GetSharedLicensePanelViewModel();
        if (sharedLicenseViewModel is not null)
        {
            await sharedLicenseViewModel.RefreshAsync(null);
            await sharedLicenseViewModel.RefreshPurchaseOptionsAsync();
        }

        BuildPluginTabs();
    }

    private void ConfigureSharedLicensePanel()
    {
        if (SharedLicensePanel is null) return;

        // The Store providers count only a packaged purchase or a Store subscription. The
        // effective provider also accepts website, portable and subscription licenses. Both report
        // false while licenses are disabled for the session. Example: a website license alone
        // makes the Store provider false and the effective provider true.
        var viewModel = new SharedLicenseStatusViewModel
        {
            StoreUrl = "ms-windows-store://pdp/?productid=YOUR_STORE_PRODUCT_ID",
            WebsiteUrl = "https://www.vendor.example/apps-software/windows/pclist/",
            ShowStoreClaimSection = false,
            ShowSessionTrialModeButton = false,
            StoreStatusProvider = GetStoreLicenseStatus,
            StoreLicenseActiveProvider = () => !AppLicenseService.LicensesDisabledForSession && (LicenseState.IsPackagedPurchased || LicenseState.IsStoreSubscriptionLicensed),
            EffectiveLicenseProvider = () => !AppLicenseService.LicensesDisabledForSession && (LicenseState.IsPackagedPurchased || LicenseState.IsStoreSubscriptionLicensed || LicenseState.IsWebsiteLicensed || LicenseState.IsPortableLicensed || LicenseState.IsSubscriptionLicensed),
            RefreshHostLicenseStatusAsync = ViewModel.RefreshAfterSharedLicensePanelChangedAsync,
            LicenseChangedAsync = ViewModel.RefreshAfterSharedLicensePanelChangedAsync,
            OpenUrlAsync = Loc.Url.OpenUrlAsync,
            ConfirmDeactivateAsync = ConfirmWebsiteLicenseDeactivationAsync
        };

        // Each override replaces the panel's text for the matching key.
        viewModel.Texts.Overrides["Title"] = "License";
        viewModel.Texts.Overrides["MicrosoftStore"] = "Microsoft Store License";
        viewModel.Texts.Overrides["LicenseServer"] = "Website License";
        viewModel.Texts.Overrides["OpenStore"] = "Open Store";
        viewModel.Texts.Overrides["OpenWebsite"] = "Open website";
        viewModel.Texts.Overrides["BuyOnWebsite"] = "Buy on website";
        viewModel.Texts.Overrides["EffectiveLicense"] = "Effective PCList License";
        viewModel.Texts.Overrides["EffectiveLicensed"] = "Full version active.";
        viewModel.Texts.Overrides["EffectiveUnlicensed"] = "Trial/free mode active.";
        viewModel.Texts.Overrides["LicenseKeyActivation"] = "Activate website license";
        viewModel.Texts.Overrides["LicenseKeyIntro"] = "Enter a license key bought on vendor.example. Microsoft Store licenses are shown separately above.";
        viewModel.Texts.Overrides["StateValid"] = "Website license active";
        viewModel.Texts.Overrides["StateUnlicensed"] = "No website license active";
        viewModel.Texts.Overrides["DeactivateQuestion"] = "Deactivate the website license on this device? This frees one device slot for another computer.";

        SetSharedLicensePanelViewModel(viewModel);
    }

    /// <summary>
    /// A click opens the backend window only when it lands on a text block whose text exactly
    /// matches the panel's current operation status.
    /// </summary>
    private void SharedLicensePanel_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (e.OriginalSource is not TextBlock textBlock || string.IsNullOrEmpty(textBlock.Text))
        {
            return;
        }

        var englishStatus = GetSharedLicensePanelViewModel()?.OperationStatus;
        // A blank status never matches, so clicks on empty status text do nothing.
        if (string.IsNullOrWhiteSpace(englishStatus) || textBlock.Text != englishStatus) return;

        BackendUiWindow.ShowNew();
        // Marking the event handled stops it from bubbling further after the window opens.
        e.Handled = true;
    }

    private SharedLicenseStatusViewModel? GetSharedLicensePanelViewModel()
    {
        if (SharedLicensePanel is null) return null;
        try
        {
            // The ViewModel property is resolved at runtime. A missing property or a value of
            // another type yields null.
            return ((dynamic)SharedLicensePanel).ViewModel as SharedLicenseStatusViewModel;
        }
        catch
        {
            return null;
        }
    }

    private void SetSharedLicensePanelViewModel(SharedLicenseStatusViewModel viewModel)
    {
        if (SharedLicensePanel is null) return;
        // If the runtime assignment fails, the exception is swallowed and the panel keeps its
        // previous view model.
        try
        {
            ((dynamic)SharedLicensePanel).ViewModel = viewModel;
        }
        catch
        {
        }
    }

    /// <summary>
    /// The checks run in priority order. If both a Store subscription and a packaged purchase are
    /// present, the subscription message is returned.
    /// </summary>
    private static string GetStoreLicenseStatus()
    {
        if (LicenseState.IsStoreSubscriptionLicensed) return "Microsoft Store subscription active.";
        if (LicenseState.IsPackagedPurchased) return "Microsoft Store license active.";
        if (LicenseState.IsPackagedTrial) return "Microsoft Store trial active.";
        return "No Microsoft Store license found.";
    }

    private async Task<bool> ConfirmWebsiteLicenseDeactivationAsync()
    {
        // Close is the default button, so pressing Enter cancels. XamlRoot ties the dialog to this
        // page's window.
        var dlg = new ContentDialog
        {
            Title = "Deactivate website license?",
            Content = "Deactivate the website license on this device? This frees one device slot for another computer.",
            PrimaryButtonText = "Deactivate",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = this.XamlRoot
        };
        // Only the Deactivate button confirms. Cancel or dismissing the dialog returns false.
        return await dlg.ShowAsync() == ContentDialogResult.Primary;
    }

    private void BuildPluginTabs()
    {
        if (PluginTabs == null) return;
        // The tabs are cleared before the template check, so a missing template leaves no tabs
        // rather than stale ones.
        PluginTabs.TabItems.Clear();
        var template = PluginTabs.Resources["PluginTabContentTemplate"] as DataTemplate;
        if (template == null) return;
        foreach (var entry in ViewModel.Plugins)
        {
            var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            header.Children.Add(new FontIcon { Glyph = entry.IconGlyph, FontSize = 14 });
            header.Children.Add(new TextBlock { Text = entry.DisplayName });
            PluginTabs.TabItems.Add(new TabViewItem
            {
                Header = header,
                Content = entry,
                ContentTemplate = template,
                IsClosable = false
            });
        }
    }

    /// <summary>
    /// Saving happens after the base handler, every time the page is left.
    /// </summary>
    protected override async void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        await ViewModel.SaveAsync();
    }

    private async void BtnRevokeKey_Click(object sender, RoutedEventArgs e)
    {
        // Clicks are ignored unless the Tag holds an int key id.
        if (sender is Button btn && btn.Tag is int keyId)
            await ViewModel.RevokeKeyCommand.ExecuteAsync(keyId);
    }

    private async void BtnReplaceKey_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is int keyId)
            await ViewModel.ReplaceKeyCommand.ExecuteAsync(keyId);
    }

    private void BtnCopyKey_Click(object sender, RoutedEventArgs e)
    {
        // Null or empty keys are not copied, so the clipboard is left unchanged.
        if (sender is Button btn && btn.Tag is string key && !string.IsNullOrEmpty(key))
        {
            var pkg = new Windows.ApplicationModel.DataTransfer.DataPackage();
            pkg.SetText(key);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(pkg);
        }
    }

    private async void BtnPurchaseAddOn_Click(object sender, RoutedEventArgs e)
    {
        // Blank add-on ids are ignored.
        if (sender is Button btn && btn.Tag is string addOnId && !string.IsNullOrWhiteSpace(addOnId))
            await ViewModel.PurchaseAddOnCommand.ExecuteAsync(addOnId);
    }

    /// <summary>
    /// The comment is saved with the text box's current text each time it loses focus, whether or
    /// not the text changed.
    /// </summary>
    private async void PortableKeyComment_LostFocus(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox textBox && textBox.Tag is int keyId)
            await ViewModel.SetPortableKeyCommentAsync(keyId, textBox.Text);
    }
}
