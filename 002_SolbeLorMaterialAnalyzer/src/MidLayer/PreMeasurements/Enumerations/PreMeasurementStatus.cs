namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations
{
    /// <summary>
    /// The lifecycle state of a single pre-measurement.
    /// </summary>
    public enum PreMeasurementStatus
    {
        /// <summary>
        ///     Measurement successfully completed.
        /// </summary>
        Completed,

        /// <summary>
        ///     Measurement skipped, because already measured.
        /// </summary>
        Skipped,

        /// <summary>
        ///     Measurement aborted.
        /// </summary>
        Aborted,

        /// <summary>
        ///     Measurement is currently running.
        /// </summary>
        Running
    }
}
