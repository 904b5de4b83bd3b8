using System.Reflection;
using System.Runtime.Loader;

namespace drarenix.PCList.Plugins;

/// <summary>
/// A custom <see cref="AssemblyLoadContext"/> that resolves plugin assemblies and their dependencies
/// from the plugin's own folder using <see cref="AssemblyDependencyResolver"/>.
/// </summary>
internal sealed class PluginLoadContext : AssemblyLoadContext
{
    private readonly AssemblyDependencyResolver _resolver;

    /// <param name="pluginPath">Absolute path to the plugin .dll file.</param>
    public PluginLoadContext(string pluginPath) : base(isCollectible: true)
    {
        // The resolver reads the plugin's deps.json next to its dll to find dependencies in that
        // folder.
        _resolver = new AssemblyDependencyResolver(pluginPath);
    }

    /// <summary>
    /// Collectible context, so the plugin can be unloaded once no references to its types remain.
    /// </summary>
    protected override Assembly? Load(AssemblyName assemblyName)
    {
        // Always use the host's copy of the contract assembly
        if (assemblyName.Name == "PCList.PluginContract")
            return null; // falls back to Default context (host app)

        string? assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
        // Returning null for unresolved names lets framework and host assemblies come from the
        // default context.
        return assemblyPath != null ? LoadFromAssemblyPath(assemblyPath) : null;
    }
}
