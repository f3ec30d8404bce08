using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// One FDS point of the measurement sequence on the wire (three words); an unused slot is all
    /// zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct MeasurementPointStruct
    {
        public float Frequency;
        public ushort TransientOscillations;
    }
}
