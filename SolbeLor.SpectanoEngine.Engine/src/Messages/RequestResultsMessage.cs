namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// Asks for the next block of measurement results, or for the first one again ('M').
    /// </summary>
    internal class RequestResultsMessage : MessageBase<RequestResultsMessageStructure>
    {
        public RequestResultsMessage(ResultType resultType)
            : base(EngineCommonDefs.MeasurementResultsID)
        {
            structure.Result = (ushort)resultType;
        }
    }
}
