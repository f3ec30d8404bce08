using System;
using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// The device's test values (test field, test signal and the currents it measures), as read
    /// with the test data message.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TestData
    {
        public float TestAmplitude { get; set; }

        public float TestFrequency { get; set; }

        /// <summary>
        /// 1 while the test field is closed.
        /// </summary>
        public int TestFieldState { get; set; }

        public float FDS_Impedance_Real { get; set; }

        public float FDS_Impedance_Imag { get; set; }

        public float Ch1PDC_I { get; set; }

        public float Ch2PDC_I { get; set; }

        internal void SetTestDataFromMessage(Messages.TestDataMessage message)
        {
            TestAmplitude = message.Structure.TestAmplitude;
            TestFrequency = message.Structure.TestFrequency;
            TestFieldState = message.Structure.TestFieldState;
            FDS_Impedance_Real = message.Structure.FDS_Impedance_Real;
            FDS_Impedance_Imag = message.Structure.FDS_Impedance_Imag;
            Ch1PDC_I = message.Structure.Ch1PDC_I;
            Ch2PDC_I = message.Structure.Ch2PDC_I;
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
