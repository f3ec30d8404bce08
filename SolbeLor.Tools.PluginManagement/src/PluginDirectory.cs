using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeLor.Tools.PluginManagement
{
    /// <summary>
    /// The loaded plugins, by the attribute type they were loaded with.
    /// </summary>
    public class PluginDirectory<TPlugin>
    {
        private readonly Dictionary<Type, List<TPlugin>> plugins = new Dictionary<Type, List<TPlugin>>();

        /// <summary>
        /// The plugins loaded with the given attribute type; empty when there are none.
        /// </summary>
        public IEnumerable<TPlugin> this[Type attributeType] =>
            plugins.TryGetValue(attributeType, out var list) ? list : Enumerable.Empty<TPlugin>();

        internal IEnumerable<TPlugin> All => plugins.Values.SelectMany(p => p);

        internal void Add(Type attributeType, TPlugin plugin)
        {
            if (!plugins.TryGetValue(attributeType, out var list))
            {
                plugins[attributeType] = list = new List<TPlugin>();
            }

            list.Add(plugin);
        }
    }
}
