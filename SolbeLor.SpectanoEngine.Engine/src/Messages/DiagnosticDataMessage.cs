/*
 * Exposes the readings of a received 'Y' message as read-only float properties, each returning the
 * matching field of the structure held by the MessageBase base class.
 */
namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// The device's supply, temperature and signal readings ('Y').
    /// </summary>
    internal class DiagnosticDataMessage : MessageBase<DiagnosticDataMessageStructure>
    {
        /// <summary>
        /// Each getter reads the structure on every access; nothing is cached or converted here.
        /// </summary>
        public float SupplyVoltage => structure.SupplyVoltage;
        public float V_MEA_HV_POS => structure.V_MEA_HV_POS;
        public float V_MEA_HV_NEG => structure.V_MEA_HV_NEG;
        public float Plus15V => structure.Plus15V;
        public float Minus15V => structure.Minus15V;
        public float PowerAmplifierTemp => structure.PowerAmplifierTemp;
        public float PDC_PCB_Temp => structure.PDC_PCB_Temp;
        public float Vst_Ch1 => structure.Vst_Ch1;
        public float Vst_Ch2 => structure.Vst_Ch2;
        public float FDS_ADC_peak => structure.FDS_ADC_peak;
        public float Reference_ADC_peak => structure.Reference_ADC_peak;
    }
}
