/*
 * Reads two things about one student, keyed by SLI_ID on a connection the caller has opened. The
 * first is the municipality access that is in force today, found with its own parameterised query
 * built through GradesGenerator.AddParameter. The second is the module-test status: the student's
 * timetable lessons from StudentLessons.Read are narrowed to module tests and split at the current
 * time.
 */
using System.Data.Common;
using UMS.Common.Absence;
using UMS.Data.Models.Absence.ExtendedMunicipalityAccess;

namespace UMS.Data.Controllers.Absence.Generators
{
    public static class ExtendedMunicipalityAccessGenerator
    {
        /// <summary>The module tests' activity type in the timetable.</summary>
        private const string ModuleTestActivityType = "Ludus ModuleTest";

        /// <summary>What the municipality may see of the student, or null when it has no extended access to it (today).</summary>
        public static ExtendedMunicipalityAccess GetExtendedMunicipalityAccess(DbConnection connection, int SLI_ID)
        {
            using DbCommand command = connection.CreateCommand();
            // Of the rows active today (already started, and either open-ended or not yet ended),
            // the one with the latest StartDate wins, so overlapping grants resolve to the newest.
            command.CommandText = @"
Select Top 1 MunicipalCode, StartDate, EndDate
From Absence_ExtendedMunicipalityAccess
Where SLI_ID = @SLI_ID
And StartDate <= @Today And (EndDate Is Null Or EndDate >= @Today)
Order By StartDate Desc
";
            GradesGenerator.AddParameter(command, "@SLI_ID", SLI_ID);
            GradesGenerator.AddParameter(command, "@Today", DateTime.Today);
            using DbDataReader reader = command.ExecuteReader();
            if (!reader.Read())
            {
                return null;
            }
            return new ExtendedMunicipalityAccess
            {
                MunicipalCode = reader["MunicipalCode"].ToString(),
                StartDate = Convert.ToDateTime(reader["StartDate"]),
                EndDate = reader["EndDate"] == DBNull.Value ? null : Convert.ToDateTime(reader["EndDate"])
            };
        }

        /// <summary>The student's last module test held and the next one to come (timetable events of the module tests' activity type).</summary>
        public static DanishEducationModuleTestStatus GetDanishEducationModuleTestStatus(DbConnection connection, int SLI_ID)
        {
            // The range from 1900 to 9999 takes in every lesson, and includeFuture is true so that
            // tests not yet held stay in the list for the next-test lookup.
            var tests = StudentLessons.Read(connection, new List<int> { SLI_ID }, new DateTime(1900, 1, 1), new DateTime(9999, 1, 1), "", true, false)
                .Where(l => l.ActivityType == ModuleTestActivityType).ToList();
            DateTime now = DateTime.Now;
            // Both searches go by the order Read returns; a test counts as attended only when it
            // is marked Present or Late, and attended is false when no test has been held yet.
            var last = tests.LastOrDefault(l => l.Start <= now);
            var next = tests.FirstOrDefault(l => l.Start > now);
            return new DanishEducationModuleTestStatus
            {
                LastModuleTest = last?.ActivityDisplayName,
                LastModuleTestDate = last?.Start,
                LastModuleTestAttended = last != null && (last.Status == AbsenceCodes.Present || last.Status == AbsenceCodes.Late),
                NextModuleTest = next?.ActivityDisplayName,
                NextModuleTestDate = next?.Start
            };
        }
    }
}
