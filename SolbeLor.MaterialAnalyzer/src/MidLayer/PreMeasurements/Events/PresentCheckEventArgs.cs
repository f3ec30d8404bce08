/*
 * Event data holding an identifier and a description, both set once by the constructor and
 * accepted as given, null included.
 */
using System;

namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Events
{
    public class PresentCheckEventArgs : EventArgs
    {
        public string Identifier { get; private set; }
        public string Description { get; private set; }

        public PresentCheckEventArgs(string id, string description)
        {
            Identifier = id;
            Description = description;
        }
    }
}
