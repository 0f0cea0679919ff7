namespace UMS.Data.Models.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>The local time zone's offset from UTC now.</summary>
        public static TimeSpan GetTimeZoneOffset()
        {
            return TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
        }

        /// <summary>The local offset as T-SQL's SWITCHOFFSET takes it: "+hh:mm" or "-hh:mm".</summary>
        public static string GetTimeZoneOffsetAsString()
        {
            TimeSpan offset = GetTimeZoneOffset();
            return (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm");
        }
    }
}
