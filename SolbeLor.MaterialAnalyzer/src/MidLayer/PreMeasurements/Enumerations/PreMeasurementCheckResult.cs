namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations
{
    /// <summary>
    /// Overall outcome of a pre-measurement check, ordered from unknown to failed.
    /// </summary>
    public enum PreMeasurementCheckResult
    {
        /// <summary>
        ///     Result of the measurement is not known.
        /// </summary>
        Unknown,

        /// <summary>
        ///     Measurment successfully completed with no further remarks.
        /// </summary>
        Passed,

        /// <summary>
        ///     Measurment completed but results could need special attention.
        /// </summary>
        Warning,

        /// <summary>
        ///     Measurment could not be completed.
        /// </summary>
        Failed,

        /// <summary>
        ///     Same as Passed.
        /// </summary>
        Successful = Passed
    }
}
