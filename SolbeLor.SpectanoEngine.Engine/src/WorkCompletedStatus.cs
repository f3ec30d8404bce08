namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// What a background worker reports to the thread that owns the device.
    /// </summary>
    internal enum WorkCompletedStatus
    {
        StatusChanged,
        OnlineChanged,
        UploadResults,
        TryReconnect,
        CyclePort,
    }
}
