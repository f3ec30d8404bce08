using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// The insulation (capacitance) a channel measures. None marks an inactive channel
    /// (ChannelSetting.IsActive). Descriptions come from LocalizedTexts
    /// ("MeasurementCapacitance_&lt;member&gt;") and are part of ChannelSetting.SettingString.
    /// </summary>
    [Localizable(true)]
    public enum MeasurementCapacitance
    {
        None,
        Unknown,
        [Description("20 nF range")]
        Range_20nF,
        CH,
        CHL,
        CHT,
        CL,
        CLT,
        CT,
        BushingA,
        BushingB,
        BushingC,
        BushingN,
        CableInsulation,
        CableRS,
        CableRT,
        CableST,
        CableRShield
    }
}
