namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// Asks for the status words; the device answers with a <see cref="StatusInformationMessage"/>.
    /// </summary>
    internal class RequestStatusMessage : SimpleMessage
    {
        public RequestStatusMessage()
            : base(EngineCommonDefs.StatusInformationID)
        {
        }
    }
}
