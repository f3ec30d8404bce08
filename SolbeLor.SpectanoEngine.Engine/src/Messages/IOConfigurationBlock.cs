using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// The IO configuration on the wire (three words): the output flags, then per input the
    /// flags (bit 0 active, bit 1 automatic FDS ranging) and the FDS range.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct IOConfigurationBlock
    {
        /// <summary>Bit 0: high voltage output, bit 1: source impedance.</summary>
        public ushort Output;
        public byte Input1Flags;
        public byte Input1Ranging;
        public byte Input2Flags;
        public byte Input2Ranging;
    }
}
