namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// Asks for a block of logging data ('L'): the result word holds the <see cref="ResultType"/>
    /// in its low byte and the <see cref="LoggingDataType"/> in its high byte.
    /// </summary>
    internal class RequestLoggingInfoMessage : MessageBase<RequestResultsMessageStructure>
    {
        public RequestLoggingInfoMessage(LoggingDataType type, ResultType resultType)
            : base(EngineCommonDefs.LoggingInformationId)
        {
            structure.Result = (ushort)((int)resultType | ((int)type << 8));
        }
    }
}
