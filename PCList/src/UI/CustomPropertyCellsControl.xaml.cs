using drarenix.PCList.Classes;
using drarenix.PCList.Plugins;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace drarenix.PCList.UI;

/// <summary>
/// The custom property cells of one device row: a cell per definition shown in the list (of an
/// enabled plugin or user-defined), in the order and widths of the export columns.
/// </summary>
public sealed partial class CustomPropertyCellsControl : UserControl
{
	public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(
		nameof(Values), typeof(Dictionary<int, string>), typeof(CustomPropertyCellsControl),
		new PropertyMetadata(null, (d, _) => ((CustomPropertyCellsControl)d).ShowValues()));

	public Dictionary<int, string>? Values
	{
		get => (Dictionary<int, string>?)GetValue(ValuesProperty);
		set => SetValue(ValuesProperty, value);
	}

	public CustomPropertyCellsControl()
	{
		this.InitializeComponent();
	}

	internal void ShowValues()
	{
		CellsPanel.Children.Clear();
		foreach (var def in CustomPropertyManager.Definitions
			.Where(def => def.ShowInList)
			.Where(def => PluginLoader.IsPluginEnabled(def.PluginId!))
			.OrderBy(def => def.SortOrder)
			.ThenBy(def => def.DisplayName))
		{
			CellsPanel.Children.Add(new TextBlock
			{
				Text = Values?.GetValueOrDefault(def.DBID, "") ?? "",
				Width = def.ListColumnWidth,
				Padding = new Thickness(4, 0, 4, 0),
				VerticalAlignment = VerticalAlignment.Center,
				TextTrimming = TextTrimming.CharacterEllipsis
			});
		}
	}
}
