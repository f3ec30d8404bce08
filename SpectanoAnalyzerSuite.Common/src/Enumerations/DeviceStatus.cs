namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Device Status
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>
        /// The offline
        /// </summary>
        Offline,
        /// <summary>
        /// The online
        /// </summary>
        Online,
        /// <summary>
        /// The error
        /// </summary>
        Error,
        /// <summary>
        /// The data available
        /// </summary>
        DataAvailable,
        /// <summary>
        /// The new data available
        /// </summary>
        NewDataAvailable,
        /// <summary>
        /// The measurement running
        /// </summary>
        MeasurementRunning,
        /// <summary>
        /// The busy
        /// </summary>
        Busy,
        /// <summary>
        /// The aborting measurement
        /// </summary>
        AbortingMeasurement
    }
}
