using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolbeLor.Tools.PluginManagement.Helper;

namespace SolbeLor.Tools.PluginManagement.Interfaces
{
    /// <summary>
    /// A plugin, found by the <see cref="PluginManager{TPlugin,TApp}"/> in a plugin assembly.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>The globally unique Id of the plugin.</summary>
        Guid Id { get; }

        /// <summary>The name of the author of the plugin.</summary>
        string Author { get; }

        /// <summary>The email address of the author of the plugin.</summary>
        string AuthorEmail { get; }

        /// <summary>The URL of the author's website.</summary>
        string AuthorUrl { get; }

        /// <summary>The name of the plugin.</summary>
        string Name { get; }

        /// <summary>A short description of what the plugin does.</summary>
        string Description { get; }

        /// <summary>The key of the icon that represents the plugin in frontends.</summary>
        string IconKey { get; }

        /// <summary>The Ids of the plugins that must be loaded for this plugin to run.</summary>
        List<Guid> DependingOnPlugins { get; }

        /// <summary>Installs the plugin; called once, when the plugin store does not know it yet.</summary>
        Task<bool> InstallAsync();

        /// <summary>Updates the plugin from the version recorded in the plugin store.</summary>
        /// <param name="baseVersion">The installed version, or null when there is none.</param>
        Task<bool> UpdateAsync(PluginVersion baseVersion);

        /// <summary>Uninstalls the plugin.</summary>
        Task<bool> UninstallAsync();
    }

    /// <summary>
    /// A plugin that is initialized with the application that hosts it.
    /// </summary>
    /// <typeparam name="TApp">The application type.</typeparam>
    public interface IPlugin<TApp> : IPlugin
    {
        /// <summary>Initializes the plugin with the application; called on every start.</summary>
        Task<bool> InitializeAsync(TApp app);
    }
}
