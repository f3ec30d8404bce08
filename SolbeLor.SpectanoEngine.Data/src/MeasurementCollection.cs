using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// The measurements of a test (results and templates), in display order.
    /// </summary>
    [Serializable]
    public class MeasurementCollection : List<Measurement>, IDisposable
    {
        /// <summary>
        /// Not serialized, so a cloned measurement does not drag its test along;
        /// TestBase.MeasurementResults sets it again.
        /// </summary>
        [NonSerialized]
        private TestBase parentTest;

        public MeasurementCollection()
        {
        }

        public MeasurementCollection(IEnumerable<Measurement> measurements)
            : base(measurements)
        {
        }

        public TestBase ParentTest
        {
            get { return parentTest; }
            set { parentTest = value; }
        }

        /// <summary>
        /// True if at least one measurement holds FDS or PDC data.
        /// </summary>
        public bool CurvesAvailable
        {
            get { return this.Any(m => m.HasData); }
        }

        /// <summary>
        /// Adds a new, empty measurement that knows this collection.
        /// </summary>
        public Measurement Add(string name)
        {
            var measurement = new Measurement(name, this);
            Add(measurement);
            return measurement;
        }

        public IEnumerable<Measurement> GetMeasurementsWithSequenceId(int sequenceId)
        {
            return this.Where(m => m.MeasurementSequenceId == sequenceId).ToList();
        }

        /// <summary>
        /// Removes the templates of a channel (1 or 2).
        /// </summary>
        public void RemoveTemplates(byte channelIndex)
        {
            RemoveAll(m => m.IsTemplate && m.MeasurementChannelIndex == channelIndex);
        }

        public void Dispose()
        {
            foreach (var measurement in this)
                measurement.Dispose();
        }
    }
}
