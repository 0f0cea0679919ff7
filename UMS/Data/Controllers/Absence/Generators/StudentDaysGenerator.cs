using System.Data;
using System.Data.Common;
using UMS.Data.Models.Absence.Students;

namespace UMS.Data.Controllers.Absence.Generators
{
    /// <summary>Students' days in a period: lesson minutes, absent minutes and the reasons given.</summary>
    public static class StudentDaysGenerator
    {
        public static StudentAbsenceDaysInfo GenerateStudentDays(DbConnection connection, int SLI_ID, DateTime fromDate, DateTime toDate, string sqlSentence)
        {
            return GenerateStudentDays(connection, new List<int> { SLI_ID }, fromDate, toDate, sqlSentence)[0];
        }

        /// <summary>
        /// One entry per student, in the order given, with the days (in date order) that had lessons started by now:
        /// their lesson minutes, the minutes absent (legal or illegal) and the notes on those lessons by kind.
        /// </summary>
        public static List<StudentAbsenceDaysInfo> GenerateStudentDays(DbConnection connection, List<int> SLI_IDs, DateTime fromDate, DateTime toDate, string sqlSentence)
        {
            List<StudentLessons.Lesson> lessons = StudentLessons.Read(connection, SLI_IDs, fromDate, toDate, sqlSentence, false, true);
            Dictionary<int, string> names = StudentLessons.Query(connection, @"
Select ID, IsNull(GivenName, '') + ' ' + IsNull(SurName, '') As Name
From SLI
Where ID In (Select ID From @IDs)
", SLI_IDs).Rows.Cast<DataRow>().ToDictionary(row => Convert.ToInt32(row["ID"]), row => row["Name"].ToString().Trim());

            return SLI_IDs.Select(id => new StudentAbsenceDaysInfo
            {
                Info = new StudentAbsenceDaysStudent { SLI_ID = id, Name = names.GetValueOrDefault(id) },
                Days = lessons.Where(l => l.SLI_ID == id).GroupBy(l => l.Start.Date).OrderBy(g => g.Key)
                    .Select(day => new StudentAbsenceDayWithReasons
                    {
                        Date = day.Key,
                        AvailableMinutes = day.Sum(l => l.Minutes),
                        AbsenceMinutes = day.Sum(StudentLessons.AbsentMinutes),
                        StudentReasons = Reasons(day, StudentLessons.StudentReason),
                        AdminReasons = Reasons(day, StudentLessons.AdminNote),
                        TeacherReasons = Reasons(day, StudentLessons.TeacherNote)
                    }).ToArray()
            }).ToList();
        }

        private static string[] Reasons(IEnumerable<StudentLessons.Lesson> day, int noteType)
        {
            return day.SelectMany(l => l.Notes).Where(n => n.NoteType == noteType && !string.IsNullOrWhiteSpace(n.Text))
                .Select(n => n.Text).Distinct().ToArray();
        }
    }
}
