using SolbeLor.SpectanoEngine.Data;
using System;
using System.Collections.Generic;

namespace SolbeLor.MaterialAnalyzer.MidLayer.Events
{
    /// <summary>
    /// Implements event arguments for <see cref="IMeasurementHandler.SelectionMustChangeEvent"/> event.
    /// </summary>
    public class SelectionMustChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Stellt eine Prpoerty bereit, die angibt, welche Messungen zur Selektion hinzugefügt werden müssen.
        /// </summary>
        public IEnumerable<Measurement> MeasurementsToBeSelected { get; private set; }

        internal SelectionMustChangeEventArgs(IEnumerable<Measurement> measurementsToBeSelected)
        {
            // The sequence is stored as given and is not copied or enumerated here.
            this.MeasurementsToBeSelected = measurementsToBeSelected;
        }
    }
}
