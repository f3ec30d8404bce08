/*
 * Holds the FDS calibration of one range as fifteen floats in sequential layout with 2-byte
 * packing, so it marshals as a fixed 60-byte (30-word) block inside a message frame. The
 * constructor fills it from three CalFreqData values.
 */
using System;
using System.Runtime.InteropServices;
using SolbeLor.SpectanoEngine.Engine.CalibrationData;

namespace SolbeLor.SpectanoEngine.Engine.Messages.Old
{
    /// <summary>
    /// FDS calibration of one range on the wire: three calibration frequencies with their
    /// reference and input impedances, in the order of the suffixes 0, 1, 2.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal struct FDS_MeasurementCalibration
    {
        /// <summary>
        /// Group 0 is five floats taken from the first constructor argument. Groups 1 and 2 repeat
        /// the same five fields in the same order.
        /// </summary>
        public float CalFreq_0;
        public float Zvr_Real_0;
        public float Zvr_Imag_0;
        public float Zi_Real_0;
        public float Zi_Imag_0;
        public float CalFreq_1;
        public float Zvr_Real_1;
        public float Zvr_Imag_1;
        public float Zi_Real_1;
        public float Zi_Imag_1;
        public float CalFreq_2;
        public float Zvr_Real_2;
        public float Zvr_Imag_2;
        public float Zi_Real_2;
        public float Zi_Imag_2;

        /// <summary>
        /// The argument order decides the placement on the wire: freqData0 fills the _0 fields,
        /// freqData1 the _1 fields and freqData2 the _2 fields. Passing them in another order moves
        /// the groups without any check.
        /// </summary>
        public FDS_MeasurementCalibration(CalFreqData freqData0, CalFreqData freqData1, CalFreqData freqData2)
        {
            CalFreq_0 = freqData0.CalFreq;
            Zvr_Real_0 = freqData0.Zvr_Real;
            Zvr_Imag_0 = freqData0.Zvr_Imag;
            Zi_Real_0 = freqData0.Zi_Real;
            Zi_Imag_0 = freqData0.Zi_Imag;
            CalFreq_1 = freqData1.CalFreq;
            Zvr_Real_1 = freqData1.Zvr_Real;
            Zvr_Imag_1 = freqData1.Zvr_Imag;
            Zi_Real_1 = freqData1.Zi_Real;
            Zi_Imag_1 = freqData1.Zi_Imag;
            CalFreq_2 = freqData2.CalFreq;
            Zvr_Real_2 = freqData2.Zvr_Real;
            Zvr_Imag_2 = freqData2.Zvr_Imag;
            Zi_Real_2 = freqData2.Zi_Real;
            Zi_Imag_2 = freqData2.Zi_Imag;
        }
    }
}
