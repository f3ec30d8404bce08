using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SolbeLor.Tools.PluginManagement.Attributes;
using SolbeLor.Tools.PluginManagement.Helper;
using SolbeLor.Tools.PluginManagement.Interfaces;
using SolbeLor.Tools.PluginManagement.Management;

namespace SolbeLor.Tools.PluginManagement
{
    /// <summary>
    /// Loads plugins from plugin assemblies: every class marked with a plugin attribute is created,
    /// installed or updated against the plugin store and initialized with the application.
    /// </summary>
    /// <typeparam name="TPlugin">The plugin type the classes must implement.</typeparam>
    /// <typeparam name="TApp">The application the plugins are initialized with.</typeparam>
    public class PluginManager<TPlugin, TApp>
        where TPlugin : class, IPlugin<TApp>
        where TApp : ILabApp
    {
        private readonly XmlPluginStore store;

        public PluginManager(XmlPluginStore store)
        {
            this.store = store;
        }

        /// <summary>
        /// The loaded plugins, by the attribute type they were loaded with.
        /// </summary>
        public PluginDirectory<TPlugin> PluginDirectory { get; } = new PluginDirectory<TPlugin>();

        /// <summary>
        /// Loads the plugins marked with <typeparamref name="TPluginAttribute"/> from the assemblies in
        /// <paramref name="pluginDirectory"/>.
        /// </summary>
        /// <param name="app">The application the plugins are initialized with.</param>
        /// <param name="pluginDirectory">The directory of the plugin assemblies; a missing one holds none.</param>
        /// <param name="forceInstall">True to install every plugin again, whatever the store records.</param>
        /// <param name="searchPattern">The file pattern of plugin assemblies, e.g. "*Plugin.dll".</param>
        /// <param name="searchOption">Whether sub-directories are searched.</param>
        /// <param name="status">Receives a message at the start and end of each step; may be null.</param>
        public async Task<PluginLoadResult<TPlugin>> LoadPluginsAsync<TPluginAttribute>(TApp app,
            string pluginDirectory, bool forceInstall, string searchPattern, SearchOption searchOption,
            Action<StatusMessage> status)
            where TPluginAttribute : PluginAttribute
        {
            var result = new PluginLoadResult<TPlugin>();
            var candidates = new List<TPlugin>();

            foreach (var file in FindFiles(pluginDirectory, searchPattern, searchOption))
            {
                foreach (var type in FindTypes<TPluginAttribute>(file, result))
                {
                    TPlugin plugin;
                    try
                    {
                        plugin = (TPlugin)Activator.CreateInstance(type);
                    }
                    catch (Exception exp)
                    {
                        result.FailedPlugins.Add(new FailedPlugin { File = file, Type = type, Exception = exp.InnerException ?? exp });
                        continue;
                    }

                    if (PluginDirectory.All.Concat(candidates).Any(p => p.Id == plugin.Id))
                    {
                        result.FailedPlugins.Add(new FailedPlugin { File = file, Type = type, WasDuplicate = true });
                        continue;
                    }

                    candidates.Add(plugin);
                }
            }

            // A plugin whose dependency is neither loaded nor loadable is dropped; that may in turn
            // drop plugins depending on it.
            bool removed;
            do
            {
                var available = new HashSet<Guid>(PluginDirectory.All.Concat(candidates).Select(p => p.Id));
                var missing = candidates
                    .Where(p => (p.DependingOnPlugins ?? new List<Guid>()).Any(id => !available.Contains(id)))
                    .ToList();
                foreach (var plugin in missing)
                {
                    candidates.Remove(plugin);
                    result.FailedPlugins.Add(new FailedPlugin
                    {
                        File = plugin.GetType().Assembly.Location, Type = plugin.GetType(), IsDependencyMissing = true
                    });
                }

                removed = missing.Count > 0;
            } while (removed);

            foreach (var plugin in candidates)
            {
                try
                {
                    if (await InstallOrUpdateAsync(plugin, forceInstall, status).ConfigureAwait(true) &&
                        await InitializeAsync(plugin, app, status).ConfigureAwait(true))
                    {
                        PluginDirectory.Add(typeof(TPluginAttribute), plugin);
                        result.LoadedPlugins.Add(plugin);
                        continue;
                    }

                    result.FailedPlugins.Add(new FailedPlugin { File = plugin.GetType().Assembly.Location, Type = plugin.GetType() });
                }
                catch (Exception exp)
                {
                    result.FailedPlugins.Add(new FailedPlugin
                    {
                        File = plugin.GetType().Assembly.Location, Type = plugin.GetType(), Exception = exp
                    });
                }
            }

            return result;
        }

        private static IEnumerable<string> FindFiles(string directory, string searchPattern, SearchOption searchOption)
        {
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return Enumerable.Empty<string>();
            }

            return Directory.GetFiles(directory, searchPattern, searchOption).OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
        }

        private static IEnumerable<Type> FindTypes<TPluginAttribute>(string file, PluginLoadResult<TPlugin> result)
            where TPluginAttribute : PluginAttribute
        {
            Type[] types;
            try
            {
                types = Assembly.LoadFrom(file).GetTypes();
            }
            catch (ReflectionTypeLoadException exp)
            {
                // A referenced assembly that can't be found shows as a missing dependency.
                var isDependencyMissing = exp.LoaderExceptions.Any(e => e is FileNotFoundException);
                result.FailedPlugins.Add(isDependencyMissing
                    ? new FailedPlugin { File = file, IsDependencyMissing = true }
                    : new FailedPlugin { File = file, Exception = exp.LoaderExceptions.FirstOrDefault(e => e != null) ?? exp });
                return Enumerable.Empty<Type>();
            }
            catch (Exception exp)
            {
                result.FailedPlugins.Add(new FailedPlugin { File = file, Exception = exp });
                return Enumerable.Empty<Type>();
            }

            return types.Where(t => t.IsClass && !t.IsAbstract &&
                                    t.IsDefined(typeof(TPluginAttribute), false) &&
                                    typeof(TPlugin).IsAssignableFrom(t));
        }

        private async Task<bool> InstallOrUpdateAsync(TPlugin plugin, bool forceInstall, Action<StatusMessage> status)
        {
            var version = new PluginVersion
            {
                Id = plugin.Id,
                Name = plugin.Name,
                Version = plugin.GetType().Assembly.GetName().Version?.ToString()
            };
            var installed = forceInstall ? null : store?.GetInstalledVersion(plugin.Id);

            if (installed == null)
            {
                status?.Invoke(new StatusMessage(plugin.Name, StatusMessageAction.InstallStart));
                var installedNow = await plugin.InstallAsync().ConfigureAwait(true);
                status?.Invoke(new StatusMessage(plugin.Name, StatusMessageAction.InstallEnd));
                if (!installedNow) return false;
            }
            else if (installed.Version != version.Version)
            {
                status?.Invoke(new StatusMessage(plugin.Name, StatusMessageAction.UpdateStart));
                var updated = await plugin.UpdateAsync(installed).ConfigureAwait(true);
                status?.Invoke(new StatusMessage(plugin.Name, StatusMessageAction.UpdateEnd));
                if (!updated) return false;
            }
            else
            {
                return true;
            }

            store?.SetInstalledVersion(version);
            return true;
        }

        private static async Task<bool> InitializeAsync(TPlugin plugin, TApp app, Action<StatusMessage> status)
        {
            status?.Invoke(new StatusMessage(plugin.Name, StatusMessageAction.InitializeStart));
            var initialized = await plugin.InitializeAsync(app).ConfigureAwait(true);
            status?.Invoke(new StatusMessage(plugin.Name, StatusMessageAction.InitializeEnd));
            return initialized;
        }
    }
}
