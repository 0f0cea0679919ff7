/*
 * Tests the timetable library along two paths: templates and body text built in memory, and events
 * read from the database. In the first test, SetStudentSubjectBooleans runs on the settings, then
 * StudentAdd takes each row, and then StudentReplace fills the subject template from what was
 * collected. The database tests insert settings, admin-server, event and link rows through the
 * shared fixture. They then call TimeTable with ControlOptions that choose the object type, a SQL
 * filter and whether to read the absence tables.
 */
using System.Data;
using System.Text.RegularExpressions;
using TimeTableDLL;
using UMS.Common;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// One SqlServerFixture is shared by every test in the class. The two database tests keep their
    /// rows apart by using admin server IDs 1 and 2.
    /// </summary>
    public class TimeTableTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture db;

        public TimeTableTests(SqlServerFixture db) => this.db = db;

        [Fact]
        public void StudentSubjectTemplateGetsTheEventsDistinctValues()
        {
            // The template has two placeholders: <Course> is filled once and <Teacher Name> from
            // every row added.
            FormatAndContent settings = new() { StudentSubject = "<Course>: <Teacher Name>" };
            TimeTableDLL.TimeTableDLL timeTable = new("server", "db", "", "", false, false);
            // Called on the settings before any row is added, so StudentAdd sees the flags derived
            // from this template.
            TimeTableDLL.TimeTableDLL.SetStudentSubjectBooleans(settings);

            // The column names are the ones the library reads: Fornavne and Efternavn make up the
            // teacher name, and Description is the course.
            DataTable rows = new();
            rows.Columns.Add("Fornavne");
            rows.Columns.Add("Efternavn");
            rows.Columns.Add("Description");
            rows.Rows.Add("Anna", "Hansen", "Math");
            // Both rows share the course "Math", so it is written once in the result while both
            // names are listed.
            rows.Rows.Add("Bo", "Berg", "Math");
            foreach (DataRow row in rows.Rows)
            {
                timeTable.StudentAdd(row, settings);
            }

            // Each ref string starts as the matching template from the settings and is rewritten
            // in place by StudentReplace.
            string subject = settings.StudentSubject, location = settings.StudentLocation, teacher = settings.StudentTeacher;
            timeTable.StudentReplace(ref subject, ref location, ref teacher, settings);
            // Worked result: <Course> becomes "Math" a single time, and <Teacher Name> becomes
            // each row's first and last name joined by ", ".
            Assert.Equal("Math: Anna Hansen, Bo Berg", subject);
        }

        [Fact]
        public void BodyLinesGetTheLanguagesPrefixOnlyWhenAsked()
        {
            // The empty middle entry is dropped in both outputs, and each kept entry ends with
            // "<br>".
            string[] activities = { "Idræt", "", "Musik" };
            // The count 3 is the array length. With DanishLang each line gets the "Aktivitet: "
            // prefix, and with EmtyLanguage it gets none.
            Assert.Equal("Aktivitet: Idræt<br>Aktivitet: Musik<br>", TimeTableDLL.TimeTableDLL.ConcatBodyStr(activities, 3, BodyType.Activity, LanguageTypes.DanishLang, true));
            Assert.Equal("Idræt<br>Musik<br>", TimeTableDLL.TimeTableDLL.ConcatBodyStr(activities, 3, BodyType.Activity, LanguageTypes.EmtyLanguage, true));
        }

        [Fact]
        public void AnEmployeesAndARoomsEventsComeFromTheirTimetableTables()
        {
            db.Execute("INSERT INTO TimeTableContentAndFormatSettings (LanguageID, EmployeeSubject, RoomSubject) VALUES (1, '<Course>', '<Course>')");
            // Points admin server 1 at settings row ID 1.
            db.Execute("INSERT INTO SkemaBrikkerAdminServers (SkemaBrikkerAdminServers_ID, TimeTableContentAndFormatSettings_ID) VALUES (1, 1)");
            // AH teaches events 1 and 2, and room R12 hosts events 1 and 3, so each filter below
            // matches exactly two events.
            foreach (var (id, course, initials, room) in new[] { (1, "Matematik", "AH", "R12"), (2, "Fysik", "AH", "R14"), (3, "Dansk", "BB", "R12") })
            {
                // Each event sits on its own day (day 1 + id of the month) at 08:00, with start
                // and end set to the same moment.
                db.Execute(@"INSERT INTO SkemaBrikkerNewEntries (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, Description, Initialer, RoomNumber, RealStartDate, RealEndDate, RealStartDateTime, RealEndDateTime)
VALUES (1, @p0, @p1, @p2, @p3, @p4, @p4, @p4, @p4)", id, course, initials, room, new DateTime(2026, 3, 1 + id, 8, 0, 0));
                // Every event is linked in both the teacher and the room table; these links are
                // what the employee and room timetables are read through.
                db.Execute("INSERT INTO SkemaBrikker_Teachers (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID) VALUES (1, @p0)", id);
                db.Execute("INSERT INTO SkemaBrikker_Rooms (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID) VALUES (1, @p0)", id);
            }

            // Builds a fresh library instance for each query and keeps only the Subject of each
            // event returned.
            string[] Week(ObjectTypes type, string criteria) => new TimeTableDLL.TimeTableDLL(db.Server, db.Database, db.User, db.Password, false, false)
                .TimeTable(new ControlOptions { ObjectType = type, SQLCriteria = criteria }).Select(x => x.Subject).ToArray();
            // The filter on Initialer 'AH' selects events 1 and 2; the expected order follows
            // their start days.
            Assert.Equal(["Matematik", "Fysik"], Week(ObjectTypes.Employee, "SkemaBrikkerNewEntries.Initialer = 'AH'"));
            // The filter on RoomNumber 'R12' selects events 1 and 3.
            Assert.Equal(["Matematik", "Dansk"], Week(ObjectTypes.Room, "SkemaBrikkerNewEntries.RoomNumber = 'R12'"));
        }

        [Fact]
        public void TheAbsenceTimetableKeepsAnAfternoonLessonsTimes()
        {
            // SCOPE_IDENTITY links admin server 2 to the settings row just inserted, whatever ID
            // it received.
            db.Execute(@"INSERT INTO TimeTableContentAndFormatSettings (LanguageID, EmployeeSubject, RoomSubject) VALUES (1, '<Course>', '<Course>')
INSERT INTO SkemaBrikkerAdminServers (SkemaBrikkerAdminServers_ID, TimeTableContentAndFormatSettings_ID) VALUES (2, SCOPE_IDENTITY())");
            // The absence copies of the timetable tables, made as the schema makes the originals.
            string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Database", "Schema.sql"));
            // With Singleline the non-greedy pattern runs from the CREATE TABLE up to the first
            // newline followed by ")". The copied statement is then renamed, so the absence table
            // has the same columns as the original.
            db.Execute(Regex.Match(schema, @"CREATE TABLE SkemaBrikkerNewEntries \(.*?\n\)", RegexOptions.Singleline).Value.Replace("SkemaBrikkerNewEntries", "Absence_TimetableNewEntries"));
            // Only the two link columns are needed for the teacher link table.
            db.Execute("CREATE TABLE Absence_Timetable_Teachers (SkemaBrikkerAdminServers_ID int NOT NULL, SkemaBegivenhed_ID int NOT NULL)");
            db.Execute(@"INSERT INTO Absence_TimetableNewEntries (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, Description, Initialer, RealStartDate, RealEndDate, RealStartDateTime, RealEndDateTime)
VALUES (2, 9, 'Kemi', 'CC', @p0, @p0, @p0, @p1)", new DateTime(2026, 3, 4, 13, 15, 0), new DateTime(2026, 3, 4, 14, 0, 0));
            db.Execute("INSERT INTO Absence_Timetable_Teachers (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID) VALUES (2, 9)");

            // The filter still names SkemaBrikkerNewEntries, yet with UseAbsence_TimeTable set,
            // the single event comes back from the absence tables, since "Kemi" exists only there.
            var lesson = Assert.Single(new TimeTableDLL.TimeTableDLL(db.Server, db.Database, db.User, db.Password, false, false)
                .TimeTable(new ControlOptions { ObjectType = ObjectTypes.Employee, SQLCriteria = "SkemaBrikkerNewEntries.Initialer = 'CC'", UseAbsence_TimeTable = true }));
            // StartTime and EndTime come back as 24-hour "HH:mm" strings, so the afternoon start
            // reads "13:15".
            Assert.Equal(("Kemi", "13:15", "14:00"), (lesson.Subject, lesson.StartTime, lesson.EndTime));
        }
    }
}
