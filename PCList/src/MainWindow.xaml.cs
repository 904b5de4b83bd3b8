/*
 * Hosts the app shell: a navigation pane with three fixed items whose NavItemData tags drive
 * navigation of contentFrame, plus a title bar, a status bar and an error bar. The constructor
 * subscribes to static events from the logger, AliveCheck and UpdateChecker, and removes those
 * subscriptions on Closed. Handlers for these events hop onto the window's DispatcherQueue before
 * they touch any control. A single info text shows alive-check progress ahead of any background
 * hint. The update button in the custom title bar gets a passthrough region, which is recomputed
 * whenever the button's visibility or size changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using drarenix.Tools;

namespace drarenix.PCList;

public partial class MainWindow : Window
{
	#region eventhandling

	/// <summary>
	/// This event is fired when a page is changed, this event is then passed to all other pages which use the MainWindow.OnPageChanged event.
	/// Only use this event to do maintenance stuff, not to prepare a new page.
	/// </summary>
	public event EventHandler? OnPageChanged;

	#endregion eventhandling

	#region properties

	/// <summary>
	/// Exposes the navigation frame so code outside the window can navigate it.
	/// </summary>
	public Frame AppFrame => contentFrame;

	/// <summary>
	/// Order matters: btnUpdateAvailable_Click takes Last() as the Settings item, so an item added
	/// after Settings would break that button.
	/// </summary>
	private List<NavigationViewItem> navlist;

	#endregion properties
	/// <summary>
	/// Alive-check progress text. While it is non-null it takes precedence over _bgHintText, and
	/// null means no round is running.
	/// </summary>
	string? _aliveCheckText;
	string? _bgHintText;

	/// <summary>
	/// Construct the main window with its fixed navigation items.
	/// </summary>
	public MainWindow()
	{
		App.EarlyLog("MainWindow ctor: before InitializeComponent");
		InitializeComponent();
		App.EarlyLog("MainWindow ctor: after InitializeComponent");

		// ItemInvoked reads PageType and Arguments from each NavItemData tag. The argument string
		// is passed to Monitoring.TrackWindow and to the page as its navigation parameter.
		this.navlist = new List<NavigationViewItem>(new NavigationViewItem[]
		{
			new NavigationViewItem
				{
					Icon=new SymbolIcon(Symbol.Globe),
					Content="Main",
					Tag=new NavItemData(typeof(UI.PCListPage), false, "MAIN"),
				},
			new NavigationViewItem
				{
					Icon=new FontIcon
					{ 
						Glyph = "\uE8D4",
					},
					Content="Credentials",
					Tag=new NavItemData(typeof(UI.CredentialPage),false,"CREDENTIALS"),
                },
            new NavigationViewItem
				{
					Icon=new SymbolIcon(Symbol.Setting),
					Content="Settings",
					Tag=new NavItemData(typeof(UI.SettingsPage),false,"SETTINGS"),
					},
		});

		App.EarlyLog("MainWindow ctor: navlist built");

		//Windows-Backdrop auf Mica setzen.
		SystemBackdrop = new MicaBackdrop();
		App.EarlyLog("MainWindow ctor: MicaBackdrop set");

		// Erweitert den Inhalt in die TitleBar, lässt aber den OS Standard Buttons (Close, Minimize, Maximize) Platz.
		this.ExtendsContentIntoTitleBar = true;
		// This makes AppTitleBar a drag region, so the update button inside it needs the
		// passthrough region built below.
		this.SetTitleBar(AppTitleBar);

		// Applikationsversion eintragen
		txtAppVersion.Text = "v0.6.5";
		App.EarlyLog("MainWindow ctor: TitleBar set");

		// menu aufbauen
		nvTopLevelNav.MenuItems.Clear();
		foreach (NavigationViewItem item in navlist)
		{
			nvTopLevelNav.MenuItems.Add(item);
		}

		// Errors ANYWHERE (MVVM task callbacks, etc.) surface centrally instead of being swallowed per-view.
		drarenix.Tools.Logger.ErrorLogged += OnErrorLogged;
		PCList.Classes.AliveCheck.ProgressChanged += OnAliveCheckProgress;
		PCList.Classes.AliveCheck.RoundCompleted += OnAliveCheckRoundCompleted;
		UpdateChecker.Changed += OnUpdateCheckerChanged;
		// A size change moves the button's bounds, so the passthrough rectangle has to be rebuilt.
		btnUpdateAvailable.SizeChanged += (_, _) => UpdateTitleBarPassthroughRegion();

		// Unsubscribe from the static logger events when the window is destroyed - otherwise the static event keeps
		// the (possibly hidden) MainWindow and everything it references alive for the rest of the process.
		Closed += (_, _) =>
		{
			drarenix.Tools.Logger.ErrorLogged -= OnErrorLogged;
			PCList.Classes.AliveCheck.ProgressChanged -= OnAliveCheckProgress;
			PCList.Classes.AliveCheck.RoundCompleted -= OnAliveCheckRoundCompleted;
			UpdateChecker.Changed -= OnUpdateCheckerChanged;
		};

		// If an earlier check already found an update, the button is shown at once. Otherwise a
		// check starts without being awaited, and its result arrives through Changed.
		if (UpdateChecker.UpdateAvailable) ApplyUpdateState();
		else UpdateChecker.CheckAsync();
		App.EarlyLog("MainWindow ctor: done");
	}

	/// <summary>
	/// ApplyUpdateState touches controls, so it runs through the window's DispatcherQueue.
	/// </summary>
	private void OnUpdateCheckerChanged()
		=> DispatcherQueue.TryEnqueue(ApplyUpdateState);

	/// <summary>
	/// After the button's visibility changes, the passthrough region is refreshed to match.
	/// </summary>
	private void ApplyUpdateState()
	{
		btnUpdateAvailable.Visibility = UpdateChecker.UpdateAvailable ? Visibility.Visible : Visibility.Collapsed;
		if (UpdateChecker.UpdateAvailable)
		{
			txtUpdateAvailable.Text = "Update " + UpdateChecker.LatestVersion;
			ToolTipService.SetToolTip(btnUpdateAvailable, UpdateChecker.StatusMessage + " Click to open Settings.");
		}
		UpdateTitleBarPassthroughRegion();
	}

	private void btnUpdateAvailable_Click(object sender, RoutedEventArgs e)
	{
		// The Settings item is selected as well, so the navigation shows the page the button opened.
		nvTopLevelNav.SelectedItem = navlist.Last();
		contentFrame.Navigate(typeof(UI.SettingsPage));
	}

	// Die Custom-Title-Bar ist Ziehbereich; damit Klicks den Update-Button
	// erreichen, wird sein Bereich als Passthrough-Region angelegt.
	private void UpdateTitleBarPassthroughRegion()
	{
		// Until the window has an AppWindow and loaded content, nothing can be measured. Later
		// calls from SizeChanged or ApplyUpdateState fill the region in.
		if (AppWindow == null || Content?.XamlRoot == null) return;

		var nonClient = Microsoft.UI.Input.InputNonClientPointerSource.GetForWindowId(AppWindow.Id);

		if (btnUpdateAvailable.Visibility != Visibility.Visible)
		{
			// An empty array clears the passthrough region, so the whole title bar drags again.
			nonClient.SetRegionRects(Microsoft.UI.Input.NonClientRegionKind.Passthrough, Array.Empty<Windows.Graphics.RectInt32>());
			return;
		}

		// Converts DIPs to physical pixels. Example: a button at (100, 4) sized 120x32 at scale
		// 1.5 gives RectInt32(150, 6, 180, 48).
		double scale = Content.XamlRoot.RasterizationScale;
		// With null as the target, the bounds come out relative to the window's root content.
		var transform = btnUpdateAvailable.TransformToVisual(null);
		var bounds = transform.TransformBounds(new Windows.Foundation.Rect(0, 0, btnUpdateAvailable.ActualWidth, btnUpdateAvailable.ActualHeight));
		var rect = new Windows.Graphics.RectInt32(
			(int)Math.Round(bounds.X * scale),
			(int)Math.Round(bounds.Y * scale),
			(int)Math.Round(bounds.Width * scale),
			(int)Math.Round(bounds.Height * scale));
		nonClient.SetRegionRects(Microsoft.UI.Input.NonClientRegionKind.Passthrough, new[] { rect });
	}

	private void OnErrorLogged(string message)
	{
		// Errors become toasts on the UI thread, not entries in the inline error bar.
		DispatcherQueue.TryEnqueue(() => ShowErrorToast(message));
	}

	private void UpdateInfoText()
	{
		// Progress wins over the hint. When a round completes, the hint shows again, and when both
		// are null the text is emptied and collapsed.
		var text = _aliveCheckText ?? _bgHintText;
		txtAliveCheck.Text = text ?? string.Empty;
		txtAliveCheck.Visibility = text != null ? Visibility.Visible : Visibility.Collapsed;
	}

	private void OnAliveCheckProgress(int current, int total, string deviceName)
	{
		DispatcherQueue.TryEnqueue(() =>
		{
			// Example: current 3, total 10, deviceName "PC01" gives "Alive-Check 3/10: PC01".
			_aliveCheckText = $"Alive-Check {current}/{total}: {deviceName}";
			UpdateInfoText();
		});
	}

	private void OnAliveCheckRoundCompleted()
	{
		DispatcherQueue.TryEnqueue(() =>
		{
			_aliveCheckText = null;
			UpdateInfoText();
		});
	}

	/// <summary>Shows a background hint text while no alive check is reporting progress.</summary>
	public void ShowBackgroundHint(string text)
	{
		// Writes controls directly without the dispatcher, so it has to be called on the UI
		// thread. Passing null removes the hint.
		_bgHintText = text;
		UpdateInfoText();
	}

	private void nvTopLevelNav_Loaded(object sender, RoutedEventArgs e)
	{
		// Only marks the PCListPage item as selected. Navigation itself happens in
		// InitializeNavigation.
		foreach (var item in nvTopLevelNav.MenuItems)
		{
			if (item is NavigationViewItem && (item as NavigationViewItem).Tag is NavItemData
				&& ((item as NavigationViewItem).Tag as NavItemData).PageType == typeof(UI.PCListPage))
			{
				nvTopLevelNav.SelectedItem = item as NavigationViewItem;
				break;
			}
		}
	}

	public void InitializeNavigation()
	{
		// The constructor never navigates, so this call provides the first page.
		contentFrame.Navigate(typeof(UI.PCListPage));
	}

	private void nvTopLevelNav_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
	{
		// Raised for every selection change, including ones set in code by Loaded and by the
		// update button.
		OnPageChanged?.Invoke(this, new EventArgs());
	}

	private async void nvTopLevelNav_ItemInvoked(NavigationView sender, NavigationViewItemInvokedEventArgs args)
	{
		// This is NavigationView's built-in settings entry, which is separate from the Settings
		// item in navlist.
		if (args.IsSettingsInvoked)
		{
			contentFrame.Navigate(typeof(UI.SettingsPage));
			return;
		}

		if (args.InvokedItemContainer != null)
		{
			var tag = args.InvokedItemContainer.Tag;
			var navtag = tag as NavItemData;
			if (navtag != null)
			{
				// A null PageType exits the application. typeof(Uri) treats Arguments as an
				// absolute URI to launch outside the app, and a URI that fails to parse is
				// ignored.
				if (navtag.PageType == null)
				{
					Application.Current.Exit();
				}
				else if (navtag.PageType == typeof(Uri))
				{
					if (System.Uri.TryCreate(navtag.Arguments, System.UriKind.Absolute, out var uri))
						await global::Windows.System.Launcher.LaunchUriAsync(uri);
				}
				else
				{
					drarenix.Tools.Monitoring.TrackWindow(navtag.Arguments);
					contentFrame.Navigate(navtag.PageType, navtag.Arguments);
				}
			}
			else if (tag is Type tagType)
			{
				drarenix.Tools.Monitoring.TrackWindow(tagType.Name);
				contentFrame.Navigate(tagType);
			}
		}
	}

	public void ShowStatus(string text, int current, int total)
	{
		txtStatus.Text = text;
		// If total is zero or negative, only the text is shown. Example: ("Scanning", 4, 20) shows
		// the bar at 4 of 20.
		bool hasProgress = total > 0;
		pbStatus.Visibility = hasProgress ? Visibility.Visible : Visibility.Collapsed;
		if (hasProgress)
		{
			pbStatus.Maximum = total;
			pbStatus.Value = current;
		}
		spActivity.Visibility = Visibility.Visible;
	}

	public void HideStatus()
	{
		// The progress bar values are left as they are, and the next ShowStatus resets them.
		spActivity.Visibility = Visibility.Collapsed;
		txtStatus.Text = string.Empty;
	}

	public void SetDeviceCount(int shown, int total)
	{
		// Example: (5, 12) gives "5 of 12 devices", (1, 1) gives "1 device", and (0, 0) gives "0
		// devices".
		txtDeviceCount.Text = shown != total ? $"{shown} of {total} devices" : $"{total} {(total == 1 ? "device" : "devices")}";
	}

	public void ShowError(string message)
	{
		// Null becomes empty, and "A\r\nB" shows as "A". The full message remains available in the
		// tooltip.
		var firstLine = (message ?? string.Empty).Split('\n', 2)[0].TrimEnd('\r');
		txtError.Text = firstLine;
		ToolTipService.SetToolTip(btnError, message + "\n\nClick to dismiss");
		btnError.Visibility = Visibility.Visible;
	}

	private static void ShowErrorToast(string message)
	{
		var firstLine = (message ?? string.Empty).Split('\n', 2)[0].TrimEnd('\r');
		ToastNotificationService.Post("Background error", firstLine, ToastSeverity.Error);
	}

	public void ClearError()
	{
		btnError.Visibility = Visibility.Collapsed;
		txtError.Text = string.Empty;
	}

	private void btnError_Click(object sender, RoutedEventArgs e) => ClearError();
}
