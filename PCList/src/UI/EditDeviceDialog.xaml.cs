using drarenix.PCList.Classes;
using drarenix.PCList.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace drarenix.PCList.UI;

/// <summary>
/// Adds a device, edits one or batch-edits several: identity, type, alive check, access tools,
/// custom properties per plugin and the device's event log.
/// </summary>
public sealed partial class EditDeviceDialog : ContentDialog
{
	// The devices edited; empty when a device is added.
	private readonly IReadOnlyList<NetworkDevice> _devices;

	public EditDeviceViewModel ViewModel { get; }

	/// <summary>
	/// Adds a device when none is given, edits one, or several at once (only the fields changed
	/// are applied).
	/// </summary>
	public EditDeviceDialog(IReadOnlyList<NetworkDevice> devices)
	{
		ViewModel = devices.Count switch
		{
			0 => new EditDeviceViewModel(),
			1 => new EditDeviceViewModel(devices[0]),
			_ => new EditDeviceViewModel(devices)
		};
		_devices = devices;
		this.InitializeComponent();
		this.Title = ViewModel.DialogTitle;
		// Filled here, before the bindings start, so the current type is selected.
		cmbDeviceType.ItemsSource = ViewModel.DeviceTypes;
		cmbDeviceType.SelectedIndex = Array.IndexOf(ViewModel.DeviceTypes, ViewModel.DeviceType);
	}

	public static string ResultGlyph(bool success) => success ? "\uE73E" : "\uE783";

	/// <summary>
	/// Shows the dialog and stores what is saved; null when it was cancelled.
	/// </summary>
	public async Task<DeviceListManager.AddDeviceResult?> ShowAndSaveAsync()
	{
		if (await ShowAsync() != ContentDialogResult.Primary) return null;
		return await SaveAsync(ViewModel, _devices);
	}

	/// <summary>
	/// Stores the devices of a saved view model through DeviceListManager, then their custom
	/// values: the new device (or the known one it matches), the edited one, or each of a batch.
	/// </summary>
	internal static async Task<DeviceListManager.AddDeviceResult> SaveAsync(EditDeviceViewModel viewModel, IReadOnlyList<NetworkDevice> devices)
	{
		if (viewModel.IsMultiEdit)
		{
			foreach (var device in devices)
			{
				await DeviceListManager.UpdateDeviceAsync(device);
				await viewModel.SaveCustomPropertiesAsync(device.DBID);
			}
			return DeviceListManager.AddDeviceResult.Updated;
		}

		var saved = viewModel.PendingPropertySave!;
		var result = DeviceListManager.AddDeviceResult.Updated;
		if (devices.Count == 0)
			result = DeviceListManager.AddDeviceOrUpdate(saved, out saved, "manual");
		else
			await DeviceListManager.UpdateDeviceAsync(saved);
		if (result != DeviceListManager.AddDeviceResult.TrialLimitReached)
			await viewModel.SaveCustomPropertiesAsync(saved.DBID);
		return result;
	}

	private void cmbDeviceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (cmbDeviceType.SelectedIndex >= 0)
			ViewModel.DeviceType = ViewModel.DeviceTypes[cmbDeviceType.SelectedIndex];
	}

	/// <summary>
	/// Keeps the dialog open while a single device has no name.
	/// </summary>
	private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
	{
		args.Cancel = !ViewModel.TrySave();
		if (args.Cancel) txtName.Focus(FocusState.Programmatic);
	}
}
