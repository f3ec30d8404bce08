/*
 * Collects the results of one measurement in six growable point lists: FDS, polarization current
 * and depolarization current, each for two channels. Callers read them only through read-only
 * views. Points enter in four ways: parsing a result message, appending a single point, copying
 * another instance, or building from a serializable form. ClearResults empties all six lists.
 * Message parsing reads flat FDS values in groups of three and gives PDC points times derived from
 * the list's current count, so a later message continues after the points already stored.
 */
using SolbeLor.SpectanoEngine.Engine.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Contains all measurement results of a single measurement.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MeasurementResults
    {

        /// <summary>
        /// The lists are created once in each constructor and afterwards only appended to or
        /// emptied, so they never need to be replaced.
        /// </summary>
        private readonly List<FDSResultPoint> fds_Ch1;
        private readonly List<FDSResultPoint> fds_Ch2;

        private readonly List<PDCResultPoint> pc_Ch1;
        private readonly List<PDCResultPoint> pc_Ch2;

        private readonly List<PDCResultPoint> dpc_Ch1;
        private readonly List<PDCResultPoint> dpc_Ch2;


        /// <summary>
        /// Creates a new <see cref="MeasurementResults"/> object.
        /// </summary>
        public MeasurementResults()
        {
            fds_Ch1 = new List<FDSResultPoint>();
            fds_Ch2 = new List<FDSResultPoint>();

            pc_Ch1 = new List<PDCResultPoint>();
            pc_Ch2 = new List<PDCResultPoint>();

            dpc_Ch1 = new List<PDCResultPoint>();
            dpc_Ch2 = new List<PDCResultPoint>();
        }


        /// <summary>
        /// Creates a new <see cref="MeasurementResults"/> object from an existing serializable version of <see cref="MeasurementResults"/>.
        /// </summary>
        public MeasurementResults(MeasurementResultsSerializable results)
        {
            // The List constructor copies each sequence, so later changes to the serializable
            // object do not reach this instance.
            fds_Ch1 = new List<FDSResultPoint>(results.FDS_Ch1);
            fds_Ch2 = new List<FDSResultPoint>(results.FDS_Ch2);

            pc_Ch1 = new List<PDCResultPoint>(results.PC_Ch1);
            pc_Ch2 = new List<PDCResultPoint>(results.PC_Ch2);

            dpc_Ch1 = new List<PDCResultPoint>(results.DPC_Ch1);
            dpc_Ch2 = new List<PDCResultPoint>(results.DPC_Ch2);
        }


        /// <summary>
        /// FDS results of channel 1.
        /// </summary>
        [Description("FDS results of CH1.")]
        public ReadOnlyCollection<FDSResultPoint> FDS_Ch1 => fds_Ch1.AsReadOnly();


        /// <summary>
        /// FDS results of channel 2.
        /// </summary>
        [Description("FDS results of CH2.")]
        public ReadOnlyCollection<FDSResultPoint> FDS_Ch2 => fds_Ch2.AsReadOnly();


        /// <summary>
        /// Polarization current data of channel 1.
        /// </summary>
        [Description("Polarization current results of CH1.")]
        public ReadOnlyCollection<PDCResultPoint> I_Pol_Ch1 => pc_Ch1.AsReadOnly();


        /// <summary>
        /// Polarization current data of channel 2.
        /// </summary>
        [Description("Polarization current results of CH2.")]
        public ReadOnlyCollection<PDCResultPoint> I_Pol_Ch2 => pc_Ch2.AsReadOnly();


        /// <summary>
        /// Depolarization current data of channel 1.
        /// </summary>
        [Description("Depolarization current results of CH1.")]
        public ReadOnlyCollection<PDCResultPoint> I_Depol_Ch1 => dpc_Ch1.AsReadOnly();


        /// <summary>
        /// Depolarization current data of channel 2.
        /// </summary>
        [Description("Depolarization current results of CH2.")]
        public ReadOnlyCollection<PDCResultPoint> I_Depol_Ch2 => dpc_Ch2.AsReadOnly();


        /// <summary>
        /// Clears all measurement results.
        /// </summary>
        public void ClearResults()
        {
            fds_Ch1.Clear();
            fds_Ch2.Clear();

            pc_Ch1.Clear();
            pc_Ch2.Clear();

            dpc_Ch1.Clear();
            dpc_Ch2.Clear();
        }


        /// <summary>
        /// Writes result data from measurement message.
        /// </summary>
        internal void AppendResultsFromMessage(Messages.MeasurementResultsMessage resultMessage)
        {

            // Data is read as a flat array; DataValues gives how many of its entries belong to
            // this message.
            var data = resultMessage.Data;
            var dataValues = resultMessage.DataValues;

            // A measurement kind that matches no case leaves all lists unchanged.
            switch (resultMessage.Measurement)
            {
                case Measurement.Ch1FDS:
                    // Integer division drops an incomplete trailing group. For example, DataValues
                    // 7 yields two points from indices 0–5 and ignores index 6.
                    for (int i = 0; i < dataValues / 3; i++)
                    {
                        int dataIndex = i * 3;
                        fds_Ch1.Add(new FDSResultPoint(data[dataIndex], data[dataIndex + 1], data[dataIndex + 2]));
                    }
                    break;
                case Measurement.Ch2FDS:
                    for (int i = 0; i < dataValues / 3; i++)
                    {
                        int dataIndex = i * 3;
                        fds_Ch2.Add(new FDSResultPoint(data[dataIndex], data[dataIndex + 1], data[dataIndex + 2]));
                    }
                    break;
                case Measurement.Ch1PC:
                    // Each new point's time is the count of points already stored plus i times
                    // PDC_TimeStep. With 10 stored points and a step of 1, a three-value message
                    // gets times 10, 11 and 12.
                    int digitalPC = pc_Ch1.Count;
                    for (int i = 0; i < dataValues; i++)
                    {
                        pc_Ch1.Add(new PDCResultPoint(digitalPC + i * EngineCommonDefs.PDC_TimeStep, data[i]));
                    }
                    break;
                case Measurement.Ch2PC:
                    // The variable is declared in the Ch1PC section. Switch sections share one
                    // scope, so each later section assigns it before use.
                    digitalPC = pc_Ch2.Count;
                    for (int i = 0; i < dataValues; i++)
                    {
                        pc_Ch2.Add(new PDCResultPoint(digitalPC + i * EngineCommonDefs.PDC_TimeStep, data[i]));
                    }
                    break;
                case Measurement.Ch1DPC:
                    digitalPC = dpc_Ch1.Count;
                    for (int i = 0; i < dataValues; i++)
                    {
                        dpc_Ch1.Add(new PDCResultPoint(digitalPC + i * EngineCommonDefs.PDC_TimeStep, data[i]));
                    }
                    break;
                case Measurement.Ch2DPC:
                    digitalPC = dpc_Ch2.Count;
                    for (int i = 0; i < dataValues; i++)
                    {
                        dpc_Ch2.Add(new PDCResultPoint(digitalPC + i * EngineCommonDefs.PDC_TimeStep, data[i]));
                    }
                    break;
            }
        }


        /// <summary>
        /// Appends FDS result point to results.
        /// </summary>
        internal void AppendResult(byte channel, FDSResultPoint fdsResultPoint)
        {
            // Channel 0 maps to CH1 and 1 to CH2; any other value is ignored without error.
            switch (channel)
            {
                case 0:
                    fds_Ch1.Add(fdsResultPoint);
                    break;
                case 1:
                    fds_Ch2.Add(fdsResultPoint);
                    break;
            }
        }


        /// <summary>
        /// Appends PDC result point to results.
        /// </summary>
        internal void AppendResult(byte channel, PDCResultPoint pdcResultPoint)
        {
            // This overload fills only the polarization lists. Depolarization points come only
            // from messages, copies or the serializable constructor.
            switch (channel)
            {
                case 0:
                    pc_Ch1.Add(pdcResultPoint);
                    break;
                case 1:
                    pc_Ch2.Add(pdcResultPoint);
                    break;
            }
        }


        /// <summary>
        /// Takes data from another <see cref="MeasurementResults"/> object.
        /// </summary>
        internal void SetResults(MeasurementResults results)
        {
            // Clearing first means the other instance's data replaces the current contents instead
            // of being merged with them.
            ClearResults();

            fds_Ch1.AddRange(results.FDS_Ch1);
            fds_Ch2.AddRange(results.FDS_Ch2);

            // Reading the other instance's private lists and reading its public views both
            // enumerate the same points in the same order.
            pc_Ch1.AddRange(results.pc_Ch1);
            pc_Ch2.AddRange(results.pc_Ch2);

            dpc_Ch1.AddRange(results.I_Depol_Ch1);
            dpc_Ch2.AddRange(results.I_Depol_Ch2);
        }


        /// <summary>
        /// Shows only the type name, as the point structs do.
        /// </summary>
        public override string ToString() => GetType().Name;

    }
}
