/*
 * Builds the timing request. The base constructor sets the ID, device ID and length, and leaves
 * the rest of the structure at its defaults.
 */
namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    internal class RequestMeasurementTimeInformationMessage : MessageBase<RequestMeasurementTimeInformationMessageStructure>
    {
        public RequestMeasurementTimeInformationMessage()
            : base(EngineCommonDefs.MeasurementTimeInfoId)
        {
        }
    }
}
