using drarenix.PCList.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace drarenix.PCList.UI;

/// <summary>
/// Editor for one custom property field: a text box, number box, select list or yes/no switch,
/// as the field's data type says. Edits are written into Field.Value.
/// </summary>
public sealed partial class CustomPropertyFieldControl : UserControl
{
	public static readonly DependencyProperty FieldProperty = DependencyProperty.Register(
		nameof(Field), typeof(IFieldEditorViewModel), typeof(CustomPropertyFieldControl),
		new PropertyMetadata(null, (d, _) => ((CustomPropertyFieldControl)d).ShowField()));

	public IFieldEditorViewModel? Field
	{
		get => (IFieldEditorViewModel?)GetValue(FieldProperty);
		set => SetValue(FieldProperty, value);
	}

	// Set while the editor is filled from the field, so that filling writes nothing back.
	private bool _showing;

	public CustomPropertyFieldControl()
	{
		this.InitializeComponent();
	}

	private void ShowField()
	{
		var field = Field;
		var type = field?.DataType;
		txtValue.Visibility = type == CustomPropertyDataType.Text ? Visibility.Visible : Visibility.Collapsed;
		numValue.Visibility = type == CustomPropertyDataType.Numeric ? Visibility.Visible : Visibility.Collapsed;
		cmbValue.Visibility = type == CustomPropertyDataType.SelectList ? Visibility.Visible : Visibility.Collapsed;
		tglValue.Visibility = type == CustomPropertyDataType.Boolean ? Visibility.Visible : Visibility.Collapsed;
		if (field is null) return;

		_showing = true;
		try
		{
			switch (field.DataType)
			{
				case CustomPropertyDataType.Numeric:
					numValue.Header = field.DisplayName;
					// An empty value shows as an empty box rather than zero.
					numValue.Value = field.Value.Length == 0 ? double.NaN : field.NumericValue;
					break;
				case CustomPropertyDataType.SelectList:
					cmbValue.Header = field.DisplayName;
					cmbValue.ItemsSource = field.SelectOptions;
					cmbValue.SelectedItem = field.Value;
					break;
				case CustomPropertyDataType.Boolean:
					tglValue.Header = field.DisplayName;
					tglValue.IsOn = field.BoolValue;
					break;
				default:
					txtValue.Header = field.DisplayName;
					txtValue.Text = field.Value;
					break;
			}
		}
		finally
		{
			_showing = false;
		}
	}

	private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
	{
		if (!_showing && Field is { } field) field.Value = txtValue.Text;
	}

	private void numValue_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
	{
		if (_showing || Field is not { } field) return;
		// A cleared box clears the value.
		if (double.IsNaN(args.NewValue)) field.Value = string.Empty;
		else field.NumericValue = args.NewValue;
	}

	private void cmbValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (!_showing && Field is { } field && cmbValue.SelectedItem is string option) field.Value = option;
	}

	private void tglValue_Toggled(object sender, RoutedEventArgs e)
	{
		if (!_showing && Field is { } field) field.BoolValue = tglValue.IsOn;
	}
}
