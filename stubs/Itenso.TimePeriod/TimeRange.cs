// Stand-in for the TimePeriodLibrary.NET package (Itenso.TimePeriod; not served here): only the members LorraZo calls.
using System;
using System.Collections.Generic;

namespace Itenso.TimePeriod
{
    public class TimeRange
    {
        readonly DateTime start;
        readonly DateTime end;

        public TimeRange(DateTime start, DateTime end)
        {
            this.start = start;
            this.end = end;
        }

        // Ranges that only touch (one ends where the other starts) do not overlap.
        public bool OverlapsWith(TimeRange other) =>
            start < other.end && other.start < end;
    }

    public class TimePeriodCollection
    {
        readonly List<TimeRange> periods = new List<TimeRange>();

        public void Add(TimeRange period) => periods.Add(period);

        public bool HasOverlaps()
        {
            for (int i = 0; i < periods.Count; i++)
                for (int j = i + 1; j < periods.Count; j++)
                    if (periods[i].OverlapsWith(periods[j]))
                        return true;
            return false;
        }
    }
}
