namespace SolbeLor.Tools.PluginManagement.Helper
{
    /// <summary>
    /// Reports a step of loading a plugin.
    /// </summary>
    public class StatusMessage
    {
        public StatusMessage(string name, StatusMessageAction action)
        {
            Name = name;
            Action = action;
        }

        /// <summary>The name of the plugin.</summary>
        public string Name { get; }

        /// <summary>The step.</summary>
        public StatusMessageAction Action { get; }
    }
}
