/*
 * Carries one progress snapshot, total and completed steps, fixed by the constructor; the signal
 * quality checker fills both from its check list's totals.
 */
using System;

namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Events
{
    public class PresentProgressEventArgs : EventArgs
    {
        public int TotalSteps { get; private set; }
        public int StepsCompleted { get; private set; }
        public PresentProgressEventArgs(int totalSteps, int stepsCompleted)
        {
            TotalSteps = totalSteps;
            StepsCompleted = stepsCompleted;
        }
    }
}
