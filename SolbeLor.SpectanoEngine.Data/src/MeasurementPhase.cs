namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Phases of a measurement run, in the order they run. MeasurementTimes relies on this
    /// numeric order (GetTimeFromPhase sums every step at or after a phase) and the time
    /// definition names phases by number.
    /// </summary>
    public enum MeasurementPhase
    {
        NotInMeasurement = 0,
        Initialization = 1,
        FDSMeasurement = 2,
        PauseBetweenModes = 3,
        Polarization = 4,
        Depolarization = 5,
        PerformingDepolarization = 6,
        Finalization = 7,
        Aborted = 8,
        Finished = 9
    }
}
