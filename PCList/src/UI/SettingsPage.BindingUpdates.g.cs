#pragma warning disable 1591

namespace drarenix.PCList.UI
{
    public sealed partial class SettingsPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {

#line default
        private partial class SettingsPage_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, ISettingsPage_Bindings
        {
            private SettingsPage dataRoot;
            private global::Microsoft.UI.Xaml.Controls.PasswordBox obj29;
            private global::Microsoft.UI.Xaml.Controls.TextBox obj54;
            private global::Microsoft.UI.Xaml.Controls.TextBox obj58;
            private global::Microsoft.UI.Xaml.Controls.PasswordBox obj74;
            private global::Microsoft.UI.Xaml.Controls.TextBox obj79;
            private global::Microsoft.UI.Xaml.Controls.TextBox obj82;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj94;
            private global::Microsoft.UI.Xaml.Controls.NumberBox obj95;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj112;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj114;
            private global::Microsoft.UI.Xaml.Controls.NumberBox obj115;
            private global::Microsoft.UI.Xaml.Controls.NumberBox obj116;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj117;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj118;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj119;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj130;
            private global::Microsoft.UI.Xaml.Documents.Run obj131;

            private bool initialized = false;

            private void Update_ViewModel_UpdateStatusMessage(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj130, obj, null);
                }
            }

            private void Update_ViewModel_AppVersion(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(obj131, obj, null);
                }
            }

            private void UpdateTwoWay_29_Password()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.LicenseKeyInput = obj29.Password;
                        }
                    }
                }
            }
            private void UpdateTwoWay_54_Text()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.VerificationCode = obj54.Text;
                        }
                    }
                }
            }
            private void UpdateTwoWay_58_Text()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.RegistrationEmail = obj58.Text;
                        }
                    }
                }
            }
            private void UpdateTwoWay_74_Password()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.WebsiteLicenseKeyInput = obj74.Password;
                        }
                    }
                }
            }
            private void UpdateTwoWay_79_Text()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.RecoveryCode = obj79.Text;
                        }
                    }
                }
            }
            private void UpdateTwoWay_82_Text()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.RecoveryEmail = obj82.Text;
                        }
                    }
                }
            }
            private void UpdateTwoWay_94_IsOn()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.BackupEnabled = obj94.IsOn;
                        }
                    }
                }
            }
            private void UpdateTwoWay_95_Value()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.BackupKeepCount = (int)(obj95.Value);
                        }
                    }
                }
            }
            private void UpdateTwoWay_112_SelectedItem()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.SelectedExportGroup = (global::drarenix.PCList.Classes.DeviceGroup)obj112.SelectedItem;
                        }
                    }
                }
            }
            private void UpdateTwoWay_114_IsOn()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.AliveCheckEnabled = obj114.IsOn;
                        }
                    }
                }
            }
            private void UpdateTwoWay_115_Value()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.AliveCheckIntervalSeconds = (int)(obj115.Value);
                        }
                    }
                }
            }
            private void UpdateTwoWay_116_Value()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.AliveCheckParallelism = (int)(obj116.Value);
                        }
                    }
                }
            }
            private void UpdateTwoWay_117_SelectedIndex()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.ThemeIndex = obj117.SelectedIndex;
                        }
                    }
                }
            }
            private void UpdateTwoWay_118_IsOn()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.TelemetryEnabled = obj118.IsOn;
                        }
                    }
                }
            }
            private void UpdateTwoWay_119_SelectedIndex()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            this.dataRoot.ViewModel.CredentialStorageModeIndex = obj119.SelectedIndex;
                        }
                    }
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2607")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private partial class SettingsPage_obj1_BindingsTracking
            {
                global::System.WeakReference<SettingsPage_obj1_Bindings> weakRefToBindingObj;
                private drarenix.PCList.ViewModels.SettingsViewModel cache_ViewModel = null;
                private global::System.Collections.ObjectModel.ObservableCollection<global::PortableKeyInfo> cache_ViewModel_GeneratedKeys = null;
                private global::System.Collections.ObjectModel.ObservableCollection<drarenix.PCList.ViewModels.CustomPropertyEntryViewModel> cache_ViewModel_PluginCustomProperties = null;
                private drarenix.PCList.Classes.DeviceGroup cache_ViewModel_SelectedExportGroup = null;
                private global::System.Collections.ObjectModel.ObservableCollection<drarenix.Tools.AppNotificationItem> cache_ViewModel_Notifications = null;

                public SettingsPage_obj1_BindingsTracking(SettingsPage_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<SettingsPage_obj1_Bindings>(obj);
                }

                public SettingsPage_obj1_Bindings TryGetBindingObject()
                {
                    SettingsPage_obj1_Bindings bindingObject = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_ViewModel(null);
                    UpdateChildListeners_ViewModel_GeneratedKeys(null);
                    UpdateChildListeners_ViewModel_PluginCustomProperties(null);
                    UpdateChildListeners_ViewModel_SelectedExportGroup(null);
                    UpdateChildListeners_ViewModel_Notifications(null);
                }

                public void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    SettingsPage_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        var senderAsType = sender as drarenix.PCList.ViewModels.SettingsViewModel;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (senderAsType != null)
                            {
                                bindings.Update_ViewModel_ThirdPartyLibraries(senderAsType.ThirdPartyLibraries, DATA_CHANGED);
                                bindings.Update_ViewModel_HasPlugins((bool) senderAsType.HasPlugins, DATA_CHANGED);
                                bindings.Update_ViewModel_ShowSharedLicensePanel((bool) senderAsType.ShowSharedLicensePanel, DATA_CHANGED);
                                bindings.Update_ViewModel_ShowPortableManagementSection((bool) senderAsType.ShowPortableManagementSection, DATA_CHANGED);
                                bindings.Update_ViewModel_ShowCreatePortableSection((bool) senderAsType.ShowCreatePortableSection, DATA_CHANGED);
                                bindings.Update_ViewModel_ShowLicenseActivationSection((bool) senderAsType.ShowLicenseActivationSection, DATA_CHANGED);
                                bindings.Update_ViewModel_LicenseIsActive((bool) senderAsType.LicenseIsActive, DATA_CHANGED);
                                bindings.Update_ViewModel_LicenseStatusMessage((string) senderAsType.LicenseStatusMessage, DATA_CHANGED);
                                bindings.Update_ViewModel_LicenseActivationError((string) senderAsType.LicenseActivationError, DATA_CHANGED);
                                bindings.Update_ViewModel_LicenseKeyInput((string) senderAsType.LicenseKeyInput, DATA_CHANGED);
                                bindings.Update_ViewModel_IsCreatingPortable((bool) senderAsType.IsCreatingPortable, DATA_CHANGED);
                                bindings.Update_ViewModel_CreatePortableStatusMessage((string) senderAsType.CreatePortableStatusMessage, DATA_CHANGED);
                                bindings.Update_ViewModel_ShowRegisterPanel((bool) senderAsType.ShowRegisterPanel, DATA_CHANGED);
                                bindings.Update_ViewModel_ShowVerificationPanel((bool) senderAsType.ShowVerificationPanel, DATA_CHANGED);
                                bindings.Update_ViewModel_ShowRegisteredPanel((bool) senderAsType.ShowRegisteredPanel, DATA_CHANGED);
                                bindings.Update_ViewModel_GeneratedKeys((global::System.Collections.ObjectModel.ObservableCollection<global::PortableKeyInfo>) senderAsType.GeneratedKeys, DATA_CHANGED);
                                bindings.Update_ViewModel_IsPortableKeyBeingGenerated((bool) senderAsType.IsPortableKeyBeingGenerated, DATA_CHANGED);
                                bindings.Update_ViewModel_SlotsInfo((string) senderAsType.SlotsInfo, DATA_CHANGED);
                                bindings.Update_ViewModel_EmailVerificationMessage((string) senderAsType.EmailVerificationMessage, DATA_CHANGED);
                                bindings.Update_ViewModel_VerificationCode((string) senderAsType.VerificationCode, DATA_CHANGED);
                                bindings.Update_ViewModel_RegistrationEmail((string) senderAsType.RegistrationEmail, DATA_CHANGED);
                                bindings.Update_ViewModel_ShowSubscriptionManagement((bool) senderAsType.ShowSubscriptionManagement, DATA_CHANGED);
                                bindings.Update_ViewModel_SubscriptionStatusText((string) senderAsType.SubscriptionStatusText, DATA_CHANGED);
                                bindings.Update_ViewModel_CanBuyUnlimitedSubscription((bool) senderAsType.CanBuyUnlimitedSubscription, DATA_CHANGED);
                                bindings.Update_ViewModel_CanBuySubscriptionSlots50((bool) senderAsType.CanBuySubscriptionSlots50, DATA_CHANGED);
                                bindings.Update_ViewModel_WebsiteLicenseIsActive((bool) senderAsType.WebsiteLicenseIsActive, DATA_CHANGED);
                                bindings.Update_ViewModel_WebsiteLicenseStatusMessage((string) senderAsType.WebsiteLicenseStatusMessage, DATA_CHANGED);
                                bindings.Update_ViewModel_WebsiteLicenseActivationError((string) senderAsType.WebsiteLicenseActivationError, DATA_CHANGED);
                                bindings.Update_ViewModel_WebsiteSubscriptionIsActive((bool) senderAsType.WebsiteSubscriptionIsActive, DATA_CHANGED);
                                bindings.Update_ViewModel_WebsiteSubscriptionStatusText((string) senderAsType.WebsiteSubscriptionStatusText, DATA_CHANGED);
                                bindings.Update_ViewModel_CanManageWebsiteSubscription((bool) senderAsType.CanManageWebsiteSubscription, DATA_CHANGED);
                                bindings.Update_ViewModel_WebsiteLicenseKeyInput((string) senderAsType.WebsiteLicenseKeyInput, DATA_CHANGED);
                                bindings.Update_ViewModel_CanBuyLicense((bool) senderAsType.CanBuyLicense, DATA_CHANGED);
                                bindings.Update_ViewModel_ShowRecoveryCodePanel((bool) senderAsType.ShowRecoveryCodePanel, DATA_CHANGED);
                                bindings.Update_ViewModel_RecoveryCode((string) senderAsType.RecoveryCode, DATA_CHANGED);
                                bindings.Update_ViewModel_RecoveryEmail((string) senderAsType.RecoveryEmail, DATA_CHANGED);
                                bindings.Update_ViewModel_StoreLicenseIsActive((bool) senderAsType.StoreLicenseIsActive, DATA_CHANGED);
                                bindings.Update_ViewModel_StoreLicenseStatusMessage((string) senderAsType.StoreLicenseStatusMessage, DATA_CHANGED);
                                bindings.Update_ViewModel_ShowSupportPortalLink((bool) senderAsType.ShowSupportPortalLink, DATA_CHANGED);
                                bindings.Update_ViewModel_BackupEnabled((bool) senderAsType.BackupEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_BackupKeepCount((int) senderAsType.BackupKeepCount, DATA_CHANGED);
                                bindings.Update_ViewModel_HasPluginProperties((bool) senderAsType.HasPluginProperties, DATA_CHANGED);
                                bindings.Update_ViewModel_PluginCustomProperties((global::System.Collections.ObjectModel.ObservableCollection<drarenix.PCList.ViewModels.CustomPropertyEntryViewModel>) senderAsType.PluginCustomProperties, DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedExportGroup((drarenix.PCList.Classes.DeviceGroup) senderAsType.SelectedExportGroup, DATA_CHANGED);
                                bindings.Update_ViewModel_AliveCheckEnabled((bool) senderAsType.AliveCheckEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_AliveCheckIntervalSeconds((int) senderAsType.AliveCheckIntervalSeconds, DATA_CHANGED);
                                bindings.Update_ViewModel_AliveCheckParallelism((int) senderAsType.AliveCheckParallelism, DATA_CHANGED);
                                bindings.Update_ViewModel_ThemeIndex((int) senderAsType.ThemeIndex, DATA_CHANGED);
                                bindings.Update_ViewModel_TelemetryEnabled((bool) senderAsType.TelemetryEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_CredentialStorageModeIndex((int) senderAsType.CredentialStorageModeIndex, DATA_CHANGED);
                                bindings.Update_ViewModel_UpdateAvailable((bool) senderAsType.UpdateAvailable, DATA_CHANGED);
                                bindings.Update_ViewModel_HasNotifications((bool) senderAsType.HasNotifications, DATA_CHANGED);
                                bindings.Update_ViewModel_Notifications((global::System.Collections.ObjectModel.ObservableCollection<drarenix.Tools.AppNotificationItem>) senderAsType.Notifications, DATA_CHANGED);
                                bindings.Update_ViewModel_LatestVersion((string) senderAsType.LatestVersion, DATA_CHANGED);
                                bindings.Update_ViewModel_UpdateDownloadUrl((string) senderAsType.UpdateDownloadUrl, DATA_CHANGED);
                                bindings.Update_ViewModel_UpdateCheckBusy((bool) senderAsType.UpdateCheckBusy, DATA_CHANGED);
                                bindings.Update_ViewModel_UpdateStatusMessage((string) senderAsType.UpdateStatusMessage, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (propName)
                            {
                                case "ThirdPartyLibraries":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_ThirdPartyLibraries(senderAsType.ThirdPartyLibraries, DATA_CHANGED);
                                    break;
                                case "HasPlugins":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_HasPlugins((bool) senderAsType.HasPlugins, DATA_CHANGED);
                                    break;
                                case "ShowSharedLicensePanel":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_ShowSharedLicensePanel((bool) senderAsType.ShowSharedLicensePanel, DATA_CHANGED);
                                    break;
                                case "ShowPortableManagementSection":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_ShowPortableManagementSection((bool) senderAsType.ShowPortableManagementSection, DATA_CHANGED);
                                    break;
                                case "ShowCreatePortableSection":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_ShowCreatePortableSection((bool) senderAsType.ShowCreatePortableSection, DATA_CHANGED);
                                    break;
                                case "ShowLicenseActivationSection":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_ShowLicenseActivationSection((bool) senderAsType.ShowLicenseActivationSection, DATA_CHANGED);
                                    break;
                                case "LicenseIsActive":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_LicenseIsActive((bool) senderAsType.LicenseIsActive, DATA_CHANGED);
                                    break;
                                case "LicenseStatusMessage":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_LicenseStatusMessage((string) senderAsType.LicenseStatusMessage, DATA_CHANGED);
                                    break;
                                case "LicenseActivationError":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_LicenseActivationError((string) senderAsType.LicenseActivationError, DATA_CHANGED);
                                    break;
                                case "LicenseKeyInput":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_LicenseKeyInput((string) senderAsType.LicenseKeyInput, DATA_CHANGED);
                                    break;
                                case "IsCreatingPortable":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_IsCreatingPortable((bool) senderAsType.IsCreatingPortable, DATA_CHANGED);
                                    break;
                                case "CreatePortableStatusMessage":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_CreatePortableStatusMessage((string) senderAsType.CreatePortableStatusMessage, DATA_CHANGED);
                                    break;
                                case "ShowRegisterPanel":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_ShowRegisterPanel((bool) senderAsType.ShowRegisterPanel, DATA_CHANGED);
                                    break;
                                case "ShowVerificationPanel":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_ShowVerificationPanel((bool) senderAsType.ShowVerificationPanel, DATA_CHANGED);
                                    break;
                                case "ShowRegisteredPanel":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_ShowRegisteredPanel((bool) senderAsType.ShowRegisteredPanel, DATA_CHANGED);
                                    break;
                                case "GeneratedKeys":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_GeneratedKeys((global::System.Collections.ObjectModel.ObservableCollection<global::PortableKeyInfo>) senderAsType.GeneratedKeys, DATA_CHANGED);
                                    break;
                                case "IsPortableKeyBeingGenerated":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_IsPortableKeyBeingGenerated((bool) senderAsType.IsPortableKeyBeingGenerated, DATA_CHANGED);
                                    break;
                                case "SlotsInfo":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_SlotsInfo((string) senderAsType.SlotsInfo, DATA_CHANGED);
                                    break;
                                case "EmailVerificationMessage":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_EmailVerificationMessage((string) senderAsType.EmailVerificationMessage, DATA_CHANGED);
                                    break;
                                case "VerificationCode":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_VerificationCode((string) senderAsType.VerificationCode, DATA_CHANGED);
                                    break;
                                case "RegistrationEmail":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_RegistrationEmail((string) senderAsType.RegistrationEmail, DATA_CHANGED);
                                    break;
                                case "ShowSubscriptionManagement":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_ShowSubscriptionManagement((bool) senderAsType.ShowSubscriptionManagement, DATA_CHANGED);
                                    break;
                                case "SubscriptionStatusText":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_SubscriptionStatusText((string) senderAsType.SubscriptionStatusText, DATA_CHANGED);
                                    break;
                                case "CanBuyUnlimitedSubscription":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_CanBuyUnlimitedSubscription((bool) senderAsType.CanBuyUnlimitedSubscription, DATA_CHANGED);
                                    break;
                                case "CanBuySubscriptionSlots50":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_CanBuySubscriptionSlots50((bool) senderAsType.CanBuySubscriptionSlots50, DATA_CHANGED);
                                    break;
                                case "WebsiteLicenseIsActive":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_WebsiteLicenseIsActive((bool) senderAsType.WebsiteLicenseIsActive, DATA_CHANGED);
                                    break;
                                case "WebsiteLicenseStatusMessage":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_WebsiteLicenseStatusMessage((string) senderAsType.WebsiteLicenseStatusMessage, DATA_CHANGED);
                                    break;
                                case "WebsiteLicenseActivationError":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_WebsiteLicenseActivationError((string) senderAsType.WebsiteLicenseActivationError, DATA_CHANGED);
                                    break;
                                case "WebsiteSubscriptionIsActive":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_WebsiteSubscriptionIsActive((bool) senderAsType.WebsiteSubscriptionIsActive, DATA_CHANGED);
                                    break;
                                case "WebsiteSubscriptionStatusText":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_WebsiteSubscriptionStatusText((string) senderAsType.WebsiteSubscriptionStatusText, DATA_CHANGED);
                                    break;
                                case "CanManageWebsiteSubscription":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_CanManageWebsiteSubscription((bool) senderAsType.CanManageWebsiteSubscription, DATA_CHANGED);
                                    break;
                                case "WebsiteLicenseKeyInput":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_WebsiteLicenseKeyInput((string) senderAsType.WebsiteLicenseKeyInput, DATA_CHANGED);
                                    break;
                                case "CanBuyLicense":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_CanBuyLicense((bool) senderAsType.CanBuyLicense, DATA_CHANGED);
                                    break;
                                case "ShowRecoveryCodePanel":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_ShowRecoveryCodePanel((bool) senderAsType.ShowRecoveryCodePanel, DATA_CHANGED);
                                    break;
                                case "RecoveryCode":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_RecoveryCode((string) senderAsType.RecoveryCode, DATA_CHANGED);
                                    break;
                                case "RecoveryEmail":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_RecoveryEmail((string) senderAsType.RecoveryEmail, DATA_CHANGED);
                                    break;
                                case "StoreLicenseIsActive":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_StoreLicenseIsActive((bool) senderAsType.StoreLicenseIsActive, DATA_CHANGED);
                                    break;
                                case "StoreLicenseStatusMessage":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_StoreLicenseStatusMessage((string) senderAsType.StoreLicenseStatusMessage, DATA_CHANGED);
                                    break;
                                case "ShowSupportPortalLink":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_ShowSupportPortalLink((bool) senderAsType.ShowSupportPortalLink, DATA_CHANGED);
                                    break;
                                case "BackupEnabled":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_BackupEnabled((bool) senderAsType.BackupEnabled, DATA_CHANGED);
                                    break;
                                case "BackupKeepCount":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_BackupKeepCount((int) senderAsType.BackupKeepCount, DATA_CHANGED);
                                    break;
                                case "HasPluginProperties":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_HasPluginProperties((bool) senderAsType.HasPluginProperties, DATA_CHANGED);
                                    break;
                                case "PluginCustomProperties":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_PluginCustomProperties((global::System.Collections.ObjectModel.ObservableCollection<drarenix.PCList.ViewModels.CustomPropertyEntryViewModel>) senderAsType.PluginCustomProperties, DATA_CHANGED);
                                    break;
                                case "SelectedExportGroup":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_SelectedExportGroup((drarenix.PCList.Classes.DeviceGroup) senderAsType.SelectedExportGroup, DATA_CHANGED);
                                    break;
                                case "AliveCheckEnabled":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_AliveCheckEnabled((bool) senderAsType.AliveCheckEnabled, DATA_CHANGED);
                                    break;
                                case "AliveCheckIntervalSeconds":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_AliveCheckIntervalSeconds((int) senderAsType.AliveCheckIntervalSeconds, DATA_CHANGED);
                                    break;
                                case "AliveCheckParallelism":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_AliveCheckParallelism((int) senderAsType.AliveCheckParallelism, DATA_CHANGED);
                                    break;
                                case "ThemeIndex":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_ThemeIndex((int) senderAsType.ThemeIndex, DATA_CHANGED);
                                    break;
                                case "TelemetryEnabled":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_TelemetryEnabled((bool) senderAsType.TelemetryEnabled, DATA_CHANGED);
                                    break;
                                case "CredentialStorageModeIndex":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_CredentialStorageModeIndex((int) senderAsType.CredentialStorageModeIndex, DATA_CHANGED);
                                    break;
                                case "UpdateAvailable":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_UpdateAvailable((bool) senderAsType.UpdateAvailable, DATA_CHANGED);
                                    break;
                                case "HasNotifications":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_HasNotifications((bool) senderAsType.HasNotifications, DATA_CHANGED);
                                    break;
                                case "Notifications":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_Notifications((global::System.Collections.ObjectModel.ObservableCollection<drarenix.Tools.AppNotificationItem>) senderAsType.Notifications, DATA_CHANGED);
                                    break;
                                case "LatestVersion":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_LatestVersion((string) senderAsType.LatestVersion, DATA_CHANGED);
                                    break;
                                case "UpdateDownloadUrl":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_UpdateDownloadUrl((string) senderAsType.UpdateDownloadUrl, DATA_CHANGED);
                                    break;
                                case "UpdateCheckBusy":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_UpdateCheckBusy((bool) senderAsType.UpdateCheckBusy, DATA_CHANGED);
                                    break;
                                case "UpdateStatusMessage":
                                    if (senderAsType != null)
                                    bindings.Update_ViewModel_UpdateStatusMessage((string) senderAsType.UpdateStatusMessage, DATA_CHANGED);
                                    break;
                            }
                        }
                        bindings.CompleteUpdate(DATA_CHANGED);
                    }
                }

                public void UpdateChildListeners_ViewModel(drarenix.PCList.ViewModels.SettingsViewModel obj)
                {
                    if (obj != this.cache_ViewModel)
                    {
                        if (this.cache_ViewModel != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_ViewModel).PropertyChanged -= PropertyChanged_ViewModel;
                            this.cache_ViewModel = null;
                        }
                        if (obj != null)
                        {
                            this.cache_ViewModel = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel;
                        }
                    }
                }

                public void PropertyChanged_ViewModel_GeneratedKeys(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    SettingsPage_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        var senderAsType = sender as global::System.Collections.ObjectModel.ObservableCollection<global::PortableKeyInfo>;
                        if (string.IsNullOrEmpty(propName))
                        {
                        }
                        else
                        {
                            switch (propName)
                            {
                            }
                        }
                    bindings.CompleteUpdate(DATA_CHANGED);
                    }
                }

                public void CollectionChanged_ViewModel_GeneratedKeys(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    SettingsPage_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        var senderAsType = sender as global::System.Collections.ObjectModel.ObservableCollection<global::PortableKeyInfo>;
                        bindings.CompleteUpdate(DATA_CHANGED);
                    }
                }
            }
        }
    }
}

#pragma warning restore 1591
