using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// What a channel records: the voltage it applies or the current through the insulation.
    /// None marks an unused input (ChannelSetting.InputConfiguration); Unknown a channel whose
    /// setting could not be read. Not to be confused with SweepSettings.MeasurementMode.
    /// </summary>
    [Localizable(true)]
    public enum MeasurementMode
    {
        None,
        Unknown,
        Voltage,
        Current
    }
}
