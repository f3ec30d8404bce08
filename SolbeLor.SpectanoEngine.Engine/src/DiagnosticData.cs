/*
 * Holds one snapshot of eleven device readings as read-only float properties for display in a
 * property grid. The readings cover supply and high voltages, temperatures, the Vst estimates for
 * both channels, and ADC peak levels. Values arrive only by copying: the constructor takes a
 * DiagnosticDataSerializable, SetDiagnosticDataFromMessage takes a DiagnosticDataMessage, and
 * SetDiagnosticData copies another instance. Each of these overwrites every field. None of these
 * paths raises PropertyChanged, so a bound view shows new values only when it reads the properties
 * again.
 */
namespace SolbeLor.SpectanoEngine.Engine
{
    using System;
    using System.ComponentModel;
    using SolbeLor.SpectanoEngine.Engine.Messages;

    [Serializable, TypeConverter(typeof(ExpandableObjectConverter))]
    public class DiagnosticData : INotifyPropertyChanged
    {
        /// <summary>
        /// Every reading is 0 until one of the copy paths runs. The units follow the Description
        /// attributes: volts, degrees Celsius, or percent of the maximum ADC value.
        /// </summary>
        private float supplyVoltage;
        private float v_MEA_HV_POS;
        private float v_MEA_HV_NEG;
        private float plus15V;
        private float minus15V;
        private float powerAmplifierTemp;
        private float pdc_PCB_Temp;
        private float vst_Ch1;
        private float vst_Ch2;
        private float fds_ADC_peak;
        private float reference_ADC_peak;

        public DiagnosticData()
        {
        }

        /// <summary>
        /// A null argument is accepted and leaves every reading at 0, the same as the parameterless
        /// constructor.
        /// </summary>
        public DiagnosticData(DiagnosticDataSerializable diagnosticData)
        {
            if (diagnosticData != null)
            {
                // Each field is set on its own, so the order of these assignments has no effect on
                // the result.
                this.supplyVoltage = diagnosticData.SupplyVoltage;
                this.v_MEA_HV_NEG = diagnosticData.V_MEA_HV_NEG;
                this.v_MEA_HV_POS = diagnosticData.V_MEA_HV_POS;
                this.plus15V = diagnosticData.Plus15V;
                this.minus15V = diagnosticData.Minus15V;
                this.powerAmplifierTemp = diagnosticData.PowerAmplifierTemp;
                this.pdc_PCB_Temp = diagnosticData.PDC_PCB_Temp;
                this.vst_Ch1 = diagnosticData.Vst_Ch1;
                this.vst_Ch2 = diagnosticData.Vst_Ch2;
                this.fds_ADC_peak = diagnosticData.FDS_ADC_peak;
                this.reference_ADC_peak = diagnosticData.Reference_ADC_peak;
            }
        }

        [Description("Input voltage level in [V].")]
        public float SupplyVoltage
        {
            get
            {
                return this.supplyVoltage;
            }
        }

        [Description("Positive high voltage level in [V].")]
        public float V_MEA_HV_POS
        {
            get
            {
                return this.v_MEA_HV_POS;
            }
        }

        [Description("Negative high voltage level in [V].")]
        public float V_MEA_HV_NEG
        {
            get
            {
                return this.v_MEA_HV_NEG;
            }
        }

        [Description("Positive supply voltage on main PCB in [V].")]
        public float Plus15V
        {
            get
            {
                return this.plus15V;
            }
        }

        [Description("Negative supply voltage on main PCB in [V].")]
        public float Minus15V
        {
            get
            {
                return this.minus15V;
            }
        }

        [Description("Power amplifier temperature in [°C].")]
        public float PowerAmplifierTemp
        {
            get
            {
                return this.powerAmplifierTemp;
            }
        }

        [Description("PDC PCB temperature value in [°C].")]
        public float PDC_PCB_Temp
        {
            get
            {
                return this.pdc_PCB_Temp;
            }
        }

        [Description("Approximated output voltage Vst in [V] used for in dynamic current correction for channel 1.")]
        public float Vst_Ch1
        {
            get
            {
                return this.vst_Ch1;
            }
        }

        [Description("Approximated output voltage Vst in [V] used for in dynamic current correction for channel 2.")]
        public float Vst_Ch2
        {
            get
            {
                return this.vst_Ch2;
            }
        }

        /// <summary>
        /// A value of 50 means the FDS ADC peak reached half of the maximum ADC value.
        /// </summary>
        [Description("FDS ADC peak level in [%] of maximum ADC value.")]
        public float FDS_ADC_peak
        {
            get
            {
                return this.fds_ADC_peak;
            }
        }

        [Description("Reference ADC Peak level in [%] of maximum ADC value.")]
        public float Reference_ADC_peak
        {
            get
            {
                return this.reference_ADC_peak;
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly can refresh a snapshot from a received
        /// diagnostic message. The message must not be null, because its members are read without a
        /// check.
        /// </summary>
        internal void SetDiagnosticDataFromMessage(DiagnosticDataMessage dianosticDataMsg)
        {
            this.supplyVoltage = dianosticDataMsg.SupplyVoltage;
            this.v_MEA_HV_POS = dianosticDataMsg.V_MEA_HV_POS;
            this.v_MEA_HV_NEG = dianosticDataMsg.V_MEA_HV_NEG;
            this.plus15V = dianosticDataMsg.Plus15V;
            this.minus15V = dianosticDataMsg.Minus15V;
            this.powerAmplifierTemp = dianosticDataMsg.PowerAmplifierTemp;
            this.pdc_PCB_Temp = dianosticDataMsg.PDC_PCB_Temp;
            this.vst_Ch1 = dianosticDataMsg.Vst_Ch1;
            this.vst_Ch2 = dianosticDataMsg.Vst_Ch2;
            this.fds_ADC_peak = dianosticDataMsg.FDS_ADC_peak;
            this.reference_ADC_peak = dianosticDataMsg.Reference_ADC_peak;
        }

        /// <summary>
        /// Copies all eleven readings from another instance into this one, so an object already
        /// handed out, for example to a property grid, keeps its identity while its values change.
        /// The argument must not be null.
        /// </summary>
        internal void SetDiagnosticData(DiagnosticData diagnosticData)
        {
            this.supplyVoltage = diagnosticData.SupplyVoltage;
            this.v_MEA_HV_NEG = diagnosticData.V_MEA_HV_NEG;
            this.v_MEA_HV_POS = diagnosticData.V_MEA_HV_POS;
            this.plus15V = diagnosticData.Plus15V;
            this.minus15V = diagnosticData.Minus15V;
            this.powerAmplifierTemp = diagnosticData.PowerAmplifierTemp;
            this.pdc_PCB_Temp = diagnosticData.PDC_PCB_Temp;
            this.vst_Ch1 = diagnosticData.Vst_Ch1;
            this.vst_Ch2 = diagnosticData.Vst_Ch2;
            this.fds_ADC_peak = diagnosticData.FDS_ADC_peak;
            this.reference_ADC_peak = diagnosticData.Reference_ADC_peak;
        }

        public override string ToString()
        {
            // Shows just "DiagnosticData" on the collapsed row of an expandable property instead
            // of any of the values.
            return GetType().Name;
        }

        /// <summary>
        /// Raises PropertyChanged with the given name when at least one handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Excluded from serialization so that attached handlers are not written out with the
        /// readings.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
