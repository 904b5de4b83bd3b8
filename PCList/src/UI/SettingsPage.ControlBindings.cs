/*
 * Connects the settings page's controls to the view model by building each binding in code instead
 * of markup. BindViewModel passes one line per control to Bind, which creates a Binding whose
 * source is the current ViewModel, applies a converter looked up by resource key, and attaches it
 * to the given property. Commands and fixed lists use one-time bindings, while state flags and
 * values use one-way bindings that follow property-change notifications. The update info bar is
 * handled separately: it is loaded or unloaded whenever the view model reports a change to
 * UpdateAvailable. ViewModel has to be assigned before BindViewModel runs, because each binding
 * captures the source object at the moment it is built.
 */
using System;
using System.ComponentModel;
using drarenix.PCList.Classes;
using PCList.PluginContract;
using drarenix.PCList.Services;
using drarenix.PCList.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using drarenix.PCList.DataLayer;
using drarenix.Tools;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace drarenix.PCList.UI
{
    /// <summary>
    /// Settings page with live data binding to the ViewModel.
    /// </summary>
    public sealed partial class SettingsPage : Page
    {
        /// <summary>
        /// Resource keys for the visibility converters used by many bindings below; LookupConverter
        /// resolves them from the page resources first and then from the application resources.
        /// </summary>
        private const string BoolToVisibility = "BoolToVisibilityConverter";
        private const string InverseBoolVisibility = "InverseBoolVisibilityConverter";

        #region Controls

        /// <summary>
        /// Each control is created together with the page and held in a readonly field, so the
        /// bindings set in BindViewModel attach to these exact instances for the page's lifetime.
        /// </summary>
        private readonly Button SubscriptionManagementButton = new();
        private readonly Button BuyUnlimitedSubscriptionButton = new();
        private readonly Button BuySubscriptionSlots50Button = new();
        private readonly InfoBar WebsiteLicenseActiveInfoBar = new();
        private readonly InfoBar WebsiteLicenseErrorInfoBar = new();
        private readonly StackPanel WebsiteLicenseInputPanel = new();
        private readonly StackPanel WebsiteLicenseActivePanel = new();
        private readonly Grid WebsiteSubscriptionGrid = new();
        private readonly Button RefreshWebsiteLicenseButton = new();
        private readonly Button DeactivateWebsiteLicenseButton = new();
        private readonly TextBlock WebsiteSubscriptionStatusTextBlock = new();
        private readonly Button ManagePaddleLicenseButton = new();
        private readonly PasswordBox WebsiteLicenseKeyPasswordBox = new();
        private readonly Button ActivateWebsiteLicenseButton = new();
        private readonly Grid BuyLicenseGrid = new();
        private readonly StackPanel RecoveryRequestPanel = new();
        private readonly StackPanel RecoveryCodePanel = new();
        private readonly TextBox RecoveryCodeTextBox = new();
        private readonly Button ConfirmRecoveryButton = new();
        private readonly Button CancelRecoveryButton = new();
        private readonly TextBox RecoveryEmailTextBox = new();
        private readonly Button RequestRecoveryButton = new();
        private readonly Button WebsitePurchaseButton = new();
        private readonly InfoBar StoreLicenseInfoBar = new();
        private readonly InfoBar BuyLicenseInfoBar = new();
        private readonly StackPanel BuyLicensePanel = new();
        private readonly Grid SupportPortalGrid = new();
        private readonly Button SupportPortalButton = new();
        private readonly Button StoreSubscriptionSlots50Button = new();
        private readonly Button StoreUnlimitedSubscriptionButton = new();
        private readonly Button PurchaseButton = new();
        private readonly Button ExportToJsonButton = new();
        private readonly ToggleSwitch BackupToggle = new();
        private readonly NumberBox BackupKeepCountBox = new();
        private readonly Button AddCustomPropertyButton = new();
        private readonly ItemsRepeater UserCustomPropertiesRepeater = new();
        private readonly StackPanel PluginPropertiesPanel = new();
        private readonly ItemsRepeater PluginCustomPropertiesRepeater = new();
        private readonly ComboBox ExportGroupComboBox = new();
        private readonly Button ExportGroupButton = new();
        private readonly ToggleSwitch AliveCheckToggle = new();
        private readonly NumberBox AliveCheckIntervalBox = new();
        private readonly NumberBox AliveCheckParallelismBox = new();
        private readonly ComboBox ThemeComboBox = new();
        private readonly ToggleSwitch TelemetryToggle = new();
        private readonly ComboBox CredentialStorageModeComboBox = new();
        private readonly StackPanel NotificationsHeader = new();
        private readonly ItemsRepeater NotificationsRepeater = new();
        private readonly HyperlinkButton LatestVersionLink = new();
        private readonly Button CheckForUpdateButton = new();
        private readonly ProgressRing UpdateCheckProgressRing = new();

        #endregion

        #region Bindings

        /// <summary>
        /// Groups bindings by settings area; a OneTime binding reads its value once when it is set,
        /// and a OneWay binding pushes later view model changes into the control but sends nothing
        /// back. Each call adds another PropertyChanged subscription and another set of bindings
        /// built against whatever ViewModel is at that moment.
        /// </summary>
        private void BindViewModel()
        {
            // Subscriptions
            Bind(SubscriptionManagementButton, ButtonBase.CommandProperty, "OpenSubscriptionManagementCommand", BindingMode.OneTime);
            // The same product id is placed in the Tag of both the website and the store
            // unlimited-subscription buttons, so either button carries the id with it.
            Bind(BuyUnlimitedSubscriptionButton, FrameworkElement.TagProperty, "UnlimitedSubscriptionId", BindingMode.OneTime);
            Bind(StoreUnlimitedSubscriptionButton, FrameworkElement.TagProperty, "UnlimitedSubscriptionId", BindingMode.OneTime);
            // Only the website button's visibility depends on CanBuyUnlimitedSubscription; the
            // store button gets no visibility binding here.
            Bind(BuyUnlimitedSubscriptionButton, UIElement.VisibilityProperty, "CanBuyUnlimitedSubscription", BindingMode.OneWay, BoolToVisibility);
            Bind(BuySubscriptionSlots50Button, FrameworkElement.TagProperty, "SubscriptionSlots50Id", BindingMode.OneTime);
            Bind(StoreSubscriptionSlots50Button, FrameworkElement.TagProperty, "SubscriptionSlots50Id", BindingMode.OneTime);
            Bind(BuySubscriptionSlots50Button, UIElement.VisibilityProperty, "CanBuySubscriptionSlots50", BindingMode.OneWay, BoolToVisibility);

            // Website license
            Bind(WebsiteLicenseActiveInfoBar, InfoBar.IsOpenProperty, "WebsiteLicenseIsActive", BindingMode.OneWay);
            // WebsiteLicenseIsActive drives both panels through the two different converter keys,
            // so they change together whenever that flag changes.
            Bind(WebsiteLicenseInputPanel, UIElement.VisibilityProperty, "WebsiteLicenseIsActive", BindingMode.OneWay, InverseBoolVisibility);
            Bind(WebsiteLicenseActivePanel, UIElement.VisibilityProperty, "WebsiteLicenseIsActive", BindingMode.OneWay, BoolToVisibility);
            // Both info bars show the same status message; which bar is open depends on separate
            // flags, WebsiteLicenseIsActive for one and WebsiteLicenseActivationError for the
            // other.
            Bind(WebsiteLicenseActiveInfoBar, InfoBar.MessageProperty, "WebsiteLicenseStatusMessage", BindingMode.OneWay);
            Bind(WebsiteLicenseErrorInfoBar, InfoBar.MessageProperty, "WebsiteLicenseStatusMessage", BindingMode.OneWay);
            Bind(WebsiteLicenseErrorInfoBar, InfoBar.IsOpenProperty, "WebsiteLicenseActivationError", BindingMode.OneWay);
            Bind(WebsiteSubscriptionGrid, UIElement.VisibilityProperty, "WebsiteSubscriptionIsActive", BindingMode.OneWay, BoolToVisibility);
            Bind(RefreshWebsiteLicenseButton, ButtonBase.CommandProperty, "RefreshWebsiteLicenseCommand", BindingMode.OneTime);
            Bind(DeactivateWebsiteLicenseButton, ButtonBase.CommandProperty, "DeactivateWebsiteLicenseCommand", BindingMode.OneTime);
            Bind(WebsiteSubscriptionStatusTextBlock, TextBlock.TextProperty, "WebsiteSubscriptionStatusText", BindingMode.OneWay);
            Bind(ManagePaddleLicenseButton, ButtonBase.CommandProperty, "OpenPaddleLicenseManagementCommand", BindingMode.OneTime);
            Bind(ManagePaddleLicenseButton, UIElement.VisibilityProperty, "CanManageWebsiteSubscription", BindingMode.OneWay, BoolToVisibility);
            // OneWay means the view model's key value is written into the box, but text typed into
            // the box does not flow back through this binding.
            Bind(WebsiteLicenseKeyPasswordBox, PasswordBox.PasswordProperty, "WebsiteLicenseKeyInput", BindingMode.OneWay);
            Bind(ActivateWebsiteLicenseButton, ButtonBase.CommandProperty, "ActivateWebsiteLicenseCommand", BindingMode.OneTime);
            // CanBuyLicense controls three elements: the grid and the panel through the visibility
            // converter, and the info bar's IsOpen directly as a bool.
            Bind(BuyLicenseGrid, UIElement.VisibilityProperty, "CanBuyLicense", BindingMode.OneWay, BoolToVisibility);
            Bind(BuyLicenseInfoBar, InfoBar.IsOpenProperty, "CanBuyLicense", BindingMode.OneWay);
            Bind(BuyLicensePanel, UIElement.VisibilityProperty, "CanBuyLicense", BindingMode.OneWay, BoolToVisibility);

            // License recovery
            Bind(RecoveryRequestPanel, UIElement.VisibilityProperty, "ShowRecoveryCodePanel", BindingMode.OneWay, InverseBoolVisibility);
            // The recovery request panel and the code-entry panel both depend on
            // ShowRecoveryCodePanel, so changing that flag swaps which recovery step is shown.
            Bind(RecoveryCodePanel, UIElement.VisibilityProperty, "ShowRecoveryCodePanel", BindingMode.OneWay, BoolToVisibility);
            // As with the other text fields here, the binding is OneWay, so edits in the box do
            // not update RecoveryCode through it.
            Bind(RecoveryCodeTextBox, TextBox.TextProperty, "RecoveryCode", BindingMode.OneWay);
            Bind(ConfirmRecoveryButton, ButtonBase.CommandProperty, "ConfirmRecoveryCommand", BindingMode.OneTime);
            Bind(CancelRecoveryButton, ButtonBase.CommandProperty, "CancelRecoveryCommand", BindingMode.OneTime);
            Bind(RecoveryEmailTextBox, TextBox.TextProperty, "RecoveryEmail", BindingMode.OneWay);
            Bind(RequestRecoveryButton, ButtonBase.CommandProperty, "RequestRecoveryCommand", BindingMode.OneTime);
            Bind(WebsitePurchaseButton, ButtonBase.CommandProperty, "OpenWebsitePurchaseCommand", BindingMode.OneTime);

            // Store license
            Bind(StoreLicenseInfoBar, InfoBar.IsOpenProperty, "StoreLicenseIsActive", BindingMode.OneWay);
            // The store info bar opens according to StoreLicenseIsActive, and its text comes from
            // a separate message property.
            Bind(StoreLicenseInfoBar, InfoBar.MessageProperty, "StoreLicenseStatusMessage", BindingMode.OneWay);
            Bind(SupportPortalGrid, UIElement.VisibilityProperty, "ShowSupportPortalLink", BindingMode.OneWay, BoolToVisibility);
            Bind(SupportPortalButton, ButtonBase.CommandProperty, "OpenSupportPortalCommand", BindingMode.OneTime);
            Bind(PurchaseButton, ButtonBase.CommandProperty, "PurchaseCommand", BindingMode.OneTime);

            // Backup and export
            Bind(ExportToJsonButton, ButtonBase.CommandProperty, "ExportToJsonCommand", BindingMode.OneTime);
            // The toggle shows BackupEnabled, but flipping it does not write back through this
            // OneWay binding.
            Bind(BackupToggle, ToggleSwitch.IsOnProperty, "BackupEnabled", BindingMode.OneWay);
            Bind(BackupKeepCountBox, NumberBox.ValueProperty, "BackupKeepCount", BindingMode.OneWay);

            // Custom properties
            Bind(AddCustomPropertyButton, ButtonBase.CommandProperty, "AddCustomPropertyCommand", BindingMode.OneTime);
            // With OneTime, the repeater keeps the first collection instance it receives and does
            // not notice later replacements of the property; changes inside that collection depend
            // on the collection's own change notifications.
            Bind(UserCustomPropertiesRepeater, ItemsRepeater.ItemsSourceProperty, "UserCustomProperties", BindingMode.OneTime);
            Bind(PluginPropertiesPanel, UIElement.VisibilityProperty, "HasPluginProperties", BindingMode.OneWay, BoolToVisibility);
            // This one is OneWay, so a new collection assigned to PluginCustomProperties is picked
            // up when the view model raises the change.
            Bind(PluginCustomPropertiesRepeater, ItemsRepeater.ItemsSourceProperty, "PluginCustomProperties", BindingMode.OneWay);

            // Group export
            Bind(ExportGroupComboBox, ItemsControl.ItemsSourceProperty, "Groups", BindingMode.OneTime);
            // The view model's SelectedExportGroup drives the combo box selection; a user's pick
            // does not reach the view model through this binding.
            Bind(ExportGroupComboBox, Selector.SelectedItemProperty, "SelectedExportGroup", BindingMode.OneWay);
            // The export button's enabled state is derived from whether a group is selected, using
            // the NullToBoolConverter resource.
            Bind(ExportGroupButton, Control.IsEnabledProperty, "SelectedExportGroup", BindingMode.OneWay, "NullToBoolConverter");
            Bind(ExportGroupButton, ButtonBase.CommandProperty, "ExportGroupToJsonCommand", BindingMode.OneTime);

            // Alive check
            Bind(AliveCheckToggle, ToggleSwitch.IsOnProperty, "AliveCheckEnabled", BindingMode.OneWay);
            // The interval and parallelism boxes only show values coming from the view model.
            Bind(AliveCheckIntervalBox, NumberBox.ValueProperty, "AliveCheckIntervalSeconds", BindingMode.OneWay);
            Bind(AliveCheckParallelismBox, NumberBox.ValueProperty, "AliveCheckParallelism", BindingMode.OneWay);

            // Appearance, privacy and credentials
            Bind(ThemeComboBox, ItemsControl.ItemsSourceProperty, "Themes", BindingMode.OneTime);
            // The theme list is read once, and the selection is set by index into that list
            // through ThemeIndex.
            Bind(ThemeComboBox, Selector.SelectedIndexProperty, "ThemeIndex", BindingMode.OneWay);
            Bind(TelemetryToggle, ToggleSwitch.IsOnProperty, "TelemetryEnabled", BindingMode.OneWay);
            Bind(CredentialStorageModeComboBox, ItemsControl.ItemsSourceProperty, "CredentialStorageModes", BindingMode.OneTime);
            // The credential storage choice is also set by index into the CredentialStorageModes
            // list.
            Bind(CredentialStorageModeComboBox, Selector.SelectedIndexProperty, "CredentialStorageModeIndex", BindingMode.OneWay);

            // Updates and notifications
            if (ViewModel is INotifyPropertyChanged notifier)
            {
                // This runs only when the view model implements INotifyPropertyChanged; otherwise
                // the update info bar is never refreshed after the first call below.
                notifier.PropertyChanged += ViewModel_PropertyChanged;
            }
            // Called once right away so the info bar matches the current UpdateAvailable value
            // before any change event arrives.
            ApplyUpdateInfoBarLoad();
            Bind(NotificationsHeader, UIElement.VisibilityProperty, "HasNotifications", BindingMode.OneWay, BoolToVisibility);
            Bind(NotificationsRepeater, UIElement.VisibilityProperty, "HasNotifications", BindingMode.OneWay, BoolToVisibility);
            Bind(NotificationsRepeater, ItemsRepeater.ItemsSourceProperty, "Notifications", BindingMode.OneWay);
            Bind(LatestVersionLink, ContentControl.ContentProperty, "LatestVersion", BindingMode.OneWay);
            Bind(LatestVersionLink, HyperlinkButton.NavigateUriProperty, "UpdateDownloadUrl", BindingMode.OneWay);
            Bind(CheckForUpdateButton, ButtonBase.CommandProperty, "CheckForUpdateCommand", BindingMode.OneTime);
            // The check button's enabled state is the inverse of UpdateCheckBusy through the
            // InverseBoolConverter resource, while the progress ring follows the same flag
            // directly.
            Bind(CheckForUpdateButton, Control.IsEnabledProperty, "UpdateCheckBusy", BindingMode.OneWay, "InverseBoolConverter");
            Bind(UpdateCheckProgressRing, ProgressRing.IsActiveProperty, "UpdateCheckBusy", BindingMode.OneWay);
            // The ring is both activated and made visible from UpdateCheckBusy, so it appears and
            // spins only while a check is in progress.
            Bind(UpdateCheckProgressRing, UIElement.VisibilityProperty, "UpdateCheckBusy", BindingMode.OneWay, BoolToVisibility);
        }

        /// <summary>
        /// Ignores every property name except UpdateAvailable, so other change notifications do not
        /// touch the info bar.
        /// </summary>
        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UpdateAvailable")
            {
                ApplyUpdateInfoBarLoad();
            }
        }

        /// <summary>
        /// Loads the update info bar while an update is available and unloads it otherwise.
        /// </summary>
        private void ApplyUpdateInfoBarLoad()
        {
            // Reads the flag directly from the typed ViewModel rather than through a binding,
            // which requires ViewModel to be non-null here.
            if (ViewModel.UpdateAvailable)
            {
                // FindName on an element marked for deferred loading creates it and puts it into
                // the tree; the returned object is not needed because the page field refers to it
                // afterwards.
                FindName("UpdateInfoBar");
            }
            else if (UpdateInfoBar != null)
            {
                // The null check skips unloading when the info bar was never loaded.
                UnloadObject(UpdateInfoBar);
            }
        }

        /// <summary>
        /// Builds a new Binding for each call, always using the current ViewModel as its source and
        /// path as the property name on it; a converter is attached only when converterKey is
        /// non-null.
        /// </summary>
        private void Bind(DependencyObject target, DependencyProperty property, string path, BindingMode mode, string? converterKey = null)
        {
            Binding binding = new()
            {
                Source = ViewModel,
                Path = new PropertyPath(path),
                Mode = mode
            };
            if (converterKey != null)
            {
                // The converter is looked up for each binding, so bindings that share a key get
                // whatever object the resource lookup returns for that key.
                binding.Converter = LookupConverter(converterKey);
            }
            // SetBinding replaces any binding already set on that property of the target.
            BindingOperations.SetBinding(target, property, binding);
        }

        /// <summary>
        /// Resolves a converter by key, letting a page-level resource with the same key take
        /// precedence over the application-wide one.
        /// </summary>
        private IValueConverter LookupConverter(string key)
        {
            if (Resources.TryGetValue(key, out object resource))
            {
                // The cast throws InvalidCastException if the page resource under this key is not
                // an IValueConverter.
                return (IValueConverter)resource;
            }
            // Falls back to the application resources when the page does not define the key.
            return (IValueConverter)Application.Current.Resources[key];
        }

        #endregion
    }
}
