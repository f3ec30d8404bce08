using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct ActionMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public ushort Action;
        public ushort Data;
        public ushort Crc;
    }

    /// <summary>
    /// Tells the device to take an action with one data word ('X').
    /// </summary>
    internal class ActionMessage : MessageBase<ActionMessageStructure>
    {
        public ActionMessage(Action action, int data)
            : base(EngineCommonDefs.ActionID)
        {
            structure.Action = (ushort)action;
            structure.Data = (ushort)data;
        }
    }
}
