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
        Running,

        /// <summary>
        ///     Outcome not known.
        /// </summary>
        Unknown,

        /// <summary>
        ///     Check ended and passed.
        /// </summary>
        Passed,

        /// <summary>
        ///     Check ended with remarks.
        /// </summary>
        Warning,

        /// <summary>
        ///     Check ended and failed.
        /// </summary>
        Failed,

        /// <summary>
        ///     Same as Passed.
        /// </summary>
        Successful = Passed
    }
}
