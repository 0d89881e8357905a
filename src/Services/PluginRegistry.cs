/*
 * Keeps a concurrent map from plugin name to list plugin, so callers can register, fetch by name
 * or list plugins.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using MelnoLia.Controls.Interfaces;

namespace MelnoLia.Controls.Services;

public class PluginRegistry
{
    private readonly ConcurrentDictionary<string, IListControlPlugin> _listPlugins = new();

    public void RegisterListPlugin(IListControlPlugin plugin)
    {
        // Registering a second plugin with the same Name replaces the first.
        _listPlugins[plugin.Name] = plugin;
    }

    public IListControlPlugin? GetListPlugin(string name)
    {
        // An unknown name leaves plugin null, which is returned.
        _listPlugins.TryGetValue(name, out var plugin);
        return plugin;
    }

    public IEnumerable<IListControlPlugin> GetAllListPlugins()
    {
        return _listPlugins.Values;
    }
}
