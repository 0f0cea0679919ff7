using System.Data.Common;
using UMS.Data.Models.Absence;

namespace UMS.Data.Controllers.Absence.Generators
{
    /// <summary>
    /// The report periods, counted from today. A period ends today, or on the last day of the
    /// month it covers; its dates have no time of day.
    /// </summary>
    public static class ReportIntervalGenerator
    {
        /// <summary>All that is registered: from 1 January 1900 until today.</summary>
        public static ReportInterval Everything => Make(new DateTime(1900, 1, 1), DateTime.Today, ReportIntervalEnum.EverythineFromStartOfLearningPeriod);

        /// <summary>From the first day of this month until today.</summary>
        public static ReportInterval ThisMonth => Make(FirstOfMonth(DateTime.Today), DateTime.Today, ReportIntervalEnum.ThisMonth);

        /// <summary>The whole of last month.</summary>
        public static ReportInterval LastMonth => Make(FirstOfMonth(DateTime.Today).AddMonths(-1), FirstOfMonth(DateTime.Today).AddDays(-1), ReportIntervalEnum.LastMonth);

        public static ReportInterval Last7Days => Make(DateTime.Today.AddDays(-7), DateTime.Today, ReportIntervalEnum.Last7Days);

        public static ReportInterval Last30Days => Make(DateTime.Today.AddDays(-30), DateTime.Today, ReportIntervalEnum.Last30Days);

        public static ReportInterval Last8Weeks => Make(DateTime.Today.AddDays(-7 * 8), DateTime.Today, ReportIntervalEnum.Last8Weeks);

        /// <summary>The education period of the learning group of the user with this mobile phone.</summary>
        public static ReportInterval EducationPeriod(DbConnection connection, string user)
        {
            throw new NotImplementedException("The education period is not yet read from the database.");
        }

        /// <summary>The school period of the user with this mobile phone.</summary>
        public static ReportInterval SchoolPeriod(DbConnection connection, string user)
        {
            throw new NotImplementedException("The school period is not yet read from the database.");
        }

        public static ReportInterval CurrentSemester(DbConnection connection)
        {
            throw new NotImplementedException("The current semester is not yet read from the database.");
        }

        private static DateTime FirstOfMonth(DateTime day) => new DateTime(day.Year, day.Month, 1);

        private static ReportInterval Make(DateTime from, DateTime to, ReportIntervalEnum type)
        {
            return new ReportInterval { FromDate = from, ToDate = to, Type = type };
        }
    }
}
