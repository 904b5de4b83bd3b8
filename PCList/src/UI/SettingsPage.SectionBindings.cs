/*
 * Keeps the settings page's library, plugin, license, portable key, email verification and
 * subscription controls in step with SettingsViewModel by setting control properties in code.
 * SetupViewModelBindings subscribes to PropertyChanged and then runs one full refresh. A refresh
 * loads or unloads the deferred sections, then assigns commands, then pushes values. When a
 * property that decides which sections are loaded changes, or the property name is null or empty,
 * the whole refresh runs again. Any other property name updates only the controls tied to that
 * property. Converters are fetched by key from the page's Resources and called directly.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using System;
using System.ComponentModel;
using System.Windows.Input;
using drarenix.PCList.ViewModels;

namespace drarenix.PCList.UI;

public sealed partial class SettingsPage : Page
{
    // Connects the license, portable, email verification and subscription sections to the view model.
    private void SetupViewModelBindings()
    {
        // The handler is attached first so that any change raised during or after the first
        // refresh still reaches the page.
        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        RefreshViewModelBindings();
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // By INotifyPropertyChanged convention, a null or empty name means every property may
            // have changed, so everything is refreshed.
            case null:
            case "":
            // These properties decide which deferred sections exist. A newly loaded section has
            // unset commands and values, so a single-value update would not be enough.
            case nameof(SettingsViewModel.ShowPortableManagementSection):
            case nameof(SettingsViewModel.ShowCreatePortableSection):
            case nameof(SettingsViewModel.ShowLicenseActivationSection):
            case nameof(SettingsViewModel.LicenseIsActive):
                RefreshViewModelBindings();
                break;
            default:
                // For example, a change to SlotsInfo only rewrites SlotsInfoText. An unknown name
                // matches no block in ApplyValues and changes nothing.
                ApplyValues(e.PropertyName);
                break;
        }
    }

    private void RefreshViewModelBindings()
    {
        // The order matters. Deferred controls stay null until FindName realizes them, and
        // ApplyCommands and ApplyValues skip null controls. Loading sections afterwards would
        // leave new sections without commands or values.
        UpdateDeferredSections();
        ApplyCommands();
        ApplyValues(null);
    }

    // 1 — SECTIONS LOADED ON DEMAND
    private void UpdateDeferredSections()
    {
        var vm = ViewModel;
        SetLoaded("PortableManagementSection", PortableManagementSection, vm.ShowPortableManagementSection);
        SetLoaded("CreatePortableSection", CreatePortableSection, vm.ShowCreatePortableSection);
        SetLoaded("LicenseActivationSection", LicenseActivationSection, vm.ShowLicenseActivationSection);
        // The activation input follows the inverse converter's result for LicenseIsActive, while
        // ActiveLicenseActions follows LicenseIsActive directly.
        SetLoaded("ActivationInputPanel", ActivationInputPanel, ToBool("InverseBoolConverter", vm.LicenseIsActive));
        SetLoaded("ActiveLicenseActions", ActiveLicenseActions, vm.LicenseIsActive);
    }

    /// <summary>
    /// FindName realizes an element declared for deferred loading under that name, which fills its
    /// generated field. Unloading needs the element instance, so a field that was never loaded is
    /// skipped.
    /// </summary>
    private void SetLoaded(string name, DependencyObject? element, bool load)
    {
        if (load)
            FindName(name);
        else if (element is not null)
            XamlMarkupHelper.UnloadObject(element);
    }

    // 2 — COMMANDS (set once per load)
    private void ApplyCommands()
    {
        var vm = ViewModel;
        SetCommand(RefreshLicenseButton, vm.RefreshLicenseCommand);
        SetCommand(SelfRevokeButton, vm.SelfRevokeCommand);
        SetCommand(ActivateLicenseButton, vm.ActivateLicenseCommand);
        SetCommand(CreatePortableButton, vm.CreatePortableCommand);
        SetCommand(GeneratePortableKeyButton, vm.GeneratePortableKeyCommand);
        SetCommand(RefreshPoolStatusButton, vm.RefreshPoolStatusCommand);
        SetCommand(VerifyEmailButton, vm.VerifyEmailCommand);
        SetCommand(ResendCodeButton, vm.ResendCodeCommand);
        SetCommand(CancelVerificationButton, vm.CancelVerificationCommand);
        SetCommand(RegisterWithServerButton, vm.RegisterWithServerCommand);
    }

    /// <summary>
    /// A null button belongs to an unloaded section. It gets its command on a later refresh, after
    /// its section is loaded.
    /// </summary>
    private static void SetCommand(ButtonBase? button, ICommand command)
    {
        if (button is not null)
            button.Command = command;
    }

    // 3 — VALUES (kept in step with the view model)
    private void ApplyValues(string? changed)
    {
        // A null changed name updates every block. Several controls are checked for null because
        // they live in deferred sections. ThirdPartyLibrariesRepeater, NoPluginsPanel,
        // PluginsPanel and SharedLicensePanel are used without a check.
        var vm = ViewModel;

        if (Affects(changed, nameof(SettingsViewModel.ThirdPartyLibraries)))
            ThirdPartyLibrariesRepeater.ItemsSource = vm.ThirdPartyLibraries;

        if (Affects(changed, nameof(SettingsViewModel.HasPlugins)))
        {
            NoPluginsPanel.Visibility = ToVisibility("InverseBoolVisibilityConverter", vm.HasPlugins);
            PluginsPanel.Visibility   = ToVisibility("BoolToVisibilityConverter", vm.HasPlugins);
        }

        if (Affects(changed, nameof(SettingsViewModel.ShowSharedLicensePanel)))
            SharedLicensePanel.Visibility = ToVisibility("BoolToVisibilityConverter", vm.ShowSharedLicensePanel);

        if (Affects(changed, nameof(SettingsViewModel.LicenseIsActive)) && LicenseActiveInfoBar is not null)
            LicenseActiveInfoBar.IsOpen = vm.LicenseIsActive;

        // Both info bars get the same status text. Which one the user sees depends on the IsOpen
        // values set from LicenseIsActive and LicenseActivationError.
        if (Affects(changed, nameof(SettingsViewModel.LicenseStatusMessage)))
        {
            if (LicenseActiveInfoBar is not null)
                LicenseActiveInfoBar.Message = vm.LicenseStatusMessage ?? string.Empty;
            if (LicenseErrorInfoBar is not null)
                LicenseErrorInfoBar.Message = vm.LicenseStatusMessage ?? string.Empty;
        }

        if (Affects(changed, nameof(SettingsViewModel.LicenseActivationError)) && LicenseErrorInfoBar is not null)
            LicenseErrorInfoBar.IsOpen = vm.LicenseActivationError;

        // A null key input is written as an empty string, which clears the box.
        if (Affects(changed, nameof(SettingsViewModel.LicenseKeyInput)) && LicenseKeyPasswordBox is not null)
            LicenseKeyPasswordBox.Password = vm.LicenseKeyInput ?? string.Empty;

        if (Affects(changed, nameof(SettingsViewModel.IsCreatingPortable)))
        {
            // The button is enabled according to the inverse converter's result for
            // IsCreatingPortable, while the progress ring follows the flag directly.
            if (CreatePortableButton is not null)
                CreatePortableButton.IsEnabled = ToBool("InverseBoolConverter", vm.IsCreatingPortable);
            if (CreatePortableProgressRing is not null)
                CreatePortableProgressRing.IsActive = vm.IsCreatingPortable;
        }

        if (Affects(changed, nameof(SettingsViewModel.CreatePortableStatusMessage)) && CreatePortableStatusText is not null)
            CreatePortableStatusText.Text = vm.CreatePortableStatusMessage ?? string.Empty;

        if (Affects(changed, nameof(SettingsViewModel.ShowRegisterPanel)) && RegisterPanel is not null)
            RegisterPanel.Visibility = ToVisibility("BoolToVisibilityConverter", vm.ShowRegisterPanel);

        if (Affects(changed, nameof(SettingsViewModel.ShowVerificationPanel)) && VerificationPanel is not null)
            VerificationPanel.Visibility = ToVisibility("BoolToVisibilityConverter", vm.ShowVerificationPanel);

        if (Affects(changed, nameof(SettingsViewModel.ShowRegisteredPanel)) && RegisteredPanel is not null)
            RegisteredPanel.Visibility = ToVisibility("BoolToVisibilityConverter", vm.ShowRegisteredPanel);

        if (Affects(changed, nameof(SettingsViewModel.GeneratedKeys)) && GeneratedKeysListView is not null)
            GeneratedKeysListView.ItemsSource = vm.GeneratedKeys;

        if (Affects(changed, nameof(SettingsViewModel.IsPortableKeyBeingGenerated)) && GeneratePortableKeyButton is not null)
            GeneratePortableKeyButton.IsEnabled = ToBool("InverseBoolConverter", vm.IsPortableKeyBeingGenerated);

        if (Affects(changed, nameof(SettingsViewModel.SlotsInfo)) && SlotsInfoText is not null)
            SlotsInfoText.Text = vm.SlotsInfo ?? string.Empty;

        if (Affects(changed, nameof(SettingsViewModel.EmailVerificationMessage)) && EmailVerificationInfoBar is not null)
            EmailVerificationInfoBar.Message = vm.EmailVerificationMessage ?? string.Empty;

        if (Affects(changed, nameof(SettingsViewModel.VerificationCode)) && VerificationCodeTextBox is not null)
            VerificationCodeTextBox.Text = vm.VerificationCode ?? string.Empty;

        if (Affects(changed, nameof(SettingsViewModel.RegistrationEmail)) && RegistrationEmailTextBox is not null)
            RegistrationEmailTextBox.Text = vm.RegistrationEmail ?? string.Empty;

        if (Affects(changed, nameof(SettingsViewModel.ShowSubscriptionManagement)) && SubscriptionManagementGrid is not null)
            SubscriptionManagementGrid.Visibility = ToVisibility("BoolToVisibilityConverter", vm.ShowSubscriptionManagement);

        if (Affects(changed, nameof(SettingsViewModel.SubscriptionStatusText)) && SubscriptionStatusTextBlock is not null)
            SubscriptionStatusTextBlock.Text = vm.SubscriptionStatusText ?? string.Empty;
    }

    /// <summary>
    /// Affects(null, "SlotsInfo") and Affects("", "SlotsInfo") are true. Affects("SlotsInfo",
    /// "SlotsInfo") is true. Affects("SlotsInfo", "HasPlugins") is false.
    /// </summary>
    private static bool Affects(string? changed, string property)
        => string.IsNullOrEmpty(changed) || changed == property;

    /// <summary>
    /// Only the page's own Resources are read, so each key used here must name an IValueConverter
    /// there.
    /// </summary>
    private IValueConverter GetConverter(string key)
        => (IValueConverter)Resources[key];

    /// <summary>
    /// Parameter and language are passed as null, so the converter must accept that. Its result is
    /// unboxed straight to Visibility.
    /// </summary>
    private Visibility ToVisibility(string converterKey, bool value)
        => (Visibility)GetConverter(converterKey).Convert(value, typeof(Visibility), null!, null!);

    /// <summary>
    /// The converter's result is unboxed to bool, so it must return a boxed bool for a bool input.
    /// </summary>
    private bool ToBool(string converterKey, bool value)
        => (bool)GetConverter(converterKey).Convert(value, typeof(bool), null!, null!);
}
