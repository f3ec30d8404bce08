/*
 * Rounds a TimeSpan to a chosen unit by adding one to that unit when the next smaller component
 * reaches its halfway mark, dropping everything smaller. Round without a unit rounds to whole
 * seconds.
 */
using System;

namespace SolbeLor.SpectanoEngine.Common.Calculation
{
    public static class TimeCalculation
    {
        public static TimeSpan Round( this TimeSpan timeSpan )
        {
            return Round( timeSpan, Unit.Second );
        }


        public static TimeSpan Round( this TimeSpan timeSpan, Unit unit )
        {
            switch ( unit )
            {
                case Unit.Day:
                    // Example: 2 days 12 hours becomes 3 days; the TimeSpan constructor carries
                    // overflow such as 24 hours into the next day.
                    return new TimeSpan( timeSpan.Days + ( timeSpan.Hours < 12 ? 0 : 1 ), 0, 0, 0 );
                case Unit.Hour:
                    return new TimeSpan( timeSpan.Days, timeSpan.Hours + ( timeSpan.Minutes < 30 ? 0 : 1 ), 0, 0 );
                case Unit.Minute:
                    return new TimeSpan( timeSpan.Days, timeSpan.Hours, timeSpan.Minutes + ( timeSpan.Seconds < 30 ? 0 : 1 ), 0 );
                case Unit.Second:
                    // Milliseconds must exceed 500 to round up, so exactly 500 ms rounds down,
                    // while the larger units round up at exactly half.
                    return new TimeSpan( timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds + ( timeSpan.Milliseconds > 500 ? 1 : 0 ) );
                case Unit.Millisecond:
                    // Only ticks finer than a millisecond are dropped.
                    return new TimeSpan( timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds );
            }
            // Reached only for values outside the enum members, which return the span unchanged.
            return timeSpan;
        }

        public enum Unit
        {
            Day,
            Hour,
            Minute,
            Second,
            Millisecond
        }

    }
}
