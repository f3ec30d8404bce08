/*
 * Holds the eleven diagnostic readings as plain float properties. The copy constructor takes each
 * value one to one from a DiagnosticData. The parameterless constructor leaves every reading at 0,
 * to be filled through the setters.
 */
using System;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// The diagnostic readings in a form the device configuration file can hold.
    /// </summary>
    [Serializable]
    public class DiagnosticDataSerializable
    {
        public DiagnosticDataSerializable()
        {
        }

        /// <summary>
        /// diagnosticData must not be null: the first property read would throw a
        /// NullReferenceException.
        /// </summary>
        public DiagnosticDataSerializable(DiagnosticData diagnosticData)
        {
            SupplyVoltage = diagnosticData.SupplyVoltage;
            V_MEA_HV_POS = diagnosticData.V_MEA_HV_POS;
            V_MEA_HV_NEG = diagnosticData.V_MEA_HV_NEG;
            Plus15V = diagnosticData.Plus15V;
            Minus15V = diagnosticData.Minus15V;
            PowerAmplifierTemp = diagnosticData.PowerAmplifierTemp;
            PDC_PCB_Temp = diagnosticData.PDC_PCB_Temp;
            Vst_Ch1 = diagnosticData.Vst_Ch1;
            Vst_Ch2 = diagnosticData.Vst_Ch2;
            FDS_ADC_peak = diagnosticData.FDS_ADC_peak;
            Reference_ADC_peak = diagnosticData.Reference_ADC_peak;
        }

        public float SupplyVoltage { get; set; }
        public float V_MEA_HV_POS { get; set; }
        public float V_MEA_HV_NEG { get; set; }
        public float Plus15V { get; set; }
        public float Minus15V { get; set; }
        public float PowerAmplifierTemp { get; set; }
        public float PDC_PCB_Temp { get; set; }
        public float Vst_Ch1 { get; set; }
        public float Vst_Ch2 { get; set; }
        public float FDS_ADC_peak { get; set; }
        public float Reference_ADC_peak { get; set; }
    }
}
