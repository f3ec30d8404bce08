using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Kind of test object a measurement is taken on. Descriptions come from LocalizedTexts
    /// ("MeasurementSpecimen_&lt;member&gt;").
    /// </summary>
    [Localizable(true)]
    public enum MeasurementSpecimen
    {
        Unknown,
        Transformer2W,
        Transformer3W,
        AutoTransformer,
        AutoTransformerTertiary,
        Bushing,
        CurrentTransformer,
        CurrentTransformerScreenElectrode,
        VoltageTransformer,
        VoltageTransformerTank,
        Cable,
        RotaryMachine,
        RotaryMachineTank,
        GeneralDielectric
    }
}
