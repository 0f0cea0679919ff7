/*
 * Exercises the absence generators directly against a SQL Server database from the shared fixture,
 * checking minute totals, day lists, registered-absence rows, week bars and report intervals. Each
 * test makes a fresh student with NewStudent and gives it lessons with Lesson, optionally with a
 * registration status. It then opens its own connection with Connect and calls a static generator
 * with a student, a date range and an SQL sentence that is added to the generator's query. All
 * tests share one database and never delete rows, so the unique ids from the static counters keep
 * one test's rows apart from another's.
 */
using Microsoft.Data.SqlClient;
using UMS.Common.Absence;
using UMS.Data.Controllers.Absence.Generators;
using UMS.Data.Models.Absence;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>The absence generators' rules on a database of the program's schema.</summary>
    public class AbsenceGeneratorTests : IClassFixture<SqlServerFixture>
    {
        /// <summary>
        /// The fixture is shared by all tests of this class, so rows written by one test stay
        /// visible to the others.
        /// </summary>
        private readonly SqlServerFixture sql;
        /// <summary>
        /// Static and raised with Interlocked.Increment, so each student and each lesson event gets
        /// an id no other test in the run has used, even when tests run in parallel; the first ids
        /// handed out are 101 and 1001.
        /// </summary>
        private static int nextStudent = 100, nextEvent = 1000;
        /// <summary>
        /// Three days before today, so lessons on it lie in the past; being static, it is the same
        /// day for every test of the run.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today.AddDays(-3);

        public AbsenceGeneratorTests(SqlServerFixture sql)
        {
            // Every lesson written by Lesson refers to admin server row 1, so that row is made
            // here when it is missing; later constructions find it and skip the insert.
            this.sql = sql;
            sql.Execute("IF NOT EXISTS (Select 1 From SkemaBrikkerAdminServers) INSERT INTO SkemaBrikkerAdminServers (SkemaBrikkerAdminServers_ID, TimeTableContentAndFormatSettings_ID, DefaultAbsenceCode) VALUES (1, 1, 0)");
        }

        private int NewStudent(string activityType = "DU")
        {
            int id = Interlocked.Increment(ref nextStudent);
            // The activity type is stored on the Students row, which is where the SQL sentences in
            // TheSitesSentenceFiltersOnTheStudentsRows filter on it.
            sql.Execute("INSERT INTO Students (SLI_ID, ActivityType) VALUES (@p0, @p1)", id, activityType);
            return id;
        }

        /// <summary>A lesson of the student; status null: no registration.</summary>
        private int Lesson(int student, DateTime start, int minutes, int? status, bool autoregister = false, bool excluded = false, string activityType = "DU")
        {
            int id = Interlocked.Increment(ref nextEvent);
            // RealStartDate and RealEndDate both take start.Date, while the two times are start
            // and start plus the minutes, e.g. 8:00 with 45 minutes gives 8:00 to 8:45.
            sql.Execute(@"INSERT INTO SkemaBrikkerNewEntries (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, Activity, ActivityType, RealStartDate, RealEndDate, RealStartDateTime, RealEndDateTime, Excluded)
VALUES (1, @p0, @p1, @p2, @p3, @p3, @p4, @p5, @p6)", id, "Hold " + activityType, activityType, start.Date, start, start.AddMinutes(minutes), excluded);
            sql.Execute("INSERT INTO SkemaBrikker_Students (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, SLI_ID) VALUES (1, @p0, @p1)", id, student);
            // With status null the student is linked to the lesson but gets no Absence_Register
            // row, the unregistered case counted in the first test.
            if (status != null)
            {
                sql.Execute("INSERT INTO Absence_Register (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, SLI_ID, autoregister, status) VALUES (1, @p0, @p1, @p2, @p3)", id, student, autoregister, status);
            }
            return id;
        }

        private SqlConnection Connect()
        {
            // The caller owns the opened connection and disposes of it with a using declaration.
            var connection = new SqlConnection(sql.ConnectionString);
            connection.Open();
            return connection;
        }

        [Fact]
        public void MinutesAreSummedByStatusAndTheAbsenceIsLegalPlusIllegal()
        {
            // The expected 210 minutes are 45+45+60+30+20+10, leaving out the excluded 90-minute
            // lesson, the lesson an hour from now and the copied entry of the 10-minute lesson.
            // Present 65 is 45 present plus 20 unregistered minutes, Legal 60 is the Sick lesson,
            // and Illegal 40 is the Absence 30 plus the Illegal 10.
            int student = NewStudent();
            Lesson(student, Day.AddHours(8), 45, (int)AbsenceCodes.Present);
            Lesson(student, Day.AddHours(9), 45, (int)AbsenceCodes.Late);
            Lesson(student, Day.AddHours(10), 60, (int)AbsenceCodes.Sick);
            Lesson(student, Day.AddHours(11), 30, (int)AbsenceCodes.Absence);
            Lesson(student, Day.AddHours(12), 20, null);
            Lesson(student, Day.AddHours(13), 90, (int)AbsenceCodes.Illegal, excluded: true);
            int twoTeachers = Lesson(student, Day.AddHours(14), 10, (int)AbsenceCodes.Illegal);
            // A second entry for the same event that differs only by the initials 'XY', as when
            // two teachers share a lesson; the expected totals count its 10 minutes once.
            sql.Execute(@"INSERT INTO SkemaBrikkerNewEntries (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, ActivityType, RealStartDate, RealEndDate, RealStartDateTime, RealEndDateTime, Initialer)
SELECT SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, ActivityType, RealStartDate, RealEndDate, RealStartDateTime, RealEndDateTime, 'XY' FROM SkemaBrikkerNewEntries WHERE SkemaBegivenhed_ID = @p0", twoTeachers);
            // Starts an hour from now, inside an interval that runs to tomorrow, yet the expected
            // figures leave it out.
            Lesson(student, DateTime.Now.AddHours(1), 45, (int)AbsenceCodes.Illegal);

            using var connection = Connect();
            // The last argument is SQL text added to the query; "And (1 = 1)" holds for every row,
            // so it narrows nothing.
            var absence = StudentAbsenceGenerator.GenerateStudentAbsence(connection, student, Day, DateTime.Today.AddDays(1), "And (1 = 1)");

            Assert.Equal(210, absence.TotalMinutes);
            Assert.Equal(65, absence.Present);
            Assert.Equal(45, absence.Late);
            Assert.Equal(60, absence.Legal);
            Assert.Equal(40, absence.Illegal);

            // Only Day has lessons in the range, so a single day is expected; its 100 absence
            // minutes are Legal 60 plus Illegal 40, with late and present minutes not counted as
            // absence.
            var day = StudentDaysGenerator.GenerateStudentDays(connection, student, Day, DateTime.Today, "And (1 = 1)");
            Assert.Equal(Day, Assert.Single(day.Days).Date);
            Assert.Equal(210, day.Days[0].AvailableMinutes);
            Assert.Equal(100, day.Days[0].AbsenceMinutes);
        }

        [Fact]
        public void TheIntervalHoldsBothItsFirstAndLastDayWhole()
        {
            int student = NewStudent();
            // Lessons at 23:00 the day before, at midnight of Day, at 23:00 the day after, and one
            // minute into the day after that, probe both edges of the interval.
            Lesson(student, Day.AddDays(-1).AddHours(23), 30, (int)AbsenceCodes.Illegal);
            Lesson(student, Day.AddHours(0), 30, (int)AbsenceCodes.Illegal);
            Lesson(student, Day.AddDays(1).AddHours(23), 30, (int)AbsenceCodes.Illegal);
            Lesson(student, Day.AddDays(2).AddMinutes(1), 30, (int)AbsenceCodes.Illegal);

            using var connection = Connect();
            // The range runs from noon of Day to 1:00 of the next day, yet the expected 60 minutes
            // come from the midnight and 23:00 lessons: both days count whole, and the lessons
            // just outside them do not.
            var absence = StudentAbsenceGenerator.GenerateStudentAbsence(connection, student, Day.AddHours(12), Day.AddDays(1).AddHours(1), "");

            Assert.Equal(60, absence.Illegal);
        }

        [Fact]
        public void AnOfficeNoticeOverwritesOnlyTheKindOfRegistrationItSays()
        {
            int student = NewStudent();
            Lesson(student, Day.AddHours(8), 45, (int)AbsenceCodes.Illegal, autoregister: false);
            Lesson(student, Day.AddHours(9), 45, (int)AbsenceCodes.Illegal, autoregister: true);
            // The notice covers Day only and says to overwrite manual registrations but not
            // automatic ones.
            sql.Execute("INSERT INTO Absence_AdminAbsentNotices (SLI_ID, StartDate, EndDate, OverwriteManual, OverwriteAutomatic, AbsenceStatus) VALUES (@p0, @p1, @p1, 1, 0, @p2)",
                student, Day, (int)AbsenceCodes.SickWithMedicalCertificate);

            using var connection = Connect();
            var events = RegisteredAbsenceGenerator.GenerateStudentRegisteredAbsence(connection, student, Day, Day, false, "", false, false).ToList();

            // The manual 8:00 lesson now reads SickWithMedicalCertificate, while the
            // autoregistered 9:00 lesson keeps Illegal; rows come in lesson order.
            Assert.Equal(new[] { AbsenceCodes.SickWithMedicalCertificate, AbsenceCodes.Illegal }, events.Select(e => e.Status));
            Assert.All(events, e => Assert.Equal(45, e.MinutesAbsence));
        }

        [Fact]
        public void RegisteredAbsenceLeavesOutPresenceAndCarriesTheNotes()
        {
            int student = NewStudent();
            Lesson(student, Day.AddHours(8), 45, (int)AbsenceCodes.Present);
            int late = Lesson(student, Day.AddHours(9), 45, (int)AbsenceCodes.Late);
            int absent = Lesson(student, Day.AddHours(10), 45, (int)AbsenceCodes.Legal);
            // As the assertions read them, note type 1 lands in StudentReason, type 2 in AdminNote
            // and type 0 in Note, while the type 3 note on the late lesson only sets its NoteType.
            foreach (var (lesson, type, text) in new[] { (absent, 1, "Tandlæge"), (absent, 2, "Meldt af kontoret"), (absent, 0, "Aftalt"), (late, 3, "Intern") })
            {
                sql.Execute("INSERT INTO Absence_Notes (createtime, SLI_ID, note, notetype, SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID) VALUES (@p0, @p1, @p2, @p3, @p4, 1)",
                    Day, student, text, type, lesson);
            }

            using var connection = Connect();
            var events = RegisteredAbsenceGenerator.GenerateStudentRegisteredAbsence(connection, student, Day, Day, false, "", true, false).ToList();

            // The Present lesson is left out, while Late stays in with 0 minutes of absence.
            Assert.Equal(new[] { AbsenceCodes.Late, AbsenceCodes.Legal }, events.Select(e => e.Status));
            Assert.Equal(0, events[0].MinutesAbsence);
            Assert.Equal(3, events[0].NoteType);
            Assert.Equal(("Tandlæge", "Meldt af kontoret", "Aftalt"), (events[1].StudentReason, events[1].AdminNote, events[1].Note));
            // With the fifth argument true, all three lessons come back, the Present one included.
            Assert.Equal(3, RegisteredAbsenceGenerator.GenerateStudentRegisteredAbsence(connection, student, Day, Day, true, "", false, false).Count());

            // The second, freshly made student has no lessons, so its entry exists but holds no
            // days; entries follow the order of the ids given.
            var day = StudentDaysGenerator.GenerateStudentDays(connection, new List<int> { student, NewStudent() }, Day, Day, "")!;
            Assert.Equal(new[] { "Tandlæge" }, day[0].Days[0].StudentReasons);
            Assert.Equal(new[] { "Meldt af kontoret" }, day[0].Days[0].AdminReasons);
            Assert.Equal(new[] { "Aftalt" }, day[0].Days[0].TeacherReasons);
            Assert.Empty(day[1].Days);
        }

        [Fact]
        public void TheSitesSentenceFiltersOnTheStudentsRows()
        {
            int student = NewStudent("FVU");
            Lesson(student, Day.AddHours(8), 45, (int)AbsenceCodes.Illegal, activityType: "FVU");

            using var connection = Connect();
            // The sentence filters on the Students row, so asking for FVU keeps the 45 illegal
            // minutes and asking for DU leaves no minutes at all.
            Assert.Equal(45, StudentAbsenceGenerator.GenerateStudentAbsence(connection, student, Day, Day, "And (Students.ActivityType = N'FVU')").Illegal);
            Assert.Equal(0, StudentAbsenceGenerator.GenerateStudentAbsence(connection, student, Day, Day, "And (Students.ActivityType = N'DU')").TotalMinutes);
            // Grouped by activity, the single FVU lesson gives exactly one entry.
            Assert.Equal("FVU", Assert.Single(StudentAbsenceGenerator.GenerateStudentAbsencePrActivity(connection, new List<int> { student }, Day, Day, "")).activityType);
        }

        [Fact]
        public void TheBarChartHasAWeekPerWeekWithLessons()
        {
            int student = NewStudent();
            // (DayOfWeek + 6) % 7 counts the days since Monday (Sunday 0 gives 6, Monday 1 gives
            // 0), and 21 more days go back three weeks; on a Wednesday that is 2 + 21 = 23 days
            // back.
            DateTime monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7) - 21);
            Lesson(student, monday.AddHours(8), 45, (int)AbsenceCodes.Illegal);
            Lesson(student, monday.AddDays(4).AddHours(8), 45, (int)AbsenceCodes.Present);
            Lesson(student, monday.AddDays(14).AddHours(8), 30, (int)AbsenceCodes.Late);

            using var connection = Connect();
            var weeks = BarChartGenerator.GenerateStudentBarChart(connection, student, monday, DateTime.Today, "");

            // Weeks are named by ISO week number; the week in between and the current week have no
            // lessons, so only two weeks are expected.
            Assert.Equal(new[] { System.Globalization.ISOWeek.GetWeekOfYear(monday), System.Globalization.ISOWeek.GetWeekOfYear(monday.AddDays(14)) }, weeks.Select(w => w.Week));
            // The first week adds its Monday 45 illegal minutes and its Friday 45 present minutes
            // into 90; the figures are floats.
            Assert.Equal((90f, 45f, 45f), (weeks[0].TotalMinutes, weeks[0].Illegal, weeks[0].Present));
            Assert.Equal(30, weeks[1].Late);
        }

        [Fact]
        public void APeriodOfTheUsersGroupingCodeComesBeforeTheSchoolsAndNoneGivesTheLast30Days()
        {
            // The user with phone 11223344 holds grouping code 'Hold A'. Two periods of type 8
            // follow: a school-wide one with no grouping code, from 100 days back to 100 days
            // ahead, and one for 'Hold A', from 40 days back to 10 days ahead.
            sql.Execute("INSERT INTO PAP_GroupingCodes (Code) VALUES ('Hold A')");
            sql.Execute("INSERT INTO PAP_Users (UserName, MobilePhone) VALUES ('period-user', '11223344')");
            sql.Execute("INSERT INTO PAP_Users_Xref_PAP_GroupingCodes (PAP_Users_ID, PAP_GroupingCodes_ID) SELECT u.ID, g.ID FROM PAP_Users u, PAP_GroupingCodes g WHERE u.UserName = 'period-user' AND g.Code = 'Hold A'");
            sql.Execute("INSERT INTO ReportPeriods (PeriodType, PAP_GroupingCodes_ID, StartDate, EndDate) VALUES (8, NULL, @p0, @p1)", DateTime.Today.AddDays(-100), DateTime.Today.AddDays(100));
            sql.Execute("INSERT INTO ReportPeriods (PeriodType, PAP_GroupingCodes_ID, StartDate, EndDate) SELECT 8, ID, @p0, @p1 FROM PAP_GroupingCodes WHERE Code = 'Hold A'", DateTime.Today.AddDays(-40), DateTime.Today.AddDays(10));

            using var connection = Connect();
            // The period is looked up by mobile phone; 99999999 matches no user made here, so the
            // school's period is expected for it.
            ReportInterval own = ReportIntervalGenerator.EducationPeriod(connection, "11223344");
            ReportInterval school = ReportIntervalGenerator.EducationPeriod(connection, "99999999");
            // No semester period is set up here, so the last 30 days are expected in its place.
            ReportInterval none = ReportIntervalGenerator.CurrentSemester(connection);

            // The user's own period starts 40 days back, but its end is expected at today rather
            // than 10 days ahead.
            Assert.Equal((DateTime.Today.AddDays(-40), DateTime.Today, ReportIntervalEnum.EducationPeriodLearninggroup), (own.FromDate, own.ToDate, own.Type));
            Assert.Equal(DateTime.Today.AddDays(-100), school.FromDate);
            Assert.Equal((DateTime.Today.AddDays(-30), ReportIntervalEnum.Last30Days), (none.FromDate, none.Type));
        }
    }
}
