using System;

namespace SolbeLor.Tools.PluginManagement
{
    /// <summary>
    /// A plugin that could not be loaded. Exactly one reason is set; none when the plugin itself
    /// reported a failure.
    /// </summary>
    public class FailedPlugin
    {
        /// <summary>The plugin file.</summary>
        public string File { get; set; }

        /// <summary>The plugin class, if it was found.</summary>
        public Type Type { get; set; }

        /// <summary>The exception that stopped loading, creating, installing or initializing it.</summary>
        public Exception Exception { get; set; }

        /// <summary>True when a plugin it depends on is not loaded.</summary>
        public bool? IsDependencyMissing { get; set; }

        /// <summary>True when a plugin with the same Id is already loaded.</summary>
        public bool? WasDuplicate { get; set; }
    }
}
