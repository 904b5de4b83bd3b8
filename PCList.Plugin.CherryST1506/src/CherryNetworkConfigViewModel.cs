/*
 * Backs an editor for one network interface's address settings: the constructor fills the fields
 * from a fetched configuration, the user edits them through bindable properties, and the save
 * command builds a request and hands it to the save delegate given by the caller. While a save
 * runs, IsSaving is true and CanSave is false. Failures appear in ErrorMessage rather than being
 * thrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading.Tasks;

namespace PCList.Plugin.CherryST1506
{
    internal partial class CherryNetworkConfigViewModel : ObservableObject
    {
        private readonly string _networkInterface;
        private readonly Func<SetNetworkConfigurationRequest, Task> _save;

        [ObservableProperty] private bool _useDhcp;
        [ObservableProperty] private string _ipAddress = "";
        [ObservableProperty] private string _ipNetmask = "";
        [ObservableProperty] private string _gateway = "";
        [ObservableProperty] private string _dns1 = "";
        [ObservableProperty] private string _dns2 = "";
        [ObservableProperty] private bool _isSaving;
        [ObservableProperty] private string _statusText = "";
        [ObservableProperty] private string _errorMessage = "";

        /// <summary>
        /// Inverse view of UseDhcp, so the UI can bind a second option to the same state.
        /// </summary>
        public bool IsStaticIp
        {
            get => !UseDhcp;
            set => UseDhcp = !value;
        }

        public bool CanSave => !IsSaving;

        public CherryNetworkConfigViewModel(
            string networkInterface,
            GetNetworkConfigurationResponse initial,
            Func<SetNetworkConfigurationRequest, Task> save)
        {
            _networkInterface = networkInterface;
            _save = save;
            // A null UseDhcp falls back to comparing the mode text, so a null flag with mode
            // "Static" gives false.
            UseDhcp = initial.UseDhcp ?? initial.NetworkMode == "Dhcp";
            IpAddress = initial.IpAddress ?? "";
            IpNetmask = initial.IpNetmask ?? "";
            Gateway = initial.Gateway ?? "";
            Dns1 = initial.Dns1 ?? "";
            Dns2 = initial.Dns2 ?? "";
        }

        /// <summary>
        /// The computed properties have no fields of their own, so they must raise their change
        /// notices from these hooks.
        /// </summary>
        partial void OnUseDhcpChanged(bool value) => OnPropertyChanged(nameof(IsStaticIp));

        partial void OnIsSavingChanged(bool value) => OnPropertyChanged(nameof(CanSave));

        [RelayCommand]
        private async Task SaveAsync()
        {
            ErrorMessage = "";
            IsSaving = true;
            StatusText = "Saving…";
            try
            {
                var request = new SetNetworkConfigurationRequest
                {
                    NetworkInterface = _networkInterface,
                    UseDhcp = UseDhcp,
                    IpAddress = UseDhcp ? "" : IpAddress,
                    IpNetmask = UseDhcp ? "" : IpNetmask,
                    Dns1 = Dns1,
                    Dns2 = Dns2,
                    Gateway = UseDhcp ? "" : Gateway,
                };
                await _save(request);
                StatusText = "Saved.";
            }
            catch (CherryApiException ex)
            {
                StatusText = "";
                // API errors are translated; any other exception shows its raw message.
                ErrorMessage = CherryErrors.Translate(ex.ApiError);
            }
            catch (Exception ex)
            {
                StatusText = "";
                ErrorMessage = ex.Message;
            }
            finally
            {
                // Runs on success and failure alike, so CanSave returns to true.
                IsSaving = false;
            }
        }
    }
}
