using System;

namespace SolbeLor.Tools.PluginManagement.Attributes
{
    /// <summary>
    /// Marks a plugin class. Each kind of plugin derives its own attribute, and
    /// <see cref="PluginManager{TPlugin,TApp}.LoadPluginsAsync{TPluginAttribute}"/> loads the classes
    /// marked with the given one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class PluginAttribute : Attribute
    {
    }
}
