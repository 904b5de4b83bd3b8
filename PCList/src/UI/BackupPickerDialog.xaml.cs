/*
 * Dialog listing the given backup labels in a combo box, first preselected, exposing the chosen
 * position as an index.
 */
using Microsoft.UI.Xaml.Controls;

namespace drarenix.PCList.UI;

public sealed partial class BackupPickerDialog : ContentDialog
{
	public int SelectedIndex => BackupCombo.SelectedIndex;

	public BackupPickerDialog(IEnumerable<string> backupLabels)
	{
		this.InitializeComponent();
		BackupCombo.ItemsSource = backupLabels.ToList();
		BackupCombo.SelectedIndex = 0;
	}
}
