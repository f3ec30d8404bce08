namespace SolbeLor.MaterialAnalyzer.MidLayer.Enumerations
{
    /// <summary>
    ///     Specifys the groups of results for dielectric analysis.
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        ///     Polarization and Depolarization.
        /// </summary>
        Pdc,

        /// <summary>
        ///     Frequency Domain Spectroscopy (Dielectric Response).
        /// </summary>
        Fds
    }
}
