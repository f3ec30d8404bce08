/*
 * Declares the limits a sweep mode places on start, stop and PDC switch frequencies and on points
 * per decade. Points per decade default to 1 through 10 unless a mode overrides them.
 */
namespace SolbeLor.Spectano.Common
{
    public abstract class SamplingPointsSettingsBordersBase
    {
        public abstract double MinimumStartFrequency { get; }
        public abstract double MaximumStartFrequency { get; }
        public abstract double MinimumStopFrequency { get; }
        public abstract double MaximumStopFrequency { get; }
        public abstract double MinimumPdcSwitchFrequency { get; }
        public abstract double MaximumPdcSwitchFrequency { get; }
        public virtual int MaximumPdcPointsPerDecade { get; } = 10;
        public virtual int MinimumPdcPointsPerDecade { get; } = 1;
        public virtual int MaximumFdsPointsPerDecade { get; } = 10;
        public virtual int MinimumFdsPointsPerDecade { get; } = 1;
    }
}
