using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SolbeLor.Tools.PluginManagement.Helper;

namespace SolbeLor.Tools.PluginManagement.Management
{
    /// <summary>
    /// Records which plugins are installed, and in which version, in an XML file.
    /// </summary>
    public class XmlPluginStore
    {
        private static readonly XmlSerializer Serializer =
            new XmlSerializer(typeof(List<PluginVersion>), new XmlRootAttribute("Plugins"));

        private readonly object sync = new object();
        private List<PluginVersion> plugins;

        /// <param name="storeFilePath">The XML file; it is created on the first save.</param>
        public XmlPluginStore(string storeFilePath)
        {
            StoreFilePath = storeFilePath;
        }

        public string StoreFilePath { get; }

        /// <summary>
        /// The installed version of a plugin, or null when it was never installed.
        /// </summary>
        public PluginVersion GetInstalledVersion(Guid pluginId)
        {
            lock (sync)
            {
                return Load().FirstOrDefault(p => p.Id == pluginId);
            }
        }

        /// <summary>
        /// Records the installed version of a plugin and writes the file.
        /// </summary>
        public void SetInstalledVersion(PluginVersion version)
        {
            lock (sync)
            {
                var list = Load();
                list.RemoveAll(p => p.Id == version.Id);
                list.Add(version);

                var directory = Path.GetDirectoryName(Path.GetFullPath(StoreFilePath));
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                using (var stream = File.Create(StoreFilePath))
                {
                    Serializer.Serialize(stream, list);
                }
            }
        }

        private List<PluginVersion> Load()
        {
            if (plugins != null) return plugins;

            plugins = new List<PluginVersion>();
            if (File.Exists(StoreFilePath))
            {
                try
                {
                    using (var stream = File.OpenRead(StoreFilePath))
                    {
                        plugins = (List<PluginVersion>)Serializer.Deserialize(stream);
                    }
                }
                catch (InvalidOperationException)
                {
                    // An unreadable store is taken as empty: the plugins are installed again.
                }
            }

            return plugins;
        }
    }
}
