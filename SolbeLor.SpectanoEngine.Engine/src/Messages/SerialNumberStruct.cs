using System;
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// A serial number on the wire: six ASCII characters (three words), e.g. "VD000T".
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct SerialNumberStruct
    {
        public const int Length = 6;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Length)]
        public byte[] Characters;
    }
}
