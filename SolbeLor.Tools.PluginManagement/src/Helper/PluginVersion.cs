using System;
using System.Xml.Serialization;

namespace SolbeLor.Tools.PluginManagement.Helper
{
    /// <summary>
    /// The installed version of a plugin, as recorded in the plugin store.
    /// </summary>
    public class PluginVersion
    {
        /// <summary>The Id of the plugin.</summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>The name of the plugin when it was installed.</summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>The version of the plugin's assembly.</summary>
        [XmlAttribute]
        public string Version { get; set; }
    }
}
