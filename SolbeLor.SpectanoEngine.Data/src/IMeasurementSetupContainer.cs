namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// An object that carries a measurement setup (a test or a measurement).
    /// </summary>
    public interface IMeasurementSetupContainer
    {
        MeasurementSetup MeasurementSetup { get; set; }
    }
}
