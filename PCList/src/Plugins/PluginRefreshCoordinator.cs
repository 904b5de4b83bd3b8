/*
 * Runs one background-refresh pass over all enabled background plugins. The device snapshot is
 * built on the dispatcher thread, and then each plugin runs on the thread pool with its own
 * timeout. Initialize must supply the dispatcher and the per-plugin host factory first; until
 * then, RunAsync finishes immediately without doing anything. The task that RunAsync returns
 * completes once every started plugin has ended, and it never faults, because failures are logged
 * instead of thrown.
 */
using Microsoft.UI.Dispatching;
using PCList.PluginContract;
using drarenix.PCList.Classes;
using drarenix.Tools;

namespace drarenix.PCList.Plugins;

internal static class PluginRefreshCoordinator
{
    private static DispatcherQueue? _dispatcher;
    private static Func<string, IPluginHost>? _hostFactory;
    /// <summary>
    /// The time limit applies to each plugin separately, not to the pass as a whole.
    /// </summary>
    private const int PluginTimeoutSeconds = 300;

    public static void Initialize(DispatcherQueue dispatcher, Func<string, IPluginHost> hostFactory)
    {
        _dispatcher = dispatcher;
        _hostFactory = hostFactory;
    }

    public static Task RunAsync(CancellationToken ct)
    {
        // The pass is skipped when there is no dispatcher, no host factory, or no background
        // plugins to run.
        if (_dispatcher is null || _hostFactory is null || PluginLoader.BackgroundRefreshPlugins.Count == 0)
        {
            return Task.CompletedTask;
        }

        // The dispatcher handler returns void, so this source is what lets callers await the async
        // work. It is completed in the finally block, so it completes even when the work fails.
        TaskCompletionSource tcs = new();
        bool queued = _dispatcher.TryEnqueue(async () =>
        {
            try
            {
                await RunOnUiThreadAsync(ct);
            }
            catch (Exception ex)
            {
                Logger.Logexception("PluginRefreshCoordinator.RunOnUiThreadAsync failed", ex);
            }
            finally
            {
                tcs.TrySetResult();
            }
        });

        if (!queued)
        {
            Logger.Log("PluginRefreshCoordinator: TryEnqueue failed – dispatcher unavailable");
            // If the work could not be queued, the task is completed at once so that callers do
            // not wait forever.
            tcs.TrySetResult();
        }

        return tcs.Task;
    }

    private static async Task RunOnUiThreadAsync(CancellationToken ct)
    {
        // Load disabled plugin IDs from SQL settings so the background-refresh loop
        // respects the same per-plugin opt-out preferences as the context-menu path.
        HashSet<string> disabledIds = SQLBasedSettings.Current.DisabledPluginIds
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // When a group is active, only that group's members are passed to the plugins.
        int? activeGroupId = AliveCheck.ActiveGroupId;
        IEnumerable<NetworkDevice> source = DeviceListManager.Devices;
        if (activeGroupId.HasValue)
        {
            source = source.Where(DeviceGroupManager.GetMemberFilter(activeGroupId.Value));
        }

        // One snapshot list is built here and shared by all plugins in this pass.
        List<global::PCList.PluginContract.DeviceInfo> devices = source
            .Select(d => DeviceInfoMapper.ToPluginInfo(d))
            .ToList();

        List<Task> tasks = [];
        foreach (IBackgroundRefreshPlugin plugin in PluginLoader.BackgroundRefreshPlugins)
        {
            // Cancellation only stops new plugins from starting; plugins already started are still
            // awaited below.
            if (ct.IsCancellationRequested)
            {
                break;
            }

            // Plugins that are not context-menu plugins get an empty id, so they can never be
            // disabled and receive a host created for "".
            string pluginId = (plugin as IContextMenuPlugin)?.Id ?? "";

            if (pluginId.Length > 0 && disabledIds.Contains(pluginId))
            {
                continue;
            }

            IPluginHost host = _hostFactory!(pluginId);

            tasks.Add(RunPluginWithTimeoutAsync(plugin, host, devices, ct));
        }

        // Each task handles its own exceptions, so this await completes normally once all plugins
        // have ended.
        await Task.WhenAll(tasks);
    }

    private static async Task RunPluginWithTimeoutAsync(
        IBackgroundRefreshPlugin plugin,
        IPluginHost host,
        IReadOnlyList<global::PCList.PluginContract.DeviceInfo> devices,
        CancellationToken ct)
    {
        using CancellationTokenSource timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The linked token is cancelled either when the outer token is cancelled or 300 seconds
        // after this point, whichever comes first.
        timeoutCts.CancelAfter(TimeSpan.FromSeconds(PluginTimeoutSeconds));

        try
        {
            // Task.Run moves the plugin's work off the dispatcher thread; if the token is already
            // cancelled, the plugin is not started at all.
            await Task.Run(() => plugin.OnBackgroundRefreshAsync(devices, host, timeoutCts.Token), timeoutCts.Token);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Main background task cancelled – expected on shutdown.
        }
        catch (OperationCanceledException)
        {
            // Any cancellation that happens while the outer token is not cancelled is reported
            // here as a timeout.
            Logger.Log($"Plugin background refresh timed out after {PluginTimeoutSeconds}s: {plugin.GetType().FullName}");
        }
        catch (Exception ex)
        {
            Logger.Logexception($"Plugin background refresh failed: {plugin.GetType().FullName}", ex);
        }
    }
}
