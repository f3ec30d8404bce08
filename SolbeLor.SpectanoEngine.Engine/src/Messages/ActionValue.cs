namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// Argument of Action.DeviceReset.
    /// </summary>
    public enum ActionValue
    {
        ResetDevice = 1,
    }
}
