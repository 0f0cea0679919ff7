/*
 * Reads students' lessons in a period from the timetable tables and works out each lesson's
 * attendance code, with its notes when asked, for the absence generators to sum. Read runs the
 * lesson query and the office-notice query through Query and builds one Lesson per student, admin
 * server and event. It picks each lesson's status through Registered and, if notes are wanted,
 * attaches them from a third query. Bucket and AbsentMinutes then fold the many codes into the
 * four kinds that are counted. Everything is read into memory per call, so calls share no state.
 */
using System.Data;
using System.Data.Common;
using UMS.Common.Absence;

namespace UMS.Data.Controllers.Absence.Generators
{
    /// <summary>
    /// The lessons of students in a period, with their attendance status, as the absence generators count them.
    /// A lesson is a SkemaBrikker_Students row joined to its event in SkemaBrikkerNewEntries, neither excluded,
    /// in an event that allows absence. Its status is read as the timetable library reads it: the registration
    /// (Absence_Register, else Absence_Stat_Register), overridden by an office notice of the student covering
    /// the lesson's day when the notice overwrites that kind of registration (manual or automatic); without
    /// a registration, the admin server's default code.
    /// </summary>
    internal static class StudentLessons
    {
        internal class Lesson
        {
            public int SLI_ID;
            public int ServerId;
            public int EventId;
            /// <summary>
            /// The student's own start and end when set, else the event's real times; Start also
            /// decides the lesson's day, whether it is in the period and which office notice covers
            /// it.
            /// </summary>
            public DateTime Start;
            public DateTime End;
            public string LessonNumber;
            public string Activity;
            public string ActivityType;
            public string ActivityDescription;
            public string ActivityDisplayName;
            /// <summary>
            /// Set after construction from the registration, the notice or the default code; it
            /// keeps the raw code, and Bucket folds it when minutes are counted.
            /// </summary>
            public AbsenceCodes Status;
            /// <summary>
            /// Stays empty unless Read is asked for notes; when filled, the notes are in
            /// creation-time order.
            /// </summary>
            public List<Note> Notes = new List<Note>();

            /// <summary>
            /// Whole minutes with the fractional part dropped, never negative: 08:00 to 08:45:30
            /// gives 45, and an end before the start gives 0.
            /// </summary>
            public int Minutes => Math.Max(0, (int)(End - Start).TotalMinutes);
        }

        internal class Note
        {
            public int NoteType;
            public string Text;
            public string Owner;
            public DateTime CreateTime;
        }

        /// <summary>Note types of Absence_Notes on a lesson.</summary>
        internal const int TeacherNote = 0, StudentReason = 1, AdminNote = 2, InternalNote = 3;

        /// <summary>The bucket a status counts in: Present, Late, Legal or Illegal.</summary>
        internal static AbsenceCodes Bucket(AbsenceCodes status)
        {
            // Any code not named here, including a number outside the enum, counts as illegal
            // absence.
            switch (status)
            {
                case AbsenceCodes.Present:
                case AbsenceCodes.Late:
                case AbsenceCodes.Legal:
                case AbsenceCodes.Illegal:
                    return status;
                case AbsenceCodes.Company:
                case AbsenceCodes.Sick:
                case AbsenceCodes.SickWithMedicalCertificate:
                    return AbsenceCodes.Legal;
                default:
                    return AbsenceCodes.Illegal;
            }
        }

        /// <summary>The minutes of the lesson that the student was absent: all of it for legal or illegal absence.</summary>
        internal static int AbsentMinutes(Lesson lesson)
        {
            AbsenceCodes bucket = Bucket(lesson.Status);
            // Late counts as attended, so a late lesson adds no absent minutes.
            return bucket == AbsenceCodes.Legal || bucket == AbsenceCodes.Illegal ? lesson.Minutes : 0;
        }

        /// <summary>
        /// The students' lessons that start from fromDate's day until toDate's day (both included), in start order.
        /// </summary>
        /// <param name="sqlSentence">condition ("And ...") on the student's rows in the table Students</param>
        /// <param name="includeFuture">false: only lessons that have started by now</param>
        internal static List<Lesson> Read(DbConnection connection, List<int> SLI_IDs, DateTime fromDate, DateTime toDate, string sqlSentence, bool includeFuture, bool includeNotes)
        {
            // sqlSentence is pasted into the Exists subquery after the SLI_ID condition, so it
            // must be empty or begin with a conjunction such as And.
            string sql = $@"
Select SkemaBrikker_Students.SLI_ID, SkemaBrikker_Students.SkemaBrikkerAdminServers_ID, SkemaBrikker_Students.SkemaBegivenhed_ID
, IsNull(SkemaBrikker_Students.StartTime, SkemaBrikkerNewEntries.RealStartDateTime) As StartTime
, IsNull(SkemaBrikker_Students.EndTime, SkemaBrikkerNewEntries.RealEndDateTime) As EndTime
, SkemaBrikkerNewEntries.LEKTIONSNR, SkemaBrikkerNewEntries.Activity, SkemaBrikkerNewEntries.ActivityType
, SkemaBrikkerNewEntries.ActivityDescription, SkemaBrikkerNewEntries.ActivityDisplayName
, SkemaBrikkerAdminServers.DefaultAbsenceCode
, Absence_Register.ID As RegisterID, Absence_Register.autoregister As RegisterAuto, Absence_Register.status As RegisterStatus
, Absence_Stat_Register.ID As StatID, Absence_Stat_Register.autoregister As StatAuto, Absence_Stat_Register.status As StatStatus
From SkemaBrikker_Students
Join SkemaBrikkerNewEntries On (SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID = SkemaBrikker_Students.SkemaBrikkerAdminServers_ID)
    And (SkemaBrikkerNewEntries.SkemaBegivenhed_ID = SkemaBrikker_Students.SkemaBegivenhed_ID)
Join SkemaBrikkerAdminServers On SkemaBrikkerAdminServers.SkemaBrikkerAdminServers_ID = SkemaBrikker_Students.SkemaBrikkerAdminServers_ID
Left Join Absence_Register On (Absence_Register.SkemaBrikkerAdminServers_ID = SkemaBrikker_Students.SkemaBrikkerAdminServers_ID)
    And (Absence_Register.SkemaBegivenhed_ID = SkemaBrikker_Students.SkemaBegivenhed_ID) And (Absence_Register.SLI_ID = SkemaBrikker_Students.SLI_ID)
Left Join Absence_Stat_Register On (Absence_Stat_Register.SkemaBrikkerAdminServers_ID = SkemaBrikker_Students.SkemaBrikkerAdminServers_ID)
    And (Absence_Stat_Register.SkemaBegivenhed_ID = SkemaBrikker_Students.SkemaBegivenhed_ID) And (Absence_Stat_Register.SLI_ID = SkemaBrikker_Students.SLI_ID)
Where
SkemaBrikker_Students.SLI_ID In (Select ID From @IDs)
And IsNull(SkemaBrikker_Students.StartTime, SkemaBrikkerNewEntries.RealStartDateTime) >= @FromDate
And IsNull(SkemaBrikker_Students.StartTime, SkemaBrikkerNewEntries.RealStartDateTime) < @ToDate
And SkemaBrikkerNewEntries.AllowAbsence = 'True'
And SkemaBrikkerNewEntries.Excluded = 'False'
And SkemaBrikker_Students.Excluded = 'False'
And Exists (Select 1 From Students Where Students.SLI_ID = SkemaBrikker_Students.SLI_ID {sqlSentence})
Order By StartTime
";
            // The end bound is exclusive at midnight after toDate's day: fromDate 3 March 14:00
            // and toDate 5 March 09:00 become 3 March 00:00 up to, not including, 6 March 00:00,
            // so every lesson starting on those three days is read.
            DataTable rows = Query(connection, sql, SLI_IDs, ("@FromDate", fromDate.Date), ("@ToDate", toDate.Date.AddDays(1)));
            // All of the students' notices are loaded once in ID order, so the lowest-ID notice
            // covering a day is the one the search below finds.
            DataTable notices = Query(connection, @"
Select SLI_ID, StartDate, EndDate, OverwriteManual, OverwriteAutomatic, AbsenceStatus
From Absence_AdminAbsentNotices
Where SLI_ID In (Select ID From @IDs)
Order By ID
", SLI_IDs);

            // Read once so that every lesson is measured against the same instant.
            DateTime now = DateTime.Now;
            var lessons = new List<Lesson>();
            // Keys of lessons already taken: student, admin server and event; rows come in start
            // order, so the first row of a key is kept.
            var seen = new HashSet<(int, int, int)>();
            foreach (DataRow row in rows.Rows)
            {
                var lesson = new Lesson
                {
                    SLI_ID = Convert.ToInt32(row["SLI_ID"]),
                    ServerId = Convert.ToInt32(row["SkemaBrikkerAdminServers_ID"]),
                    EventId = Convert.ToInt32(row["SkemaBegivenhed_ID"]),
                    Start = Convert.ToDateTime(row["StartTime"]),
                    End = Convert.ToDateTime(row["EndTime"]),
                    LessonNumber = row["LEKTIONSNR"].ToString(),
                    Activity = row["Activity"].ToString(),
                    ActivityType = row["ActivityType"].ToString(),
                    ActivityDescription = row["ActivityDescription"].ToString(),
                    ActivityDisplayName = row["ActivityDisplayName"].ToString()
                };
                // An event has a row per teacher: the lesson is counted once.
                if ((!includeFuture && lesson.Start > now) || !seen.Add((lesson.SLI_ID, lesson.ServerId, lesson.EventId)))
                {
                    continue;
                }
                // Matches on the lesson's day only, with the notice's dates compared as stored: a
                // notice from 1 to 3 March with no time of day covers lessons starting at any time
                // on those three days.
                DataRow notice = notices.Rows.Cast<DataRow>().FirstOrDefault(n => Convert.ToInt32(n["SLI_ID"]) == lesson.SLI_ID
                    && Convert.ToDateTime(n["StartDate"]) <= lesson.Start.Date && lesson.Start.Date <= Convert.ToDateTime(n["EndDate"]));
                // Absence_Register wins over Absence_Stat_Register; a notice only replaces an
                // existing registration, so a lesson with neither gets the server's default code
                // even on a day a notice covers.
                int? status = row["RegisterID"] != DBNull.Value ? Registered(row["RegisterAuto"], row["RegisterStatus"], notice)
                    : row["StatID"] != DBNull.Value ? Registered(row["StatAuto"], row["StatStatus"], notice)
                    : null;
                // The default code is also used when the chosen registration or notice holds no
                // status.
                lesson.Status = (AbsenceCodes)(status ?? Convert.ToInt32(row["DefaultAbsenceCode"]));
                lessons.Add(lesson);
            }

            // With no lessons there is nothing to attach notes to, so the notes query is skipped.
            if (includeNotes && lessons.Count > 0)
            {
                DataTable notes = Query(connection, @"
Select Absence_Notes.SLI_ID, Absence_Notes.SkemaBrikkerAdminServers_ID, Absence_Notes.SkemaBegivenhed_ID, Absence_Notes.notetype, Absence_Notes.note, Absence_Notes.createtime
, IsNull(NullIf(Absence_Notes.owner, ''), IsNull(PAP_Users.GivenName, '') + ' ' + IsNull(PAP_Users.SurName, '')) As owner
From Absence_Notes
Left Join PAP_Users On PAP_Users.ID = Absence_Notes.Pap_Users_ID
Where Absence_Notes.SLI_ID In (Select ID From @IDs)
And Absence_Notes.notetype In (0, 1, 2, 3)
Order By Absence_Notes.createtime
", SLI_IDs);
                // Keying by student, server and event cannot clash because the seen set already
                // made those keys unique.
                var byLesson = lessons.ToDictionary(l => (l.SLI_ID, l.ServerId, l.EventId));
                foreach (DataRow row in notes.Rows)
                {
                    // Notes not tied to a lesson cannot be matched and are dropped; so are notes
                    // of lessons outside the period or skipped above.
                    if (row["SkemaBrikkerAdminServers_ID"] == DBNull.Value || row["SkemaBegivenhed_ID"] == DBNull.Value)
                    {
                        continue;
                    }
                    if (byLesson.TryGetValue((Convert.ToInt32(row["SLI_ID"]), Convert.ToInt32(row["SkemaBrikkerAdminServers_ID"]), Convert.ToInt32(row["SkemaBegivenhed_ID"])), out Lesson lesson))
                    {
                        // The owner falls back to the user's given name and surname, and Trim
                        // removes the space left over when either is missing.
                        lesson.Notes.Add(new Note
                        {
                            NoteType = Convert.ToInt32(row["notetype"]),
                            Text = row["note"].ToString(),
                            Owner = row["owner"].ToString().Trim(),
                            CreateTime = Convert.ToDateTime(row["createtime"])
                        });
                    }
                }
            }
            return lessons;
        }

        /// <summary>A registration's status, with the office notice of its day put in its place when the notice overwrites it.</summary>
        private static int? Registered(object autoregister, object status, DataRow notice)
        {
            // An automatic registration is checked against OverwriteAutomatic and a manual one
            // against OverwriteManual: autoregister true with OverwriteAutomatic false keeps the
            // registered status.
            bool overwrite = notice != null && Convert.ToBoolean(Convert.ToBoolean(autoregister) ? notice["OverwriteAutomatic"] : notice["OverwriteManual"]);
            object value = overwrite ? notice["AbsenceStatus"] : status;
            // A NULL status, whether registered or from the notice, gives null, so the caller
            // falls back to the server's default code.
            return value == DBNull.Value ? null : Convert.ToInt32(value);
        }

        internal static DataTable Query(DbConnection connection, string sql, List<int> SLI_IDs, params (string Name, object Value)[] values)
        {
            using DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            // Each SQL text passed here selects from @IDs, so the id table is bound on every call
            // beside the named values.
            command.Parameters.Add(SQL.ConvertToSQLParameter(SLI_IDs, "@IDs"));
            foreach (var (name, value) in values)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = name;
                parameter.Value = value;
                command.Parameters.Add(parameter);
            }
            // The whole result is loaded and the reader disposed before returning, so the
            // connection is free for the next query in Read.
            var table = new DataTable();
            using (DbDataReader reader = command.ExecuteReader())
            {
                table.Load(reader);
            }
            return table;
        }
    }
}
