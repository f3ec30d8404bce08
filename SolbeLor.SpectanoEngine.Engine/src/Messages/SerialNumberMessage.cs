namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// Writes one serial number into the device ('Z'); the update block names which one.
    /// </summary>
    internal class SerialNumberMessage : MessageBase<SerialNumberMessageStructure>
    {
        public SerialNumberMessage(SerialNumberType type, SerialNumber serialNumber)
            : base(EngineCommonDefs.SerialNumberID)
        {
            structure.UpdateBlock = (ushort)type;
            structure.SerialNumber = serialNumber.GetStruct();
        }
    }
}
