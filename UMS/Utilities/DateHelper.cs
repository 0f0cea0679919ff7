namespace Utilities
{
    public static class DateHelper
    {
        public enum DateInterval
        {
            Minute
        }

        /// <summary>The number of interval boundaries (e.g. whole clock minutes) crossed from start to end.</summary>
        public static long DateDiff(DateInterval interval, DateTime start, DateTime end)
        {
            switch (interval)
            {
                case DateInterval.Minute:
                    return (long)(end.Ticks / TimeSpan.TicksPerMinute - start.Ticks / TimeSpan.TicksPerMinute);
                default:
                    throw new ArgumentOutOfRangeException(nameof(interval));
            }
        }
    }
}
