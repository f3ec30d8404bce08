namespace SolbeLor.Tools.PluginManagement.Interfaces
{
    /// <summary>
    /// The application that hosts plugins; plugins are initialized with it.
    /// </summary>
    public interface ILabApp
    {
    }
}
