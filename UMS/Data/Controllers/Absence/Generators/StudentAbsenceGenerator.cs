using System.Data.Common;
using UMS.Common.Absence;
using UMS.Data.Models.Absence.Students;

namespace UMS.Data.Controllers.Absence.Generators
{
    /// <summary>Sums a student's lesson minutes in a period by attendance status.</summary>
    public static class StudentAbsenceGenerator
    {
        /// <summary>
        /// The minutes of the student's lessons from fromDate's day until toDate's day that have started by now:
        /// all of them, and those present, late, legal absent (legal, company, sick) and illegal absent (illegal, absence).
        /// The absence percentage is 100 * (Legal + Illegal) / TotalMinutes.
        /// </summary>
        /// <param name="sqlSentence">extra condition on the students' rows ("And ..."), from the web settings</param>
        public static StudentAbsence GenerateStudentAbsence(DbConnection connection, int SLI_ID, DateTime fromDate, DateTime toDate, string sqlSentence)
        {
            return Sum(new StudentAbsence(), StudentLessons.Read(connection, new List<int> { SLI_ID }, fromDate, toDate, sqlSentence, false, false));
        }

        internal static T Sum<T>(T result, IEnumerable<StudentLessons.Lesson> lessons) where T : StudentAbsence
        {
            foreach (StudentLessons.Lesson lesson in lessons)
            {
                result.TotalMinutes += lesson.Minutes;
                switch (StudentLessons.Bucket(lesson.Status))
                {
                    case AbsenceCodes.Present: result.Present += lesson.Minutes; break;
                    case AbsenceCodes.Late: result.Late += lesson.Minutes; break;
                    case AbsenceCodes.Legal: result.Legal += lesson.Minutes; break;
                    default: result.Illegal += lesson.Minutes; break;
                }
            }
            return result;
        }

        /// <summary>The activities (and their types) each of the students had in the period.</summary>
        public static List<StudentAbsencePrActivity> GenerateStudentAbsencePrActivity(DbConnection connection, List<int> SLI_IDs, DateTime fromDate, DateTime toDate, string sqlSentence)
        {
            return StudentLessons.Read(connection, SLI_IDs, fromDate, toDate, sqlSentence, false, false)
                .Select(l => (l.SLI_ID, l.Activity, l.ActivityType)).Distinct()
                .Select(a => new StudentAbsencePrActivity { SLI_ID = a.SLI_ID, activity = a.Activity, activityType = a.ActivityType })
                .ToList();
        }
    }
}
