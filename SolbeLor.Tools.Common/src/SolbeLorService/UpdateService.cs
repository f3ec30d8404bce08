using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using SolbeLor.Tools.Common.Properties;

namespace SolbeLor.Tools.Common.SolbeLorService
{
    /// <summary>
    /// Asks the update service at the address in the settings
    /// (<see cref="Settings.UpdateServiceAddress"/>) for newer versions of a program. Without an
    /// address no request is made.
    /// </summary>
    public class UpdateService
    {
        /// <summary>
        /// The versions newer than <paramref name="currentVersion"/> that the service offers, as an
        /// XML array of <see cref="VersionInformation"/>; null when no service is set.
        /// </summary>
        /// <param name="includePreReleases">Also offer versions not yet released.</param>
        /// <param name="telemetryEnabled">The user's telemetry consent, passed on to the service.</param>
        public VersionInformation[] IsNewVersionAvailable(string productName, string currentVersion, bool includePreReleases, bool? telemetryEnabled)
        {
            var address = Settings.Default.UpdateServiceAddress;
            if (string.IsNullOrWhiteSpace(address))
                return null;

            var query = $"?product={Uri.EscapeDataString(productName)}&version={Uri.EscapeDataString(currentVersion)}" +
                        $"&preReleases={includePreReleases}&telemetry={telemetryEnabled?.ToString() ?? string.Empty}";

            using (var client = new WebClient())
            {
                var response = client.DownloadString(address.TrimEnd('/') + query);
                if (string.IsNullOrWhiteSpace(response))
                    return null;

                var versions = (VersionInformation[])new XmlSerializer(typeof(VersionInformation[])).Deserialize(new StringReader(response));
                var current = new Version(currentVersion);
                return Array.FindAll(versions, v => Version.TryParse(v.Version, out var offered) && offered > current);
            }
        }
    }
}
