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

        /// <summary>
        /// The education period of the learning group of the user with this mobile phone: the period (ReportPeriods,
        /// type EducationPeriodLearninggroup) of one of the user's grouping codes, else the school's, that covers today.
        /// </summary>
        public static ReportInterval EducationPeriod(DbConnection connection, string user)
        {
            return FromDatabase(connection, ReportIntervalEnum.EducationPeriodLearninggroup, user);
        }

        /// <summary>The school period of the user with this mobile phone, found as the education period is.</summary>
        public static ReportInterval SchoolPeriod(DbConnection connection, string user)
        {
            return FromDatabase(connection, ReportIntervalEnum.SchoolPeriod, user);
        }

        /// <summary>The school's semester that covers today.</summary>
        public static ReportInterval CurrentSemester(DbConnection connection)
        {
            return FromDatabase(connection, ReportIntervalEnum.CurrentSemester, null);
        }

        /// <summary>
        /// The period of this type that covers today, a period of the user's grouping codes before the school's
        /// (no grouping code), from its first day until today. Without one: the last 30 days.
        /// </summary>
        private static ReportInterval FromDatabase(DbConnection connection, ReportIntervalEnum type, string user)
        {
            using DbCommand command = connection.CreateCommand();
            command.CommandText = @"
Select Top 1 ReportPeriods.StartDate
From ReportPeriods
Where ReportPeriods.PeriodType = @PeriodType
And ReportPeriods.StartDate <= @Today And ReportPeriods.EndDate >= @Today
And (ReportPeriods.PAP_GroupingCodes_ID Is Null Or ReportPeriods.PAP_GroupingCodes_ID In (
	Select PAP_Users_Xref_PAP_GroupingCodes.PAP_GroupingCodes_ID
	From PAP_Users_Xref_PAP_GroupingCodes
	Join PAP_Users On PAP_Users.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_Users_ID
	Where PAP_Users.MobilePhone = @User
))
Order By (Case When ReportPeriods.PAP_GroupingCodes_ID Is Null Then 1 Else 0 End), ReportPeriods.StartDate Desc
";
            GradesGenerator.AddParameter(command, "@PeriodType", (int)type);
            GradesGenerator.AddParameter(command, "@Today", DateTime.Today);
            GradesGenerator.AddParameter(command, "@User", string.IsNullOrEmpty(user) ? null : user);
            using DbDataReader reader = command.ExecuteReader();
            if (!reader.Read())
            {
                return Last30Days;
            }
            return Make(Convert.ToDateTime(reader["StartDate"]).Date, DateTime.Today, type);
        }

        private static DateTime FirstOfMonth(DateTime day) => new DateTime(day.Year, day.Month, 1);

        private static ReportInterval Make(DateTime from, DateTime to, ReportIntervalEnum type)
        {
            return new ReportInterval { FromDate = from, ToDate = to, Type = type };
        }
    }
}
