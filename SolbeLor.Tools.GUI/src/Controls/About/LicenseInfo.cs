namespace SolbeLor.Tools.GUI.Controls.About
{
    /// <summary>
    ///     A third-party component shown on the licences page: its name, its licence and the licence text.
    /// </summary>
    public class LicenseInfo
    {
        public LicenseInfo(string name, string licenseName, string licenseText)
        {
            this.Name = name;
            this.LicenseName = licenseName;
            this.LicenseText = licenseText;
        }

        public string Name { get; }

        public string LicenseName { get; }

        public string LicenseText { get; }
    }
}
