namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    /// <summary>
    /// One PDC current sample with its time and whether it belongs to the depolarization phase.
    /// </summary>
    public class BasePdcResult
    {
        /// <summary>
        /// Indicates if the PDC result was measured during depolarization
        /// </summary>
        public bool IsDepolarization { get; set; }
        /// <summary>
        /// The current of the measurement
        /// </summary>
        public double Current { get; set; }
        /// <summary>
        /// The absolute time in seconds since the start of the measurement
        /// </summary>
        public double Time { get; set; }
    }
}
