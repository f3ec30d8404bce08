namespace SolbeLor.Tools.Common.SolbeLorService
{
    /// <summary>
    /// A program version the update service offers.
    /// </summary>
    public class VersionInformation
    {
        /// <summary>
        /// The version number, e.g. "2.1.0.0".
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Where the version can be downloaded (http or https).
        /// </summary>
        public string DownloadUrl { get; set; }
    }
}
