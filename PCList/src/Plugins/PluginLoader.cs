/*
 * Discovers plugin DLLs under the application's Plugins folder, instantiates every concrete class
 * that implements one of the plugin contracts, and sorts the instances into static lists that the
 * rest of the app reads. LoadAll drives the whole process. It clears the lists, loads each entry
 * assembly in its own load context and registers instances through the _pluginRegistrations table.
 * It then moves context-menu plugins whose required add-on is not granted into the unlicensed list
 * and gathers device filters from the plugins that remain. IsPluginEnabled and DeviceFilters apply
 * the comma-separated disabled-plugin setting on every read.
 */
using System.Reflection;
using Microsoft.UI.Xaml.Markup;
using PCList.PluginContract;
using drarenix.PCList.Database;
using drarenix.Tools;

namespace drarenix.PCList.Plugins;

internal static class PluginLoader
{
		/// <summary>
		/// Holds only licensed context-menu plugins once LoadAll finishes; while loading is in
		/// progress it temporarily holds unlicensed ones as well.
		/// </summary>
		private static readonly List<IContextMenuPlugin>        _contextMenuPlugins         = [];
		private static readonly List<IContextMenuPlugin>        _unlicensedPlugins          = [];
		private static readonly List<IBackgroundRefreshPlugin>  _backgroundRefreshPlugins   = [];
		private static readonly List<IXamlMetadataProvider>     _xamlMetadataProviders      = [];
		/// <summary>
		/// Each filter is stored with its owning plugin id so that DeviceFilters can drop the
		/// filters of plugins disabled in settings.
		/// </summary>
		private static readonly List<(string PluginId, IDeviceFilter Filter)> _deviceFilters = [];
		private static readonly List<IPluginSettingsProvider>   _settingsProviders          = [];

		public static IReadOnlyList<IContextMenuPlugin> ContextMenuPlugins => _contextMenuPlugins;
		public static IReadOnlyList<IContextMenuPlugin> UnlicensedPlugins => _unlicensedPlugins;
		public static IReadOnlyList<IBackgroundRefreshPlugin> BackgroundRefreshPlugins => _backgroundRefreshPlugins;
		public static IReadOnlyList<IXamlMetadataProvider> XamlMetadataProviders => _xamlMetadataProviders;
		/// <summary>
		/// Builds a new list on each read, so a change to the disabled-plugin setting takes effect
		/// without calling LoadAll again.
		/// </summary>
		public static IReadOnlyList<IDeviceFilter> DeviceFilters => [.. _deviceFilters.Where(f => IsPluginEnabled(f.PluginId)).Select(f => f.Filter)];
		public static IReadOnlyList<IPluginSettingsProvider> SettingsProviders => _settingsProviders;

		/// <summary>
		/// Raised only by NotifyPluginAvailabilityChanged; LoadAll does not raise it.
		/// </summary>
		public static event Action? PluginAvailabilityChanged;

		/// <summary>
		/// Effective required add-on for licensing: the plugin's own
		/// <see cref="IContextMenuPlugin.RequiredAddOnId"/> has the highest priority.
		/// Falls back to a built-in table keyed by plugin id.
		/// </summary>
		public static string? GetRequiredAddOnId(IContextMenuPlugin plugin)
		{
				if (!string.IsNullOrWhiteSpace(plugin.RequiredAddOnId))
				{
						return plugin.RequiredAddOnId;
				}

				// The table lookup ignores case, and a null result means the plugin needs no
				// add-on.
				return RequiredAddOnsByPluginId.TryGetValue(plugin.Id, out string? requiredAddOnId) ? requiredAddOnId : null;
		}

		public static string GetPluginDisplayName(string pluginId)
		{
				if (string.IsNullOrEmpty(pluginId))
				{
						return "Custom";
				}

				// Licensed plugins are searched before unlicensed ones, and an unknown id is
				// returned unchanged as its own display name.
				IContextMenuPlugin? plugin = _contextMenuPlugins.FirstOrDefault(p => p.Id == pluginId)
						?? _unlicensedPlugins.FirstOrDefault(p => p.Id == pluginId);

				return plugin?.DisplayName ?? pluginId;
		}

		public static bool IsPluginEnabled(string pluginId)
		{
				// Blank ids, such as the empty id given to plugins without an Id, are never
				// considered disabled.
				if (string.IsNullOrWhiteSpace(pluginId))
				{
						return true;
				}

				// DBConn may not be initialized yet (e.g. during early startup).
				if (!DBConn.Initialized)
				{
						return true;
				}

				// Entries are trimmed and compared case-insensitively, so a setting of " a , B"
				// disables both "a" and "b".
				HashSet<string> disabled = SQLBasedSettings.Current.DisabledPluginIds
						.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
						.ToHashSet(StringComparer.OrdinalIgnoreCase);

				return !disabled.Contains(pluginId);
		}

		public static void NotifyPluginAvailabilityChanged()
		{
				PluginAvailabilityChanged?.Invoke();
		}

    public static void LoadAll()
    {
        // Clearing first makes repeated calls replace the previous plugin set instead of appending
        // duplicates.
        _contextMenuPlugins.Clear();
        _unlicensedPlugins.Clear();
        _backgroundRefreshPlugins.Clear();
        _xamlMetadataProviders.Clear();
        _deviceFilters.Clear();
        _settingsProviders.Clear();

        string pluginDir = Path.Combine(AppContext.BaseDirectory, "Plugins");
        if (!Directory.Exists(pluginDir))
        {
            Logger.Log($"PluginLoader: no plugins directory found ({pluginDir})");
            return;
        }

        // Subfolders are searched too, but only DLLs whose names pass IsPluginEntryAssembly are
        // loaded as entry points.
        foreach (string dllPath in Directory.GetFiles(pluginDir, "*.dll", SearchOption.AllDirectories).Where(IsPluginEntryAssembly))
        {
            try
            {
                // A failure in one assembly is logged and the loop continues with the remaining
                // DLLs.
                LoadFromAssembly(dllPath);
            }
            catch (Exception exception)
            {
                Logger.Logexception($"PluginLoader: loading failed for {Path.GetFileName(dllPath)}", exception);
            }
        }

        // The list is materialised before any removal, because removing from _contextMenuPlugins
        // while enumerating it would throw.
        List<IContextMenuPlugin> unlicensedContextMenu = _contextMenuPlugins
            .Where(p =>
            {
                string? requiredAddOnId = GetRequiredAddOnId(p);
                return requiredAddOnId is not null && !LicenseState.IsAddOnGranted(requiredAddOnId);
            })
            .ToList();

        foreach (IContextMenuPlugin plugin in unlicensedContextMenu)
        {
            _contextMenuPlugins.Remove(plugin);
            _unlicensedPlugins.Add(plugin);
            // A single instance may be registered in several lists, so it is removed from each
            // one; this keeps an unlicensed plugin from running background refreshes or exposing
            // XAML metadata and settings.
            if (plugin is IBackgroundRefreshPlugin bg) _backgroundRefreshPlugins.Remove(bg);
            if (plugin is IXamlMetadataProvider xaml) _xamlMetadataProviders.Remove(xaml);
            if (plugin is IPluginSettingsProvider settings) _settingsProviders.Remove(settings);
        }

        // Filters are collected only after the license pass, so unlicensed plugins contribute
        // none, and a null from GetFilters counts as having no filters.
        foreach (IContextMenuPlugin plugin in _contextMenuPlugins)
        {
            IReadOnlyList<IDeviceFilter>? filters = plugin.GetFilters();
            if (filters is null) continue;

            foreach (IDeviceFilter filter in filters)
            {
                _deviceFilters.Add((plugin.Id, filter));
            }
        }

        Logger.Log($"PluginLoader: {_contextMenuPlugins.Count} plugin(s), {_backgroundRefreshPlugins.Count} background plugin(s) loaded");
    }

    // Only assemblies named "PCList.Plugin.*" or "*.Plugin" are loaded as plugin entry points;
    // other DLLs in the plugin folders are treated as dependencies.
    private static bool IsPluginEntryAssembly(string dllPath)
    {
        string name = Path.GetFileNameWithoutExtension(dllPath);
        return name.StartsWith("PCList.Plugin.", StringComparison.OrdinalIgnoreCase)
            || name.EndsWith(".Plugin", StringComparison.OrdinalIgnoreCase);
    }

    private static void LoadFromAssembly(string dllPath)
    {
        // Each entry DLL gets its own PluginLoadContext, constructed with that DLL's path.
        PluginLoadContext ctx = new(dllPath);
        Assembly assembly = ctx.LoadFromAssemblyPath(dllPath);

        foreach (Type type in GetLoadableTypes(assembly))
        {
            if (type is null || type.IsAbstract || type.IsInterface || !type.IsClass)
            {
                continue;
            }

            // A type that implements several contracts matches several entries and is registered
            // in every matching list.
            List<(Type Target, Action<object> Register)> registrations = _pluginRegistrations
                .Where(r => r.Target.IsAssignableFrom(type))
                .ToList();

            if (registrations.Count == 0)
            {
                continue;
            }

            try
            {
                // Requires a public parameterless constructor; if none exists, the call throws and
                // the type is skipped by the catch below.
                object instance = Activator.CreateInstance(type)!;

                // Because of this early continue, a duplicate is not registered under any
                // contract, including its background or settings role. The first id loaded wins,
                // and which one comes first depends on the file enumeration order.
                if (instance is IContextMenuPlugin cm && IsDuplicateContextMenuPlugin(cm, dllPath))
                {
                    continue;
                }

                foreach ((Type _, Action<object> register) in registrations)
                {
                    register(instance);
                }
            }
            catch (Exception exception)
            {
                // Types that cannot be instantiated are skipped, with the reason in the log.
                Logger.Logexception($"PluginLoader: plugin type {type.FullName} could not be loaded", exception);
            }
        }
    }

    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        IEnumerable<Type> loadableTypes;

        try
        {
            loadableTypes = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // When some types fail to load, the types that did load are still used.
            loadableTypes = ex.Types.Where(t => t is not null)!;
        }

        return loadableTypes;
    }

    private static bool IsDuplicateContextMenuPlugin(IContextMenuPlugin plugin, string dllPath)
    {
        // The check runs during loading, before the license pass, so it compares against every
        // context-menu plugin loaded so far, whether licensed or not.
        if (!_contextMenuPlugins.Any(p => p.Id.Equals(plugin.Id, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        Logger.Log($"PluginLoader: skipped duplicate plugin id '{plugin.Id}' ({Path.GetFileName(dllPath)})");
        return true;
    }

    /// <summary>
    /// Each entry pairs a contract interface with the action that adds an instance to that
    /// contract's list.
    /// </summary>
    private static readonly (Type Target, Action<object> Register)[] _pluginRegistrations =
    [
        (typeof(IContextMenuPlugin),       instance => _contextMenuPlugins.Add((IContextMenuPlugin)instance)),
        (typeof(IBackgroundRefreshPlugin),   instance => _backgroundRefreshPlugins.Add((IBackgroundRefreshPlugin)instance)),
        (typeof(IXamlMetadataProvider),      instance => _xamlMetadataProviders.Add((IXamlMetadataProvider)instance)),
        (typeof(IPluginSettingsProvider),    instance => _settingsProviders.Add((IPluginSettingsProvider)instance)),
    ];

    /// <summary>
    /// Fallback used by GetRequiredAddOnId only when a plugin does not declare its own add-on id;
    /// keys are matched ignoring case.
    /// </summary>
    private static readonly Dictionary<string, string> RequiredAddOnsByPluginId = new(StringComparer.OrdinalIgnoreCase)
    {
        ["pclist.builtin.tmtools"] = "STORE_ADDON_ID",
        ["pclist.builtin.cherryst1506"] = "STORE_ADDON_ID"
    };
}
