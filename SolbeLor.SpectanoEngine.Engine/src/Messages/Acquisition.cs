namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// Argument of Action.StartStopAcquisition / Acquire_FDS.
    /// </summary>
    public enum Acquisition
    {
        Stop = 0,
        Configure = 1,
        Measurement = 2,
    }
}
