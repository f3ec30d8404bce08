/*
 * Holds a string list of recently processed measurements and its length setting, with a Save call.
 */
using System.Collections.Specialized;

namespace SolbeLor.MaterialAnalyzer.MidLayer.Interfaces
{
    public interface IRecentlyProcessedMeasurementsContainer
    {
        StringCollection RecentlyProcessedMeasurementsList { get; set; }

        void Save();

        int RecentlyProcessedMeasurementsListLength { get; set; }
    }
}
