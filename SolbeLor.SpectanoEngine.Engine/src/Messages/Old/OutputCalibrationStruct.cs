/*
 * Carries a full scale output gain and offset as two floats, sequential with 2-byte packing, which
 * makes an eight-byte (four-word) block for a message frame.
 */
using System;
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages.Old
{
    /// <summary>
    /// Full scale output calibration on the wire.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal struct OutputCalibrationStruct
    {
        public float Gain;
        public float Offset;

        public OutputCalibrationStruct(float gain, float offset)
        {
            Gain = gain;
            Offset = offset;
        }
    }
}
