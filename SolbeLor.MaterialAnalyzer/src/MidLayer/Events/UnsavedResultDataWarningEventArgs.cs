namespace SolbeLor.MaterialAnalyzer.MidLayer.Events
{
    /// <summary>
    /// Implements event arguments for <see cref="IMeasurementHandler.UnsavedResultDataWarningEvent"/>.
    /// </summary>
    public class UnsavedResultDataWarningEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public UnsavedResultDataWarningEventArgs() { }
    }
}
