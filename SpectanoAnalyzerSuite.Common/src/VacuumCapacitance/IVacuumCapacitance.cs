namespace SpectanoAnalyzerSuite.Common.VacuumCapacitance
{
    /// <summary>
    /// Defines the member that a vacuum capacitance setting dialog must have
    /// </summary>
    public interface IVacuumCapacitance
    {
        /// <summary>
        /// Gets or sets the vacuum capacity.
        /// </summary>
        /// <value>The vacuum capacity.</value>
        double? VacuumCapacity { get; set; }
    }
}
