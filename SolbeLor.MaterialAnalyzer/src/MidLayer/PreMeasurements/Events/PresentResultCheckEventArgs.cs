/*
 * Event data holding a check's result status, name and messages, set once by the constructor.
 */
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations;
using System;
using System.Collections.Generic;

namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Events
{
    public class PresentResultCheckEventArgs : EventArgs
    {
        public PreMeasurementCheckResult ResultStatus { get; private set; }

        public string Name { get; private set; }

        public IEnumerable<string> Messages { get; private set; }

        public PresentResultCheckEventArgs(PreMeasurementCheckResult result, string name, IEnumerable<string> messages)
        {
            this.ResultStatus = result;
            this.Name = name;
            // The messages sequence is kept by reference, not copied, so handlers see its contents
            // when they enumerate it.
            this.Messages = messages;
        }
    }
}
