/*
 * Internal contract that pairs a blocking stop with a Task-based stop, both returning StopState.
 */
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces
{
    interface IStoppableMeasurement
    {
        Task<StopState> StopMeasurementAsync();
        StopState StopMeasurement();
    }
}
