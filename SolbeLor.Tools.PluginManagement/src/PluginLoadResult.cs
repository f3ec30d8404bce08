using System.Collections.Generic;

namespace SolbeLor.Tools.PluginManagement
{
    /// <summary>
    /// The outcome of <see cref="PluginManager{TPlugin,TApp}.LoadPluginsAsync{TPluginAttribute}"/>.
    /// </summary>
    public class PluginLoadResult<TPlugin>
    {
        /// <summary>The plugins that were loaded and initialized.</summary>
        public List<TPlugin> LoadedPlugins { get; } = new List<TPlugin>();

        /// <summary>The plugins (or plugin files) that could not be loaded, with the reason.</summary>
        public List<FailedPlugin> FailedPlugins { get; } = new List<FailedPlugin>();
    }
}
