/*
 * Holds a serializable copy of measurement results as six point lists, two of FDSResultPoint and
 * four of PDCResultPoint, each with a channel 1 and channel 2 list. One constructor copies the
 * lists out of a MeasurementResults, and ToMeasurementResults passes this object to a
 * MeasurementResults constructor to convert back.
 */
using System;
using System.Collections.Generic;

namespace SolbeLor.SpectanoEngine.Engine
{
    [Serializable]
    public class MeasurementResultsSerializable
    {
        public MeasurementResultsSerializable()
        {
            // Every list starts empty rather than null, so the getters can be used right after
            // parameterless construction.
            FDS_Ch1 = new List<FDSResultPoint>();
            FDS_Ch2 = new List<FDSResultPoint>();
            PC_Ch1 = new List<PDCResultPoint>();
            PC_Ch2 = new List<PDCResultPoint>();
            DPC_Ch1 = new List<PDCResultPoint>();
            DPC_Ch2 = new List<PDCResultPoint>();
        }

        public MeasurementResultsSerializable(MeasurementResults measurementResults)
        {
            // Each list is a new List over the source collection, so later adds or removals on the
            // source do not change this copy; the points themselves are not cloned.
            FDS_Ch1 = new List<FDSResultPoint>(measurementResults.FDS_Ch1);
            FDS_Ch2 = new List<FDSResultPoint>(measurementResults.FDS_Ch2);
            // The source's I_Pol lists feed PC and its I_Depol lists feed DPC.
            PC_Ch1 = new List<PDCResultPoint>(measurementResults.I_Pol_Ch1);
            PC_Ch2 = new List<PDCResultPoint>(measurementResults.I_Pol_Ch2);
            DPC_Ch1 = new List<PDCResultPoint>(measurementResults.I_Depol_Ch1);
            DPC_Ch2 = new List<PDCResultPoint>(measurementResults.I_Depol_Ch2);
        }
        
        public List<FDSResultPoint> FDS_Ch1 { get; private set; }
        public List<FDSResultPoint> FDS_Ch2 { get; private set; }
        public List<PDCResultPoint> PC_Ch1 { get; private set; }
        public List<PDCResultPoint> PC_Ch2 { get; private set; }
        public List<PDCResultPoint> DPC_Ch1 { get; private set; }
        public List<PDCResultPoint> DPC_Ch2 { get; private set; }

        public MeasurementResults ToMeasurementResults()
        {
            return new MeasurementResults(this);
        }
    }
}
