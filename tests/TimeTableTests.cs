using System.Data;
using TimeTableDLL;
using UMS.Common;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class TimeTableTests
    {
        [Fact]
        public void StudentSubjectTemplateGetsTheEventsDistinctValues()
        {
            FormatAndContent settings = new() { StudentSubject = "<Course>: <Teacher Name>" };
            TimeTableDLL.TimeTableDLL timeTable = new("server", "db", "", "", false, false);
            TimeTableDLL.TimeTableDLL.SetStudentSubjectBooleans(settings);

            DataTable rows = new();
            rows.Columns.Add("Fornavne");
            rows.Columns.Add("Efternavn");
            rows.Columns.Add("Description");
            rows.Rows.Add("Anna", "Hansen", "Math");
            rows.Rows.Add("Bo", "Berg", "Math");
            foreach (DataRow row in rows.Rows)
            {
                timeTable.StudentAdd(row, settings);
            }

            string subject = settings.StudentSubject, location = settings.StudentLocation, teacher = settings.StudentTeacher;
            timeTable.StudentReplace(ref subject, ref location, ref teacher, settings);
            Assert.Equal("Math: Anna Hansen, Bo Berg", subject);
        }

        [Fact]
        public void BodyLinesGetTheLanguagesPrefixOnlyWhenAsked()
        {
            string[] activities = { "Idræt", "", "Musik" };
            Assert.Equal("Aktivitet: Idræt<br>Aktivitet: Musik<br>", TimeTableDLL.TimeTableDLL.ConcatBodyStr(activities, 3, BodyType.Activity, LanguageTypes.DanishLang, true));
            Assert.Equal("Idræt<br>Musik<br>", TimeTableDLL.TimeTableDLL.ConcatBodyStr(activities, 3, BodyType.Activity, LanguageTypes.EmtyLanguage, true));
        }
    }
}
