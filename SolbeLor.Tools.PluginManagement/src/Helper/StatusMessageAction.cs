namespace SolbeLor.Tools.PluginManagement.Helper
{
    /// <summary>
    /// The steps of loading a plugin.
    /// </summary>
    public enum StatusMessageAction
    {
        InstallStart,
        InstallEnd,
        UpdateStart,
        UpdateEnd,
        InitializeStart,
        InitializeEnd
    }
}
