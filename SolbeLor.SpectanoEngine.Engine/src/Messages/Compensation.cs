namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// Argument base of Action.AdjustCompensation; the channel (1, 2) is added to it.
    /// </summary>
    public enum Compensation
    {
        AC = 0,
    }
}
