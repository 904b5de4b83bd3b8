/*
 * Keeps a width and a visible flag for each of ten list columns and lays them onto grids. Load
 * reads both from comma-separated settings strings, each Save method serializes one back and
 * stores it through a new database connection, and ApplyWidths and ApplyHeaderVisibility push the
 * state onto the row and header grids. Column 0 has no stored visibility and is never hidden by
 * these methods.
 */
namespace drarenix.PCList.UI;

/// <summary>
/// Manages column widths and visibility for the main list view.
/// Widths and visibility are stored as DB settings.
/// </summary>
internal sealed class ColumnLayoutManager
{
	/// <summary>
	/// Index i matches grid column i; the length of this array fixes how many columns are tracked.
	/// </summary>
	private static readonly double[] _defaultWidths = { 32, 180, 120, 140, 120, 260, 110, 130, 160, 90 };
	/// <summary>
	/// Per-column floors; GetMinWidth falls back to MinWidth for indices past this array.
	/// </summary>
	private static readonly double[] _minWidths     = { 32, 80,  90,  120, 100, 220, 100, 115, 100, 70 };
	public const double MinWidth = 40;

	public sealed class ColumnState
	{
		public double Width;
		public bool   Visible = true;
	}

	public ColumnState[] Columns { get; } = _defaultWidths.Select(w => new ColumnState { Width = w }).ToArray();

	public void Load()
	{
		// Without an initialized database the defaults stay in place.
		if (!drarenix.PCList.Database.DBConn.Initialized) return;

		var widthsStr = SQLBasedSettings.Current.ListColumnWidths;
		if (!string.IsNullOrEmpty(widthsStr))
		{
			var parts = widthsStr.Split(',');
			// Extra parts are ignored and unparsable ones keep the prior width; "200,50" gives
			// column 0 max(32,200)=200 and column 1 max(80,50)=80.
			for (int i = 0; i < parts.Length && i < Columns.Length; i++)
				if (double.TryParse(parts[i], System.Globalization.NumberStyles.Float,
					System.Globalization.CultureInfo.InvariantCulture, out var w))
					Columns[i].Width = Math.Max(GetMinWidth(i), w);
		}

		var visStr = SQLBasedSettings.Current.ListColumnVisibility;
		if (!string.IsNullOrEmpty(visStr))
		{
			var parts = visStr.Split(',');
			// Part i controls column i+1, so "1,0" shows column 1 and hides column 2; any value
			// except "0" counts as visible.
			for (int i = 0; i < parts.Length && i + 1 < Columns.Length; i++)
				Columns[i + 1].Visible = parts[i] != "0";
		}
	}

	public async Task SaveWidthsAsync()
	{
		// F0 with the invariant culture writes whole numbers Load can parse back, so 123.6 is
		// stored as "124".
		SQLBasedSettings.Current.ListColumnWidths =
			string.Join(",", Columns.Select(c => c.Width.ToString("F0",
				System.Globalization.CultureInfo.InvariantCulture)));
		await SaveColumnSettingAsync(nameof(SQLBasedSettings.Current.ListColumnWidths),
			SQLBasedSettings.Current.ListColumnWidths);
	}

	public async Task SaveVisibilityAsync()
	{
		SQLBasedSettings.Current.ListColumnVisibility =
			string.Join(",", Columns.Skip(1).Select(c => c.Visible ? "1" : "0"));
		await SaveColumnSettingAsync(nameof(SQLBasedSettings.Current.ListColumnVisibility),
			SQLBasedSettings.Current.ListColumnVisibility);
	}

	private static async Task SaveColumnSettingAsync(string name, string value)
	{
		// Each save opens, commits and disposes its own connection.
		await using var conn = drarenix.PCList.Database.DBConn.CreateNew();
		await SQLBasedSettings.StoreSetting(conn, name, value);
		await conn.SaveChangesAsync();
	}

	public void ApplyWidths(Microsoft.UI.Xaml.Controls.Grid grid)
	{
		for (int i = 0; i < Columns.Length && i < grid.ColumnDefinitions.Count; i++)
		{
			// Hidden columns collapse to width 0; visible ones are clamped to their floor even if
			// Width was set lower.
			grid.ColumnDefinitions[i].Width = Columns[i].Visible
				? new Microsoft.UI.Xaml.GridLength(Math.Max(GetMinWidth(i), Columns[i].Width))
				: new Microsoft.UI.Xaml.GridLength(0);
		}

		ApplyChildVisibility(grid);
	}

	// Returns the minimum allowed width for the given column index.
	public static double GetMinWidth(int columnIndex)
		=> columnIndex >= 0 && columnIndex < _minWidths.Length ? _minWidths[columnIndex] : MinWidth;

	private void ApplyChildVisibility(Microsoft.UI.Xaml.Controls.Grid grid)
	{
		// Child cells follow the visibility of the column they sit in; column 0 always stays visible
		foreach (Microsoft.UI.Xaml.UIElement child in grid.Children)
		{
			if (child is not Microsoft.UI.Xaml.FrameworkElement fe) continue;
			var col = Microsoft.UI.Xaml.Controls.Grid.GetColumn(fe);
			if (col < 1 || col >= Columns.Length) continue;
			fe.Visibility = Columns[col].Visible
				? Microsoft.UI.Xaml.Visibility.Visible
				: Microsoft.UI.Xaml.Visibility.Collapsed;
		}
	}

	/// <summary>
	/// Same rule as ApplyChildVisibility, for the header grid, leaving widths untouched.
	/// </summary>
	public void ApplyHeaderVisibility(Microsoft.UI.Xaml.Controls.Grid headerGrid)
	{
		foreach (Microsoft.UI.Xaml.UIElement child in headerGrid.Children)
		{
			if (child is not Microsoft.UI.Xaml.FrameworkElement fe) continue;
			var col = Microsoft.UI.Xaml.Controls.Grid.GetColumn(fe);
			if (col < 1 || col >= Columns.Length) continue;
			fe.Visibility = Columns[col].Visible
				? Microsoft.UI.Xaml.Visibility.Visible
				: Microsoft.UI.Xaml.Visibility.Collapsed;
		}
	}
}
