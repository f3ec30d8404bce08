namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// Argument base of Action.DCTest; the channel (1, 2) is added to it.
    /// </summary>
    public enum DCTest
    {
        AC = 0,
    }
}
