using System.IO;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using drarenix.PCList.Plugins;
using drarenix.Tools;
using drarenix.Tools.StoreReview;

namespace drarenix.PCList;

/// <summary>
/// The application object; App.xaml and the start of the program extend this class.
/// </summary>
public partial class App : Application
{
    private static readonly object _earlyLogLock = new();
    private readonly CancellationTokenSource _shutdown = new();

    /// <summary>
    /// The running application, typed, so callers reach <see cref="MainWindow"/>; null until it is
    /// created, so code run without it (settings loaded in tests) does not ask the Windows App Runtime.
    /// </summary>
    public static new App Current { get; private set; } = null!;

    /// <summary>
    /// The main window once it is created; null before.
    /// </summary>
    public Window? MainWindow { get; set; }

    /// <summary>
    /// The start's own log file, written before the XAML runtime and the program's log exist.
    /// </summary>
    public static string LogPath => Path.Combine(Tools.StorageRoot, "logs", "startup.log");

    public App()
    {
        Current = this;
        InitializeComponent();
    }

    /// <summary>
    /// Appends one time-stamped line to <see cref="LogPath"/>; never throws, so it can be called
    /// before anything else is set up and after a fatal error.
    /// </summary>
    public static void EarlyLog(string message)
    {
        try
        {
            lock (_earlyLogLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath)!);
                File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }
        catch
        {
            // A start that cannot write its log still runs.
        }
    }

    /// <summary>
    /// The start: the part without a window (<see cref="StartCoreAsync"/>) on the UI thread, then
    /// the main window, the theme, the plug-ins' hosts and the alive check.
    /// </summary>
    protected override async void OnLaunched(LaunchActivatedEventArgs args)
    {
        try
        {
            var dispatcher = DispatcherQueue.GetForCurrentThread();
            // Before any load, so list changes from other threads reach the UI thread.
            DeviceListManager.Initialize(dispatcher);
            await StartCoreAsync();
            EarlyLog("Core start done");

            var window = new MainWindow();
            MainWindow = window;
            window.Closed += (_, _) => Shutdown();
            // Store reviews open the Store's own dialog, which only an installed (packaged) copy has.
            if (!Tools.IsPortable)
            {
                StoreReviewConfiguration.StoreDisplayName = "Microsoft Store";
                StoreReviewConfiguration.OpenReviewPage = () => StoreReviewHelper.RequestRateAndReviewAsync(window);
            }
            Tools.ApplyTheme(SQLBasedSettings.Current.GenRequestedTheme);
            window.InitializeNavigation();
            // Plug-in hosts show their dialogs on the window's XamlRoot, which exists once the
            // content is loaded.
            var root = (FrameworkElement)window.Content;
            root.Loaded += OnRootLoaded;
            window.Activate();
            AliveCheck.Start();
            EarlyLog("Main window shown");

            void OnRootLoaded(object sender, RoutedEventArgs e)
            {
                root.Loaded -= OnRootLoaded;
                InitializePlugins(window, root.XamlRoot, dispatcher);
            }
        }
        catch (Exception ex)
        {
            EarlyLog($"FATAL: {ex}");
            Logger.Logexception(ex, "Start failed");
            Program.ShowError(ex.ToString());
            Exit();
        }
    }

    /// <summary>
    /// The start without a window, in the order each piece needs: the settings folder and the log,
    /// the backend settings and stores, the database and settings, a backup, the lists, telemetry
    /// consent, the licence state and the plug-ins (the licence decides which are licensed).
    /// </summary>
    internal static async Task StartCoreAsync()
    {
        Tools.Setup();
        Logger.LogFolder = Path.Combine(DBConn.DBPath, "logs");
        Logger.Log($"PCList {typeof(App).Assembly.GetName().Version} starting in {DBConn.DBPath}");

        // The backend is named by the environment (README); unset, nothing is sent.
        AppControlCenterConfiguration.BaseUrl = Environment.GetEnvironmentVariable("PCLIST_ACC_BASE_URL") ?? "";
        AppControlCenterConfiguration.ApiKey = Environment.GetEnvironmentVariable("PCLIST_ACC_API_KEY") ?? "";
        AppControlCenterConfiguration.EventAppName = "PCList";
        InstallTokenProvider.Store = new InstallTokenStore();
        drarenix.Tools.Licensing.LicenseService.Store = new drarenix.Tools.Licensing.LicenseStore();
        StoreReviewService.StateStore = new StoreReviewStateStore();

        await DBConn.Setup();
        LoadData();
        if (SQLBasedSettings.Current.BackupEnabled)
            DBBackup.CreateBackup(SQLBasedSettings.Current.BackupKeepCount);
        Monitoring.ConsentProvider = () => SQLBasedSettings.Current.TelemetryEnabled;

        // The portable licence is read from the settings and the website licence from its store,
        // the licence state from both, and the plug-in loader asks the licence state for each
        // plug-in's add-on. Without a backend (or reaching it) the website licence stays unchecked.
        await PortableLicenseManager.InitializeAsync();
        try { await drarenix.Tools.Licensing.LicenseService.EnsureValidAsync(); }
        catch (Exception ex) { Logger.Log($"[License] Website license not checked: {ex.Message}"); }
        await LicenseState.RefreshAsync();
        PluginLoader.LoadAll();
    }

    /// <summary>
    /// Reads the settings and the device, group, custom property and credential lists from the
    /// database; at start and after a backup is restored.
    /// </summary>
    internal static void LoadData()
    {
        SQLBasedSettings.LoadSettings();
        CustomPropertyManager.LoadFromDB();
        DeviceGroupManager.LoadFromDB();
        DeviceListManager.LoadFromDB();
        CredentialListManager.LoadFromDB();
    }

    /// <summary>
    /// Puts the backup in place of the database and reads everything from it again.
    /// </summary>
    internal static void RestoreBackup(FileInfo backup)
    {
        DBBackup.RestoreBackup(backup);
        LoadData();
    }

    /// <summary>
    /// Creates each licensed plug-in's host on the main window's status bar and dialogs,
    /// initializes the plug-ins and runs their background refresh once.
    /// </summary>
    private void InitializePlugins(MainWindow window, XamlRoot xamlRoot, DispatcherQueue dispatcher)
    {
        PluginHost CreateHost(string pluginId) =>
            new(xamlRoot, dispatcher, window.ShowStatus, window.HideStatus, window.ShowBackgroundHint, pluginId);

        foreach (var plugin in PluginLoader.ContextMenuPlugins)
        {
            try { plugin.Initialize(CreateHost(plugin.Id)); }
            catch (Exception ex) { Logger.Logexception($"Plugin {plugin.Id}: Initialize failed", ex); }
        }
        // Properties and settings the plug-ins registered show in the list and its filters.
        PluginLoader.NotifyPluginAvailabilityChanged();

        PluginRefreshCoordinator.Initialize(dispatcher, CreateHost);
        _ = PluginRefreshCoordinator.RunAsync(_shutdown.Token);
    }

    private void Shutdown()
    {
        _shutdown.Cancel();
        AliveCheck.Stop();
        DeviceListManager.Shutdown();
    }
}
