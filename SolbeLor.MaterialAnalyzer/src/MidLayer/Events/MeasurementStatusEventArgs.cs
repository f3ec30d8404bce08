using SolbeLor.SpectanoEngine.Data;
using System;

namespace SolbeLor.MaterialAnalyzer.MidLayer.Events
{
    /// <summary>
    /// Provides the status value of <see cref="IDirana.MeasurementStatusEvent"/> event.
    /// </summary>
    public class MeasurementStatusEventArgs : EventArgs
    {
        /// <summary>
        /// False, if the device is offline.
        /// </summary>
        public readonly bool MeasurementRunning;

        /// <summary>
        /// True, if the measurement was canceled or when the device is offline.
        /// </summary>
        public readonly bool MeasurementAborted;

        /// <summary>
        /// True, if the measurement was performend.
        /// </summary>
        public readonly bool MeasurementFinished;

        /// <summary>
        /// True, if the device is in error state.
        /// </summary>
        public readonly bool Error;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isOnline">True, if the device is online and available.</param>
        /// <param name="hasError">True, if the device hat a hardware error.</param>
        /// <param name="measurementAborted">True, if the measurement is aborted.</param>
        /// <param name="measurementRunning">True, if the measurement is running.</param>
        internal MeasurementStatusEventArgs(bool isOnline, bool hasError, bool measurementAborted, bool measurementRunning)
        {
            // An offline device always counts as aborted and not running, whatever the passed
            // flags say.
            if (isOnline)
            {
                MeasurementAborted = measurementAborted;
                MeasurementRunning = measurementRunning;
            }
            else
            {
                MeasurementRunning = false;
                MeasurementAborted = true;
            }

            // Finished means neither running nor aborted, so an offline device is never reported
            // as finished.
            MeasurementFinished = !MeasurementRunning && !MeasurementAborted;
            // Error is passed through whether or not the device is online.
            Error = hasError;
        }
    }
}
