/*
 * Hosts several sessions in one window, either as tabs or as a grid of tiles, and keeps each
 * session's separately created host window lined up with a XAML Border placeholder. Each host is
 * positioned in screen pixels, not laid out by XAML. So every layout event leads into SyncHost,
 * which measures a placeholder with GetScreenBounds and calls Resize. These events are
 * AppWindow.Changed, a 100 ms position poll, placeholder SizeChanged, tab selection and grid
 * recalculation. The _sessions list, _gridModeActive and _scaleToFit are shared by all handlers,
 * and toolbar choices are written back to SQLBasedSettings.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using drarenix.PCList.Helper;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WinRT.Interop;

namespace drarenix.PCList.UI
{
	public sealed partial class RdpTabWindow : Window
	{
		/// <summary>
		/// Tile rows keep the content area at 16:9, so a 640 px wide tile gets 360 px of content
		/// plus the header.
		/// </summary>
		private const double TileContentAspectRatio = 16.0 / 9.0;
		/// <summary>
		/// Added to each grid row for the title and close button row; it is fixed here, not
		/// measured from that header.
		/// </summary>
		private const double TileHeaderHeight = 36;

		/// <summary>
		/// Used by ClientToScreen for coordinate conversion and passed to every host constructor.
		/// </summary>
		private IntPtr _windowHwnd;
		private bool _gridModeActive;
		private bool _scaleToFit;

		[DllImport("user32.dll")]
		private static extern bool ClientToScreen(IntPtr hwnd, ref POINT pt);

		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hwnd);

		/// <summary>
		/// One per session: the tab placeholder and the tile placeholder both exist for the whole
		/// session, and the current mode decides which one drives the host's bounds.
		/// </summary>
		private sealed class SessionEntry
		{
			public required TabViewItem Tab { get; init; }
			public required Border TabPlaceholder { get; init; }
			public required Border TileWrapper { get; init; }
			public required Border TilePlaceholder { get; init; }
			public required ITabHostControl Host { get; set; }
			public Border ActivePlaceholder(bool gridMode) => gridMode ? TilePlaceholder : TabPlaceholder;
		}

		private struct POINT
		{
			public int x;
			public int y;
		}

		/// <summary>
		/// List order is the tile order; index i lands at row i / colCount, column i % colCount.
		/// </summary>
		private readonly List<SessionEntry> _sessions = [];
		private readonly SemaphoreSlim _dialogLock = new(1, 1);

		/// <summary>
		/// Last position and size seen by the poll timer; both start at zero, so the first tick
		/// normally counts as a change and syncs.
		/// </summary>
		private Windows.Graphics.PointInt32 _lastAppWindowPos;
		private Windows.Graphics.SizeInt32 _lastAppWindowSize;

		public RdpTabWindow()
		{
			InitializeComponent();
			_windowHwnd = WindowNative.GetWindowHandle(this);

			// Runs on every AppWindow change without comparing values; the timer below only acts
			// when position or client size actually differ from the last tick.
			AppWindow.Changed += (_, _) =>
			{
				if (_gridModeActive)
					RecalculateGridLayout();
				else
					SyncActiveHost();
			};

			var syncTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
			syncTimer.Tick += (_, _) =>
			{
				var pos = AppWindow.Position;
				var size = AppWindow.ClientSize;
				bool changed = pos.X != _lastAppWindowPos.X || pos.Y != _lastAppWindowPos.Y ||
							   size.Width != _lastAppWindowSize.Width || size.Height != _lastAppWindowSize.Height;
				if (!changed) return;
				_lastAppWindowPos = pos;
				_lastAppWindowSize = size;
				if (_gridModeActive)
					RecalculateGridLayout();
				else
					SyncActiveHost();
			};
			syncTimer.Start();

			// The timer is stopped before the hosts are disposed, so no later tick resizes a
			// disposed host.
			Closed += (_, _) =>
			{
				syncTimer.Stop();
				foreach (var entry in _sessions)
					entry.Host.Dispose();
				_sessions.Clear();
			};

			InitToolbarFromSettings();
		}

		public void AddRdpSession(string server, string label, string username, string password, string domain,
			int? resolutionWidth = null, int? resolutionHeight = null, string? clientHostname = null,
			bool useFreeRdpEngine = false)
		{
			// The factory receives the placeholder that is current at creation time and reads its
			// screen bounds once; later moves go through SyncHost. ConnectFailed is routed through
			// DispatcherQueue so the header change and dialog run on the UI thread.
			AddSession(label, placeholder =>
			{
				var (rx, ry, rw, rh) = GetScreenBounds(placeholder);
				if (useFreeRdpEngine)
				{
					var host = new FreeRdpWinFormsHost(label, server, username, password, domain, clientHostname, _windowHwnd,
						rx, ry, rw, rh, resolutionWidth, resolutionHeight, _scaleToFit);
					host.ConnectFailed += ex => DispatcherQueue.TryEnqueue(() => ShowHostConnectionError(host, ex));
					return host;
				}
				else
				{
					var host = new RdpWinFormsHost(label, server, username, password, domain, _windowHwnd,
						rx, ry, rw, rh, resolutionWidth, resolutionHeight, _scaleToFit);
					host.ConnectFailed += ex => DispatcherQueue.TryEnqueue(() => ShowHostConnectionError(host, ex));
					return host;
				}
			});
		}

		public void AddProcessSession(string label, ProcessStartInfo psi)
		{
			AddSession(label, placeholder =>
			{
				var (rx, ry, rw, rh) = GetScreenBounds(placeholder);
				return new ProcessHostControl(label, psi, _windowHwnd, rx, ry, rw, rh);
			});
		}

		/// <summary>
		/// The tab is added and selected before the host is built, so the placeholder is already in
		/// the tree when the factory measures it. If the factory throws, no SessionEntry is stored.
		/// The tab stays with an "(Error)" header, and closing it later only removes the tab.
		/// </summary>
		private void AddSession(string label, Func<FrameworkElement, ITabHostControl> createHost)
		{
			var tabPlaceholder = new Border
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
			};
			var tab = new TabViewItem { Header = label, Content = tabPlaceholder };

			var (tileWrapper, tilePlaceholder) = BuildTileWrapper(label);

			// In tab mode the wrapper stays detached until SetDisplayMode switches to grid and
			// attaches it.
			if (_gridModeActive)
				TileGrid.Children.Add(tileWrapper);

			RdpTabView.TabItems.Add(tab);
			RdpTabView.SelectedItem = tab;

			try
			{
				var placeholder = _gridModeActive ? tilePlaceholder : tabPlaceholder;
				var host = createHost(placeholder);
				var entry = new SessionEntry
				{
					Tab = tab,
					TabPlaceholder = tabPlaceholder,
					TileWrapper = tileWrapper,
					TilePlaceholder = tilePlaceholder,
					Host = host
				};
				_sessions.Add(entry);

				if (_gridModeActive)
				{
					// Grid mode re-lays out every tile because one more session can add a row.
					RecalculateGridLayout();
					host.Show();
				}
				else
				{
					SyncHost(host, tabPlaceholder);
					host.Show();
				}

				// Both handlers capture this host and check the mode, so only the placeholder that
				// is currently shown moves the host.
				tabPlaceholder.SizeChanged += (_, _) =>
				{
					if (!_gridModeActive)
						SyncHost(host, tabPlaceholder);
				};

				tilePlaceholder.SizeChanged += (_, _) =>
				{
					if (_gridModeActive)
						SyncHost(host, tilePlaceholder);
				};
			}
			catch (Exception ex)
			{
				tab.Header = label + " (Error)";
				// No session holds the tile, so it leaves the grid.
				TileGrid.Children.Remove(tileWrapper);
				ShowConnectionError(label, ex.Message);
			}
		}

		/// <summary>
		/// WinUI allows one open ContentDialog at a time, so errors of sessions that fail together
		/// are shown one after another.
		/// </summary>
		private async void ShowConnectionError(string label, string message)
		{
			// The dialog is built before waiting. The finally block releases the lock even if
			// ShowAsync throws, so queued dialogs still open.
			var dlg = new ContentDialog
			{
				XamlRoot = Content.XamlRoot,
				Title = "Connection Error",
				Content = $"Error opening {label}:\n{message}",
				CloseButtonText = "OK"
			};
			await _dialogLock.WaitAsync();
			try { await dlg.ShowAsync(); }
			finally { _dialogLock.Release(); }
		}

		private (Border tileWrapper, Border tilePlaceholder) BuildTileWrapper(string label)
		{
			var titleText = new TextBlock
			{
				Text = label,
				VerticalAlignment = VerticalAlignment.Center,
				Margin = new Thickness(8, 0, 0, 0)
			};

			var closeButton = new Button
			{
				Content = "✕",
				Padding = new Thickness(6, 2, 6, 2),
				Margin = new Thickness(0, 0, 4, 0)
			};

			var headerGrid = new Grid();
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			Grid.SetColumn(titleText, 0);
			Grid.SetColumn(closeButton, 1);
			headerGrid.Children.Add(titleText);
			headerGrid.Children.Add(closeButton);

			var tilePlaceholder = new Border();

			var innerGrid = new Grid();
			innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			Grid.SetRow(headerGrid, 0);
			Grid.SetRow(tilePlaceholder, 1);
			innerGrid.Children.Add(headerGrid);
			innerGrid.Children.Add(tilePlaceholder);

			var tileWrapper = new Border
			{
				BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
				BorderThickness = new Thickness(1),
				Margin = new Thickness(4),
				Child = innerGrid
			};

			// Looks the session up by its wrapper at click time, so the button works wherever the
			// tile sits in the list.
			closeButton.Click += (_, _) => CloseSessionByTile(tileWrapper);

			return (tileWrapper, tilePlaceholder);
		}

		private void ShowHostConnectionError(ITabHostControl host, Exception ex)
		{
			// Find returns null when the session was closed before the queued error ran; the
			// dialog is still shown.
			var entry = _sessions.Find(s => s.Host == host);
			if (entry != null)
				entry.Tab.Header = host.Label + " (Error)";
			ShowConnectionError(host.Label, ex.Message);
		}

		/// <summary>
		/// The host is disposed before its tab and tile go away. Closing the last session closes
		/// the window; otherwise the remaining tiles or the active host are re-synced.
		/// </summary>
		private void CloseSessionByTile(Border tileWrapper)
		{
			var idx = _sessions.FindIndex(s => s.TileWrapper == tileWrapper);
			if (idx < 0) return;

			var entry = _sessions[idx];
			entry.Host.Dispose();
			_sessions.RemoveAt(idx);
			RdpTabView.TabItems.Remove(entry.Tab);
			TileGrid.Children.Remove(entry.TileWrapper);

			if (_sessions.Count == 0)
				Close();
			else if (_gridModeActive)
				RecalculateGridLayout();
			else
				SyncActiveHost();
		}

		private void RdpTabView_TabCloseRequested(TabView sender, TabViewTabCloseRequestedEventArgs e)
		{
			// A tab from a failed creation has no entry, so only the tab is removed. The window
			// closes on the tab count, which includes such error tabs.
			var idx = _sessions.FindIndex(s => s.Tab == e.Tab);
			if (idx >= 0)
			{
				_sessions[idx].Host.Dispose();
				TileGrid.Children.Remove(_sessions[idx].TileWrapper);
				_sessions.RemoveAt(idx);
			}
			sender.TabItems.Remove(e.Tab);

			if (sender.TabItems.Count == 0)
				Close();
			else if (!_gridModeActive)
				SyncActiveHost();
		}

		private void RdpTabView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Grid mode keeps every host visible, so tab selection must not hide any.
			if (_gridModeActive) return;
			var selected = RdpTabView.SelectedItem as TabViewItem;
			foreach (var entry in _sessions)
			{
				if (entry.Tab == selected)
				{
					SyncHost(entry.Host, entry.TabPlaceholder);
					entry.Host.Show();
				}
				else
				{
					entry.Host.Hide();
				}
			}
		}

		private void DisplayModeRadios_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Index 1 is grid mode, index 0 is tabs.
			bool grid = DisplayModeRadios.SelectedIndex == 1;
			GridOptionsPanel.Visibility = grid ? Visibility.Visible : Visibility.Collapsed;
			SetDisplayMode(grid);
		}

		private void GridLayoutRadios_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Index 0 means a fixed column count, index 1 means columns derived from a tile width.
			bool fixedColumns = GridLayoutRadios.SelectedIndex == 0;
			ColumnCountBox.Visibility = fixedColumns ? Visibility.Visible : Visibility.Collapsed;
			TileWidthPanel.Visibility = fixedColumns ? Visibility.Collapsed : Visibility.Visible;
			SQLBasedSettings.Current.RdpGridFixedColumns = fixedColumns;
			SQLBasedSettings.SaveSettings();
			if (_gridModeActive)
				RecalculateGridLayout();
		}

		private void ColumnCountBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
		{
			// A cleared NumberBox reports NaN; it is ignored, so the stored count stays. Other
			// values are clamped to at least 1, so 0 becomes 1.
			if (double.IsNaN(args.NewValue)) return;
			SQLBasedSettings.Current.RdpGridColumnCount = Math.Max(1, (int)args.NewValue);
			SQLBasedSettings.SaveSettings();
			if (_gridModeActive && GridLayoutRadios.SelectedIndex == 0)
				RecalculateGridLayout();
		}

		private void TileWidthSlider_ValueChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
		{
			// Clamped to 1 because RecalculateGridLayout divides the window width by this value.
			SQLBasedSettings.Current.RdpGridTileWidth = Math.Max(1, (int)e.NewValue);
			SQLBasedSettings.SaveSettings();
			if (_gridModeActive && GridLayoutRadios.SelectedIndex == 1)
				RecalculateGridLayout();
		}

		private void ScaleDisplayCheckBox_Click(object sender, RoutedEventArgs e)
		{
			_scaleToFit = ScaleDisplayCheckBox.IsChecked == true;
			SQLBasedSettings.Current.RdpScaleDisplay = _scaleToFit;
			SQLBasedSettings.SaveSettings();
			// Only the two remote host types take the flag at runtime; process hosts are left as
			// they are. New remote sessions get _scaleToFit through their constructors.
			foreach (var entry in _sessions)
			{
				if (entry.Host is RdpWinFormsHost rdpHost)
					rdpHost.SetScaleToFit(_scaleToFit);
				else if (entry.Host is FreeRdpWinFormsHost freeRdpHost)
					freeRdpHost.SetScaleToFit(_scaleToFit);
			}
		}

		private void InitToolbarFromSettings()
		{
			var s = SQLBasedSettings.Current;

			ColumnCountBox.Value = s.RdpGridColumnCount;
			TileWidthSlider.Value = s.RdpGridTileWidth;
			GridLayoutRadios.SelectedIndex = s.RdpGridFixedColumns ? 0 : 1;
			ColumnCountBox.Visibility = s.RdpGridFixedColumns ? Visibility.Visible : Visibility.Collapsed;
			TileWidthPanel.Visibility = s.RdpGridFixedColumns ? Visibility.Collapsed : Visibility.Visible;

			DisplayModeRadios.SelectedIndex = s.RdpGridModeEnabled ? 1 : 0;
			GridOptionsPanel.Visibility = s.RdpGridModeEnabled ? Visibility.Visible : Visibility.Collapsed;

			_gridModeActive = s.RdpGridModeEnabled;
			RdpTabView.Visibility = _gridModeActive ? Visibility.Collapsed : Visibility.Visible;
			TileScrollViewer.Visibility = _gridModeActive ? Visibility.Visible : Visibility.Collapsed;

			_scaleToFit = s.RdpScaleDisplay;
			ScaleDisplayCheckBox.IsChecked = _scaleToFit;
		}

		private void SetDisplayMode(bool gridMode)
		{
			// A repeated choice does nothing, so hosts are not re-shown and settings are not saved
			// again.
			if (gridMode == _gridModeActive) return;
			_gridModeActive = gridMode;

			RdpTabView.Visibility = gridMode ? Visibility.Collapsed : Visibility.Visible;
			TileScrollViewer.Visibility = gridMode ? Visibility.Visible : Visibility.Collapsed;

			foreach (var entry in _sessions)
			{
				if (gridMode)
				{
					// The Contains check keeps a wrapper from being added twice, which would
					// throw.
					if (!TileGrid.Children.Contains(entry.TileWrapper))
						TileGrid.Children.Add(entry.TileWrapper);
				}
				else
				{
					TileGrid.Children.Remove(entry.TileWrapper);
				}
			}

			if (gridMode)
			{
				foreach (var entry in _sessions)
					entry.Host.Show();
				RecalculateGridLayout();
			}
			else
			{
				// Reuses the tab selection logic to show the selected host and hide the rest; the
				// handler does not read its event arguments.
				RdpTabView_SelectionChanged(RdpTabView, null!);
			}

			SQLBasedSettings.Current.RdpGridModeEnabled = gridMode;
			SQLBasedSettings.SaveSettings();
		}

		/// <summary>
		/// Worked example with the tile-width layout: a 1920 px viewer and a 600 px tile width give
		/// 3 columns. 7 sessions give 3 rows, each tile is 640 px wide, and rows are 360 + 36 = 396
		/// px. Session 4 lands at row 1, column 1.
		/// </summary>
		private void RecalculateGridLayout()
		{
			if (!_gridModeActive || _sessions.Count == 0)
			{
				TileGrid.RowDefinitions.Clear();
				TileGrid.ColumnDefinitions.Clear();
				return;
			}

			var settings = SQLBasedSettings.Current;
			// Before the scroll viewer has been measured its ActualWidth is 0, so the client width
			// is used instead.
			double totalWidth = TileScrollViewer.ActualWidth > 0
				? TileScrollViewer.ActualWidth
				: AppWindow.ClientSize.Width;

			int colCount;
			if (settings.RdpGridFixedColumns)
			{
				colCount = Math.Max(1, settings.RdpGridColumnCount);
			}
			else
			{
				colCount = Math.Max(1, (int)(totalWidth / Math.Max(1, settings.RdpGridTileWidth)));
			}

			int rowCount = (int)Math.Ceiling((double)_sessions.Count / colCount);

			double tileWidth = totalWidth / colCount;
			double rowHeight = (tileWidth / TileContentAspectRatio) + TileHeaderHeight;

			TileGrid.RowDefinitions.Clear();
			TileGrid.ColumnDefinitions.Clear();
			for (int c = 0; c < colCount; c++)
				TileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			for (int r = 0; r < rowCount; r++)
				TileGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(rowHeight, GridUnitType.Pixel) });

			for (int i = 0; i < _sessions.Count; i++)
			{
				var wrapper = _sessions[i].TileWrapper;
				Grid.SetRow(wrapper, i / colCount);
				Grid.SetColumn(wrapper, i % colCount);
			}

			// Deferred at low priority so XAML can apply the new rows and columns before
			// placeholder bounds are read; reading them right away would use the old layout.
			DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
			{
				foreach (var entry in _sessions)
				{
					SyncHost(entry.Host, entry.TilePlaceholder);
				}
			});
		}

		/// <summary>
		/// Only the selected tab's host is synced; the hidden hosts are synced when their tab is
		/// selected.
		/// </summary>
		private void SyncActiveHost()
		{
			var selected = RdpTabView.SelectedItem as TabViewItem;
			foreach (var entry in _sessions)
			{
				if (entry.Tab == selected)
					SyncHost(entry.Host, entry.TabPlaceholder);
			}
		}

		private void SyncHost(ITabHostControl host, FrameworkElement element)
		{
			var (x, y, w, h) = GetScreenBounds(element);
			// Zero sizes are skipped; they come from unmeasured or collapsed placeholders and from
			// GetScreenBounds failures.
			if (w > 0 && h > 0)
				host.Resize(x, y, w, h);
		}

		/// <summary>
		/// XAML offsets are in DIPs; multiplying by RasterizationScale gives client pixels, and
		/// ClientToScreen adds the window's screen origin. At scale 1.5, an offset of (10, 40)
		/// becomes client pixel (15, 60).
		/// </summary>
		private (int x, int y, int width, int height) GetScreenBounds(FrameworkElement element)
		{
			try
			{
				double scale = Content?.XamlRoot?.RasterizationScale ?? 1.0;
				var transform = element.TransformToVisual(Content!);
				var pos = transform.TransformPoint(new global::Windows.Foundation.Point(0, 0));
				var pt = new POINT { x = (int)(pos.X * scale), y = (int)(pos.Y * scale) };
				ClientToScreen(_windowHwnd, ref pt);

				int w = (int)(element.ActualWidth * scale);
				int h = (int)(element.ActualHeight * scale);

				// A placeholder not yet measured vertically is given the height from its top edge
				// to the bottom of the client area; the width gets no such fallback.
				if (h == 0)
				{
					var origin = new POINT { x = 0, y = 0 };
					ClientToScreen(_windowHwnd, ref origin);
					h = origin.y + AppWindow.ClientSize.Height - pt.y;
				}

				return (pt.x, pt.y, w, h);
			}
			catch
			{
				// Zero bounds make SyncHost skip the resize, but a host factory receives them as
				// its initial bounds.
				return (0, 0, 0, 0);
			}
		}
	}
}
