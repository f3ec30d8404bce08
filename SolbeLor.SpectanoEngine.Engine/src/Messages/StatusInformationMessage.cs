namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// The four status words of the device. The device also answers every command with it, the
    /// communication error word telling whether the command was taken.
    /// </summary>
    internal class StatusInformationMessage : MessageBase<StatusInformationMessageStructure>
    {
        public StatusInformationMessage()
        {
        }

        public StatusInformationMessage(int runtimeStatus, int deviceStatus, int communicationError, int runtimeError)
            : base(EngineCommonDefs.StatusInformationID)
        {
            structure.RuntimeStatus = (ushort)runtimeStatus;
            structure.DeviceStatus = (ushort)deviceStatus;
            structure.CommunicationError = (ushort)communicationError;
            structure.RuntimeError = (ushort)runtimeError;
        }

        public int RuntimeStatus => structure.RuntimeStatus;

        public int DeviceStatus => structure.DeviceStatus;

        public int CommunicationError => structure.CommunicationError;

        public int RuntimeError => structure.RuntimeError;
    }
}
