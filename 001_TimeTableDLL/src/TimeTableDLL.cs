/*
 * Reads timetable events from SQL Server and turns them into TimetableItem records whose subject,
 * location, teacher and body texts come from per-admin-server templates. TimeTable builds one
 * query from ControlOptions, loads the template settings once per instance through
 * LoadFormatAndContentSettings and SetSchemaBooleans, then walks the rows, which the ORDER BY
 * keeps adjacent per event. For each row one of the Student, Employee, Room or Activity Add
 * methods and BodyAdd collect distinct values into fixed-size instance arrays. When the next row
 * starts a new event, the matching Replace method fills placeholders such as <Course>,
 * ConcatBodyStr builds the HTML body, the item is stored and Initvars empties the arrays. Because
 * this state lives in instance fields, calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Data;
using Microsoft.Data.SqlClient;
using UMS.Common;
using UMS.Data.Models;
using UMS.Data.Models.Helpers;


namespace TimeTableDLL
{
    /// <summary>
    /// Holds the connection settings, the template settings list and the accumulator arrays with
    /// their counters. The arrays are filled row by row during TimeTable and emptied after every
    /// event, so they carry no data between events. Nothing is locked, so one instance serves one
    /// TimeTable call at a time. The settings list is loaded on the first call whose query returns
    /// rows and is reused by every later call on the same instance.
    /// </summary>
    public class TimeTableDLL
    {
        /// <summary>
        /// Each accumulator array gets TimeTableMaxArrSize + 1 = 10001 slots in the constructor,
        /// and ResetArrays walks indices 0 to 9999. AddToArr and BodyAdd write at the counter
        /// position without a bounds test, so the 10002nd distinct value for one field within a
        /// single event would raise IndexOutOfRangeException.
        /// </summary>
        private static readonly int TimeTableMaxArrSize = 10000;

        /// <summary>
        /// Gets or sets the name of the SQL server.
        /// </summary>
        /// <value>The name of the SQL server.</value>
        private readonly string SQLServer;
        /// <summary>
        /// Gets or sets the name of the SQL data base.
        /// </summary>
        /// <value>The name of the SQL data base.</value>
        private readonly string SQLDataBaseName;
        /// <summary>
        /// Gets or sets the SQL user.
        /// </summary>
        /// <value>The SQL user.</value>
        private readonly string SQLUser;
        /// <summary>
        /// Gets or sets the SQL password.
        /// </summary>
        /// <value>The SQL password.</value>
        private readonly string SQLPassword;
        /// <summary>
        /// Written into the connection string as True or False by Connect2SQLServer. This flag sets
        /// Encrypt, and the next one sets whether the server certificate is accepted without
        /// validation.
        /// </summary>
        private readonly bool SQLConnectionEncryption;
        private readonly bool SQLConnectionTrustServerCertificate;
        /// <summary>
        /// Timeout in seconds for the timetable query. The constructor sets it to 1800, which is 30
        /// minutes. The settings query in LoadFormatAndContentSettings does not use it and keeps
        /// the SqlCommand default.
        /// </summary>
        private readonly int CommandTimeOut;
        /// <summary>
        /// ConcatStr puts this between the distinct values that fill one placeholder. With ", " the
        /// rooms 101 and 102 become "101, 102".
        /// </summary>
        private readonly string FieldSeperator;
        /// <summary>
        /// Set once TimeTable has loaded FormatAndContents and derived their Include flags.
        /// LoadFormatAndContentSettings appends to the list instead of replacing it, so this flag
        /// keeps the load from running twice on one instance.
        /// </summary>
        private bool IsSchemaSettingsLoaded;
        /// <summary>
        /// True until ConcatStr fills a placeholder of the matching kind from a collection that
        /// holds at least one value. TimeTable sets all four flags back to true before each event's
        /// Replace call. It then reads SubjectStringEmpty to decide whether the comments stand in
        /// for an empty subject.
        /// </summary>
        private bool SubjectStringEmpty;
        private bool LocationStringEmpty;
        private bool BodyStringEmpty;
        private bool TeacherStringEmpty;
        /// <summary>
        /// Holds one entry per settings ID, each listing the admin server IDs it applies to.
        /// TimeTable uses the first entry whose AdminServerIDs contains a row's admin server.
        /// </summary>
        private readonly List<FormatAndContent> FormatAndContents;

        private readonly string TimeZoneOffsetString;
        /// <summary>
        /// Distinct values for the subject template. The Add methods fill these when the matching
        /// Include flag is set, and the Replace methods read them back through ConcatStr. Each
        /// array is paired with a counter below that gives the next free index.
        /// </summary>
        private string[] SubjectActivity;
        private string[] SubjectActivityDescription;
        private string[] SubjectActivityShortDescription;
        private string[] SubjectCourse;
        private string[] SubjectCourseDescription;
        private string[] SubjectTeacherName;
        private string[] SubjectTeacherInitials;
        private string[] SubjectRoom;
        private string[] SubjectRoomName;
        private string[] SubjectComments;
        private string[] SubjectHomework;
        private string[] SubjectLabel;
        private string[] SubjectBlockType;

        /// <summary>
        /// Same role as the Subject arrays, for the location template. TimeTable passes that
        /// template as the LocationStr argument of the Replace methods, and the result becomes the
        /// item's Location.
        /// </summary>
        private string[] LocationActivity;
        private string[] LocationActivityDescription;
        private string[] LocationActivityShortDescription;
        private string[] LocationCourse;
        private string[] LocationCourseDescription;
        private string[] LocationTeacherName;
        private string[] LocationTeacherInitials;
        private string[] LocationRoom;
        private string[] LocationRoomName;
        private string[] LocationComments;
        private string[] LocationHomework;
        private string[] LocationLabel;
        private string[] LocationBlockType;

        /// <summary>
        /// Same role for the teacher template, whose filled text becomes the item's Teacher.
        /// TeacherName holds "first last" strings collected from the rows, not a template.
        /// </summary>
        private string[] TeacherActivity;
        private string[] TeacherActivityDescription;
        private string[] TeacherActivityShortDescription;
        private string[] TeacherCourse;
        private string[] TeacherCourseDescription;
        private string[] TeacherName;
        private string[] TeacherInitials;
        private string[] TeacherRoom;
        private string[] TeacherRoomName;
        private string[] TeacherComments;
        private string[] TeacherHomework;
        private string[] TeacherLabel;
        private string[] TeacherBlockType;

        private string[] ActivityActivity;
        private string[] ActivityActivityDescription;
        private string[] ActivityActivityShortDescription;
        private string[] ActivityCourse;
        private string[] ActivityCourseDescription;
        private string[] ActivityName;
        private string[] ActivityInitials;
        private string[] ActivityRoom;
        private string[] ActivityRoomName;
        private string[] ActivityComments;
        private string[] ActivityHomework;
        private string[] ActivityLabel;
        private string[] ActivityBlockType;

        /// <summary>
        /// Each counter is both the number of values stored in its array and the index where the
        /// next distinct value goes. Initvars zeroes all of them after every event.
        /// </summary>
        private int SubjectActivityCounter;
        private int SubjectActivityDescriptionCounter;
        private int SubjectActivityShortDescriptionCounter;
        private int SubjectCourseCounter;
        private int SubjectCourseDescriptionCounter;
        private int SubjectTeacherNameCounter;
        private int SubjectTeacherInitialsCounter;
        private int SubjectRoomCounter;
        private int SubjectRoomNameCounter;
        private int SubjectCommentsCounter;
        private int SubjectHomeworkCounter;
        private int SubjectLabelCounter;
        private int SubjectBlockTypeCounter;

        private int LocationActivityCounter;
        private int LocationActivityDescriptionCounter;
        private int LocationActivityShortDescriptionCounter;
        private int LocationCourseCounter;
        private int LocationCourseDescriptionCounter;
        private int LocationTeacherNameCounter;
        private int LocationTeacherInitialsCounter;
        private int LocationRoomCounter;
        private int LocationRoomNameCounter;
        private int LocationCommentsCounter;
        private int LocationHomeworkCounter;
        private int LocationLabelCounter;
        private int LocationBlockTypeCounter;

        private int TeacherActivityCounter;
        private int TeacherActivityDescriptionCounter;
        private int TeacherActivityShortDescriptionCounter;
        private int TeacherCourseCounter;
        private int TeacherCourseDescriptionCounter;
        private int TeacherNameCounter;
        private int TeacherInitialsCounter;
        private int TeacherRoomCounter;
        private int TeacherRoomNameCounter;
        private int TeacherCommentsCounter;
        private int TeacherHomeworkCounter;
        private int TeacherLabelCounter;
        private int TeacherBlockTypeCounter;

        private int ActivityActivityCounter;
        private int ActivityActivityDescriptionCounter;
        private int ActivityActivityShortDescriptionCounter;
        private int ActivityCourseCounter;
        private int ActivityCourseDescriptionCounter;
        private int ActivityNameCounter;
        private int ActivityInitialsCounter;
        private int ActivityRoomCounter;
        private int ActivityRoomNameCounter;
        private int ActivityCommentsCounter;
        private int ActivityHomeworkCounter;
        private int ActivityLabelCounter;
        private int ActivityBlockTypeCounter;

        /// <summary>
        /// Distinct values for the event body, gathered by BodyAdd from every row of the event.
        /// ConcatBodyStr renders them with optional language labels and a &lt;br&gt; after each
        /// value.
        /// </summary>
        private string[] BodyActivity;
        private string[] BodyActivityDescription;
        private string[] BodyActivityShortDescription;
        private string[] BodyCourse;
        private string[] BodyCourseDescription;
        private string[] BodyTeacher;
        private string[] BodyLektionsnummer;
        private string[] BodyCourseLevel;
        private string[] BodyComments;
        private string[] BodyHomework;
        private string[] BodyLabel;
        private string[] BodyBlockType;
        private string[] BodyRoom;

        /// <summary>
        /// Counters for the Body arrays. BodyAdd keeps them in step with their arrays, and Initvars
        /// zeroes them.
        /// </summary>
        private int BodyActivityCounter;
        private int BodyActivityDescriptionCounter;
        private int BodyActivityShortDescriptionCounter;
        private int BodyCourseCounter;
        private int BodyCourseDescriptionCounter;
        private int BodyTeacherCounter;
        private int BodyLektionsnummerCounter;
        private int BodyCommentsCounter;
        private int BodyCourseLevelCounter;
        private int BodyHomeworkCounter;
        private int BodyLabelCounter;
        private int BodyBlockTypeCounter;
        private int BodyRoomCounter;

        /// <summary>
        /// Renders the first Counter entries of Str as HTML lines. Each non-null, non-empty value
        /// is followed by &lt;br&gt;. When Prefix is true and Language is not EmtyLanguage, a label
        /// chosen by BType comes before it: Danish wording for DanishLang, English for every other
        /// language. Example: {"Math", "Physics"} with Counter 2, Course, DanishLang and Prefix
        /// true gives "Fag: Math&lt;br&gt;Fag: Physics&lt;br&gt;". The method is static and changes
        /// none of the instance flags.
        /// </summary>
        public static string ConcatBodyStr(string[] Str, int Counter, BodyType BType, LanguageTypes Language, bool Prefix)
        {
            StringBuilder Result = new StringBuilder();
            // Counter 0 means nothing was collected. The early return yields an empty string,
            // which TimeTable tests with IsNullOrEmpty before appending.
            if(Counter == 0) return "";
            for(int i = 0; i < Counter; i++)
            {
                // Null and empty slots are skipped entirely and produce neither a label nor a
                // <br>. TimeTable relies on this when it passes a one-element array holding an
                // empty UMS comment or homework string.
                if ((Str[i] != "") && (Str[i] != null))
                {
                    // The label is repeated for every value, not written once per group. Two rooms
                    // with Prefix in English give "Room: 101<br>Room: 102<br>".
                    if (Prefix && (Language != LanguageTypes.EmtyLanguage))
                    {
                        // A BType without a case below still has its value appended, just without
                        // a label.
                        switch (BType)
                        {
                            // Activity values are the ActivityDisplayName column, which BodyAdd
                            // collects on every row.
                            case BodyType.Activity:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Aktivitet: ");
                                                break;
                                            }
                                        // EnglishDevLang shares the English wording, and the
                                        // default branch repeats it, so any other language value
                                        // also gets English labels.
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Activity: ");
                                                break;
                                            }
                                        default:
                                            {
                                                Result.Append("Activity: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                            case BodyType.ActivityDescription:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Aktivitets beskrivelse: ");
                                                break;
                                            }
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Activity description: ");
                                                break;
                                            }
                                        default:
                                            {
                                                Result.Append("Activity description: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                            // Course values come from the Description column in BodyAdd, so this
                            // label goes in front of the course name text.
                            case BodyType.Course:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Fag: ");
                                                break;
                                            }
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Course: ");
                                                break;
                                            }
                                        default:
                                            {
                                                Result.Append("Course: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                            // CourseDescription values are the DescriptionShort column, collected
                            // only when ShowCourseDescription is set.
                            case BodyType.CourseDescription:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Fag beskrivelse: ");
                                                break;
                                            }
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Course description: ");
                                                break;
                                            }
                                        default:
                                            {
                                                Result.Append("Course description: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                            // TimeTable always renders lesson numbers through this case into its
                            // Fields variable. It adds that text to the body only when
                            // ShowLessonNumber is set.
                            case BodyType.LessonNumber:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Lektionsnummer: ");
                                                break;
                                            }
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Lesson number: "); break;
                                            }
                                        default:
                                            {
                                                Result.Append("Lesson number: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                            // Teacher values arrive already combined by BodyAdd as "first last -
                            // initials", so a single label covers all three parts.
                            case BodyType.Teacher:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Lærer: ");
                                                break;
                                            }
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Teacher: ");
                                                break;
                                            }
                                        default:
                                            {
                                                Result.Append("Teacher: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                            // Comments and UMS_Comments share one label. When regular comments
                            // were already written, TimeTable turns Prefix off for the UMS value,
                            // so the two read as one labelled block.
                            case BodyType.Comments:
                            case BodyType.UMS_Comments:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Kommentar: ");
                                                break;
                                            }
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Comment: ");
                                                break;
                                            }
                                        default:
                                            {
                                                Result.Append("Comment: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                            // CourseLevel has its own Danish word; every other language gets the
                            // English "Level: ".
                            case BodyType.CourseLevel:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Niveau: ");
                                                break;
                                            }
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Level: ");
                                                break;
                                            }
                                        default:
                                            {
                                                Result.Append("Level: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                            // Homework and UMS_Homework behave like the comment pair above, and
                            // the caller suppresses the label in the same way.
                            case BodyType.Homework:
                            case BodyType.UMS_Homework:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Lektier: ");
                                                break;
                                            }
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Homework: ");
                                                break;
                                            }
                                        default:
                                            {
                                                Result.Append("Homework: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                            // ActivityShortDescription is also rendered without a label into the
                            // TimetableItem field of the same name.
                            case BodyType.ActivityShortDescription:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Aktivitets korte beskrivelse: ");
                                                break;
                                            }
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Activity short description: ");
                                                break;
                                            }
                                        default:
                                            {
                                                Result.Append("Activity short description: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                            // Label and BlockType use the same word in every language, so language
                            // only changes the other labels.
                            case BodyType.Label:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Label: ");
                                                break;
                                            }
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Label: ");
                                                break;
                                            }
                                        default:
                                            {
                                                Result.Append("Label: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                            // BlockType values in the body come from the per-row BlockType column
                            // that BodyAdd collects when ShowBlockType is set.
                            case BodyType.BlockType:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Type: ");
                                                break;
                                            }
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Type: ");
                                                break;
                                            }
                                        default:
                                            {
                                                Result.Append("Type: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                            // Room values arrive already merged by BodyAdd, so the label goes in
                            // front of the combined text, e.g. "Room: 101 - Lab<br>".
                            case BodyType.Room:
                                {
                                    switch (Language)
                                    {
                                        case LanguageTypes.DanishLang:
                                            {
                                                Result.Append("Lokale: ");
                                                break;
                                            }
                                        case LanguageTypes.EnglishLang:
                                        case LanguageTypes.EnglishDevLang:
                                            {
                                                Result.Append("Room: ");
                                                break;
                                            }
                                        default:
                                            {
                                                Result.Append("Room: ");
                                                break;
                                            }
                                    }
                                    break;
                                }
                        }
                    }
                    // Every kept value ends with <br>, including the last one, so any non-empty
                    // result ends with <br>.
                    Result.Append(Str[i] + @"<br>");
                }
            }
            return Result.ToString();
        }
        /// <summary>
        /// Joins the first Counter entries of Str with FieldSeperator to fill one placeholder,
        /// passing over null slots. Any call with Counter above zero also clears the empty flag
        /// chosen by SType, which TimeTable reads after the Replace methods run. Example: {"101",
        /// "102"} with Counter 2 and Location gives "101, 102" and sets LocationStringEmpty to
        /// false.
        /// </summary>
        public string ConcatStr(string[] Str, int Counter, StringType SType)
        {
            StringBuilder Result = new StringBuilder();
            // Returning before the switch leaves the flag untouched. A placeholder with no
            // collected values is therefore replaced by an empty string, and its template stays
            // marked empty.
            if(Counter == 0) return "";
            // The flag is cleared because values were collected. It does not depend on the length
            // of the joined text.
            switch(SType)
            {
                case StringType.Subject:
                    {
                        SubjectStringEmpty = false;
                        break;
                    }
                case StringType.Location:
                    {
                        LocationStringEmpty = false;
                        break;
                    }
                case StringType.Body:
                    {
                        BodyStringEmpty = false;
                        break;
                    }
                case StringType.Teacher:
                    {
                        TeacherStringEmpty = false;
                        break;
                    }
            }

            for(int i = 0; i < Counter; i++)
            {
                // A null slot is passed over without adding a separator.
                if(Str[i] != null)
                {
                    // A separator is written only when something is already in the builder, so the
                    // result never starts or ends with ", ".
                    if(Result.Length > 0)
                        Result.Append(FieldSeperator);
                    Result.Append(Str[i]);
                }
                else
                {
                    continue;
                }
            }
            return Result.ToString();
        }

        /// <summary>
        /// Collects one row's body values into the Body arrays, with the same rule for each field:
        /// the column must not be DBNull, the text must not be empty and the value must not already
        /// be stored. Activity name and both activity descriptions are collected on every row; the
        /// other fields only when their Show flag is on in the given settings. Each named column
        /// must exist in the row's table, or the DataRow indexer throws.
        /// </summary>
        public void BodyAdd(DataRow Fields, FormatAndContent CurrentFormatAndContent)
        {
            // DBNull is tested before ToString so a missing value is skipped instead of becoming
            // an empty string. The empty-string test below then skips values that are present but
            // blank.
            if (Fields["ActivityDisplayName"] != DBNull.Value)
            {
                string Val = Fields["ActivityDisplayName"].ToString();
                // Array.IndexOf compares by string equality. A value repeated on the event's other
                // rows is stored once, while values that differ only in case are kept as separate
                // entries.
                if ((Val != "") && (Array.IndexOf(BodyActivity, Val) == -1))
                {
                    BodyActivity[BodyActivityCounter] = Val;
                    BodyActivityCounter++;
                }
            }
            if (Fields["ActivityDescription"] != DBNull.Value)
            {
                string Val = Fields["ActivityDescription"].ToString();
                if ((Val != "") && (Array.IndexOf(BodyActivityDescription, Val) == -1))
                {
                    BodyActivityDescription[BodyActivityDescriptionCounter] = Val;
                    BodyActivityDescriptionCounter++;
                }
            }
            // Collected without a Show check because TimeTable always puts this array into the
            // item's ActivityShortDescription field. The body shows it only when
            // ShowActivityShortDescription is set.
            if (Fields["ActivityShortDescription"] != DBNull.Value)
            {
                string Val = Fields["ActivityShortDescription"].ToString();
                if ((Val != "") && (Array.IndexOf(BodyActivityShortDescription, Val) == -1))
                {
                    BodyActivityShortDescription[BodyActivityShortDescriptionCounter] = Val;
                    BodyActivityShortDescriptionCounter++;
                }
            }
            if (Fields["ActivityShortDescription"] != DBNull.Value)
            {
                string Val = Fields["ActivityShortDescription"].ToString();
                if ((Val != "") && (Array.IndexOf(BodyActivityShortDescription, Val) == -1))
                {
                    BodyActivityShortDescription[BodyActivityShortDescriptionCounter] = Val;
                    BodyActivityShortDescriptionCounter++;
                }
            }

            // The course name comes from the Description column and the course description below
            // from DescriptionShort, both selected by the TimeTable query.
            if (CurrentFormatAndContent.ShowCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    string Val = Fields["Description"].ToString();
                    if ((Val != "") && (Array.IndexOf(BodyCourse, Val) == -1))
                    {
                        BodyCourse[BodyCourseCounter] = Val;
                        BodyCourseCounter++;
                    }
                }
            }
            if (CurrentFormatAndContent.ShowCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    string Val = Fields["DescriptionShort"].ToString();
                    if ((Val != "") && (Array.IndexOf(BodyCourseDescription, Val) == -1))
                    {
                        BodyCourseDescription[BodyCourseDescriptionCounter] = Val;
                        BodyCourseDescriptionCounter++;
                    }
                }
            }
            // Lesson numbers come from the LEKTIONSNR column. TimeTable renders this array into
            // the item's LessonNumberStr.
            if (CurrentFormatAndContent.ShowLessonNumber)
            {
                if (Fields["LEKTIONSNR"] != DBNull.Value)
                {
                    string Val = Fields["LEKTIONSNR"].ToString();
                    if ((Val != "") && (Array.IndexOf(BodyLektionsnummer, Val) == -1))
                    {
                        BodyLektionsnummer[BodyLektionsnummerCounter] = Val;
                        BodyLektionsnummerCounter++;
                    }
                }
            }
            // Each teacher is stored as one string combining name and initials. A teacher who
            // appears on several rows of the event, for example once per linked room or
            // participant, is listed once.
            if(CurrentFormatAndContent.ShowTeachers)
            {
                string Val = "";
                string Val2 = "";
                string Val3 = "";

                if (Fields["Fornavne"] != DBNull.Value)
                {
                    Val = Fields["Fornavne"].ToString();
                }
                if (Fields["Efternavn"] != DBNull.Value)
                {
                    Val2 = Fields["Efternavn"].ToString();
                }
                if (Fields["Initialer"] != DBNull.Value)
                {
                    Val3 = Fields["Initialer"].ToString();
                }
                // The entry is kept if any of the three parts is non-empty, and missing parts
                // leave their spaces behind. First name "A", surname "B" and initials "AB" give "A
                // B - AB", while initials "AB" alone give "  - AB".
                if (Val != "" || Val2 != "" || Val3 != "")
                {
                    string str = Val + " " + Val2 + " - " + Val3;
                    if (Array.IndexOf(BodyTeacher, str) == -1)
                    {
                        BodyTeacher[BodyTeacherCounter] = str;
                        BodyTeacherCounter++;
                    }
                }
            }

            // Course level, and the comments, homework, label and block type below, follow the
            // plain pattern, each gated by its own Show flag in the settings.
            if(CurrentFormatAndContent.ShowCourseLevel)
            {
                if (Fields["CourseLevel"] != DBNull.Value)
                {
                    string Val = Fields["CourseLevel"].ToString();
                    if ((Val != "") && (Array.IndexOf(BodyCourseLevel, Val) == -1))
                    {
                        BodyCourseLevel[BodyCourseLevelCounter] = Val;
                        BodyCourseLevelCounter++;
                    }
                }
            }
            // These are the per-row Comments column. The add-on UMS_Comments value is not
            // collected here; TimeTable reads it once per event and appends it after these.
            if(CurrentFormatAndContent.ShowComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    string Val = Fields["Comments"].ToString();
                    if ((Val != "") && (Array.IndexOf(BodyComments, Val) == -1))
                    {
                        BodyComments[BodyCommentsCounter] = Val;
                        BodyCommentsCounter++;
                    }
                }
            }
            // Per-row homework. The event's UMS_Homework is handled separately by TimeTable, like
            // the UMS comment.
            if(CurrentFormatAndContent.ShowHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    string Val = Fields["Homework"].ToString();
                    if ((Val != "") && (Array.IndexOf(BodyHomework, Val) == -1))
                    {
                        BodyHomework[BodyHomeworkCounter] = Val;
                        BodyHomeworkCounter++;
                    }
                }
            }
            // Labels collected here only feed the body. The item's own Label field is read once
            // per event from the event's first row.
            if (CurrentFormatAndContent.ShowLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    string Val = Fields["Label"].ToString();
                    if ((Val != "") && (Array.IndexOf(BodyLabel, Val) == -1))
                    {
                        BodyLabel[BodyLabelCounter] = Val;
                        BodyLabelCounter++;
                    }
                }
            }
            // BlockType collected here only feeds the body. TimeTable stores the first row's value
            // in the item's BlockType field.
            if (CurrentFormatAndContent.ShowBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    string Val = Fields["BlockType"].ToString();
                    if ((Val != "") && (Array.IndexOf(BodyBlockType, Val) == -1))
                    {
                        BodyBlockType[BodyBlockTypeCounter] = Val;
                        BodyBlockTypeCounter++;
                    }
                }
            }
            // Room number and room name are merged into one entry. Both present give "101 - Lab",
            // the number alone gives "101", and the name alone gives "Lab". If neither is present
            // the empty test below skips the row.
            if(CurrentFormatAndContent.ShowRoom)
            {
                string str = Fields["RoomNumber"] != DBNull.Value ? Fields["RoomNumber"].ToString() : "";

                // The separator is added only after a number, so a name on its own gets no leading
                // dash.
                if(Fields["RoomName"] != DBNull.Value)
                {
                    if (str != "")
                    {
                        str += " - ";
                    }
                    str += Fields["RoomName"].ToString();
                }
                // The merged string is the dedupe key, so the same room number with two different
                // names gives two entries.
                if (str != "" && Array.IndexOf(BodyRoom, str) == -1)
                {
                    BodyRoom[BodyRoomCounter] = str;
                    BodyRoomCounter++;
                }
            }

        }

        /// <summary>
        /// Appends Field to Arr at index Counter unless an equal string is already present, then
        /// advances Counter through the ref. Callers pass a matching field pair, such as
        /// SubjectRoom with SubjectRoomCounter, and this method updates both. Field may be an empty
        /// string, which is stored once like any other value. The method returns true in every
        /// case.
        /// </summary>
        public static bool AddToArr(ref string[] Arr, ref int Counter, string Field)
        {
            // IndexOf scans the whole array, null slots included. A value already stored for the
            // current event is ignored.
            if(Array.IndexOf(Arr, Field) == -1)
            {
                // Counter moves only when a value is stored, so it stays equal to the number of
                // distinct values and to the next free slot.
                Arr[Counter] = Field; Counter = Counter + 1;
            }
            return true;
        }

        /// <summary>
        /// Collects one row's values for a Personal request into the Subject, Location and Teacher
        /// arrays. The IncludeStudent flags pick the columns; SetStudentSubjectBooleans and its two
        /// siblings set those flags from the placeholders found in the student templates. Only
        /// values that some template will use are gathered, and StudentReplace substitutes them
        /// later using the same grouping.
        /// </summary>
        public void StudentAdd(DataRow Fields, FormatAndContent Item)
        {
            // The name parts default to empty strings on DBNull, so the teacher-name values below
            // can be built without null checks.
            string Val = "";
            if (Fields["Fornavne"] != DBNull.Value)
            {
                Val = Fields["Fornavne"].ToString();
            }
            string Val2 = "";
            if (Fields["Efternavn"] != DBNull.Value)
            {
                Val2 = Fields["Efternavn"].ToString();
            }

            // Subject-template fields start here. Each block stores a value only when the template
            // asked for it and the column is not DBNull. ToString keeps empty strings, and an
            // empty string is stored once.
            if(Item.IncludeStudentSubjectActivity)
            {
                if (Fields["ActivityDisplayName"] != DBNull.Value)
                {
                    AddToArr(ref SubjectActivity, ref SubjectActivityCounter, Fields["ActivityDisplayName"].ToString());
                }
            }
            if(Item.IncludeStudentSubjectActivityDescription)
            {
                if (Fields["ActivityDescription"] != DBNull.Value)
                {
                    AddToArr(ref SubjectActivityDescription, ref SubjectActivityDescriptionCounter, Fields["ActivityDescription"].ToString());
                }
            }
            if(Item.IncludeStudentSubjectActivityShortDescription)
            {
                if (Fields["ActivityShortDescription"] != DBNull.Value)
                {
                    AddToArr(ref SubjectActivityShortDescription, ref SubjectActivityShortDescriptionCounter, Fields["ActivityShortDescription"].ToString());
                }
            }
            // <Course> is fed from the Description column and <Course Description> from
            // DescriptionShort, the same columns BodyAdd uses.
            if(Item.IncludeStudentSubjectCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    AddToArr(ref SubjectCourse, ref SubjectCourseCounter, Fields["Description"].ToString());
                }
            }
            if(Item.IncludeStudentSubjectCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    AddToArr(ref SubjectCourseDescription, ref SubjectCourseDescriptionCounter, Fields["DescriptionShort"].ToString());
                }
            }
            // The name is added without a DBNull check. With both parts missing the stored value
            // is a single space; TimeTable later trims spaces from the filled subject text.
            if(Item.IncludeStudentSubjectTeacherName)
            {
                AddToArr(ref SubjectTeacherName, ref SubjectTeacherNameCounter, Val + " " + Val2);
            }
            // Initials come from the Initialer column as a separate value, so <Teacher Name> and
            // <Teacher Initials> can appear apart in a template.
            if(Item.IncludeStudentSubjectTeacherInitials)
            {
                if (Fields["Initialer"] != DBNull.Value)
                {
                    AddToArr(ref SubjectTeacherInitials, ref SubjectTeacherInitialsCounter, Fields["Initialer"].ToString());
                }
            }
            // <Room> takes the room number and <Room Name> the room name as separate values,
            // unlike BodyAdd, which merges them.
            if(Item.IncludeStudentSubjectRoom)
            {
                if (Fields["RoomNumber"] != DBNull.Value)
                {
                    AddToArr(ref SubjectRoom, ref SubjectRoomCounter, Fields["RoomNumber"].ToString());
                }
            }
            if(Item.IncludeStudentSubjectRoomName)
            {
                if (Fields["RoomName"] != DBNull.Value)
                {
                    AddToArr(ref SubjectRoomName, ref SubjectRoomNameCounter, Fields["RoomName"].ToString());
                }
            }
            // Comments requested by a template are listed with FieldSeperator here, while the body
            // lists them with <br>.
            if(Item.IncludeStudentSubjectComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    AddToArr(ref SubjectComments, ref SubjectCommentsCounter, Fields["Comments"].ToString());
                }
            }
            if(Item.IncludeStudentSubjectHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    AddToArr(ref SubjectHomework, ref SubjectHomeworkCounter, Fields["Homework"].ToString());
                }
            }
            if(Item.IncludeStudentSubjectLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    AddToArr(ref SubjectLabel, ref SubjectLabelCounter, Fields["Label"].ToString());
                }
            }
            if (Item.IncludeStudentSubjectBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    AddToArr(ref SubjectBlockType, ref SubjectBlockTypeCounter, Fields["BlockType"].ToString());
                }
            }
            // Location-template fields start here. A column that both the subject and the location
            // template want is stored in both the Subject and the Location arrays.
            if (Item.IncludeStudentLocationActivity)
            {
                if (Fields["ActivityDisplayName"] != DBNull.Value)
                {
                    AddToArr(ref LocationActivity, ref LocationActivityCounter, Fields["ActivityDisplayName"].ToString());
                }
            }
            if (Item.IncludeStudentLocationActivityDescription)
            {
                if (Fields["ActivityDescription"] != DBNull.Value)
                {
                    AddToArr(ref LocationActivityDescription, ref LocationActivityDescriptionCounter, Fields["ActivityDescription"].ToString());
                }
            }
            if (Item.IncludeStudentLocationActivityShortDescription)
            {
                if (Fields["ActivityShortDescription"] != DBNull.Value)
                {
                    AddToArr(ref LocationActivityShortDescription, ref LocationActivityShortDescriptionCounter, Fields["ActivityShortDescription"].ToString());
                }
            }
            if (Item.IncludeStudentLocationCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    AddToArr(ref LocationCourse, ref LocationCourseCounter, Fields["Description"].ToString());
                }
            }
            if (Item.IncludeStudentLocationCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    AddToArr(ref LocationCourseDescription, ref LocationCourseDescriptionCounter, Fields["DescriptionShort"].ToString());
                }
            }
            if (Item.IncludeStudentLocationTeacherName)
            {
                AddToArr(ref LocationTeacherName, ref LocationTeacherNameCounter, Val + " " + Val2);
            }
            if (Item.IncludeStudentLocationTeacherInitials)
            {
                if (Fields["Initialer"] != DBNull.Value)
                {
                    AddToArr(ref LocationTeacherInitials, ref LocationTeacherInitialsCounter, Fields["Initialer"].ToString());
                }
            }
            if (Item.IncludeStudentLocationRoom)
            {
                if (Fields["RoomNumber"] != DBNull.Value)
                {
                    AddToArr(ref LocationRoom, ref LocationRoomCounter, Fields["RoomNumber"].ToString());
                }
            }
            if (Item.IncludeStudentLocationRoomName)
            {
                if (Fields["RoomName"] != DBNull.Value)
                {
                    AddToArr(ref LocationRoomName, ref LocationRoomNameCounter, Fields["RoomName"].ToString());
                }
            }
            if (Item.IncludeStudentLocationComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    AddToArr(ref LocationComments, ref LocationCommentsCounter, Fields["Comments"].ToString());
                }
            }
            if (Item.IncludeStudentLocationHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    AddToArr(ref LocationHomework, ref LocationHomeworkCounter, Fields["Homework"].ToString());
                }
            }
            if (Item.IncludeStudentLocationLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    AddToArr(ref LocationLabel, ref LocationLabelCounter, Fields["Label"].ToString());
                }
            }
            if (Item.IncludeStudentLocationBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    AddToArr(ref LocationBlockType, ref LocationBlockTypeCounter, Fields["BlockType"].ToString());
                }
            }
            // Teacher-template fields start here. TimeTable puts the filled teacher text into the
            // item's Teacher field.
            if (Item.IncludeStudentTeacherActivity)
            {
                if (Fields["ActivityDisplayName"] != DBNull.Value)
                {
                    AddToArr(ref TeacherActivity, ref TeacherActivityCounter, Fields["ActivityDisplayName"].ToString());
                }
            }
            if (Item.IncludeStudentTeacherActivityDescription)
            {
                if (Fields["ActivityDescription"] != DBNull.Value)
                {
                    AddToArr(ref TeacherActivityDescription, ref TeacherActivityDescriptionCounter, Fields["ActivityDescription"].ToString());
                }
            }
            if (Item.IncludeStudentTeacherActivityShortDescription)
            {
                if (Fields["ActivityShortDescription"] != DBNull.Value)
                {
                    AddToArr(ref TeacherActivityShortDescription, ref TeacherActivityShortDescriptionCounter, Fields["ActivityShortDescription"].ToString());
                }
            }
            if (Item.IncludeStudentTeacherCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    AddToArr(ref TeacherCourse, ref TeacherCourseCounter, Fields["Description"].ToString());
                }
            }
            if (Item.IncludeStudentTeacherCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    AddToArr(ref TeacherCourseDescription, ref TeacherCourseDescriptionCounter, Fields["DescriptionShort"].ToString());
                }
            }
            if (Item.IncludeStudentTeacherTeacherName)
            {
                AddToArr(ref TeacherName, ref TeacherNameCounter, Val + " " + Val2);
            }
            if (Item.IncludeStudentTeacherTeacherInitials)
            {
                if (Fields["Initialer"] != DBNull.Value)
                {
                    AddToArr(ref TeacherInitials, ref TeacherInitialsCounter, Fields["Initialer"].ToString());
                }
            }
            if (Item.IncludeStudentTeacherRoom)
            {
                if (Fields["RoomNumber"] != DBNull.Value)
                {
                    AddToArr(ref TeacherRoom, ref TeacherRoomCounter, Fields["RoomNumber"].ToString());
                }
            }
            if (Item.IncludeStudentTeacherRoomName)
            {
                if (Fields["RoomName"] != DBNull.Value)
                {
                    AddToArr(ref TeacherRoomName, ref TeacherRoomNameCounter, Fields["RoomName"].ToString());
                }
            }
            if (Item.IncludeStudentTeacherComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    AddToArr(ref TeacherComments, ref TeacherCommentsCounter, Fields["Comments"].ToString());
                }
            }
            if (Item.IncludeStudentTeacherHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    AddToArr(ref TeacherHomework, ref TeacherHomeworkCounter, Fields["Homework"].ToString());
                }
            }
            if (Item.IncludeStudentTeacherLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    AddToArr(ref TeacherLabel, ref TeacherLabelCounter, Fields["Label"].ToString());
                }
            }
            if (Item.IncludeStudentTeacherBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    AddToArr(ref TeacherBlockType, ref TeacherBlockTypeCounter, Fields["BlockType"].ToString());
                }
            }
        }

        /// <summary>
        /// Substitutes the student placeholders in the three template strings, in place through
        /// ref, with the values StudentAdd gathered for the current event. An Include flag is false
        /// only when its token was absent from the template, so every token that is present gets
        /// replaced. Each ConcatStr call with collected values also marks its template as non-empty
        /// for TimeTable.
        /// </summary>
        public void StudentReplace(ref string SubjectStr, ref string LocationStr, ref string TeacherStr, FormatAndContent Item)
        {
            // The flag test skips ConcatStr for tokens the template does not contain, which leaves
            // the empty flags untouched for them.
            if(Item.IncludeStudentSubjectActivity)
            {
                // Example: the subject template "<Activity>: <Course>" with activities {"2a"} and
                // courses {"Math", "Physics"} becomes "2a: Math, Physics".
                SubjectStr = SubjectStr.Replace("<Activity>", ConcatStr(SubjectActivity, SubjectActivityCounter, StringType.Subject));
            }
            if(Item.IncludeStudentSubjectActivityDescription)
            {
                SubjectStr = SubjectStr.Replace("<Activity Description>", ConcatStr(SubjectActivityDescription, SubjectActivityDescriptionCounter, StringType.Subject));
            }
            if (Item.IncludeStudentSubjectActivityShortDescription)
            {
                SubjectStr = SubjectStr.Replace("<Activity Short Description>", ConcatStr(SubjectActivityShortDescription, SubjectActivityShortDescriptionCounter, StringType.Subject));
            }
            // <Course> and <Course Description> can be replaced in either order, because each
            // token includes its closing bracket.
            if (Item.IncludeStudentSubjectCourse)
            {
                SubjectStr = SubjectStr.Replace("<Course>", ConcatStr(SubjectCourse, SubjectCourseCounter, StringType.Subject));
            }
            if (Item.IncludeStudentSubjectCourseDescription)
            {
                SubjectStr = SubjectStr.Replace("<Course Description>", ConcatStr(SubjectCourseDescription, SubjectCourseDescriptionCounter, StringType.Subject));
            }
            if (Item.IncludeStudentSubjectTeacherName)
            {
                SubjectStr = SubjectStr.Replace("<Teacher Name>", ConcatStr(SubjectTeacherName, SubjectTeacherNameCounter, StringType.Subject));
            }
            if (Item.IncludeStudentSubjectTeacherInitials)
            {
                SubjectStr = SubjectStr.Replace("<Teacher Initials>", ConcatStr(SubjectTeacherInitials, SubjectTeacherInitialsCounter, StringType.Subject));
            }
            // Tokens are replaced as whole strings, angle brackets included. <Room> leaves <Room
            // Name> alone, and the three activity tokens do not disturb each other.
            if (Item.IncludeStudentSubjectRoom)
            {
                SubjectStr = SubjectStr.Replace("<Room>", ConcatStr(SubjectRoom, SubjectRoomCounter, StringType.Subject));
            }
            if (Item.IncludeStudentSubjectRoomName)
            {
                SubjectStr = SubjectStr.Replace("<Room Name>", ConcatStr(SubjectRoomName, SubjectRoomNameCounter, StringType.Subject));
            }
            // <Comments> is filled with the collected per-row Comments values. The UMS comment
            // only reaches the body.
            if (Item.IncludeStudentSubjectComments)
            {
                SubjectStr = SubjectStr.Replace("<Comments>", ConcatStr(SubjectComments, SubjectCommentsCounter, StringType.Subject));
            }
            if (Item.IncludeStudentSubjectHomework)
            {
                SubjectStr = SubjectStr.Replace("<Homework>", ConcatStr(SubjectHomework, SubjectHomeworkCounter, StringType.Subject));
            }
            if (Item.IncludeStudentSubjectLabel)
            {
                SubjectStr = SubjectStr.Replace("<Label>", ConcatStr(SubjectLabel, SubjectLabelCounter, StringType.Subject));
            }
            // <BlockType> is written without a space, unlike the other multiword tokens, and a
            // template must use exactly this spelling.
            if (Item.IncludeStudentSubjectBlockType)
            {
                SubjectStr = SubjectStr.Replace("<BlockType>", ConcatStr(SubjectBlockType, SubjectBlockTypeCounter, StringType.Subject));
            }
            // Location placeholders are filled from the Location arrays. When values exist they
            // mark LocationStringEmpty false.
            if (Item.IncludeStudentLocationActivity)
            {
                LocationStr = LocationStr.Replace("<Activity>", ConcatStr(LocationActivity, LocationActivityCounter, StringType.Location));
            }
            if (Item.IncludeStudentLocationActivityDescription)
            {
                LocationStr = LocationStr.Replace("<Activity Description>", ConcatStr(LocationActivityDescription, LocationActivityDescriptionCounter, StringType.Location));
            }
            if (Item.IncludeStudentLocationActivityShortDescription)
            {
                LocationStr = LocationStr.Replace("<Activity Short Description>", ConcatStr(LocationActivityShortDescription, LocationActivityShortDescriptionCounter, StringType.Location));
            }
            if (Item.IncludeStudentLocationCourse)
            {
                LocationStr = LocationStr.Replace("<Course>", ConcatStr(LocationCourse, LocationCourseCounter, StringType.Location));
            }
            if (Item.IncludeStudentLocationCourseDescription)
            {
                LocationStr = LocationStr.Replace("<Course Description>", ConcatStr(LocationCourseDescription, LocationCourseDescriptionCounter, StringType.Location));
            }
            if (Item.IncludeStudentLocationTeacherName)
            {
                LocationStr = LocationStr.Replace("<Teacher Name>", ConcatStr(LocationTeacherName, LocationTeacherNameCounter, StringType.Location));
            }
            if (Item.IncludeStudentLocationTeacherInitials)
            {
                LocationStr = LocationStr.Replace("<Teacher Initials>", ConcatStr(LocationTeacherInitials, LocationTeacherInitialsCounter, StringType.Location));
            }
            if (Item.IncludeStudentLocationRoom)
            {
                LocationStr = LocationStr.Replace("<Room>", ConcatStr(LocationRoom, LocationRoomCounter, StringType.Location));
            }
            if (Item.IncludeStudentLocationRoomName)
            {
                LocationStr = LocationStr.Replace("<Room Name>", ConcatStr(LocationRoomName, LocationRoomNameCounter, StringType.Location));
            }
            if (Item.IncludeStudentLocationComments)
            {
                LocationStr = LocationStr.Replace("<Comments>", ConcatStr(LocationComments, LocationCommentsCounter, StringType.Location));
            }
            if (Item.IncludeStudentLocationHomework)
            {
                LocationStr = LocationStr.Replace("<Homework>", ConcatStr(LocationHomework, LocationHomeworkCounter, StringType.Location));
            }
            if (Item.IncludeStudentLocationLabel)
            {
                LocationStr = LocationStr.Replace("<Label>", ConcatStr(LocationLabel, LocationLabelCounter, StringType.Location));
            }
            if (Item.IncludeStudentLocationBlockType)
            {
                LocationStr = LocationStr.Replace("<BlockType>", ConcatStr(LocationBlockType, LocationBlockTypeCounter, StringType.Location));
            }
            // Teacher placeholders are filled from the Teacher arrays with StringType.Teacher.
            if (Item.IncludeStudentTeacherActivity)
            {
                TeacherStr = TeacherStr.Replace("<Activity>", ConcatStr(TeacherActivity, TeacherActivityCounter, StringType.Teacher));
            }
            if (Item.IncludeStudentTeacherActivityDescription)
            {
                TeacherStr = TeacherStr.Replace("<Activity Description>", ConcatStr(TeacherActivityDescription, TeacherActivityDescriptionCounter, StringType.Teacher));
            }
            if (Item.IncludeStudentTeacherActivityShortDescription)
            {
                TeacherStr = TeacherStr.Replace("<Activity Short Description>", ConcatStr(TeacherActivityShortDescription, TeacherActivityShortDescriptionCounter, StringType.Teacher));
            }
            if (Item.IncludeStudentTeacherCourse)
            {
                TeacherStr = TeacherStr.Replace("<Course>", ConcatStr(TeacherCourse, TeacherCourseCounter, StringType.Teacher));
            }
            if (Item.IncludeStudentTeacherCourseDescription)
            {
                TeacherStr = TeacherStr.Replace("<Course Description>", ConcatStr(TeacherCourseDescription, TeacherCourseDescriptionCounter, StringType.Teacher));
            }
            if (Item.IncludeStudentTeacherTeacherName)
            {
                TeacherStr = TeacherStr.Replace("<Teacher Name>", ConcatStr(TeacherName, TeacherNameCounter, StringType.Teacher));
            }
            if (Item.IncludeStudentTeacherTeacherInitials)
            {
                TeacherStr = TeacherStr.Replace("<Teacher Initials>", ConcatStr(TeacherInitials, TeacherInitialsCounter, StringType.Teacher));
            }
            if (Item.IncludeStudentTeacherRoom)
            {
                TeacherStr = TeacherStr.Replace("<Room>", ConcatStr(TeacherRoom, TeacherRoomCounter, StringType.Teacher));
            }
            if (Item.IncludeStudentTeacherRoomName)
            {
                TeacherStr = TeacherStr.Replace("<Room Name>", ConcatStr(TeacherRoomName, TeacherRoomNameCounter, StringType.Teacher));
            }
            if (Item.IncludeStudentTeacherComments)
            {
                TeacherStr = TeacherStr.Replace("<Comments>", ConcatStr(TeacherComments, TeacherCommentsCounter, StringType.Teacher));
            }
            if (Item.IncludeStudentTeacherHomework)
            {
                TeacherStr = TeacherStr.Replace("<Homework>", ConcatStr(TeacherHomework, TeacherHomeworkCounter, StringType.Teacher));
            }
            if (Item.IncludeStudentTeacherLabel)
            {
                TeacherStr = TeacherStr.Replace("<Label>", ConcatStr(TeacherLabel, TeacherLabelCounter, StringType.Teacher));
            }
            if (Item.IncludeStudentTeacherBlockType)
            {
                TeacherStr = TeacherStr.Replace("<BlockType>", ConcatStr(TeacherBlockType, TeacherBlockTypeCounter, StringType.Teacher));
            }
        }

        /// <summary>
        /// Employee counterpart of StudentAdd, used for Employee and EmployeeWithoutTask requests.
        /// The same columns go into the same Subject, Location and Teacher arrays, selected by the
        /// IncludeEmployee flags from the employee templates. Every object type shares these
        /// arrays, so TimeTable runs exactly one Add method per row, chosen from
        /// Options.ObjectType.
        /// </summary>
        public void EmployeeAdd(DataRow Fields, FormatAndContent Item)
        {
            string Val = "";
            if (Fields["Fornavne"] != DBNull.Value)
            {
                Val = Fields["Fornavne"].ToString();
            }
            string Val2 = "";
            if (Fields["Efternavn"] != DBNull.Value)
            {
                Val2 = Fields["Efternavn"].ToString();
            }

            // Each block needs its flag and a non-DBNull column. Rows that repeat the same
            // activity name within one event add it once.
            if (Item.IncludeEmployeeSubjectActivity)
            {
                if (Fields["ActivityDisplayName"] != DBNull.Value)
                {
                    AddToArr(ref SubjectActivity, ref SubjectActivityCounter, Fields["ActivityDisplayName"].ToString());
                }
            }
            if (Item.IncludeEmployeeSubjectActivityDescription)
            {
                if (Fields["ActivityDescription"] != DBNull.Value)
                {
                    AddToArr(ref SubjectActivityDescription, ref SubjectActivityDescriptionCounter, Fields["ActivityDescription"].ToString());
                }
            }
            if (Item.IncludeEmployeeSubjectActivityShortDescription)
            {
                if (Fields["ActivityShortDescription"] != DBNull.Value)
                {
                    AddToArr(ref SubjectActivityShortDescription, ref SubjectActivityShortDescriptionCounter, Fields["ActivityShortDescription"].ToString());
                }
            }
            if (Item.IncludeEmployeeSubjectCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    AddToArr(ref SubjectCourse, ref SubjectCourseCounter, Fields["Description"].ToString());
                }
            }
            if (Item.IncludeEmployeeSubjectCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    AddToArr(ref SubjectCourseDescription, ref SubjectCourseDescriptionCounter, Fields["DescriptionShort"].ToString());
                }
            }
            // Built from the Fornavne and Efternavn values read above. Initials are collected
            // separately from Initialer.
            if (Item.IncludeEmployeeSubjectTeacherName)
            {
                AddToArr(ref SubjectTeacherName, ref SubjectTeacherNameCounter, Val + " " + Val2);
            }
            if (Item.IncludeEmployeeSubjectTeacherInitials)
            {
                if (Fields["Initialer"] != DBNull.Value)
                {
                    AddToArr(ref SubjectTeacherInitials, ref SubjectTeacherInitialsCounter, Fields["Initialer"].ToString());
                }
            }
            if (Item.IncludeEmployeeSubjectRoom)
            {
                if (Fields["RoomNumber"] != DBNull.Value)
                {
                    AddToArr(ref SubjectRoom, ref SubjectRoomCounter, Fields["RoomNumber"].ToString());
                }
            }
            if (Item.IncludeEmployeeSubjectRoomName)
            {
                if (Fields["RoomName"] != DBNull.Value)
                {
                    AddToArr(ref SubjectRoomName, ref SubjectRoomNameCounter, Fields["RoomName"].ToString());
                }
            }
            if (Item.IncludeEmployeeSubjectComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    AddToArr(ref SubjectComments, ref SubjectCommentsCounter, Fields["Comments"].ToString());
                }
            }
            if (Item.IncludeEmployeeSubjectHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    AddToArr(ref SubjectHomework, ref SubjectHomeworkCounter, Fields["Homework"].ToString());
                }
            }
            if (Item.IncludeEmployeeSubjectLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    AddToArr(ref SubjectLabel, ref SubjectLabelCounter, Fields["Label"].ToString());
                }
            }
            if (Item.IncludeEmployeeSubjectBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    AddToArr(ref SubjectBlockType, ref SubjectBlockTypeCounter, Fields["BlockType"].ToString());
                }
            }
            // Location-template fields for employees, stored in the Location arrays when the
            // employee location template names them.
            if (Item.IncludeEmployeeLocationActivity)
            {
                if (Fields["ActivityDisplayName"] != DBNull.Value)
                {
                    AddToArr(ref LocationActivity, ref LocationActivityCounter, Fields["ActivityDisplayName"].ToString());
                }
            }
            if (Item.IncludeEmployeeLocationActivityDescription)
            {
                if (Fields["ActivityDescription"] != DBNull.Value)
                {
                    AddToArr(ref LocationActivityDescription, ref LocationActivityDescriptionCounter, Fields["ActivityDescription"].ToString());
                }
            }
            if (Item.IncludeEmployeeLocationActivityShortDescription)
            {
                if (Fields["ActivityShortDescription"] != DBNull.Value)
                {
                    AddToArr(ref LocationActivityShortDescription, ref LocationActivityShortDescriptionCounter, Fields["ActivityShortDescription"].ToString());
                }
            }
            if (Item.IncludeEmployeeLocationCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    AddToArr(ref LocationCourse, ref LocationCourseCounter, Fields["Description"].ToString());
                }
            }
            if (Item.IncludeEmployeeLocationCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    AddToArr(ref LocationCourseDescription, ref LocationCourseDescriptionCounter, Fields["DescriptionShort"].ToString());
                }
            }
            if (Item.IncludeEmployeeLocationTeacherName)
            {
                AddToArr(ref LocationTeacherName, ref LocationTeacherNameCounter, Val + " " + Val2);
            }
            if (Item.IncludeEmployeeLocationTeacherInitials)
            {
                if (Fields["Initialer"] != DBNull.Value)
                {
                    AddToArr(ref LocationTeacherInitials, ref LocationTeacherInitialsCounter, Fields["Initialer"].ToString());
                }
            }
            if (Item.IncludeEmployeeLocationRoom)
            {
                if (Fields["RoomNumber"] != DBNull.Value)
                {
                    AddToArr(ref LocationRoom, ref LocationRoomCounter, Fields["RoomNumber"].ToString());
                }
            }
            if (Item.IncludeEmployeeLocationRoomName)
            {
                if (Fields["RoomName"] != DBNull.Value)
                {
                    AddToArr(ref LocationRoomName, ref LocationRoomNameCounter, Fields["RoomName"].ToString());
                }
            }
            if (Item.IncludeEmployeeLocationComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    AddToArr(ref LocationComments, ref LocationCommentsCounter, Fields["Comments"].ToString());
                }
            }
            if (Item.IncludeEmployeeLocationHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    AddToArr(ref LocationHomework, ref LocationHomeworkCounter, Fields["Homework"].ToString());
                }
            }
            if (Item.IncludeEmployeeLocationLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    AddToArr(ref LocationLabel, ref LocationLabelCounter, Fields["Label"].ToString());
                }
            }
            if (Item.IncludeEmployeeLocationBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    AddToArr(ref LocationBlockType, ref LocationBlockTypeCounter, Fields["BlockType"].ToString());
                }
            }
            // Teacher-template fields for employees. The filled text becomes the item's Teacher
            // field.
            if (Item.IncludeEmployeeTeacherActivity)
            {
                if (Fields["ActivityDisplayName"] != DBNull.Value)
                {
                    AddToArr(ref TeacherActivity, ref TeacherActivityCounter, Fields["ActivityDisplayName"].ToString());
                }
            }
            if (Item.IncludeEmployeeTeacherActivityDescription)
            {
                if (Fields["ActivityDescription"] != DBNull.Value)
                {
                    AddToArr(ref TeacherActivityDescription, ref TeacherActivityDescriptionCounter, Fields["ActivityDescription"].ToString());
                }
            }
            if (Item.IncludeEmployeeTeacherActivityShortDescription)
            {
                if (Fields["ActivityShortDescription"] != DBNull.Value)
                {
                    AddToArr(ref TeacherActivityShortDescription, ref TeacherActivityShortDescriptionCounter, Fields["ActivityShortDescription"].ToString());
                }
            }
            if (Item.IncludeEmployeeTeacherCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    AddToArr(ref TeacherCourse, ref TeacherCourseCounter, Fields["Description"].ToString());
                }
            }
            if (Item.IncludeEmployeeTeacherCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    AddToArr(ref TeacherCourseDescription, ref TeacherCourseDescriptionCounter, Fields["DescriptionShort"].ToString());
                }
            }
            if (Item.IncludeEmployeeTeacherTeacherName)
            {
                AddToArr(ref TeacherName, ref TeacherNameCounter, Val + " " + Val2);
            }
            if (Item.IncludeEmployeeTeacherTeacherInitials)
            {
                if (Fields["Initialer"] != DBNull.Value)
                {
                    AddToArr(ref TeacherInitials, ref TeacherInitialsCounter, Fields["Initialer"].ToString());
                }
            }
            if (Item.IncludeEmployeeTeacherRoom)
            {
                if (Fields["RoomNumber"] != DBNull.Value)
                {
                    AddToArr(ref TeacherRoom, ref TeacherRoomCounter, Fields["RoomNumber"].ToString());
                }
            }
            if (Item.IncludeEmployeeTeacherRoomName)
            {
                if (Fields["RoomName"] != DBNull.Value)
                {
                    AddToArr(ref TeacherRoomName, ref TeacherRoomNameCounter, Fields["RoomName"].ToString());
                }
            }
            if (Item.IncludeEmployeeTeacherComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    AddToArr(ref TeacherComments, ref TeacherCommentsCounter, Fields["Comments"].ToString());
                }
            }
            if (Item.IncludeEmployeeTeacherHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    AddToArr(ref TeacherHomework, ref TeacherHomeworkCounter, Fields["Homework"].ToString());
                }
            }
            if (Item.IncludeEmployeeTeacherLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    AddToArr(ref TeacherLabel, ref TeacherLabelCounter, Fields["Label"].ToString());
                }
            }
            if (Item.IncludeEmployeeTeacherBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    AddToArr(ref TeacherBlockType, ref TeacherBlockTypeCounter, Fields["BlockType"].ToString());
                }
            }
        }

        /// <summary>
        /// Employee counterpart of StudentReplace. It must see the same FormatAndContent that
        /// EmployeeAdd used for the event, because the Include flags decide both which arrays were
        /// filled and which tokens are replaced.
        /// </summary>
        public void EmployeeReplace(ref string SubjectStr, ref string LocationStr, ref string TeacherStr, FormatAndContent Item)
        {
            // A token the employee subject template does not contain is skipped, and
            // SubjectStringEmpty keeps whatever value the other tokens give it.
            if (Item.IncludeEmployeeSubjectActivity)
            {
                SubjectStr = SubjectStr.Replace("<Activity>", ConcatStr(SubjectActivity, SubjectActivityCounter, StringType.Subject));
            }
            if (Item.IncludeEmployeeSubjectActivityDescription)
            {
                SubjectStr = SubjectStr.Replace("<Activity Description>", ConcatStr(SubjectActivityDescription, SubjectActivityDescriptionCounter, StringType.Subject));
            }
            if (Item.IncludeEmployeeSubjectActivityShortDescription)
            {
                SubjectStr = SubjectStr.Replace("<Activity Short Description>", ConcatStr(SubjectActivityShortDescription, SubjectActivityShortDescriptionCounter, StringType.Subject));
            }
            if (Item.IncludeEmployeeSubjectCourse)
            {
                SubjectStr = SubjectStr.Replace("<Course>", ConcatStr(SubjectCourse, SubjectCourseCounter, StringType.Subject));
            }
            if (Item.IncludeEmployeeSubjectCourseDescription)
            {
                SubjectStr = SubjectStr.Replace("<Course Description>", ConcatStr(SubjectCourseDescription, SubjectCourseDescriptionCounter, StringType.Subject));
            }
            if (Item.IncludeEmployeeSubjectTeacherName)
            {
                SubjectStr = SubjectStr.Replace("<Teacher Name>", ConcatStr(SubjectTeacherName, SubjectTeacherNameCounter, StringType.Subject));
            }
            if (Item.IncludeEmployeeSubjectTeacherInitials)
            {
                SubjectStr = SubjectStr.Replace("<Teacher Initials>", ConcatStr(SubjectTeacherInitials, SubjectTeacherInitialsCounter, StringType.Subject));
            }
            if (Item.IncludeEmployeeSubjectRoom)
            {
                SubjectStr = SubjectStr.Replace("<Room>", ConcatStr(SubjectRoom, SubjectRoomCounter, StringType.Subject));
            }
            if (Item.IncludeEmployeeSubjectRoomName)
            {
                SubjectStr = SubjectStr.Replace("<Room Name>", ConcatStr(SubjectRoomName, SubjectRoomNameCounter, StringType.Subject));
            }
            if (Item.IncludeEmployeeSubjectComments)
            {
                SubjectStr = SubjectStr.Replace("<Comments>", ConcatStr(SubjectComments, SubjectCommentsCounter, StringType.Subject));
            }
            if (Item.IncludeEmployeeSubjectHomework)
            {
                SubjectStr = SubjectStr.Replace("<Homework>", ConcatStr(SubjectHomework, SubjectHomeworkCounter, StringType.Subject));
            }
            if (Item.IncludeEmployeeSubjectLabel)
            {
                SubjectStr = SubjectStr.Replace("<Label>", ConcatStr(SubjectLabel, SubjectLabelCounter, StringType.Subject));
            }
            if (Item.IncludeEmployeeSubjectBlockType)
            {
                SubjectStr = SubjectStr.Replace("<BlockType>", ConcatStr(SubjectBlockType, SubjectBlockTypeCounter, StringType.Subject));
            }
            // Employee location placeholders, filled from the Location arrays.
            if (Item.IncludeEmployeeLocationActivity)
            {
                LocationStr = LocationStr.Replace("<Activity>", ConcatStr(LocationActivity, LocationActivityCounter, StringType.Location));
            }
            if (Item.IncludeEmployeeLocationActivityDescription)
            {
                LocationStr = LocationStr.Replace("<Activity Description>", ConcatStr(LocationActivityDescription, LocationActivityDescriptionCounter, StringType.Location));
            }
            if (Item.IncludeEmployeeLocationActivityShortDescription)
            {
                LocationStr = LocationStr.Replace("<Activity Short Description>", ConcatStr(LocationActivityShortDescription, LocationActivityShortDescriptionCounter, StringType.Location));
            }
            if (Item.IncludeEmployeeLocationCourse)
            {
                LocationStr = LocationStr.Replace("<Course>", ConcatStr(LocationCourse, LocationCourseCounter, StringType.Location));
            }
            if (Item.IncludeEmployeeLocationCourseDescription)
            {
                LocationStr = LocationStr.Replace("<Course Description>", ConcatStr(LocationCourseDescription, LocationCourseDescriptionCounter, StringType.Location));
            }
            if (Item.IncludeEmployeeLocationTeacherName)
            {
                LocationStr = LocationStr.Replace("<Teacher Name>", ConcatStr(LocationTeacherName, LocationTeacherNameCounter, StringType.Location));
            }
            if (Item.IncludeEmployeeLocationTeacherInitials)
            {
                LocationStr = LocationStr.Replace("<Teacher Initials>", ConcatStr(LocationTeacherInitials, LocationTeacherInitialsCounter, StringType.Location));
            }
            if (Item.IncludeEmployeeLocationRoom)
            {
                LocationStr = LocationStr.Replace("<Room>", ConcatStr(LocationRoom, LocationRoomCounter, StringType.Location));
            }
            if (Item.IncludeEmployeeLocationRoomName)
            {
                LocationStr = LocationStr.Replace("<Room Name>", ConcatStr(LocationRoomName, LocationRoomNameCounter, StringType.Location));
            }
            if (Item.IncludeEmployeeLocationComments)
            {
                LocationStr = LocationStr.Replace("<Comments>", ConcatStr(LocationComments, LocationCommentsCounter, StringType.Location));
            }
            if (Item.IncludeEmployeeLocationHomework)
            {
                LocationStr = LocationStr.Replace("<Homework>", ConcatStr(LocationHomework, LocationHomeworkCounter, StringType.Location));
            }
            if (Item.IncludeEmployeeLocationLabel)
            {
                LocationStr = LocationStr.Replace("<Label>", ConcatStr(LocationLabel, LocationLabelCounter, StringType.Location));
            }
            if (Item.IncludeEmployeeLocationBlockType)
            {
                LocationStr = LocationStr.Replace("<BlockType>", ConcatStr(LocationBlockType, LocationBlockTypeCounter, StringType.Location));
            }
            // Employee teacher placeholders, filled from the Teacher arrays.
            if (Item.IncludeEmployeeTeacherActivity)
            {
                TeacherStr = TeacherStr.Replace("<Activity>", ConcatStr(TeacherActivity, TeacherActivityCounter, StringType.Teacher));
            }
            if (Item.IncludeEmployeeTeacherActivityDescription)
            {
                TeacherStr = TeacherStr.Replace("<Activity Description>", ConcatStr(TeacherActivityDescription, TeacherActivityDescriptionCounter, StringType.Teacher));
            }
            if (Item.IncludeEmployeeTeacherActivityShortDescription)
            {
                TeacherStr = TeacherStr.Replace("<Activity Short Description>", ConcatStr(TeacherActivityShortDescription, TeacherActivityShortDescriptionCounter, StringType.Teacher));
            }
            if (Item.IncludeEmployeeTeacherCourse)
            {
                TeacherStr = TeacherStr.Replace("<Course>", ConcatStr(TeacherCourse, TeacherCourseCounter, StringType.Teacher));
            }
            if (Item.IncludeEmployeeTeacherCourseDescription)
            {
                TeacherStr = TeacherStr.Replace("<Course Description>", ConcatStr(TeacherCourseDescription, TeacherCourseDescriptionCounter, StringType.Teacher));
            }
            if (Item.IncludeEmployeeTeacherTeacherName)
            {
                TeacherStr = TeacherStr.Replace("<Teacher Name>", ConcatStr(TeacherName, TeacherNameCounter, StringType.Teacher));
            }
            if (Item.IncludeEmployeeTeacherTeacherInitials)
            {
                TeacherStr = TeacherStr.Replace("<Teacher Initials>", ConcatStr(TeacherInitials, TeacherInitialsCounter, StringType.Teacher));
            }
            if (Item.IncludeEmployeeTeacherRoom)
            {
                TeacherStr = TeacherStr.Replace("<Room>", ConcatStr(TeacherRoom, TeacherRoomCounter, StringType.Teacher));
            }
            if (Item.IncludeEmployeeTeacherRoomName)
            {
                TeacherStr = TeacherStr.Replace("<Room Name>", ConcatStr(TeacherRoomName, TeacherRoomNameCounter, StringType.Teacher));
            }
            if (Item.IncludeEmployeeTeacherComments)
            {
                TeacherStr = TeacherStr.Replace("<Comments>", ConcatStr(TeacherComments, TeacherCommentsCounter, StringType.Teacher));
            }
            if (Item.IncludeEmployeeTeacherHomework)
            {
                TeacherStr = TeacherStr.Replace("<Homework>", ConcatStr(TeacherHomework, TeacherHomeworkCounter, StringType.Teacher));
            }
            if (Item.IncludeEmployeeTeacherLabel)
            {
                TeacherStr = TeacherStr.Replace("<Label>", ConcatStr(TeacherLabel, TeacherLabelCounter, StringType.Teacher));
            }
            if (Item.IncludeEmployeeTeacherBlockType)
            {
                TeacherStr = TeacherStr.Replace("<BlockType>", ConcatStr(TeacherBlockType, TeacherBlockTypeCounter, StringType.Teacher));
            }
        }

        /// <summary>
        /// Room-request counterpart of StudentAdd, steered by the IncludeRoom flags from the three
        /// room templates. It writes to the same shared arrays, so TimeTable calls it only when
        /// Options.ObjectType is Room.
        /// </summary>
        public void RoomAdd(DataRow Fields, FormatAndContent Item)
        {
            string Val = "";
            if (Fields["Fornavne"] != DBNull.Value)
            {
                Val = Fields["Fornavne"].ToString();
            }
            string Val2 = "";
            if (Fields["Efternavn"] != DBNull.Value)
            {
                Val2 = Fields["Efternavn"].ToString();
            }

            // Room subject fields. Each value is stored at most once per event.
            if (Item.IncludeRoomSubjectActivity)
            {
                if (Fields["ActivityDisplayName"] != DBNull.Value)
                {
                    AddToArr(ref SubjectActivity, ref SubjectActivityCounter, Fields["ActivityDisplayName"].ToString());
                }
            }
            if (Item.IncludeRoomSubjectActivityDescription)
            {
                if (Fields["ActivityDescription"] != DBNull.Value)
                {
                    AddToArr(ref SubjectActivityDescription, ref SubjectActivityDescriptionCounter, Fields["ActivityDescription"].ToString());
                }
            }
            if (Item.IncludeRoomSubjectActivityShortDescription)
            {
                if (Fields["ActivityShortDescription"] != DBNull.Value)
                {
                    AddToArr(ref SubjectActivityShortDescription, ref SubjectActivityShortDescriptionCounter, Fields["ActivityShortDescription"].ToString());
                }
            }
            if (Item.IncludeRoomSubjectCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    AddToArr(ref SubjectCourse, ref SubjectCourseCounter, Fields["Description"].ToString());
                }
            }
            if (Item.IncludeRoomSubjectCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    AddToArr(ref SubjectCourseDescription, ref SubjectCourseDescriptionCounter, Fields["DescriptionShort"].ToString());
                }
            }
            // The teacher name is built from the name parts read above, so it can be a single
            // space when neither part is present.
            if (Item.IncludeRoomSubjectTeacherName)
            {
                AddToArr(ref SubjectTeacherName, ref SubjectTeacherNameCounter, Val + " " + Val2);
            }
            if (Item.IncludeRoomSubjectTeacherInitials)
            {
                if (Fields["Initialer"] != DBNull.Value)
                {
                    AddToArr(ref SubjectTeacherInitials, ref SubjectTeacherInitialsCounter, Fields["Initialer"].ToString());
                }
            }
            // Room number and name are collected only when a room template names <Room> or <Room
            // Name>, even though the request is for a room.
            if (Item.IncludeRoomSubjectRoom)
            {
                if (Fields["RoomNumber"] != DBNull.Value)
                {
                    AddToArr(ref SubjectRoom, ref SubjectRoomCounter, Fields["RoomNumber"].ToString());
                }
            }
            if (Item.IncludeRoomSubjectRoomName)
            {
                if (Fields["RoomName"] != DBNull.Value)
                {
                    AddToArr(ref SubjectRoomName, ref SubjectRoomNameCounter, Fields["RoomName"].ToString());
                }
            }
            if (Item.IncludeRoomSubjectComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    AddToArr(ref SubjectComments, ref SubjectCommentsCounter, Fields["Comments"].ToString());
                }
            }
            if (Item.IncludeRoomSubjectHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    AddToArr(ref SubjectHomework, ref SubjectHomeworkCounter, Fields["Homework"].ToString());
                }
            }
            if (Item.IncludeRoomSubjectLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    AddToArr(ref SubjectLabel, ref SubjectLabelCounter, Fields["Label"].ToString());
                }
            }
            if (Item.IncludeRoomSubjectBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    AddToArr(ref SubjectBlockType, ref SubjectBlockTypeCounter, Fields["BlockType"].ToString());
                }
            }
            // Room location fields, stored in the Location arrays.
            if (Item.IncludeRoomLocationActivity)
            {
                if (Fields["ActivityDisplayName"] != DBNull.Value)
                {
                    AddToArr(ref LocationActivity, ref LocationActivityCounter, Fields["ActivityDisplayName"].ToString());
                }
            }
            if (Item.IncludeRoomLocationActivityDescription)
            {
                if (Fields["ActivityDescription"] != DBNull.Value)
                {
                    AddToArr(ref LocationActivityDescription, ref LocationActivityDescriptionCounter, Fields["ActivityDescription"].ToString());
                }
            }
            if (Item.IncludeRoomLocationActivityShortDescription)
            {
                if (Fields["ActivityShortDescription"] != DBNull.Value)
                {
                    AddToArr(ref LocationActivityShortDescription, ref LocationActivityShortDescriptionCounter, Fields["ActivityShortDescription"].ToString());
                }
            }
            if (Item.IncludeRoomLocationCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    AddToArr(ref LocationCourse, ref LocationCourseCounter, Fields["Description"].ToString());
                }
            }
            if (Item.IncludeRoomLocationCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    AddToArr(ref LocationCourseDescription, ref LocationCourseDescriptionCounter, Fields["DescriptionShort"].ToString());
                }
            }
            if (Item.IncludeRoomLocationTeacherName)
            {
                AddToArr(ref LocationTeacherName, ref LocationTeacherNameCounter, Val + " " + Val2);
            }
            if (Item.IncludeRoomLocationTeacherInitials)
            {
                if (Fields["Initialer"] != DBNull.Value)
                {
                    AddToArr(ref LocationTeacherInitials, ref LocationTeacherInitialsCounter, Fields["Initialer"].ToString());
                }
            }
            if (Item.IncludeRoomLocationRoom)
            {
                if (Fields["RoomNumber"] != DBNull.Value)
                {
                    AddToArr(ref LocationRoom, ref LocationRoomCounter, Fields["RoomNumber"].ToString());
                }
            }
            if (Item.IncludeRoomLocationRoomName)
            {
                if (Fields["RoomName"] != DBNull.Value)
                {
                    AddToArr(ref LocationRoomName, ref LocationRoomNameCounter, Fields["RoomName"].ToString());
                }
            }
            if (Item.IncludeRoomLocationComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    AddToArr(ref LocationComments, ref LocationCommentsCounter, Fields["Comments"].ToString());
                }
            }
            if (Item.IncludeRoomLocationHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    AddToArr(ref LocationHomework, ref LocationHomeworkCounter, Fields["Homework"].ToString());
                }
            }
            if (Item.IncludeRoomLocationLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    AddToArr(ref LocationLabel, ref LocationLabelCounter, Fields["Label"].ToString());
                }
            }
            if (Item.IncludeRoomLocationBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    AddToArr(ref LocationBlockType, ref LocationBlockTypeCounter, Fields["BlockType"].ToString());
                }
            }
            // Room teacher fields, stored in the Teacher arrays.
            if (Item.IncludeRoomTeacherActivity)
            {
                if (Fields["ActivityDisplayName"] != DBNull.Value)
                {
                    AddToArr(ref TeacherActivity, ref TeacherActivityCounter, Fields["ActivityDisplayName"].ToString());
                }
            }
            if (Item.IncludeRoomTeacherActivityDescription)
            {
                if (Fields["ActivityDescription"] != DBNull.Value)
                {
                    AddToArr(ref TeacherActivityDescription, ref TeacherActivityDescriptionCounter, Fields["ActivityDescription"].ToString());
                }
            }
            if (Item.IncludeRoomTeacherActivityShortDescription)
            {
                if (Fields["ActivityShortDescription"] != DBNull.Value)
                {
                    AddToArr(ref TeacherActivityShortDescription, ref TeacherActivityShortDescriptionCounter, Fields["ActivityShortDescription"].ToString());
                }
            }
            if (Item.IncludeRoomTeacherCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    AddToArr(ref TeacherCourse, ref TeacherCourseCounter, Fields["Description"].ToString());
                }
            }
            if (Item.IncludeRoomTeacherCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    AddToArr(ref TeacherCourseDescription, ref TeacherCourseDescriptionCounter, Fields["DescriptionShort"].ToString());
                }
            }
            if (Item.IncludeRoomTeacherTeacherName)
            {
                AddToArr(ref TeacherName, ref TeacherNameCounter, Val + " " + Val2);
            }
            if (Item.IncludeRoomTeacherTeacherInitials)
            {
                if (Fields["Initialer"] != DBNull.Value)
                {
                    AddToArr(ref TeacherInitials, ref TeacherInitialsCounter, Fields["Initialer"].ToString());
                }
            }
            if (Item.IncludeRoomTeacherRoom)
            {
                if (Fields["RoomNumber"] != DBNull.Value)
                {
                    AddToArr(ref TeacherRoom, ref TeacherRoomCounter, Fields["RoomNumber"].ToString());
                }
            }
            if (Item.IncludeRoomTeacherRoomName)
            {
                if (Fields["RoomName"] != DBNull.Value)
                {
                    AddToArr(ref TeacherRoomName, ref TeacherRoomNameCounter, Fields["RoomName"].ToString());
                }
            }
            if (Item.IncludeRoomTeacherComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    AddToArr(ref TeacherComments, ref TeacherCommentsCounter, Fields["Comments"].ToString());
                }
            }
            if (Item.IncludeRoomTeacherHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    AddToArr(ref TeacherHomework, ref TeacherHomeworkCounter, Fields["Homework"].ToString());
                }
            }
            if (Item.IncludeRoomTeacherLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    AddToArr(ref TeacherLabel, ref TeacherLabelCounter, Fields["Label"].ToString());
                }
            }
            if (Item.IncludeRoomTeacherBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    AddToArr(ref TeacherBlockType, ref TeacherBlockTypeCounter, Fields["BlockType"].ToString());
                }
            }
        }

        /// <summary>
        /// Room-request counterpart of StudentReplace. It reads the arrays that RoomAdd filled for
        /// the event, under the same IncludeRoom flags.
        /// </summary>
        public void RoomReplace(ref string SubjectStr, ref string LocationStr, ref string TeacherStr, FormatAndContent Item)
        {
            // Only tokens that the room subject template contains are replaced.
            if (Item.IncludeRoomSubjectActivity)
            {
                SubjectStr = SubjectStr.Replace("<Activity>", ConcatStr(SubjectActivity, SubjectActivityCounter, StringType.Subject));
            }
            if (Item.IncludeRoomSubjectActivityDescription)
            {
                SubjectStr = SubjectStr.Replace("<Activity Description>", ConcatStr(SubjectActivityDescription, SubjectActivityDescriptionCounter, StringType.Subject));
            }
            if (Item.IncludeRoomSubjectActivityShortDescription)
            {
                SubjectStr = SubjectStr.Replace("<Activity Short Description>", ConcatStr(SubjectActivityShortDescription, SubjectActivityShortDescriptionCounter, StringType.Subject));
            }
            if (Item.IncludeRoomSubjectCourse)
            {
                SubjectStr = SubjectStr.Replace("<Course>", ConcatStr(SubjectCourse, SubjectCourseCounter, StringType.Subject));
            }
            if (Item.IncludeRoomSubjectCourseDescription)
            {
                SubjectStr = SubjectStr.Replace("<Course Description>", ConcatStr(SubjectCourseDescription, SubjectCourseDescriptionCounter, StringType.Subject));
            }
            if (Item.IncludeRoomSubjectTeacherName)
            {
                SubjectStr = SubjectStr.Replace("<Teacher Name>", ConcatStr(SubjectTeacherName, SubjectTeacherNameCounter, StringType.Subject));
            }
            if (Item.IncludeRoomSubjectTeacherInitials)
            {
                SubjectStr = SubjectStr.Replace("<Teacher Initials>", ConcatStr(SubjectTeacherInitials, SubjectTeacherInitialsCounter, StringType.Subject));
            }
            if (Item.IncludeRoomSubjectRoom)
            {
                SubjectStr = SubjectStr.Replace("<Room>", ConcatStr(SubjectRoom, SubjectRoomCounter, StringType.Subject));
            }
            if (Item.IncludeRoomSubjectRoomName)
            {
                SubjectStr = SubjectStr.Replace("<Room Name>", ConcatStr(SubjectRoomName, SubjectRoomNameCounter, StringType.Subject));
            }
            if (Item.IncludeRoomSubjectComments)
            {
                SubjectStr = SubjectStr.Replace("<Comments>", ConcatStr(SubjectComments, SubjectCommentsCounter, StringType.Subject));
            }
            if (Item.IncludeRoomSubjectHomework)
            {
                SubjectStr = SubjectStr.Replace("<Homework>", ConcatStr(SubjectHomework, SubjectHomeworkCounter, StringType.Subject));
            }
            if (Item.IncludeRoomSubjectLabel)
            {
                SubjectStr = SubjectStr.Replace("<Label>", ConcatStr(SubjectLabel, SubjectLabelCounter, StringType.Subject));
            }
            if (Item.IncludeRoomSubjectBlockType)
            {
                SubjectStr = SubjectStr.Replace("<BlockType>", ConcatStr(SubjectBlockType, SubjectBlockTypeCounter, StringType.Subject));
            }
            // Room location placeholders. When values exist they clear LocationStringEmpty.
            if (Item.IncludeRoomLocationActivity)
            {
                LocationStr = LocationStr.Replace("<Activity>", ConcatStr(LocationActivity, LocationActivityCounter, StringType.Location));
            }
            if (Item.IncludeRoomLocationActivityDescription)
            {
                LocationStr = LocationStr.Replace("<Activity Description>", ConcatStr(LocationActivityDescription, LocationActivityDescriptionCounter, StringType.Location));
            }
            if (Item.IncludeRoomLocationActivityShortDescription)
            {
                LocationStr = LocationStr.Replace("<Activity Short Description>", ConcatStr(LocationActivityShortDescription, LocationActivityShortDescriptionCounter, StringType.Location));
            }
            if (Item.IncludeRoomLocationCourse)
            {
                LocationStr = LocationStr.Replace("<Course>", ConcatStr(LocationCourse, LocationCourseCounter, StringType.Location));
            }
            if (Item.IncludeRoomLocationCourseDescription)
            {
                LocationStr = LocationStr.Replace("<Course Description>", ConcatStr(LocationCourseDescription, LocationCourseDescriptionCounter, StringType.Location));
            }
            if (Item.IncludeRoomLocationTeacherName)
            {
                LocationStr = LocationStr.Replace("<Teacher Name>", ConcatStr(LocationTeacherName, LocationTeacherNameCounter, StringType.Location));
            }
            if (Item.IncludeRoomLocationTeacherInitials)
            {
                LocationStr = LocationStr.Replace("<Teacher Initials>", ConcatStr(LocationTeacherInitials, LocationTeacherInitialsCounter, StringType.Location));
            }
            if (Item.IncludeRoomLocationRoom)
            {
                LocationStr = LocationStr.Replace("<Room>", ConcatStr(LocationRoom, LocationRoomCounter, StringType.Location));
            }
            if (Item.IncludeRoomLocationRoomName)
            {
                LocationStr = LocationStr.Replace("<Room Name>", ConcatStr(LocationRoomName, LocationRoomNameCounter, StringType.Location));
            }
            if (Item.IncludeRoomLocationComments)
            {
                LocationStr = LocationStr.Replace("<Comments>", ConcatStr(LocationComments, LocationCommentsCounter, StringType.Location));
            }
            if (Item.IncludeRoomLocationHomework)
            {
                LocationStr = LocationStr.Replace("<Homework>", ConcatStr(LocationHomework, LocationHomeworkCounter, StringType.Location));
            }
            if (Item.IncludeRoomLocationLabel)
            {
                LocationStr = LocationStr.Replace("<Label>", ConcatStr(LocationLabel, LocationLabelCounter, StringType.Location));
            }
            if (Item.IncludeRoomLocationBlockType)
            {
                LocationStr = LocationStr.Replace("<BlockType>", ConcatStr(LocationBlockType, LocationBlockTypeCounter, StringType.Location));
            }
            // Room teacher placeholders.
            if (Item.IncludeRoomTeacherActivity)
            {
                TeacherStr = TeacherStr.Replace("<Activity>", ConcatStr(TeacherActivity, TeacherActivityCounter, StringType.Teacher));
            }
            if (Item.IncludeRoomTeacherActivityDescription)
            {
                TeacherStr = TeacherStr.Replace("<Activity Description>", ConcatStr(TeacherActivityDescription, TeacherActivityDescriptionCounter, StringType.Teacher));
            }
            if (Item.IncludeRoomTeacherActivityShortDescription)
            {
                TeacherStr = TeacherStr.Replace("<Activity Short Description>", ConcatStr(TeacherActivityShortDescription, TeacherActivityShortDescriptionCounter, StringType.Teacher));
            }
            if (Item.IncludeRoomTeacherCourse)
            {
                TeacherStr = TeacherStr.Replace("<Course>", ConcatStr(TeacherCourse, TeacherCourseCounter, StringType.Teacher));
            }
            if (Item.IncludeRoomTeacherCourseDescription)
            {
                TeacherStr = TeacherStr.Replace("<Course Description>", ConcatStr(TeacherCourseDescription, TeacherCourseDescriptionCounter, StringType.Teacher));
            }
            if (Item.IncludeRoomTeacherTeacherName)
            {
                TeacherStr = TeacherStr.Replace("<Teacher Name>", ConcatStr(TeacherName, TeacherNameCounter, StringType.Teacher));
            }
            if (Item.IncludeRoomTeacherTeacherInitials)
            {
                TeacherStr = TeacherStr.Replace("<Teacher Initials>", ConcatStr(TeacherInitials, TeacherInitialsCounter, StringType.Teacher));
            }
            if (Item.IncludeRoomTeacherRoom)
            {
                TeacherStr = TeacherStr.Replace("<Room>", ConcatStr(TeacherRoom, TeacherRoomCounter, StringType.Teacher));
            }
            if (Item.IncludeRoomTeacherRoomName)
            {
                TeacherStr = TeacherStr.Replace("<Room Name>", ConcatStr(TeacherRoomName, TeacherRoomNameCounter, StringType.Teacher));
            }
            if (Item.IncludeRoomTeacherComments)
            {
                TeacherStr = TeacherStr.Replace("<Comments>", ConcatStr(TeacherComments, TeacherCommentsCounter, StringType.Teacher));
            }
            if (Item.IncludeRoomTeacherHomework)
            {
                TeacherStr = TeacherStr.Replace("<Homework>", ConcatStr(TeacherHomework, TeacherHomeworkCounter, StringType.Teacher));
            }
            if (Item.IncludeRoomTeacherLabel)
            {
                TeacherStr = TeacherStr.Replace("<Label>", ConcatStr(TeacherLabel, TeacherLabelCounter, StringType.Teacher));
            }
            if (Item.IncludeRoomTeacherBlockType)
            {
                TeacherStr = TeacherStr.Replace("<BlockType>", ConcatStr(TeacherBlockType, TeacherBlockTypeCounter, StringType.Teacher));
            }
        }

        /// <summary>
        /// Collects row values for Activity and Subject requests, which share this method and the
        /// IncludeActivity flags. It writes to the same Subject, Location and Teacher arrays as the
        /// other Add methods.
        /// </summary>
        public void ActivityAdd(DataRow Fields, FormatAndContent Item)
        {
            string Val = "";
            if (Fields["Fornavne"] != DBNull.Value)
            {
                Val = Fields["Fornavne"].ToString();
            }
            string Val2 = "";
            if (Fields["Efternavn"] != DBNull.Value)
            {
                Val2 = Fields["Efternavn"].ToString();
            }

            // Activity subject fields. The activity display name is stored once per event, however
            // many rows repeat it.
            if (Item.IncludeActivitySubjectActivity)
            {
                if (Fields["ActivityDisplayName"] != DBNull.Value)
                {
                    AddToArr(ref SubjectActivity, ref SubjectActivityCounter, Fields["ActivityDisplayName"].ToString());
                }
            }
            if (Item.IncludeActivitySubjectActivityDescription)
            {
                if (Fields["ActivityDescription"] != DBNull.Value)
                {
                    AddToArr(ref SubjectActivityDescription, ref SubjectActivityDescriptionCounter, Fields["ActivityDescription"].ToString());
                }
            }
            if (Item.IncludeActivitySubjectActivityShortDescription)
            {
                if (Fields["ActivityShortDescription"] != DBNull.Value)
                {
                    AddToArr(ref SubjectActivityShortDescription, ref SubjectActivityShortDescriptionCounter, Fields["ActivityShortDescription"].ToString());
                }
            }
            // The course comes from the Description column, as for the other object types.
            if (Item.IncludeActivitySubjectCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    AddToArr(ref SubjectCourse, ref SubjectCourseCounter, Fields["Description"].ToString());
                }
            }
            if (Item.IncludeActivitySubjectCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    AddToArr(ref SubjectCourseDescription, ref SubjectCourseDescriptionCounter, Fields["DescriptionShort"].ToString());
                }
            }
            // The teacher name comes from the Fornavne and Efternavn parts read above.
            if (Item.IncludeActivitySubjectTeacherName)
            {
                AddToArr(ref SubjectTeacherName, ref SubjectTeacherNameCounter, Val + " " + Val2);
            }
            if (Item.IncludeActivitySubjectTeacherInitials)
            {
                if (Fields["Initialer"] != DBNull.Value)
                {
                    AddToArr(ref SubjectTeacherInitials, ref SubjectTeacherInitialsCounter, Fields["Initialer"].ToString());
                }
            }
            if (Item.IncludeActivitySubjectRoom)
            {
                if (Fields["RoomNumber"] != DBNull.Value)
                {
                    AddToArr(ref SubjectRoom, ref SubjectRoomCounter, Fields["RoomNumber"].ToString());
                }
            }
            if (Item.IncludeActivitySubjectRoomName)
            {
                if (Fields["RoomName"] != DBNull.Value)
                {
                    AddToArr(ref SubjectRoomName, ref SubjectRoomNameCounter, Fields["RoomName"].ToString());
                }
            }
            if (Item.IncludeActivitySubjectComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    AddToArr(ref SubjectComments, ref SubjectCommentsCounter, Fields["Comments"].ToString());
                }
            }
            if (Item.IncludeActivitySubjectHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    AddToArr(ref SubjectHomework, ref SubjectHomeworkCounter, Fields["Homework"].ToString());
                }
            }
            if (Item.IncludeActivitySubjectLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    AddToArr(ref SubjectLabel, ref SubjectLabelCounter, Fields["Label"].ToString());
                }
            }
            if (Item.IncludeActivitySubjectBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    AddToArr(ref SubjectBlockType, ref SubjectBlockTypeCounter, Fields["BlockType"].ToString());
                }
            }
            // Activity location fields, stored in the Location arrays.
            if (Item.IncludeActivityLocationActivity)
            {
                if (Fields["ActivityDisplayName"] != DBNull.Value)
                {
                    AddToArr(ref LocationActivity, ref LocationActivityCounter, Fields["ActivityDisplayName"].ToString());
                }
            }
            if (Item.IncludeActivityLocationActivityDescription)
            {
                if (Fields["ActivityDescription"] != DBNull.Value)
                {
                    AddToArr(ref LocationActivityDescription, ref LocationActivityDescriptionCounter, Fields["ActivityDescription"].ToString());
                }
            }
            if (Item.IncludeActivityLocationActivityShortDescription)
            {
                if (Fields["ActivityShortDescription"] != DBNull.Value)
                {
                    AddToArr(ref LocationActivityShortDescription, ref LocationActivityShortDescriptionCounter, Fields["ActivityShortDescription"].ToString());
                }
            }
            if (Item.IncludeActivityLocationCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    AddToArr(ref LocationCourse, ref LocationCourseCounter, Fields["Description"].ToString());
                }
            }
            if (Item.IncludeActivityLocationCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    AddToArr(ref LocationCourseDescription, ref LocationCourseDescriptionCounter, Fields["DescriptionShort"].ToString());
                }
            }
            if (Item.IncludeActivityLocationTeacherName)
            {
                AddToArr(ref LocationTeacherName, ref LocationTeacherNameCounter, Val + " " + Val2);
            }
            if (Item.IncludeActivityLocationTeacherInitials)
            {
                if (Fields["Initialer"] != DBNull.Value)
                {
                    AddToArr(ref LocationTeacherInitials, ref LocationTeacherInitialsCounter, Fields["Initialer"].ToString());
                }
            }
            if (Item.IncludeActivityLocationRoom)
            {
                if (Fields["RoomNumber"] != DBNull.Value)
                {
                    AddToArr(ref LocationRoom, ref LocationRoomCounter, Fields["RoomNumber"].ToString());
                }
            }
            if (Item.IncludeActivityLocationRoomName)
            {
                if (Fields["RoomName"] != DBNull.Value)
                {
                    AddToArr(ref LocationRoomName, ref LocationRoomNameCounter, Fields["RoomName"].ToString());
                }
            }
            if (Item.IncludeActivityLocationComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    AddToArr(ref LocationComments, ref LocationCommentsCounter, Fields["Comments"].ToString());
                }
            }
            if (Item.IncludeActivityLocationHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    AddToArr(ref LocationHomework, ref LocationHomeworkCounter, Fields["Homework"].ToString());
                }
            }
            if (Item.IncludeActivityLocationLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    AddToArr(ref LocationLabel, ref LocationLabelCounter, Fields["Label"].ToString());
                }
            }
            if (Item.IncludeActivityLocationBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    AddToArr(ref LocationBlockType, ref LocationBlockTypeCounter, Fields["BlockType"].ToString());
                }
            }
            // Activity teacher fields, stored in the Teacher arrays.
            if (Item.IncludeActivityTeacherActivity)
            {
                if (Fields["ActivityDisplayName"] != DBNull.Value)
                {
                    AddToArr(ref TeacherActivity, ref TeacherActivityCounter, Fields["ActivityDisplayName"].ToString());
                }
            }
            if (Item.IncludeActivityTeacherActivityDescription)
            {
                if (Fields["ActivityDescription"] != DBNull.Value)
                {
                    AddToArr(ref TeacherActivityDescription, ref TeacherActivityDescriptionCounter, Fields["ActivityDescription"].ToString());
                }
            }
            if (Item.IncludeActivityTeacherActivityShortDescription)
            {
                if (Fields["ActivityShortDescription"] != DBNull.Value)
                {
                    AddToArr(ref TeacherActivityShortDescription, ref TeacherActivityShortDescriptionCounter, Fields["ActivityShortDescription"].ToString());
                }
            }
            if (Item.IncludeActivityTeacherCourse)
            {
                if (Fields["Description"] != DBNull.Value)
                {
                    AddToArr(ref TeacherCourse, ref TeacherCourseCounter, Fields["Description"].ToString());
                }
            }
            if (Item.IncludeActivityTeacherCourseDescription)
            {
                if (Fields["DescriptionShort"] != DBNull.Value)
                {
                    AddToArr(ref TeacherCourseDescription, ref TeacherCourseDescriptionCounter, Fields["DescriptionShort"].ToString());
                }
            }
            if (Item.IncludeActivityTeacherTeacherName)
            {
                AddToArr(ref TeacherName, ref TeacherNameCounter, Val + " " + Val2);
            }
            if (Item.IncludeActivityTeacherTeacherInitials)
            {
                if (Fields["Initialer"] != DBNull.Value)
                {
                    AddToArr(ref TeacherInitials, ref TeacherInitialsCounter, Fields["Initialer"].ToString());
                }
            }
            if (Item.IncludeActivityTeacherRoom)
            {
                if (Fields["RoomNumber"] != DBNull.Value)
                {
                    AddToArr(ref TeacherRoom, ref TeacherRoomCounter, Fields["RoomNumber"].ToString());
                }
            }
            if (Item.IncludeActivityTeacherRoomName)
            {
                if (Fields["RoomName"] != DBNull.Value)
                {
                    AddToArr(ref TeacherRoomName, ref TeacherRoomNameCounter, Fields["RoomName"].ToString());
                }
            }
            if (Item.IncludeActivityTeacherComments)
            {
                if (Fields["Comments"] != DBNull.Value)
                {
                    AddToArr(ref TeacherComments, ref TeacherCommentsCounter, Fields["Comments"].ToString());
                }
            }
            if (Item.IncludeActivityTeacherHomework)
            {
                if (Fields["Homework"] != DBNull.Value)
                {
                    AddToArr(ref TeacherHomework, ref TeacherHomeworkCounter, Fields["Homework"].ToString());
                }
            }
            if (Item.IncludeActivityTeacherLabel)
            {
                if (Fields["Label"] != DBNull.Value)
                {
                    AddToArr(ref TeacherLabel, ref TeacherLabelCounter, Fields["Label"].ToString());
                }
            }
            if (Item.IncludeActivityTeacherBlockType)
            {
                if (Fields["BlockType"] != DBNull.Value)
                {
                    AddToArr(ref TeacherBlockType, ref TeacherBlockTypeCounter, Fields["BlockType"].ToString());
                }
            }
        }

        /// <summary>
        /// Activity and Subject counterpart of StudentReplace, reading the arrays that ActivityAdd
        /// filled under the IncludeActivity flags.
        /// </summary>
        public void ActivityReplace(ref string SubjectStr, ref string LocationStr, ref string TeacherStr, FormatAndContent Item)
        {
            // Only tokens present in the activity subject template are replaced. Absent tokens
            // leave the flags and the text unchanged.
            if (Item.IncludeActivitySubjectActivity)
            {
                SubjectStr = SubjectStr.Replace("<Activity>", ConcatStr(SubjectActivity, SubjectActivityCounter, StringType.Subject));
            }
            if (Item.IncludeActivitySubjectActivityDescription)
            {
                SubjectStr = SubjectStr.Replace("<Activity Description>", ConcatStr(SubjectActivityDescription, SubjectActivityDescriptionCounter, StringType.Subject));
            }
            if (Item.IncludeActivitySubjectActivityShortDescription)
            {
                SubjectStr = SubjectStr.Replace("<Activity Short Description>", ConcatStr(SubjectActivityShortDescription, SubjectActivityShortDescriptionCounter, StringType.Subject));
            }
            if (Item.IncludeActivitySubjectCourse)
            {
                SubjectStr = SubjectStr.Replace("<Course>", ConcatStr(SubjectCourse, SubjectCourseCounter, StringType.Subject));
            }
            if (Item.IncludeActivitySubjectCourseDescription)
            {
                SubjectStr = SubjectStr.Replace("<Course Description>", ConcatStr(SubjectCourseDescription, SubjectCourseDescriptionCounter, StringType.Subject));
            }
            if (Item.IncludeActivitySubjectTeacherName)
            {
                SubjectStr = SubjectStr.Replace("<Teacher Name>", ConcatStr(SubjectTeacherName, SubjectTeacherNameCounter, StringType.Subject));
            }
            if (Item.IncludeActivitySubjectTeacherInitials)
            {
                SubjectStr = SubjectStr.Replace("<Teacher Initials>", ConcatStr(SubjectTeacherInitials, SubjectTeacherInitialsCounter, StringType.Subject));
            }
            if (Item.IncludeActivitySubjectRoom)
            {
                SubjectStr = SubjectStr.Replace("<Room>", ConcatStr(SubjectRoom, SubjectRoomCounter, StringType.Subject));
            }
            if (Item.IncludeActivitySubjectRoomName)
            {
                SubjectStr = SubjectStr.Replace("<Room Name>", ConcatStr(SubjectRoomName, SubjectRoomNameCounter, StringType.Subject));
            }
            if (Item.IncludeActivitySubjectComments)
            {
                SubjectStr = SubjectStr.Replace("<Comments>", ConcatStr(SubjectComments, SubjectCommentsCounter, StringType.Subject));
            }
            if (Item.IncludeActivitySubjectHomework)
            {
                SubjectStr = SubjectStr.Replace("<Homework>", ConcatStr(SubjectHomework, SubjectHomeworkCounter, StringType.Subject));
            }
            if (Item.IncludeActivitySubjectLabel)
            {
                SubjectStr = SubjectStr.Replace("<Label>", ConcatStr(SubjectLabel, SubjectLabelCounter, StringType.Subject));
            }
            if (Item.IncludeActivitySubjectBlockType)
            {
                SubjectStr = SubjectStr.Replace("<BlockType>", ConcatStr(SubjectBlockType, SubjectBlockTypeCounter, StringType.Subject));
            }
            // Activity location placeholders.
            if (Item.IncludeActivityLocationActivity)
            {
                LocationStr = LocationStr.Replace("<Activity>", ConcatStr(LocationActivity, LocationActivityCounter, StringType.Location));
            }
            if (Item.IncludeActivityLocationActivityDescription)
            {
                LocationStr = LocationStr.Replace("<Activity Description>", ConcatStr(LocationActivityDescription, LocationActivityDescriptionCounter, StringType.Location));
            }
            if (Item.IncludeActivityLocationActivityShortDescription)
            {
                LocationStr = LocationStr.Replace("<Activity Short Description>", ConcatStr(LocationActivityShortDescription, LocationActivityShortDescriptionCounter, StringType.Location));
            }
            if (Item.IncludeActivityLocationCourse)
            {
                LocationStr = LocationStr.Replace("<Course>", ConcatStr(LocationCourse, LocationCourseCounter, StringType.Location));
            }
            if (Item.IncludeActivityLocationCourseDescription)
            {
                LocationStr = LocationStr.Replace("<Course Description>", ConcatStr(LocationCourseDescription, LocationCourseDescriptionCounter, StringType.Location));
            }
            if (Item.IncludeActivityLocationTeacherName)
            {
                LocationStr = LocationStr.Replace("<Teacher Name>", ConcatStr(LocationTeacherName, LocationTeacherNameCounter, StringType.Location));
            }
            if (Item.IncludeActivityLocationTeacherInitials)
            {
                LocationStr = LocationStr.Replace("<Teacher Initials>", ConcatStr(LocationTeacherInitials, LocationTeacherInitialsCounter, StringType.Location));
            }
            if (Item.IncludeActivityLocationRoom)
            {
                LocationStr = LocationStr.Replace("<Room>", ConcatStr(LocationRoom, LocationRoomCounter, StringType.Location));
            }
            if (Item.IncludeActivityLocationRoomName)
            {
                LocationStr = LocationStr.Replace("<Room Name>", ConcatStr(LocationRoomName, LocationRoomNameCounter, StringType.Location));
            }
            if (Item.IncludeActivityLocationComments)
            {
                LocationStr = LocationStr.Replace("<Comments>", ConcatStr(LocationComments, LocationCommentsCounter, StringType.Location));
            }
            if (Item.IncludeActivityLocationHomework)
            {
                LocationStr = LocationStr.Replace("<Homework>", ConcatStr(LocationHomework, LocationHomeworkCounter, StringType.Location));
            }
            if (Item.IncludeActivityLocationLabel)
            {
                LocationStr = LocationStr.Replace("<Label>", ConcatStr(LocationLabel, LocationLabelCounter, StringType.Location));
            }
            if (Item.IncludeActivityLocationBlockType)
            {
                LocationStr = LocationStr.Replace("<BlockType>", ConcatStr(LocationBlockType, LocationBlockTypeCounter, StringType.Location));
            }
            // Activity teacher placeholders.
            if (Item.IncludeActivityTeacherActivity)
            {
                TeacherStr = TeacherStr.Replace("<Activity>", ConcatStr(TeacherActivity, TeacherActivityCounter, StringType.Teacher));
            }
            if (Item.IncludeActivityTeacherActivityDescription)
            {
                TeacherStr = TeacherStr.Replace("<Activity Description>", ConcatStr(TeacherActivityDescription, TeacherActivityDescriptionCounter, StringType.Teacher));
            }
            if (Item.IncludeActivityTeacherActivityShortDescription)
            {
                TeacherStr = TeacherStr.Replace("<Activity Short Description>", ConcatStr(TeacherActivityShortDescription, TeacherActivityShortDescriptionCounter, StringType.Teacher));
            }
            if (Item.IncludeActivityTeacherCourse)
            {
                TeacherStr = TeacherStr.Replace("<Course>", ConcatStr(TeacherCourse, TeacherCourseCounter, StringType.Teacher));
            }
            if (Item.IncludeActivityTeacherCourseDescription)
            {
                TeacherStr = TeacherStr.Replace("<Course Description>", ConcatStr(TeacherCourseDescription, TeacherCourseDescriptionCounter, StringType.Teacher));
            }
            if (Item.IncludeActivityTeacherTeacherName)
            {
                TeacherStr = TeacherStr.Replace("<Teacher Name>", ConcatStr(TeacherName, TeacherNameCounter, StringType.Teacher));
            }
            if (Item.IncludeActivityTeacherTeacherInitials)
            {
                TeacherStr = TeacherStr.Replace("<Teacher Initials>", ConcatStr(TeacherInitials, TeacherInitialsCounter, StringType.Teacher));
            }
            if (Item.IncludeActivityTeacherRoom)
            {
                TeacherStr = TeacherStr.Replace("<Room>", ConcatStr(TeacherRoom, TeacherRoomCounter, StringType.Teacher));
            }
            if (Item.IncludeActivityTeacherRoomName)
            {
                TeacherStr = TeacherStr.Replace("<Room Name>", ConcatStr(TeacherRoomName, TeacherRoomNameCounter, StringType.Teacher));
            }
            if (Item.IncludeActivityTeacherComments)
            {
                TeacherStr = TeacherStr.Replace("<Comments>", ConcatStr(TeacherComments, TeacherCommentsCounter, StringType.Teacher));
            }
            if (Item.IncludeActivityTeacherHomework)
            {
                TeacherStr = TeacherStr.Replace("<Homework>", ConcatStr(TeacherHomework, TeacherHomeworkCounter, StringType.Teacher));
            }
            if (Item.IncludeActivityTeacherLabel)
            {
                TeacherStr = TeacherStr.Replace("<Label>", ConcatStr(TeacherLabel, TeacherLabelCounter, StringType.Teacher));
            }
            if (Item.IncludeActivityTeacherBlockType)
            {
                TeacherStr = TeacherStr.Replace("<BlockType>", ConcatStr(TeacherBlockType, TeacherBlockTypeCounter, StringType.Teacher));
            }
        }

        /// <summary>
        /// Searches the EmployeeSubject template for each of the thirteen tokens and turns on the
        /// matching IncludeEmployeeSubject flag for every token it finds. The flags are only ever
        /// set to true here, never cleared, so running it twice on one item changes nothing more.
        /// It returns true in every case.
        /// </summary>
        public static bool SetEmployeeSubjectBooleans(FormatAndContent Item)
        {
            // IndexOf returns -1 for a missing token, so adding 1 gives 0 exactly when the token
            // is absent. For "<Course> in <Room>" the <Course> search returns 0, plus 1 gives 1,
            // and the flag is set.
            if (Item.EmployeeSubject.IndexOf("<Activity>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectActivity = true;
            }
            // Each search is independent. "<Activity>" is not found inside "<Activity
            // Description>" because the closing bracket differs, so the two flags can differ.
            if (Item.EmployeeSubject.IndexOf("<Activity Description>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectActivityDescription = true;
            }
            if (Item.EmployeeSubject.IndexOf("<Activity Short Description>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectActivityShortDescription = true;
            }
            if (Item.EmployeeSubject.IndexOf("<Course>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectCourse = true;
            }
            if (Item.EmployeeSubject.IndexOf("<Course Description>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectCourseDescription = true;
            }
            if (Item.EmployeeSubject.IndexOf("<Teacher Name>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectTeacherName = true;
            }
            if (Item.EmployeeSubject.IndexOf("<Teacher Initials>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectTeacherInitials = true;
            }
            if (Item.EmployeeSubject.IndexOf("<Room>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectRoom = true;
            }
            if (Item.EmployeeSubject.IndexOf("<Room Name>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectRoomName = true;
            }
            if (Item.EmployeeSubject.IndexOf("<Comments>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectComments = true;
            }
            if (Item.EmployeeSubject.IndexOf("<Homework>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectHomework = true;
            }
            if (Item.EmployeeSubject.IndexOf("<Label>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectLabel = true;
            }
            if (Item.EmployeeSubject.IndexOf("<BlockType>") + 1 != 0)
            {
                Item.IncludeEmployeeSubjectBlockType = true;
            }
            // The true return matches what SetSchemaBooleans checks for.
            return true;
        }
        /// <summary>
        /// Same scan over the EmployeeLocation template. Its flags steer which columns EmployeeAdd
        /// copies into the Location arrays and which tokens EmployeeReplace fills in the location
        /// text.
        /// </summary>
        public static bool SetEmployeeLocationBooleans(FormatAndContent Item)
        {
            if (Item.EmployeeLocation.IndexOf("<Activity>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationActivity = true;
            }
            if (Item.EmployeeLocation.IndexOf("<Activity Description>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationActivityDescription = true;
            }
            if (Item.EmployeeLocation.IndexOf("<Activity Short Description>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationActivityShortDescription = true;
            }
            if (Item.EmployeeLocation.IndexOf("<Course>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationCourse = true;
            }
            if (Item.EmployeeLocation.IndexOf("<Course Description>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationCourseDescription = true;
            }
            if (Item.EmployeeLocation.IndexOf("<Teacher Name>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationTeacherName = true;
            }
            if (Item.EmployeeLocation.IndexOf("<Teacher Initials>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationTeacherInitials = true;
            }
            if (Item.EmployeeLocation.IndexOf("<Room>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationRoom = true;
            }
            if (Item.EmployeeLocation.IndexOf("<Room Name>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationRoomName = true;
            }
            if (Item.EmployeeLocation.IndexOf("<Comments>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationComments = true;
            }
            if (Item.EmployeeLocation.IndexOf("<Homework>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationHomework = true;
            }
            if (Item.EmployeeLocation.IndexOf("<Label>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationLabel = true;
            }
            if (Item.EmployeeLocation.IndexOf("<BlockType>") + 1 != 0)
            {
                Item.IncludeEmployeeLocationBlockType = true;
            }
            return true;
        }
        /// <summary>
        /// Scans EmployeeTeacher, whose filled text becomes the item's Teacher field. A template
        /// without tokens leaves every flag false and is copied to each item unchanged.
        /// </summary>
        public static bool SetEmployeeTeacherBooleans(FormatAndContent Item)
        {
            if (Item.EmployeeTeacher.IndexOf("<Activity>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherActivity = true;
            }
            if (Item.EmployeeTeacher.IndexOf("<Activity Description>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherActivityDescription = true;
            }
            if (Item.EmployeeTeacher.IndexOf("<Activity Short Description>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherActivityShortDescription = true;
            }
            if (Item.EmployeeTeacher.IndexOf("<Course>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherCourse = true;
            }
            if (Item.EmployeeTeacher.IndexOf("<Course Description>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherCourseDescription = true;
            }
            if (Item.EmployeeTeacher.IndexOf("<Teacher Name>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherTeacherName = true;
            }
            if (Item.EmployeeTeacher.IndexOf("<Teacher Initials>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherTeacherInitials = true;
            }
            if (Item.EmployeeTeacher.IndexOf("<Room>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherRoom = true;
            }
            if (Item.EmployeeTeacher.IndexOf("<Room Name>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherRoomName = true;
            }
            if (Item.EmployeeTeacher.IndexOf("<Comments>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherComments = true;
            }
            if (Item.EmployeeTeacher.IndexOf("<Homework>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherHomework = true;
            }
            if (Item.EmployeeTeacher.IndexOf("<Label>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherLabel = true;
            }
            if (Item.EmployeeTeacher.IndexOf("<BlockType>") + 1 != 0)
            {
                Item.IncludeEmployeeTeacherBlockType = true;
            }
            return true;
        }
        /// <summary>
        /// Student subject scan. For "&lt;Teacher Initials&gt; &lt;Course&gt;" it sets
        /// IncludeStudentSubjectTeacherInitials and IncludeStudentSubjectCourse, while the
        /// teacher-name flag stays false because that exact token is absent.
        /// </summary>
        public static bool SetStudentSubjectBooleans(FormatAndContent Item)
        {
            if (Item.StudentSubject.IndexOf("<Activity>") + 1 != 0)
            {
                Item.IncludeStudentSubjectActivity = true;
            }
            if (Item.StudentSubject.IndexOf("<Activity Description>") + 1 != 0)
            {
                Item.IncludeStudentSubjectActivityDescription = true;
            }
            if (Item.StudentSubject.IndexOf("<Activity Short Description>") + 1 != 0)
            {
                Item.IncludeStudentSubjectActivityShortDescription = true;
            }
            if (Item.StudentSubject.IndexOf("<Course>") + 1 != 0)
            {
                Item.IncludeStudentSubjectCourse = true;
            }
            if (Item.StudentSubject.IndexOf("<Course Description>") + 1 != 0)
            {
                Item.IncludeStudentSubjectCourseDescription = true;
            }
            if (Item.StudentSubject.IndexOf("<Teacher Name>") + 1 != 0)
            {
                Item.IncludeStudentSubjectTeacherName = true;
            }
            if (Item.StudentSubject.IndexOf("<Teacher Initials>") + 1 != 0)
            {
                Item.IncludeStudentSubjectTeacherInitials = true;
            }
            if (Item.StudentSubject.IndexOf("<Room>") + 1 != 0)
            {
                Item.IncludeStudentSubjectRoom = true;
            }
            if (Item.StudentSubject.IndexOf("<Room Name>") + 1 != 0)
            {
                Item.IncludeStudentSubjectRoomName = true;
            }
            if (Item.StudentSubject.IndexOf("<Comments>") + 1 != 0)
            {
                Item.IncludeStudentSubjectComments = true;
            }
            if (Item.StudentSubject.IndexOf("<Homework>") + 1 != 0)
            {
                Item.IncludeStudentSubjectHomework = true;
            }
            if (Item.StudentSubject.IndexOf("<Label>") + 1 != 0)
            {
                Item.IncludeStudentSubjectLabel = true;
            }
            if (Item.StudentSubject.IndexOf("<BlockType>") + 1 != 0)
            {
                Item.IncludeStudentSubjectBlockType = true;
            }
            return true;
        }
        /// <summary>
        /// Student location scan. The search is case-sensitive, so a differently cased token such
        /// as "&lt;room&gt;" sets no flag and stays in the text.
        /// </summary>
        public static bool SetStudentLocationBooleans(FormatAndContent Item)
        {
            if (Item.StudentLocation.IndexOf("<Activity>") + 1 != 0)
            {
                Item.IncludeStudentLocationActivity = true;
            }
            if (Item.StudentLocation.IndexOf("<Activity Description>") + 1 != 0)
            {
                Item.IncludeStudentLocationActivityDescription = true;
            }
            if (Item.StudentLocation.IndexOf("<Activity Short Description>") + 1 != 0)
            {
                Item.IncludeStudentLocationActivityShortDescription = true;
            }
            if (Item.StudentLocation.IndexOf("<Course>") + 1 != 0)
            {
                Item.IncludeStudentLocationCourse = true;
            }
            if (Item.StudentLocation.IndexOf("<Course Description>") + 1 != 0)
            {
                Item.IncludeStudentLocationCourseDescription = true;
            }
            if (Item.StudentLocation.IndexOf("<Teacher Name>") + 1 != 0)
            {
                Item.IncludeStudentLocationTeacherName = true;
            }
            if (Item.StudentLocation.IndexOf("<Teacher Initials>") + 1 != 0)
            {
                Item.IncludeStudentLocationTeacherInitials = true;
            }
            if (Item.StudentLocation.IndexOf("<Room>") + 1 != 0)
            {
                Item.IncludeStudentLocationRoom = true;
            }
            if (Item.StudentLocation.IndexOf("<Room Name>") + 1 != 0)
            {
                Item.IncludeStudentLocationRoomName = true;
            }
            if (Item.StudentLocation.IndexOf("<Comments>") + 1 != 0)
            {
                Item.IncludeStudentLocationComments = true;
            }
            if (Item.StudentLocation.IndexOf("<Homework>") + 1 != 0)
            {
                Item.IncludeStudentLocationHomework = true;
            }
            if (Item.StudentLocation.IndexOf("<Label>") + 1 != 0)
            {
                Item.IncludeStudentLocationLabel = true;
            }
            if (Item.StudentLocation.IndexOf("<BlockType>") + 1 != 0)
            {
                Item.IncludeStudentLocationBlockType = true;
            }
            return true;
        }
        /// <summary>
        /// Student teacher scan, deciding which columns StudentAdd puts into the Teacher arrays.
        /// </summary>
        public static bool SetStudentTeacherBooleans(FormatAndContent Item)
        {
            if (Item.StudentTeacher.IndexOf("<Activity>") + 1 != 0)
            {
                Item.IncludeStudentTeacherActivity = true;
            }
            if (Item.StudentTeacher.IndexOf("<Activity Description>") + 1 != 0)
            {
                Item.IncludeStudentTeacherActivityDescription = true;
            }
            if (Item.StudentTeacher.IndexOf("<Activity Short Description>") + 1 != 0)
            {
                Item.IncludeStudentTeacherActivityShortDescription = true;
            }
            if (Item.StudentTeacher.IndexOf("<Course>") + 1 != 0)
            {
                Item.IncludeStudentTeacherCourse = true;
            }
            if (Item.StudentTeacher.IndexOf("<Course Description>") + 1 != 0)
            {
                Item.IncludeStudentTeacherCourseDescription = true;
            }
            if (Item.StudentTeacher.IndexOf("<Teacher Name>") + 1 != 0)
            {
                Item.IncludeStudentTeacherTeacherName = true;
            }
            if (Item.StudentTeacher.IndexOf("<Teacher Initials>") + 1 != 0)
            {
                Item.IncludeStudentTeacherTeacherInitials = true;
            }
            if (Item.StudentTeacher.IndexOf("<Room>") + 1 != 0)
            {
                Item.IncludeStudentTeacherRoom = true;
            }
            if (Item.StudentTeacher.IndexOf("<Room Name>") + 1 != 0)
            {
                Item.IncludeStudentTeacherRoomName = true;
            }
            if (Item.StudentTeacher.IndexOf("<Comments>") + 1 != 0)
            {
                Item.IncludeStudentTeacherComments = true;
            }
            if (Item.StudentTeacher.IndexOf("<Homework>") + 1 != 0)
            {
                Item.IncludeStudentTeacherHomework = true;
            }
            if (Item.StudentTeacher.IndexOf("<Label>") + 1 != 0)
            {
                Item.IncludeStudentTeacherLabel = true;
            }
            if (Item.StudentTeacher.IndexOf("<BlockType>") + 1 != 0)
            {
                Item.IncludeStudentTeacherBlockType = true;
            }
            return true;
        }
        /// <summary>
        /// Room subject scan, used when Options.ObjectType is Room.
        /// </summary>
        public static bool SetRoomSubjectBooleans(FormatAndContent Item)
        {
            if (Item.RoomSubject.IndexOf("<Activity>") + 1 != 0)
            {
                Item.IncludeRoomSubjectActivity = true;
            }
            if (Item.RoomSubject.IndexOf("<Activity Description>") + 1 != 0)
            {
                Item.IncludeRoomSubjectActivityDescription = true;
            }
            if (Item.RoomSubject.IndexOf("<Activity Short Description>") + 1 != 0)
            {
                Item.IncludeRoomSubjectActivityShortDescription = true;
            }
            if (Item.RoomSubject.IndexOf("<Course>") + 1 != 0)
            {
                Item.IncludeRoomSubjectCourse = true;
            }
            if (Item.RoomSubject.IndexOf("<Course Description>") + 1 != 0)
            {
                Item.IncludeRoomSubjectCourseDescription = true;
            }
            if (Item.RoomSubject.IndexOf("<Teacher Name>") + 1 != 0)
            {
                Item.IncludeRoomSubjectTeacherName = true;
            }
            if (Item.RoomSubject.IndexOf("<Teacher Initials>") + 1 != 0)
            {
                Item.IncludeRoomSubjectTeacherInitials = true;
            }
            if (Item.RoomSubject.IndexOf("<Room>") + 1 != 0)
            {
                Item.IncludeRoomSubjectRoom = true;
            }
            if (Item.RoomSubject.IndexOf("<Room Name>") + 1 != 0)
            {
                Item.IncludeRoomSubjectRoomName = true;
            }
            if (Item.RoomSubject.IndexOf("<Comments>") + 1 != 0)
            {
                Item.IncludeRoomSubjectComments = true;
            }
            if (Item.RoomSubject.IndexOf("<Homework>") + 1 != 0)
            {
                Item.IncludeRoomSubjectHomework = true;
            }
            if (Item.RoomSubject.IndexOf("<Label>") + 1 != 0)
            {
                Item.IncludeRoomSubjectLabel = true;
            }
            if (Item.RoomSubject.IndexOf("<BlockType>") + 1 != 0)
            {
                Item.IncludeRoomSubjectBlockType = true;
            }
            return true;
        }
        /// <summary>
        /// Room location scan. &lt;Room&gt; and &lt;Room Name&gt; each set their own flag and are
        /// filled from separate arrays.
        /// </summary>
        public static bool SetRoomLocationBooleans(FormatAndContent Item)
        {
            if (Item.RoomLocation.IndexOf("<Activity>") + 1 != 0)
            {
                Item.IncludeRoomLocationActivity = true;
            }
            if (Item.RoomLocation.IndexOf("<Activity Description>") + 1 != 0)
            {
                Item.IncludeRoomLocationActivityDescription = true;
            }
            if (Item.RoomLocation.IndexOf("<Activity Short Description>") + 1 != 0)
            {
                Item.IncludeRoomLocationActivityShortDescription = true;
            }
            if (Item.RoomLocation.IndexOf("<Course>") + 1 != 0)
            {
                Item.IncludeRoomLocationCourse = true;
            }
            if (Item.RoomLocation.IndexOf("<Course Description>") + 1 != 0)
            {
                Item.IncludeRoomLocationCourseDescription = true;
            }
            if (Item.RoomLocation.IndexOf("<Teacher Name>") + 1 != 0)
            {
                Item.IncludeRoomLocationTeacherName = true;
            }
            if (Item.RoomLocation.IndexOf("<Teacher Initials>") + 1 != 0)
            {
                Item.IncludeRoomLocationTeacherInitials = true;
            }
            if (Item.RoomLocation.IndexOf("<Room>") + 1 != 0)
            {
                Item.IncludeRoomLocationRoom = true;
            }
            if (Item.RoomLocation.IndexOf("<Room Name>") + 1 != 0)
            {
                Item.IncludeRoomLocationRoomName = true;
            }
            if (Item.RoomLocation.IndexOf("<Comments>") + 1 != 0)
            {
                Item.IncludeRoomLocationComments = true;
            }
            if (Item.RoomLocation.IndexOf("<Homework>") + 1 != 0)
            {
                Item.IncludeRoomLocationHomework = true;
            }
            if (Item.RoomLocation.IndexOf("<Label>") + 1 != 0)
            {
                Item.IncludeRoomLocationLabel = true;
            }
            if (Item.RoomLocation.IndexOf("<BlockType>") + 1 != 0)
            {
                Item.IncludeRoomLocationBlockType = true;
            }
            return true;
        }
        /// <summary>
        /// Room teacher scan.
        /// </summary>
        public static bool SetRoomTeacherBooleans(FormatAndContent Item)
        {
            if (Item.RoomTeacher.IndexOf("<Activity>") + 1 != 0)
            {
                Item.IncludeRoomTeacherActivity = true;
            }
            if (Item.RoomTeacher.IndexOf("<Activity Description>") + 1 != 0)
            {
                Item.IncludeRoomTeacherActivityDescription = true;
            }
            if (Item.RoomTeacher.IndexOf("<Activity Short Description>") + 1 != 0)
            {
                Item.IncludeRoomTeacherActivityShortDescription = true;
            }
            if (Item.RoomTeacher.IndexOf("<Course>") + 1 != 0)
            {
                Item.IncludeRoomTeacherCourse = true;
            }
            if (Item.RoomTeacher.IndexOf("<Course Description>") + 1 != 0)
            {
                Item.IncludeRoomTeacherCourseDescription = true;
            }
            if (Item.RoomTeacher.IndexOf("<Teacher Name>") + 1 != 0)
            {
                Item.IncludeRoomTeacherTeacherName = true;
            }
            if (Item.RoomTeacher.IndexOf("<Teacher Initials>") + 1 != 0)
            {
                Item.IncludeRoomTeacherTeacherInitials = true;
            }
            if (Item.RoomTeacher.IndexOf("<Room>") + 1 != 0)
            {
                Item.IncludeRoomTeacherRoom = true;
            }
            if (Item.RoomTeacher.IndexOf("<Room Name>") + 1 != 0)
            {
                Item.IncludeRoomTeacherRoomName = true;
            }
            if (Item.RoomTeacher.IndexOf("<Comments>") + 1 != 0)
            {
                Item.IncludeRoomTeacherComments = true;
            }
            if (Item.RoomTeacher.IndexOf("<Homework>") + 1 != 0)
            {
                Item.IncludeRoomTeacherHomework = true;
            }
            if (Item.RoomTeacher.IndexOf("<Label>") + 1 != 0)
            {
                Item.IncludeRoomTeacherLabel = true;
            }
            if (Item.RoomTeacher.IndexOf("<BlockType>") + 1 != 0)
            {
                Item.IncludeRoomTeacherBlockType = true;
            }
            return true;
        }
        /// <summary>
        /// Activity subject scan. These flags serve both Activity and Subject requests, since
        /// TimeTable uses ActivityAdd and ActivityReplace for both.
        /// </summary>
        public static bool SetActivitySubjectBooleans(FormatAndContent Item)
        {
            if (Item.ActivitySubject.IndexOf("<Activity>") + 1 != 0)
            {
                Item.IncludeActivitySubjectActivity = true;
            }
            if (Item.ActivitySubject.IndexOf("<Activity Description>") + 1 != 0)
            {
                Item.IncludeActivitySubjectActivityDescription = true;
            }
            if (Item.ActivitySubject.IndexOf("<Activity Short Description>") + 1 != 0)
            {
                Item.IncludeActivitySubjectActivityShortDescription = true;
            }
            if (Item.ActivitySubject.IndexOf("<Course>") + 1 != 0)
            {
                Item.IncludeActivitySubjectCourse = true;
            }
            if (Item.ActivitySubject.IndexOf("<Course Description>") + 1 != 0)
            {
                Item.IncludeActivitySubjectCourseDescription = true;
            }
            if (Item.ActivitySubject.IndexOf("<Teacher Name>") + 1 != 0)
            {
                Item.IncludeActivitySubjectTeacherName = true;
            }
            if (Item.ActivitySubject.IndexOf("<Teacher Initials>") + 1 != 0)
            {
                Item.IncludeActivitySubjectTeacherInitials = true;
            }
            if (Item.ActivitySubject.IndexOf("<Room>") + 1 != 0)
            {
                Item.IncludeActivitySubjectRoom = true;
            }
            if (Item.ActivitySubject.IndexOf("<Room Name>") + 1 != 0)
            {
                Item.IncludeActivitySubjectRoomName = true;
            }
            if (Item.ActivitySubject.IndexOf("<Comments>") + 1 != 0)
            {
                Item.IncludeActivitySubjectComments = true;
            }
            if (Item.ActivitySubject.IndexOf("<Homework>") + 1 != 0)
            {
                Item.IncludeActivitySubjectHomework = true;
            }
            if (Item.ActivitySubject.IndexOf("<Label>") + 1 != 0)
            {
                Item.IncludeActivitySubjectLabel = true;
            }
            if (Item.ActivitySubject.IndexOf("<BlockType>") + 1 != 0)
            {
                Item.IncludeActivitySubjectBlockType = true;
            }
            return true;
        }
        /// <summary>
        /// Activity location scan.
        /// </summary>
        public static bool SetActivityLocationBooleans(FormatAndContent Item)
        {
            if (Item.ActivityLocation.IndexOf("<Activity>") + 1 != 0)
            {
                Item.IncludeActivityLocationActivity = true;
            }
            if (Item.ActivityLocation.IndexOf("<Activity Description>") + 1 != 0)
            {
                Item.IncludeActivityLocationActivityDescription = true;
            }
            if (Item.ActivityLocation.IndexOf("<Activity Short Description>") + 1 != 0)
            {
                Item.IncludeActivityLocationActivityShortDescription = true;
            }
            if (Item.ActivityLocation.IndexOf("<Course>") + 1 != 0)
            {
                Item.IncludeActivityLocationCourse = true;
            }
            if (Item.ActivityLocation.IndexOf("<Course Description>") + 1 != 0)
            {
                Item.IncludeActivityLocationCourseDescription = true;
            }
            if (Item.ActivityLocation.IndexOf("<Teacher Name>") + 1 != 0)
            {
                Item.IncludeActivityLocationTeacherName = true;
            }
            if (Item.ActivityLocation.IndexOf("<Teacher Initials>") + 1 != 0)
            {
                Item.IncludeActivityLocationTeacherInitials = true;
            }
            if (Item.ActivityLocation.IndexOf("<Room>") + 1 != 0)
            {
                Item.IncludeActivityLocationRoom = true;
            }
            if (Item.ActivityLocation.IndexOf("<Room Name>") + 1 != 0)
            {
                Item.IncludeActivityLocationRoomName = true;
            }
            if (Item.ActivityLocation.IndexOf("<Comments>") + 1 != 0)
            {
                Item.IncludeActivityLocationComments = true;
            }
            if (Item.ActivityLocation.IndexOf("<Homework>") + 1 != 0)
            {
                Item.IncludeActivityLocationHomework = true;
            }
            if (Item.ActivityLocation.IndexOf("<Label>") + 1 != 0)
            {
                Item.IncludeActivityLocationLabel = true;
            }
            if (Item.ActivityLocation.IndexOf("<BlockType>") + 1 != 0)
            {
                Item.IncludeActivityLocationBlockType = true;
            }
            return true;
        }
        /// <summary>
        /// Activity teacher scan.
        /// </summary>
        public static bool SetActivityTeacherBooleans(FormatAndContent Item)
        {
            if (Item.ActivityTeacher.IndexOf("<Activity>") + 1 != 0)
            {
                Item.IncludeActivityTeacherActivity = true;
            }
            if (Item.ActivityTeacher.IndexOf("<Activity Description>") + 1 != 0)
            {
                Item.IncludeActivityTeacherActivityDescription = true;
            }
            if (Item.ActivityTeacher.IndexOf("<Activity Short Description>") + 1 != 0)
            {
                Item.IncludeActivityTeacherActivityShortDescription = true;
            }
            if (Item.ActivityTeacher.IndexOf("<Course>") + 1 != 0)
            {
                Item.IncludeActivityTeacherCourse = true;
            }
            if (Item.ActivityTeacher.IndexOf("<Course Description>") + 1 != 0)
            {
                Item.IncludeActivityTeacherCourseDescription = true;
            }
            if (Item.ActivityTeacher.IndexOf("<Teacher Name>") + 1 != 0)
            {
                Item.IncludeActivityTeacherTeacherName = true;
            }
            if (Item.ActivityTeacher.IndexOf("<Teacher Initials>") + 1 != 0)
            {
                Item.IncludeActivityTeacherTeacherInitials = true;
            }
            if (Item.ActivityTeacher.IndexOf("<Room>") + 1 != 0)
            {
                Item.IncludeActivityTeacherRoom = true;
            }
            if (Item.ActivityTeacher.IndexOf("<Room Name>") + 1 != 0)
            {
                Item.IncludeActivityTeacherRoomName = true;
            }
            if (Item.ActivityTeacher.IndexOf("<Comments>") + 1 != 0)
            {
                Item.IncludeActivityTeacherComments = true;
            }
            if (Item.ActivityTeacher.IndexOf("<Homework>") + 1 != 0)
            {
                Item.IncludeActivityTeacherHomework = true;
            }
            if (Item.ActivityTeacher.IndexOf("<Label>") + 1 != 0)
            {
                Item.IncludeActivityTeacherLabel = true;
            }
            if (Item.ActivityTeacher.IndexOf("<BlockType>") + 1 != 0)
            {
                Item.IncludeActivityTeacherBlockType = true;
            }
            return true;
        }

        /// <summary>
        /// Derives the Include flags of every loaded settings item from its twelve templates: four
        /// object kinds, each with a subject, location and teacher template. It returns false at
        /// the first setter that reports failure; every setter here returns true, so each item is
        /// processed and the result is true.
        /// </summary>
        public bool SetSchemaBooleans()
        {
            // Runs over the whole list, so it must follow LoadFormatAndContentSettings. TimeTable
            // calls the two in that order.
            foreach(FormatAndContent Item in FormatAndContents)
            {
                if(!SetEmployeeSubjectBooleans(Item))
                {
                    return false;
                }
                if (!SetEmployeeLocationBooleans(Item))
                {
                    return false;
                }
                if (!SetEmployeeTeacherBooleans(Item))
                {
                    return false;
                }
                if (!SetStudentSubjectBooleans(Item))
                {
                    return false;
                }
                if (!SetStudentLocationBooleans(Item))
                {
                    return false;
                }
                if (!SetStudentTeacherBooleans(Item))
                {
                    return false;
                }
                if (!SetRoomSubjectBooleans(Item))
                {
                    return false;
                }
                if (!SetRoomLocationBooleans(Item))
                {
                    return false;
                }
                if (!SetRoomTeacherBooleans(Item))
                {
                    return false;
                }
                if (!SetActivitySubjectBooleans(Item))
                {
                    return false;
                }
                if (!SetActivityLocationBooleans(Item))
                {
                    return false;
                }
                if (!SetActivityTeacherBooleans(Item))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stores the connection settings, fixes the query timeout and field separator, computes
        /// the time zone offset once and allocates the 65 accumulator arrays of 10001 slots each.
        /// No connection is opened here; Connect2SQLServer opens one for each TimeTable call.
        /// </summary>
        public TimeTableDLL(string Server, string DataBaseName, string User, string Password, bool Encrypt, bool TrustServerCertificate)
        {
            SQLServer = Server;
            SQLDataBaseName = DataBaseName;
            SQLUser = User;
            SQLPassword = Password;
            SQLConnectionEncryption = Encrypt;
            SQLConnectionTrustServerCertificate = TrustServerCertificate;

            // 1800 seconds, i.e. 30 minutes, applied to the timetable command.
            CommandTimeOut = 1800;
            // Separator that ConcatStr places between distinct values inside one filled
            // placeholder.
            FieldSeperator = ", ";

            // The empty flags start true, so an event whose templates fill nothing still counts as
            // empty.
            SubjectStringEmpty = true;
            LocationStringEmpty = true;
            BodyStringEmpty = true;
            TeacherStringEmpty = true;
            // Starts empty. LoadFormatAndContentSettings fills it on the first TimeTable call that
            // returns rows.
            FormatAndContents = new List<FormatAndContent>();
            // Computed once per instance, so later queries embed the offset that held when the
            // instance was created.
            TimeZoneOffsetString = DateTimeHelper.GetTimeZoneOffsetAsString();


            // The slot above TimeTableMaxArrSize is the spare one; counters index from 0.
            SubjectActivity = new string[TimeTableMaxArrSize + 1];
            SubjectActivityDescription = new string[TimeTableMaxArrSize + 1];
            SubjectActivityShortDescription = new string[TimeTableMaxArrSize + 1];
            SubjectCourse = new string[TimeTableMaxArrSize + 1];
            SubjectCourseDescription = new string[TimeTableMaxArrSize + 1];
            SubjectTeacherName = new string[TimeTableMaxArrSize + 1];
            SubjectTeacherInitials = new string[TimeTableMaxArrSize + 1];
            SubjectRoom = new string[TimeTableMaxArrSize + 1];
            SubjectRoomName = new string[TimeTableMaxArrSize + 1];
            SubjectComments = new string[TimeTableMaxArrSize + 1];
            SubjectHomework = new string[TimeTableMaxArrSize + 1];
            SubjectLabel = new string[TimeTableMaxArrSize + 1];
            SubjectBlockType = new string[TimeTableMaxArrSize + 1];

            LocationActivity = new string[TimeTableMaxArrSize + 1];
            LocationActivityDescription = new string[TimeTableMaxArrSize + 1];
            LocationActivityShortDescription = new string[TimeTableMaxArrSize + 1];
            LocationCourse = new string[TimeTableMaxArrSize + 1];
            LocationCourseDescription = new string[TimeTableMaxArrSize + 1];
            LocationTeacherName = new string[TimeTableMaxArrSize + 1];
            LocationTeacherInitials = new string[TimeTableMaxArrSize + 1];
            LocationRoom = new string[TimeTableMaxArrSize + 1];
            LocationRoomName = new string[TimeTableMaxArrSize + 1];
            LocationComments = new string[TimeTableMaxArrSize + 1];
            LocationHomework = new string[TimeTableMaxArrSize + 1];
            LocationLabel = new string[TimeTableMaxArrSize + 1];
            LocationBlockType = new string[TimeTableMaxArrSize + 1];

            TeacherActivity = new string[TimeTableMaxArrSize + 1];
            TeacherActivityDescription = new string[TimeTableMaxArrSize + 1];
            TeacherActivityShortDescription = new string[TimeTableMaxArrSize + 1];
            TeacherCourse = new string[TimeTableMaxArrSize + 1];
            TeacherCourseDescription = new string[TimeTableMaxArrSize + 1];
            TeacherName = new string[TimeTableMaxArrSize + 1];
            TeacherInitials = new string[TimeTableMaxArrSize + 1];
            TeacherRoom = new string[TimeTableMaxArrSize + 1];
            TeacherRoomName = new string[TimeTableMaxArrSize + 1];
            TeacherComments = new string[TimeTableMaxArrSize + 1];
            TeacherHomework = new string[TimeTableMaxArrSize + 1];
            TeacherLabel = new string[TimeTableMaxArrSize + 1];
            TeacherBlockType = new string[TimeTableMaxArrSize + 1];

            ActivityActivity = new string[TimeTableMaxArrSize + 1];
            ActivityActivityDescription = new string[TimeTableMaxArrSize + 1];
            ActivityActivityShortDescription = new string[TimeTableMaxArrSize + 1];
            ActivityCourse = new string[TimeTableMaxArrSize + 1];
            ActivityCourseDescription = new string[TimeTableMaxArrSize + 1];
            ActivityName = new string[TimeTableMaxArrSize + 1];
            ActivityInitials = new string[TimeTableMaxArrSize + 1];
            ActivityRoom = new string[TimeTableMaxArrSize + 1];
            ActivityRoomName = new string[TimeTableMaxArrSize + 1];
            ActivityComments = new string[TimeTableMaxArrSize + 1];
            ActivityHomework = new string[TimeTableMaxArrSize + 1];
            ActivityLabel = new string[TimeTableMaxArrSize + 1];
            ActivityBlockType = new string[TimeTableMaxArrSize + 1];

            BodyActivity = new string[TimeTableMaxArrSize + 1];
            BodyActivityDescription = new string[TimeTableMaxArrSize + 1];
            BodyActivityShortDescription = new string[TimeTableMaxArrSize + 1];
            BodyCourse = new string[TimeTableMaxArrSize + 1];
            BodyCourseDescription = new string[TimeTableMaxArrSize + 1];
            BodyTeacher = new string[TimeTableMaxArrSize + 1];
            BodyLektionsnummer = new string[TimeTableMaxArrSize + 1];
            BodyComments = new string[TimeTableMaxArrSize + 1];
            BodyCourseLevel = new string[TimeTableMaxArrSize + 1];
            BodyHomework = new string[TimeTableMaxArrSize + 1];
            BodyLabel = new string[TimeTableMaxArrSize + 1];
            BodyBlockType = new string[TimeTableMaxArrSize + 1];
            BodyRoom = new string[TimeTableMaxArrSize + 1];
        }

        /// <summary>
        /// Builds a SQL Server connection string from the stored settings, opens a new connection
        /// and returns it open. The caller owns the connection and must close it, as TimeTable does
        /// in its finally block.
        /// </summary>
        public SqlConnection Connect2SQLServer()
        {
            string SQLCon;
            // The tcp: prefix forces TCP. MultipleActiveResultSets lets several commands keep
            // results open on this connection, and the boolean fields are written as True or
            // False. Connection Timeout=30 limits the wait for opening the connection and is
            // separate from CommandTimeOut.
            SQLCon = $"Server=tcp:{SQLServer};Database={SQLDataBaseName};TrustServerCertificate={SQLConnectionTrustServerCertificate};MultipleActiveResultSets=True;Encrypt={SQLConnectionEncryption};Connection Timeout=30";
            // A non-empty user selects SQL authentication. An empty user selects Windows
            // integrated authentication through Trusted_Connection.
            if (SQLUser != "")
            {
                // User and password are wrapped in single quotes with every embedded single quote
                // doubled, which is the connection-string quoting rule for values that may contain
                // ; or =. For example a password a'b becomes PWD='a''b'.
                SQLCon += $";UID='{SQLUser.Replace("'", "''")}';PWD='{SQLPassword.Replace("'", "''")}'";
            }
            else
            {
                SQLCon += $";Trusted_Connection=Yes";
            }

            // Open throws if the server cannot be reached within the timeout or the login fails,
            // and then no connection is returned.
            SqlConnection LocalSQLDBConnection = new SqlConnection
            {
                ConnectionString = SQLCon
            }; LocalSQLDBConnection.Open();

            return LocalSQLDBConnection;
        }

        /// <summary>
        /// Reads every settings row joined to its admin servers and folds consecutive rows with the
        /// same settings ID into one FormatAndContent. That item's AdminServerIDs lists every
        /// server in its rows. The fold depends on ORDER BY ID, and the method appends to
        /// FormatAndContents, so it runs once per instance, which TimeTable ensures through
        /// IsSchemaSettingsLoaded. It throws when the join returns no rows.
        /// </summary>
        public void LoadFormatAndContentSettings(SqlConnection LocalSQLDBConnection)
        {
            // Holds the settings ID of the item being built. Its start value 0 means "no item
            // yet", so the first row opens a new item.
            int InnerLastID = 0;
            // The inner join keeps only settings linked to at least one admin server and returns
            // one row per link. Settings 1 linked to servers 10 and 11, plus settings 2 linked to
            // server 12, give rows (1,10), (1,11), (2,12) and two items.
            SqlCommand Command = new SqlCommand(
                            $@"
Select TimeTableContentAndFormatSettings.*, SkemaBrikkerAdminServers.SkemaBrikkerAdminServers_ID
From TimeTableContentAndFormatSettings
Join SkemaBrikkerAdminServers On (TimeTableContentAndFormatSettings.ID = SkemaBrikkerAdminServers.TimeTableContentAndFormatSettings_ID) 
Order By TimeTableContentAndFormatSettings.ID
"
                            , LocalSQLDBConnection);
            DataSet Dataset = new DataSet();
            // Fill uses the open connection passed in and leaves it open for the caller.
            new SqlDataAdapter(Command).Fill(Dataset);
            // An empty result is treated as an error because TimeTable needs a settings item for
            // every admin server it meets.
            if (Dataset.Tables[0].Rows.Count == 0)
            {
                throw new Exception("No data in TimeTableContentAndFormatSettings");
            }
            FormatAndContent Item = null;
            foreach (DataRow Row in Dataset.Tables[0].Rows)
            {
                // A new ID means the previous item is complete, so it is added to the list before
                // the next one is created.
                if (InnerLastID != (int)Row["ID"])
                {
                    if (Item != null)
                    {
                        FormatAndContents.Add(Item);
                    }
                    // The direct casts require int, bool or the enum's underlying int values, and
                    // a DBNull in any of those columns throws InvalidCastException. Text columns
                    // go through ToString, so a DBNull template becomes an empty string, which
                    // later sets no Include flags.
                    Item = new FormatAndContent
                    {
                        ID = (int)Row["ID"],
                        LanguageID = (LanguageTypes)Row["LanguageID"],
                        Color = Row["Color"].ToString(),
                        SetCategory = (bool)Row["SetCategory"],
                        WhenUpdatedNotifyInterval = (int)Row["WhenUpdatedNotifyInterval"],
                        EmployeeSubject = Row["EmployeeSubject"].ToString(),
                        EmployeeLocation = Row["EmployeeLocation"].ToString(),
                        EmployeeTeacher = Row["EmployeeTeacher"].ToString(),
                        StudentSubject = Row["StudentSubject"].ToString(),
                        StudentLocation = Row["StudentLocation"].ToString(),
                        StudentTeacher = Row["StudentTeacher"].ToString(),
                        RoomSubject = Row["RoomSubject"].ToString(),
                        RoomLocation = Row["RoomLocation"].ToString(),
                        RoomTeacher = Row["RoomTeacher"].ToString(),
                        ActivitySubject = Row["ActivitySubject"].ToString(),
                        ActivityLocation = Row["ActivityLocation"].ToString(),
                        ActivityTeacher = Row["ActivityTeacher"].ToString(),
                        ShowActivity = (bool)Row["ShowActivity"],
                        ShowActivityDescription = (bool)Row["ShowActivityDescription"],
                        ShowActivityShortDescription = (bool)Row["ShowActivityShortDescription"],
                        ShowCourse = (bool)Row["ShowCourse"],
                        ShowCourseDescription = (bool)Row["ShowCourseDescription"],
                        ShowTeachers = (bool)Row["ShowTeachers"],
                        ShowLessonNumber = (bool)Row["ShowLessonNumber"],
                        ShowComments = (bool)Row["ShowComments"],
                        ShowCourseLevel = (bool)Row["ShowCourseLevel"],
                        ShowHomework = (bool)Row["ShowHomework"],
                        ShowLabel = (bool)Row["ShowLabel"],
                        ShowBlockType = (bool)Row["ShowBlockType"],
                        ShowRoom = (bool)Row["ShowRoom"]
                    };

                    // Recorded so that the following rows with the same settings ID only add their
                    // server IDs.
                    InnerLastID = (int)Row["ID"];
                }
                // Runs for every row, including the row that created the item, so each join row
                // adds its server ID once.
                Item.AdminServerIDs.Add((int)Row["SkemaBrikkerAdminServers_ID"]);
            }
            // The last item has no later ID change to flush it, so it is added after the loop.
            if (Item != null)
            {
                FormatAndContents.Add(Item);
            }
        }

        /// <summary>
        /// Runs the timetable query described by Options and returns one TimetableItem per event.
        /// It returns null when the server settings are empty, when the query finds no rows, when
        /// deriving the settings flags fails, or when every event was dropped. The SQL is assembled
        /// from option-dependent fragments and run with a 30-minute timeout; on failure it is
        /// logged to the event log together with the error. The rows are then folded per event:
        /// values are collected row by row, and at each event's last row the templates are filled,
        /// the body is built and the item is stored.
        /// </summary>
        public TimetableItem[] TimeTable(ControlOptions Options)
        {
            // Replaced by the open connection from Connect2SQLServer below. This first instance
            // only gives the variable a value before the early return.
            SqlConnection LocalSQLDBConnection = new SqlConnection();

            string SQL = "";
            // Subject used for all-day events. It is assigned only for all-day events and read
            // only together with bAllDayEvent.
            string SkemaBrikkeEventSubjectLocation = "";
            EventLog SQLLog = new EventLog { Source = "Application" };
            string Fields;
            // The Skema strings are per-event working copies into which placeholders are
            // substituted. They are reset from the Skeme strings at the start of each new event.
            string SkemaBrikkeEntryLocation = "";
            string SkemaBrikkeSubjectLocation = "";
            string SkemaBrikkeTeacherLocation = "";
            // The Skeme strings hold the unfilled templates of the current admin server's
            // settings. They are refreshed whenever the admin server changes between rows.
            string SkemeBrikkeEntryLocation = "";
            string SkemeBrikkeSubjectLocation = "";
            string SkemeBrikkeTeacherLocation = "";
            string TeacherStr;
            // Collects the HTML body of the current event. It is cleared at each event start and
            // after each stored item.
            StringBuilder SkemaBrikkeBodyLocation = new StringBuilder();

            // s holds the event ID of the next row to process. Comparing it with
            // LastTimeTableEventID is how event boundaries are detected.
            string s = "";
            string LastTimeTableEventID = "";
            // Starts at -1, so after the counting loop it equals the number of events minus one.
            // It is later reset to -1 and reused as the write index into the result array.
            long TimeTableEntriesCount = -1;
            string Event_Time = "";
            string Event_EndTime = "";
            string Event_Date = "";
            string Event_EndDate = "";
            string TimeTable_ID = "";
            string Comments = "";
            string Homework = "";
            string Label = "";
            string BlockType = "";
            string UMSComments = "";
            string UMSHomework = "";
            // AdminServerID is the current event's server. LastAdminServerID starts at 0, so the
            // first row in the loop reloads the settings for its server.
            int AdminServerID = 0;
            int LastAdminServerID = 0;
            // Kept as "True" or "False" text and converted with bool.Parse when the item is built.
            string TimeTableBlocked = "";
            bool bAllowAbsence = false;
            bool bAllDayEvent = false;
            bool bOtherActivity = false;
            bool bExamEvent = false;
            bool bCensor = false;
            bool bIsPrivate = false;
            bool bVerified = false;
            // The absence values default to -1, meaning "not requested". The real values are read
            // only for Personal requests with the matching option.
            int AbsenceTooLateInt;
            int AbsenceStatusInt;
            int NumberOfParticipants = 0;
            int NumberOfTeachers = 0;
            int NumberOfRooms = 0;
            int NumberOfActivities = 0;
            int NumberOfCourses = 0;
            DateTime RealStartDate = new DateTime();
            DateTime RealEndDate = new DateTime();
            DateTime RealStartDateTime = new DateTime();
            DateTime RealEndDateTime = new DateTime();
            DateTime WhenUpdated = new DateTime();
            // Counts events dropped because they are all-day events without subject text. The
            // result array is shrunk by this amount.
            int NoSubjectCounter = 0;
            // Number of events minus one, kept for the resize after drops.
            int ArraySize = 0;
            // Overwritten from Options.Language or, when that is EmtyLanguage, from the settings
            // of the row's admin server.
            LanguageTypes TempLanguageID = LanguageTypes.EnglishLang;
            DataSet Dataset = new DataSet();

            // Without a server or database name no query is attempted, and the caller gets null
            // instead of an exception.
            if ((SQLServer == "") || (SQLDataBaseName == ""))
            {
                return null;
            }

            // The connection is opened before the try. A failed connect therefore reaches the
            // caller directly, without the event-log entry written in the catch below.
            LocalSQLDBConnection = Connect2SQLServer();
            try
            {
                // String Variablerne  SkemaBrikkeEntryLocation, SkemaBrikkeSubjectLocation, SkemaBrikkeTeacherLocation skelnes ikke efter Language
                // udover StartTid og SlutTid i de to sidste tilfælde på Student.

                SQL = $@"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), '{TimeZoneOffsetString}')

Select SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID, SkemaBrikkerNewEntries.SkemaBegivenhed_ID, SkemaBrikkerNewEntries.Homework, SkemaBrikkerNewEntries.Comments, SkemaBrikkerNewEntries.Label, SkemaBrikkerNewEntries.BlockType
, SkemaBrikkerNewEntries.LEKTIONSNR, SkemaBrikkerNewEntries.Dato, SkemaBrikkerNewEntries.EndDate
, SkemaBrikkerNewEntries.RoomID, SkemaBrikkerNewEntries.RoomNumber, SkemaBrikkerNewEntries.RoomName, SkemaBrikkerNewEntries.CPR, SkemaBrikkerNewEntries.Fornavne
, SkemaBrikkerNewEntries.Efternavn, SkemaBrikkerNewEntries.Initialer, SkemaBrikkerNewEntries.Activity, SkemaBrikkerNewEntries.ActivityDescription, SkemaBrikkerNewEntries.ActivityShortDescription, SkemaBrikkerNewEntries.ActivityDisplayName, SkemaBrikkerNewEntries.ActivityDepartment, SkemaBrikkerNewEntries.ActivityType
, SkemaBrikkerNewEntries.Description, SkemaBrikkerNewEntries.DescriptionShort, SkemaBrikkerNewEntries.CourseLevel
, SkemaBrikkerNewEntries.RealStartDate, SkemaBrikkerNewEntries.RealEndDate
{(Options.ObjectType == ObjectTypes.Personal ? @"
, Format(IsNull(SkemaBrikker_Students.StartTime, SkemaBrikkerNewEntries.RealStartDateTime), 'HH:mm') As StartTime
, Format(IsNull(SkemaBrikker_Students.EndTime, SkemaBrikkerNewEntries.RealEndDateTime), 'HH:mm') As EndTime
, IsNull(SkemaBrikker_Students.StartTime, SkemaBrikkerNewEntries.RealStartDateTime) As RealStartDateTime
, IsNull(SkemaBrikker_Students.EndTime, SkemaBrikkerNewEntries.RealEndDateTime) As RealEndDateTime
" : @"
, Format(SkemaBrikkerNewEntries.RealStartDateTime, 'HH:mm') As StartTime
, Format(SkemaBrikkerNewEntries.RealEndDateTime, 'HH:mm') As EndTime
, SkemaBrikkerNewEntries.RealStartDateTime
, SkemaBrikkerNewEntries.RealEndDateTime
")}
, SkemaBrikkerNewEntries.NumberOfParticipants, SkemaBrikkerNewEntries.NumberOfTeachers, SkemaBrikkerNewEntries.NumberOfRooms, SkemaBrikkerNewEntries.NumberOfActivities, SkemaBrikkerNewEntries.NumberOfCourses
, SkemaBrikkerNewEntries.WhenUpdated
, AllowAbsence, AllDayEvent, OtherActivity, ExamEvent, Censor, IsPrivate

, TimeTableBlocks_AddonInfo.HomeWork As UMS_HomeWork, TimeTableBlocks_AddonInfo.Comments As UMS_Comments
";

                // tjek for AbsenceStat eller ikke
                if ((Options.Absence_Status) && (Options.ObjectType == ObjectTypes.Personal))
                {
                    // With UseAbsence_Stat_TimeTable the status comes only from
                    // Absence_Stat_Register. This snippet already names the Absence_Stat tables
                    // that the renaming further down produces from the SkemaBrikker names. The
                    // CASE prefers the administrative notice's status when the notice covers the
                    // event date and its overwrite flag matches how the register row was made:
                    // OverwriteManual for manual rows, OverwriteAutomatic for automatic ones. The
                    // server's DefaultAbsenceCode fills any remaining gap.
                    if (Options.UseAbsence_Stat_TimeTable)
                    {
                        SQL +=
    @"
, IsNull(
    (
   Select Top 1 IsNull((
	Case 
		When Absence_Stat_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
		When Absence_Stat_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
		When Absence_Stat_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
		When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Stat_Register.status
	End), SkemaBrikkerAdminServers.DefaultAbsenceCode) As status
    From Absence_Stat_Register
	Left Join Absence_AdminAbsentNotices ON (Absence_AdminAbsentNotices.SLI_ID = Absence_Stat_Register.SLI_ID) 
        And (Absence_Stat_TimeTableNewEntries.RealStartDate Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)
    Where 
    (Absence_Stat_Register.SkemaBrikkerAdminServers_ID = Absence_Stat_Timetable_Students.SkemaBrikkerAdminServers_ID)
    And (Absence_Stat_Register.SkemaBegivenhed_ID = Absence_Stat_Timetable_Students.SkemaBegivenhed_ID) 
    And (Absence_Stat_Register.SLI_ID = Absence_Stat_Timetable_Students.SLI_ID)
    )
    , SkemaBrikkerAdminServers.DefaultAbsenceCode
) As AbsenceStatus
";
                    }
                    else
                    {
                        // Otherwise Absence_Register is consulted first with the same precedence,
                        // then Absence_Stat_Register, then DefaultAbsenceCode. Example: with no
                        // Absence_Register row but a stat row with status 3 the result is 3, and
                        // with neither row it is the default code. Under UseAbsence_TimeTable the
                        // SkemaBrikker names in this text are renamed to the Absence_Timetable
                        // tables further down.
                        SQL +=
    @"
, IsNull(
    (
   Select Top 1 IsNull((
	Case 
		When Absence_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
		When Absence_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
		When Absence_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
		When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Register.status
	End), SkemaBrikkerAdminServers.DefaultAbsenceCode) As status
    From Absence_Register
	Left Join Absence_AdminAbsentNotices ON (Absence_AdminAbsentNotices.SLI_ID = Absence_Register.SLI_ID) 
        And (SkemaBrikkerNewEntries.RealStartDate Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)
    Where 
    (Absence_Register.SkemaBrikkerAdminServers_ID = SkemaBrikker_Students.SkemaBrikkerAdminServers_ID)
    And (Absence_Register.SkemaBegivenhed_ID = SkemaBrikker_Students.SkemaBegivenhed_ID) 
    And (Absence_Register.SLI_ID = SkemaBrikker_Students.SLI_ID)
    )
    , IsNull(
	 (
    Select Top 1 IsNull((
	Case 
		When Absence_Stat_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
		When Absence_Stat_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
		When Absence_Stat_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
		When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Stat_Register.status
	End), SkemaBrikkerAdminServers.DefaultAbsenceCode) As status
    From Absence_Stat_Register
	Left Join Absence_AdminAbsentNotices ON (Absence_AdminAbsentNotices.SLI_ID = Absence_Stat_Register.SLI_ID) 
        And (SkemaBrikkerNewEntries.RealStartDate Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)
    Where 
    (Absence_Stat_Register.SkemaBrikkerAdminServers_ID = SkemaBrikker_Students.SkemaBrikkerAdminServers_ID)
    And (Absence_Stat_Register.SkemaBegivenhed_ID = SkemaBrikker_Students.SkemaBegivenhed_ID) 
    And (Absence_Stat_Register.SLI_ID = SkemaBrikker_Students.SLI_ID)
    )
	, SkemaBrikkerAdminServers.DefaultAbsenceCode)
) As AbsenceStatus
";
                    }
                }

                // TooLate is looked up for the student's SLI_ID and the event. The value -1 means
                // no record, the same as the default AbsenceTooLateInt used when the option is
                // off.
                if (Options.Absence_TooLate && Options.ObjectType == ObjectTypes.Personal)
                {
                    SQL += @", IsNull((SELECT Top 1 TooLate FROM Absence_TimeTable_Students As Dummy Where (Dummy.ID = SkemaBrikker_Students.SLI_ID) And (Dummy.SkemaBrikkerAdminServers_ID = SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID) and (Dummy.SkemaBegivenhed_ID = SkemaBrikkerNewEntries.SkemaBegivenhed_ID)), -1) As TooLate " + "\r\n";
                }

                // Verified is selected for every object type, not only Personal.
                if (Options.Absence_Verified)
                {
                    if (Options.UseAbsence_TimeTable)
                    {
                        // With UseAbsence_TimeTable the bare Verified column is read from the
                        // joined tables.
                        SQL += @", Verified " + "\r\n";
                    }
                    else
                    {
                        // Otherwise the first matching Absence_TimetableNewEntries row supplies
                        // the value, with 'False' when there is none. Under
                        // UseAbsence_Stat_TimeTable, the last Replace below points this table name
                        // at the stat table.
                        SQL += @", IsNull((SELECT Top 1 Verified FROM Absence_TimetableNewEntries As Dummy Where (Dummy.SkemaBrikkerAdminServers_ID = SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID) and (Dummy.SkemaBegivenhed_ID = SkemaBrikkerNewEntries.SkemaBegivenhed_ID)), 'False') As Verified " + "\r\n";
                    }
                }

                if (Options.InternetBlock)
                {
                    // blocked is the ID of a matching InternetBlock row, or 0 when there is none.
                    // TimeTable treats any text other than "0" as blocked.
                    SQL += @", ISNULL((SELECT TOP 1 ID FROM InternetBlock Where SkemaBrikkerAdminServers_ID = SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID and SkemaBegivenhed_ID = SkemaBrikkerNewEntries.SkemaBegivenhed_ID), 0) AS blocked " + "\r\n";

                }

                // The add-on info is a left join, so events without it still appear, with DBNull
                // in UMS_HomeWork and UMS_Comments; TimeTable turns those into empty strings.
                SQL += @"
From SkemaBrikkerNewEntries
Join SkemaBrikkerAdminServers On SkemaBrikkerAdminServers.SkemaBrikkerAdminServers_ID = SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID
Left Outer Join TimeTableBlocks_AddonInfo On ((SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID = TimeTableBlocks_AddonInfo.SkemaBrikkerAdminServers_ID) And (SkemaBrikkerNewEntries.SkemaBegivenhed_ID = TimeTableBlocks_AddonInfo.SkemaBegivenhed_ID))
";
                // The link-table joins keep only entries linked to a student, teacher, room,
                // activity or subject, and they supply the tables that Options.SQLCriteria can
                // filter on. The Personal select list, the TooLate subquery and the Excluded
                // filter all name SkemaBrikker_Students, which is joined only in this branch.
                if (!Options.OnlyUse_NewEntries)
                {
                    // A student join yields one row per linked student and event, so an event can
                    // arrive as several rows, which the fold below merges.
                    if (Options.ObjectType == ObjectTypes.Personal)
                    {
                        SQL +=
                            @"
Join SkemaBrikker_Students On (SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID = SkemaBrikker_Students.SkemaBrikkerAdminServers_ID) And (SkemaBrikkerNewEntries.SkemaBegivenhed_ID = SkemaBrikker_Students.SkemaBegivenhed_ID)
";
                    }

                    // Employee and EmployeeWithoutTask share the teacher link table.
                    if ((Options.ObjectType == ObjectTypes.Employee) || (Options.ObjectType == ObjectTypes.EmployeeWithoutTask))
                    {
                        SQL +=
                            @"
Join SkemaBrikker_Teachers On (SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID = SkemaBrikker_Teachers.SkemaBrikkerAdminServers_ID) And (SkemaBrikkerNewEntries.SkemaBegivenhed_ID = SkemaBrikker_Teachers.SkemaBegivenhed_ID) 
";
                    }

                    if (Options.ObjectType == ObjectTypes.Room)
                    {
                        SQL +=
                            @"
Join SkemaBrikker_Rooms On (SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID = SkemaBrikker_Rooms.SkemaBrikkerAdminServers_ID) And (SkemaBrikkerNewEntries.SkemaBegivenhed_ID = SkemaBrikker_Rooms.SkemaBegivenhed_ID)
";
                    }

                    // With UseAbsence_Stat_TimeTable these joins are left out. The renaming below
                    // has no counterpart for SkemaBrikker_Activities or SkemaBrikker_Skolefag.
                    if ((Options.ObjectType == ObjectTypes.Activity) && (Options.UseAbsence_Stat_TimeTable == false))
                    {
                        SQL +=
                            @"
Join SkemaBrikker_Activities On (SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID = SkemaBrikker_Activities.SkemaBrikkerAdminServers_ID) And (SkemaBrikkerNewEntries.SkemaBegivenhed_ID = SkemaBrikker_Activities.SkemaBegivenhed_ID) 
";
                    }

                    // Subject requests join both the activity and the school-subject link tables,
                    // so the criteria can refer to either.
                    if ((Options.ObjectType == ObjectTypes.Subject) && (Options.UseAbsence_Stat_TimeTable == false))
                    {
                        SQL +=
                            @"
Join SkemaBrikker_Activities On (SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID = SkemaBrikker_Activities.SkemaBrikkerAdminServers_ID) And (SkemaBrikkerNewEntries.SkemaBegivenhed_ID = SkemaBrikker_Activities.SkemaBegivenhed_ID) 
Join SkemaBrikker_Skolefag On (SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID = SkemaBrikker_Skolefag.SkemaBrikkerAdminServers_ID) And (SkemaBrikkerNewEntries.SkemaBegivenhed_ID = SkemaBrikker_Skolefag.SkemaBegivenhed_ID) 
";
                    }
                }

                // (1 = 1) lets the optional criteria start with And whether or not any are given.
                // Options.SQLCriteria is inserted as raw SQL text, so it must be valid inside this
                // WHERE clause. It can use @GetDate and any joined table.
                SQL +=
    $@"
Where
(1 = 1)
{(string.IsNullOrWhiteSpace(Options.SQLCriteria) ? "" : "And " + Options.SQLCriteria)}
";

                // Check om vi skal hente fraværsdata 
                // skal ikke hente excluded data når det drejet sig om absence er understøttet idet det kun er aflyst data man kan se på consolen
                if (Options.UseAbsence_TimeTable || Options.UseAbsence_Stat_TimeTable)
                {
                    // In both absence modes excluded entries are left out. For Personal requests
                    // the student's own link must not be excluded either.
                    SQL += "\nAnd (SkemaBrikkerNewEntries.Excluded = 'False')\n";
                    if ((Options.ObjectType == ObjectTypes.Personal))
                    {
                        SQL += "\nAnd (SkemaBrikker_Students.Excluded = 'False')\n";
                    }
                }

                // The fold below depends on this order. Sorting on the entries' own
                // RealStartDateTime before the event ID keeps each event's rows adjacent, since
                // they share that column even when Personal rows select per-student times under
                // the same alias. Events with equal times are kept apart by the event ID.
                SQL +=
                    @" Order by SkemaBrikkerNewEntries.RealStartDateTime, SkemaBrikkerNewEntries.RealEndDateTime, SkemaBrikkerNewEntries.Skemabegivenhed_ID, SkemaBrikkerNewEntries.Activity, SkemaBrikkerNewEntries.ActivityDescription, SkemaBrikkerNewEntries.RoomID, SkemaBrikkerNewEntries.RoomNumber, SkemaBrikkerNewEntries.RoomName, SkemaBrikkerNewEntries.CPR";

                // Check om hvis absence data er true, så skal vi bruge fraværs tabellen
                if (Options.UseAbsence_TimeTable)
                {
                    // A case-insensitive text replacement over the whole batch. Every mention of
                    // these tables, in subqueries and in the criteria text as well, is pointed at
                    // the absence copies.
                    SQL = SQL.Replace("SkemaBrikker_Teachers", "Absence_Timetable_Teachers", StringComparison.OrdinalIgnoreCase);
                    SQL = SQL.Replace("SkemaBrikker_Students", "Absence_Timetable_Students", StringComparison.OrdinalIgnoreCase);
                    SQL = SQL.Replace("SkemaBrikkerNewEntries", "Absence_TimetableNewEntries", StringComparison.OrdinalIgnoreCase);


                }

                // If both absence options are set, the block above has already renamed the tables,
                // and only the fourth replacement still finds something to change.
                if (Options.UseAbsence_Stat_TimeTable)
                {
                    SQL = SQL.Replace("SkemaBrikker_Teachers", "Absence_Stat_Timetable_Teachers", StringComparison.OrdinalIgnoreCase);
                    SQL = SQL.Replace("SkemaBrikker_Students", "Absence_Stat_Timetable_Students", StringComparison.OrdinalIgnoreCase);
                    SQL = SQL.Replace("SkemaBrikkerNewEntries", "Absence_Stat_TimetableNewEntries", StringComparison.OrdinalIgnoreCase);
                    // Catches Absence_TimetableNewEntries from the Verified subquery or from the
                    // block above. The stat name does not contain this string, so the replacement
                    // cannot apply twice.
                    SQL = SQL.Replace("Absence_TimetableNewEntries", "Absence_Stat_TimetableNewEntries", StringComparison.OrdinalIgnoreCase);
                }

                // The timeout is set on the command. The adapter's SelectCommand is that same
                // command, so the second assignment sets the same value again.
                SqlCommand Command = new SqlCommand(SQL, LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
                SqlDataAdapter DataAdapter = new SqlDataAdapter(Command) { SelectCommand = { CommandTimeout = CommandTimeOut } };
                // Fill loads all rows into memory before the finally block closes the connection.
                // Everything after the try works only on the DataSet.
                DataAdapter.Fill(Dataset);
                // An empty result returns null; the finally block still closes the connection, and
                // the settings are not loaded on this path.
                if (Dataset.Tables[0].Rows.Count == 0)
                {
                    return null;
                }

                // Settings are loaded after the query so that the same open connection can be
                // reused. Later calls on this instance skip this step.
                if (!IsSchemaSettingsLoaded)
                {
                    LoadFormatAndContentSettings(LocalSQLDBConnection);
                    // IsSchemaSettingsLoaded is set only after both the load and the flag
                    // derivation succeed.
                    if (!SetSchemaBooleans())
                    {
                        return null;
                    }
                    IsSchemaSettingsLoaded = true;
                }
            }
            catch (Exception e)
            {
                // Builds a diagnostic entry listing the object type, criteria, the enabled absence
                // and block options, caller, language, error message, stack and the full SQL text.
                // It writes the entry to the event log under its own source before rethrowing.
                EventLog l2 = new EventLog { Source = "UMS Web" };
                string Ex = "";

                // Only options that are switched on are listed, one per line.
                if (Options.Absence_TooLate)
                {
                    Ex = Ex + "Absence_TooLate = " + Options.Absence_TooLate.ToString() + "\r\n";
                }
                if (Options.Absence_Status)
                {
                    Ex = Ex + "Absence_Status = " + Options.Absence_Status.ToString() + "\r\n";
                }
                if (Options.Absence_Verified)
                {
                    Ex = Ex + "Absence_Verified = " + Options.Absence_Verified.ToString() + "\r\n";
                }
                if (Options.InternetBlock)
                {
                    Ex = Ex + "InternetBlock = " + Options.InternetBlock.ToString() + "\r\n";
                }

                Ex = "\r\n" + Ex;
                l2.WriteEntry(
                    $"UserType = {Options.ObjectType}\r\nSQLCriteria = {Options.SQLCriteria}{Ex}\r\nCallerSystemName = {Options.CallerSystemName}\r\nLanguage = {Options.Language}\r\nError = {e.Message}\r\nStack = {e.StackTrace}\r\nSQL = {SQL}",
                    EventLogEntryType.Error);
                // throw; rethrows the original exception with its stack trace after logging.
                throw;
            }
            finally
            {
                // Runs on every exit from the try, early returns included, so the connection is
                // closed before any rows are processed.
                LocalSQLDBConnection.Close();
            }

            // Et timetable item har flere tabelrækker, så vi tæller hvor mange forskellige skemabegivenheder der findes,
            // da der skal reserveres plads til dem alle

            LastTimeTableEventID = "";
            // Counts events by ID changes between consecutive rows. IDs 7, 7, 9, 9, 9, 12 move the
            // count from -1 to 0, 1 and 2, so the result array gets 3 slots. This depends on the
            // ORDER BY keeping each event's rows together.
            foreach (DataRow CountRow in Dataset.Tables[0].Rows)
            {
                s = CountRow["SkemaBegivenhed_ID"].ToString();
                if (s != LastTimeTableEventID)
                {
                    TimeTableEntriesCount++;
                    LastTimeTableEventID = s;
                }
            }

            // Sized to the event count. Items are written from index 0 in event order, and dropped
            // events leave a shortfall at the end that the final resize removes.
            TimetableItem[] TimeTable = new TimetableItem[TimeTableEntriesCount + 1];
            // Events minus one; 2 in the example above.
            ArraySize = (int)TimeTableEntriesCount;

            //-------------------

            LastTimeTableEventID = Dataset.Tables[0].Rows[0]["SkemaBegivenhed_ID"].ToString();
            // Row 0's event values are preloaded, and LastTimeTableEventID is set equal to s. The
            // loop's first pass therefore sees no event change and keeps these values rather than
            // reading them again.
            s = Dataset.Tables[0].Rows[0]["SkemaBegivenhed_ID"].ToString();
            Event_Time = Dataset.Tables[0].Rows[0]["StartTime"].ToString();
            Event_EndTime = Dataset.Tables[0].Rows[0]["EndTime"].ToString();
            Event_Date = Dataset.Tables[0].Rows[0]["Dato"].ToString();
            Event_EndDate = Dataset.Tables[0].Rows[0]["EndDate"].ToString();
            AdminServerID = (int)Dataset.Tables[0].Rows[0]["SkemaBrikkerAdminServers_ID"];
            TimeTable_ID = Dataset.Tables[0].Rows[0]["SkemaBegivenhed_ID"].ToString();
            // Defaults to not blocked. It is overridden below only when InternetBlock was
            // requested.
            TimeTableBlocked = "False";
            // Fields first holds the raw lesson number. It is overwritten with the rendered lesson
            // numbers when the event's item is built.
            Fields = "";
            if (Dataset.Tables[0].Rows[0]["LEKTIONSNR"] != DBNull.Value)
            {
                Fields = Dataset.Tables[0].Rows[0]["LEKTIONSNR"].ToString();
            }
            if (Dataset.Tables[0].Rows[0]["Comments"] != DBNull.Value)
            {
                Comments = Dataset.Tables[0].Rows[0]["Comments"].ToString();
            }
            if (Dataset.Tables[0].Rows[0]["Homework"] != DBNull.Value)
            {
                Homework = Dataset.Tables[0].Rows[0]["Homework"].ToString();
            }
            if (Dataset.Tables[0].Rows[0]["Label"] != DBNull.Value)
            {
                Label = Dataset.Tables[0].Rows[0]["Label"].ToString();
            }
            if (Dataset.Tables[0].Rows[0]["BlockType"] != DBNull.Value)
            {
                BlockType = Dataset.Tables[0].Rows[0]["BlockType"].ToString();
            }
            if (Dataset.Tables[0].Rows[0]["UMS_Comments"] != DBNull.Value)
            {
                UMSComments = Dataset.Tables[0].Rows[0]["UMS_Comments"].ToString();
            }
            if (Dataset.Tables[0].Rows[0]["UMS_Homework"] != DBNull.Value)
            {
                UMSHomework = Dataset.Tables[0].Rows[0]["UMS_Homework"].ToString();
            }

            // These direct casts need non-null int, DateTime and bool values, and a DBNull throws
            // InvalidCastException. Among the numeric, date and flag columns read here, only
            // WhenUpdated is tested for DBNull.
            NumberOfParticipants = (int)Dataset.Tables[0].Rows[0]["NumberOfParticipants"];
            NumberOfTeachers = (int)Dataset.Tables[0].Rows[0]["NumberOfTeachers"];
            NumberOfRooms = (int)Dataset.Tables[0].Rows[0]["NumberOfRooms"];
            NumberOfActivities = (int)Dataset.Tables[0].Rows[0]["NumberOfActivities"];
            NumberOfCourses = (int)Dataset.Tables[0].Rows[0]["NumberOfCourses"];
            RealStartDate = (DateTime)Dataset.Tables[0].Rows[0]["RealStartDate"];
            RealEndDate = (DateTime)Dataset.Tables[0].Rows[0]["RealEndDate"];
            RealStartDateTime = (DateTime)Dataset.Tables[0].Rows[0]["RealStartDateTime"];
            RealEndDateTime = (DateTime)Dataset.Tables[0].Rows[0]["RealEndDateTime"];
            bAllowAbsence = (bool)Dataset.Tables[0].Rows[0]["AllowAbsence"];
            bAllDayEvent = (bool)Dataset.Tables[0].Rows[0]["AllDayEvent"];
            bOtherActivity = (bool)Dataset.Tables[0].Rows[0]["OtherActivity"];
            bExamEvent = (bool)Dataset.Tables[0].Rows[0]["ExamEvent"];
            bCensor = (bool)Dataset.Tables[0].Rows[0]["Censor"];
            bIsPrivate = (bool)Dataset.Tables[0].Rows[0]["IsPrivate"];

            // A missing update time becomes DateTime.MinValue.
            if (Dataset.Tables[0].Rows[0]["WhenUpdated"] != DBNull.Value)
            {
                WhenUpdated = (DateTime)Dataset.Tables[0].Rows[0]["WhenUpdated"];
            }
            else
                WhenUpdated = DateTime.MinValue;

            // Absence and verified
            bVerified = false;
            // Items report -1 for both absence values when the option is off or the request is not
            // Personal.
            AbsenceTooLateInt = -1;
            AbsenceStatusInt = -1;

            // TooLate and AbsenceStatus exist in the result only for Personal requests, matching
            // the conditions under which the SQL added them.
            if ((Options.Absence_TooLate) && (Options.ObjectType == ObjectTypes.Personal))
            {
                AbsenceTooLateInt = (int)Dataset.Tables[0].Rows[0]["TooLate"];
            }

            if ((Options.Absence_Status) && (Options.ObjectType == ObjectTypes.Personal))
            {
                AbsenceStatusInt = (int)Dataset.Tables[0].Rows[0]["AbsenceStatus"];
            }

            // The column is read as "verified". DataRow lookup falls back to a case-insensitive
            // match, so it finds the selected Verified column.
            if (Options.Absence_Verified)
            {
                bVerified = (bool)Dataset.Tables[0].Rows[0]["verified"];
            }

            if (Options.InternetBlock)
            {
                // blocked holds an ID or 0 and is compared as text, so any value other than "0"
                // marks the event blocked.
                if (Dataset.Tables[0].Rows[0]["blocked"].ToString() != "0")
                {
                    TimeTableBlocked = "True";
                }
                else
                {
                    TimeTableBlocked = "False";
                }
            }

            // From here on the counter is the index of the last stored item, and the first stored
            // event goes to index 0.
            TimeTableEntriesCount = -1;

            // find the default admin server settings
            FormatAndContent FAC;
            DataRow Row = null;

            // Takes the first settings item linked to the first row's admin server. If no item is
            // linked, FAC is null and the member access below throws NullReferenceException, so
            // every admin server in the result must be linked to settings.
            FAC = FormatAndContents.Where(x => x.AdminServerIDs.Contains(AdminServerID)).FirstOrDefault();

            // A language given in Options takes priority; EmtyLanguage means the settings item's
            // language is used.
            if (Options.Language == LanguageTypes.EmtyLanguage)
            {
                TempLanguageID = FAC.LanguageID;
            }
            else
            {
                TempLanguageID = Options.Language;
            }

            // Chooses the three templates for the requested object type. Any other ObjectType
            // leaves them empty, and no Add method runs for its rows.
            switch (Options.ObjectType)
            {
                case ObjectTypes.Personal:
                    SkemeBrikkeEntryLocation = FAC.StudentLocation;
                    SkemeBrikkeSubjectLocation = FAC.StudentSubject;
                    SkemeBrikkeTeacherLocation = FAC.StudentTeacher;
                    break;
                case ObjectTypes.Employee:
                case ObjectTypes.EmployeeWithoutTask:
                    SkemeBrikkeEntryLocation = FAC.EmployeeLocation;
                    SkemeBrikkeSubjectLocation = FAC.EmployeeSubject;
                    SkemeBrikkeTeacherLocation = FAC.EmployeeTeacher;
                    break;
                case ObjectTypes.Room:
                    SkemeBrikkeEntryLocation = FAC.RoomLocation;
                    SkemeBrikkeSubjectLocation = FAC.RoomSubject;
                    SkemeBrikkeTeacherLocation = FAC.RoomTeacher;
                    break;
                case ObjectTypes.Activity:
                case ObjectTypes.Subject:
                    SkemeBrikkeEntryLocation = FAC.ActivityLocation;
                    SkemeBrikkeSubjectLocation = FAC.ActivitySubject;
                    SkemeBrikkeTeacherLocation = FAC.ActivityTeacher;
                    break;
            }

            // Working copies for the first event. Later events copy the templates again at their
            // first row.
            SkemaBrikkeEntryLocation = SkemeBrikkeEntryLocation;
            SkemaBrikkeSubjectLocation = SkemeBrikkeSubjectLocation;
            SkemaBrikkeTeacherLocation = SkemeBrikkeTeacherLocation;

            // Der er ikke sat nogen begrænsning på hvor mange forskellige data der må være for en enkelt tidtabelseevent
            // men der er en forskel på hvad der er tilknyttet en elev, lærer eller klasselokale.
            // Derfor tjekker vi på event ID og holder rækkerne sammen,
            // og når event ID ændrer sig, skrives resten i timetable array

            for (int RowIndex = 0; RowIndex < Dataset.Tables[0].Rows.Count; RowIndex++)
            {
                Row = Dataset.Tables[0].Rows[RowIndex];

                // A change of admin server reloads FAC, the language and the templates. FAC
                // applies from the current row on, while the working template strings take the new
                // templates at the next event start.
                if (LastAdminServerID != (int)Row["SkemaBrikkerAdminServers_ID"])
                {
                    // FirstOrDefault runs immediately, so the lambda reads the current row.
                    FAC = FormatAndContents.Where(x => x.AdminServerIDs.Contains((int)Row["SkemaBrikkerAdminServers_ID"])).FirstOrDefault();

                    if (Options.Language == LanguageTypes.EmtyLanguage)
                    {
                        TempLanguageID = FAC.LanguageID;
                    }
                    else
                    {
                        TempLanguageID = Options.Language;
                    }

                    switch (Options.ObjectType)
                    {
                        case ObjectTypes.Personal:
                            SkemeBrikkeEntryLocation = FAC.StudentLocation;
                            SkemeBrikkeSubjectLocation = FAC.StudentSubject;
                            SkemeBrikkeTeacherLocation = FAC.StudentTeacher;
                            break;
                        case ObjectTypes.Employee:
                        case ObjectTypes.EmployeeWithoutTask:
                            SkemeBrikkeEntryLocation = FAC.EmployeeLocation;
                            SkemeBrikkeSubjectLocation = FAC.EmployeeSubject;
                            SkemeBrikkeTeacherLocation = FAC.EmployeeTeacher;
                            break;
                        case ObjectTypes.Room:
                            SkemeBrikkeEntryLocation = FAC.RoomLocation;
                            SkemeBrikkeSubjectLocation = FAC.RoomSubject;
                            SkemeBrikkeTeacherLocation = FAC.RoomTeacher;
                            break;
                        case ObjectTypes.Activity:
                        case ObjectTypes.Subject:
                            SkemeBrikkeEntryLocation = FAC.ActivityLocation;
                            SkemeBrikkeSubjectLocation = FAC.ActivitySubject;
                            SkemeBrikkeTeacherLocation = FAC.ActivityTeacher;
                            break;
                    }

                    // Remembered so that consecutive rows from the same server skip the lookup.
                    LastAdminServerID = (int)Row["SkemaBrikkerAdminServers_ID"];
                }

                // True at the first row of every event after the first, because
                // LastTimeTableEventID still holds the previous row's ID while s holds this row's.
                // All per-event values are reset here and read from this row.
                if (LastTimeTableEventID != s)
                {
                    SkemaBrikkeEntryLocation = SkemeBrikkeEntryLocation;
                    SkemaBrikkeSubjectLocation = SkemeBrikkeSubjectLocation;
                    SkemaBrikkeTeacherLocation = SkemeBrikkeTeacherLocation;
                    SkemaBrikkeBodyLocation.Clear();
                    // Resetting each value before reading it keeps an option that is off from
                    // carrying over the previous event's value.
                    TimeTableBlocked = "False";
                    bVerified = false;
                    AbsenceStatusInt = -1;
                    Comments = "";
                    Homework = "";
                    Label = "";
                    BlockType = "";
                    UMSComments = "";
                    UMSHomework = "";
                    Fields = "";

                    if (Row["Comments"] != DBNull.Value)
                    {
                        Comments = Row["Comments"].ToString();
                    }
                    if (Row["Homework"] != DBNull.Value)
                    {
                        Homework = Row["Homework"].ToString();
                    }
                    if (Row["Label"] != DBNull.Value)
                    {
                        Label = Row["Label"].ToString();
                    }
                    if (Row["BlockType"] != DBNull.Value)
                    {
                        BlockType = Row["BlockType"].ToString();
                    }
                    if (Row["UMS_Comments"] != DBNull.Value)
                    {
                        UMSComments = Row["UMS_Comments"].ToString();
                    }
                    if (Row["UMS_Homework"] != DBNull.Value)
                    {
                        UMSHomework = Row["UMS_Homework"].ToString();
                    }

                    // Event-level values come from the event's first row only. The event's later
                    // rows only add to the accumulator arrays.
                    Event_Time = Row["StartTime"].ToString();
                    Event_EndTime = Row["EndTime"].ToString();
                    Event_Date = Row["Dato"].ToString();
                    Event_EndDate = Row["EndDate"].ToString();
                    AdminServerID = (int)Row["SkemaBrikkerAdminServers_ID"];
                    TimeTable_ID = Row["SkemaBegivenhed_ID"].ToString();
                    NumberOfParticipants = (int)Row["NumberOfParticipants"];
                    NumberOfTeachers = (int)Row["NumberOfTeachers"];
                    NumberOfRooms = (int)Row["NumberOfRooms"];
                    NumberOfActivities = (int)Row["NumberOfActivities"];
                    NumberOfCourses = (int)Row["NumberOfCourses"];
                    RealStartDate = (DateTime)Row["RealStartDate"];
                    RealEndDate = (DateTime)Row["RealEndDate"];
                    RealStartDateTime = (DateTime)Row["RealStartDateTime"];
                    RealEndDateTime = (DateTime)Row["RealEndDateTime"];
                    bAllowAbsence = (bool)Row["AllowAbsence"];
                    bAllDayEvent = (bool)Row["AllDayEvent"];
                    bOtherActivity = (bool)Row["OtherActivity"];
                    bExamEvent = (bool)Row["ExamEvent"];
                    bCensor = (bool)Row["Censor"];
                    bIsPrivate = (bool)Row["IsPrivate"];
                    if (Row["LEKTIONSNR"] != DBNull.Value)
                    {
                        Fields = Row["LEKTIONSNR"].ToString();
                    }

                    if (Row["WhenUpdated"] != DBNull.Value)
                    {
                        WhenUpdated = (DateTime)Row["WhenUpdated"];
                    }
                    else
                        WhenUpdated = DateTime.MinValue;

                    // The same Personal-only reads as in the preload, repeated for each new event.
                    if ((Options.Absence_TooLate) && (Options.ObjectType == ObjectTypes.Personal))
                    {
                        AbsenceTooLateInt = (int)Row["TooLate"];
                    }

                    if ((Options.Absence_Status) && (Options.ObjectType == ObjectTypes.Personal))
                    {
                        AbsenceStatusInt = (int)Row["AbsenceStatus"];
                    }

                    if (Options.Absence_Verified)
                    {
                        bVerified = (bool)Row["verified"];
                    }

                    if (Options.InternetBlock)
                    {
                        if (Row["blocked"].ToString() != "0")
                        {
                            TimeTableBlocked = "True";
                        }
                        else
                        {
                            TimeTableBlocked = "False";
                        }
                    }
                }

                // Marks the current row's event, which s still equals here, so the look-ahead
                // below can compare against it.
                LastTimeTableEventID = s;

                // Exactly one Add method runs per row, chosen by the object type, and it reads
                // FAC's Include flags for that kind.
                switch (Options.ObjectType)
                {
                    case ObjectTypes.Personal:
                        StudentAdd(Row, FAC);
                        break;
                    case ObjectTypes.Employee:
                    case ObjectTypes.EmployeeWithoutTask:
                        EmployeeAdd(Row, FAC);
                        break;
                    case ObjectTypes.Room:
                        RoomAdd(Row, FAC);
                        break;
                    case ObjectTypes.Activity:
                    case ObjectTypes.Subject:
                        ActivityAdd(Row, FAC);
                        break;
                }

                // BodyAdd runs for every object type and fills the Body arrays that ConcatBodyStr
                // renders at the event's end.
                BodyAdd(Row, FAC);

                // Look-ahead: s becomes the next row's event ID, or "" after the last row. The
                // empty string differs from any non-empty ID, so the final event is always closed.
                if (RowIndex == Dataset.Tables[0].Rows.Count - 1)
                {
                    s = "";
                }
                else
                {
                    s = Dataset.Tables[0].Rows[RowIndex + 1]["SkemaBegivenhed_ID"].ToString();
                }

                // The current row was the last of its event, so the accumulated values become one
                // item.
                if (s != LastTimeTableEventID)
                {
                    // All four flags go back to true before the Replace call, which clears only
                    // those whose placeholders received values. A subject template "<Course>" with
                    // no collected courses leaves SubjectStringEmpty true.
                    SubjectStringEmpty = true;
                    LocationStringEmpty = true;
                    BodyStringEmpty = true;
                    TeacherStringEmpty = true;
                    // TeacherStr serves below as scratch space for the teacher, comment and
                    // homework parts of the body.
                    TeacherStr = "";

                    // This switch mirrors the Add switch, so the Replace method reads the arrays
                    // filled for this event. Arguments go in the order subject, location, teacher,
                    // as the Replace signatures expect.
                    switch (Options.ObjectType)
                    {
                        case ObjectTypes.Personal:
                            StudentReplace(ref SkemaBrikkeSubjectLocation, ref SkemaBrikkeEntryLocation, ref SkemaBrikkeTeacherLocation,
                                FAC);
                            break;
                        case ObjectTypes.Employee:
                        case ObjectTypes.EmployeeWithoutTask:
                            EmployeeReplace(ref SkemaBrikkeSubjectLocation, ref SkemaBrikkeEntryLocation, ref SkemaBrikkeTeacherLocation,
                                FAC);
                            break;
                        case ObjectTypes.Room:
                            RoomReplace(ref SkemaBrikkeSubjectLocation, ref SkemaBrikkeEntryLocation, ref SkemaBrikkeTeacherLocation,
                                FAC);
                            break;
                        case ObjectTypes.Activity:
                        case ObjectTypes.Subject:
                            ActivityReplace(ref SkemaBrikkeSubjectLocation, ref SkemaBrikkeEntryLocation, ref SkemaBrikkeTeacherLocation,
                                FAC);
                            break;
                    }

                    // Lesson numbers are always rendered into Fields, which becomes the item's
                    // LessonNumberStr. They join the body only if ShowLessonNumber is set.
                    Fields = ConcatBodyStr(BodyLektionsnummer, BodyLektionsnummerCounter, BodyType.LessonNumber, TempLanguageID, Options.Prefix);

                    // The body order is fixed: room, label, block type, activity, activity
                    // description, short description, course, course description, level, lesson
                    // number, teachers, comments, homework.
                    if (FAC.ShowRoom)
                    {
                        SkemaBrikkeBodyLocation.Append(ConcatBodyStr(BodyRoom, BodyRoomCounter, BodyType.Room, TempLanguageID, Options.Prefix));
                    }
                    if (FAC.ShowLabel)
                    {
                        SkemaBrikkeBodyLocation.Append(ConcatBodyStr(BodyLabel, BodyLabelCounter, BodyType.Label, TempLanguageID, Options.Prefix));
                    }
                    if (FAC.ShowBlockType)
                    {
                        SkemaBrikkeBodyLocation.Append(ConcatBodyStr(BodyBlockType, BodyBlockTypeCounter, BodyType.BlockType, TempLanguageID, Options.Prefix));
                    }
                    // ShowActivity only controls rendering; BodyAdd collects activity values in
                    // any case.
                    if (FAC.ShowActivity)
                    {
                        SkemaBrikkeBodyLocation.Append(ConcatBodyStr(BodyActivity, BodyActivityCounter, BodyType.Activity, TempLanguageID, Options.Prefix));
                    }
                    if (FAC.ShowActivityDescription)
                    {
                        SkemaBrikkeBodyLocation.Append(ConcatBodyStr(BodyActivityDescription, BodyActivityDescriptionCounter, BodyType.ActivityDescription, TempLanguageID, Options.Prefix));
                    }
                    if (FAC.ShowActivityShortDescription)
                    {
                        SkemaBrikkeBodyLocation.Append(ConcatBodyStr(BodyActivityShortDescription, BodyActivityShortDescriptionCounter, BodyType.ActivityShortDescription, TempLanguageID, Options.Prefix));
                    }
                    if (FAC.ShowCourse)
                    {
                        SkemaBrikkeBodyLocation.Append(ConcatBodyStr(BodyCourse, BodyCourseCounter, BodyType.Course, TempLanguageID, Options.Prefix));
                    }
                    if (FAC.ShowCourseDescription)
                    {
                        SkemaBrikkeBodyLocation.Append(ConcatBodyStr(BodyCourseDescription, BodyCourseDescriptionCounter, BodyType.CourseDescription, TempLanguageID, Options.Prefix));
                    }
                    if (FAC.ShowCourseLevel)
                    {
                        SkemaBrikkeBodyLocation.Append(ConcatBodyStr(BodyCourseLevel, BodyCourseLevelCounter, BodyType.CourseLevel, TempLanguageID, Options.Prefix));
                    }

                    if (FAC.ShowLessonNumber)
                    {
                        SkemaBrikkeBodyLocation.Append(Fields);
                    }

                    // Teachers, comments and homework are added with AppendLine, so a line break
                    // follows their <br>. The earlier parts end with <br> only.
                    if (FAC.ShowTeachers)
                    {
                        TeacherStr = ConcatBodyStr(BodyTeacher, BodyTeacherCounter, BodyType.Teacher, TempLanguageID, Options.Prefix);
                        if (!string.IsNullOrEmpty(TeacherStr))
                        {
                            SkemaBrikkeBodyLocation.AppendLine(TeacherStr);
                        }
                    }
                    // Comments come in two parts: the collected per-row comments, then the event's
                    // single UMS comment.
                    if (FAC.ShowComments)
                    {
                        TeacherStr = ConcatBodyStr(BodyComments, BodyCommentsCounter, BodyType.Comments, TempLanguageID, Options.Prefix);
                        if (!string.IsNullOrEmpty(TeacherStr))
                        {
                            SkemaBrikkeBodyLocation.AppendLine(TeacherStr);
                        }

                        bool b = Options.Prefix;
                        // When both exist, the UMS comment continues the comment block: a space is
                        // written and its label is suppressed. With Prefix in English, "Comment:
                        // Bring book<br>" and a line break are followed by " Room changed<br>" and
                        // a line break. Without regular comments the UMS comment gets its own
                        // "Comment: " label.
                        if (BodyCommentsCounter > 0 && !string.IsNullOrEmpty(UMSComments))
                        {
                            SkemaBrikkeBodyLocation.Append(' ');
                            b = false;
                        }
                        // A one-element array lets ConcatBodyStr render the single string. An
                        // empty UMSComments renders as "" and nothing is appended.
                        TeacherStr = ConcatBodyStr(new string[] { UMSComments }, 1, BodyType.UMS_Comments, TempLanguageID, b);
                        if (!string.IsNullOrEmpty(TeacherStr))
                        {
                            SkemaBrikkeBodyLocation.AppendLine(TeacherStr);
                        }
                    }
                    // Homework is built the same way, with UMSHomework continuing the collected
                    // homework lines.
                    if (FAC.ShowHomework)
                    {
                        TeacherStr = ConcatBodyStr(BodyHomework, BodyHomeworkCounter, BodyType.Homework, TempLanguageID, Options.Prefix);
                        if (!string.IsNullOrEmpty(TeacherStr))
                        {
                            SkemaBrikkeBodyLocation.AppendLine(TeacherStr);
                        }

                        // The prefix is turned off only when collected homework exists and the UMS
                        // homework is non-empty.
                        bool b = Options.Prefix;
                        if (BodyHomeworkCounter > 0 && !string.IsNullOrEmpty(UMSHomework))
                        {
                            SkemaBrikkeBodyLocation.Append(' ');
                            b = false;
                        }
                        TeacherStr = ConcatBodyStr(new string[] { UMSHomework }, 1, BodyType.UMS_Homework, TempLanguageID, b);
                        if (!string.IsNullOrEmpty(TeacherStr))
                        {
                            SkemaBrikkeBodyLocation.AppendLine(TeacherStr);
                        }
                    }

                    // Only the subject is trimmed, and only of spaces: " Math " becomes "Math".
                    // Location and teacher keep their spacing.
                    if (SkemaBrikkeSubjectLocation == null)
                    {
                        SkemaBrikkeSubjectLocation = "";
                    }
                    else
                    {
                        SkemaBrikkeSubjectLocation = SkemaBrikkeSubjectLocation.Trim(' ');
                    }
                    if (SkemaBrikkeTeacherLocation == null)
                    {
                        SkemaBrikkeTeacherLocation = "";
                    }
                    if (SkemaBrikkeEntryLocation == null)
                    {
                        SkemaBrikkeEntryLocation = "";
                    }

                    // For all-day events the subject falls back to the first row's Comments when
                    // no subject placeholder was filled. An all-day event with an empty subject
                    // and Comments "Holiday" gets the subject "Holiday"; with empty comments as
                    // well it is dropped below.
                    if (bAllDayEvent)
                    {
                        if (SubjectStringEmpty)
                            SkemaBrikkeEventSubjectLocation = Comments;
                        else
                            SkemaBrikkeEventSubjectLocation = SkemaBrikkeSubjectLocation;
                    }

                    // Ordinary events are always stored, all-day events only with a non-empty
                    // subject. Dropped events are counted in NoSubjectCounter so the array can be
                    // shrunk.
                    if ((!string.IsNullOrEmpty(SkemaBrikkeEventSubjectLocation)) || (!bAllDayEvent))
                    {
                        // Pre-increment puts the first stored event at index 0, since the counter
                        // was reset to -1.
                        TimeTableEntriesCount++;
                        // Activity, both descriptions and Room are rendered without labels but
                        // still end in <br>, unlike the template-filled Subject, Location and
                        // Teacher fields.
                        TimeTable[TimeTableEntriesCount] = new TimetableItem
                        {
                            FormatAndContent_ID = FAC.ID,
                            LanguageID = FAC.LanguageID,
                            Color = FAC.Color,
                            SetCategory = FAC.SetCategory,
                            WhenUpdatedNotifyInterval = FAC.WhenUpdatedNotifyInterval,
                            TimeTableDate = Event_Date,
                            TimeTableEndDate = Event_EndDate,
                            TimeTableRealDate = RealStartDate,
                            TimeTableRealEndDate = RealEndDate,
                            TimeTableRealStartDateTime = RealStartDateTime,
                            TimeTableRealEndDateTime = RealEndDateTime,
                            StartTime = Event_Time,
                            EndTime = Event_EndTime,
                            Subject = SkemaBrikkeSubjectLocation,
                            Location = SkemaBrikkeEntryLocation,
                            Teacher = SkemaBrikkeTeacherLocation,
                            Body = SkemaBrikkeBodyLocation.ToString(),
                            AdminServerId = AdminServerID,
                            TimetableId = TimeTable_ID,
                            LessonNumberStr = Fields,
                            Activity = ConcatBodyStr(BodyActivity, BodyActivityCounter, BodyType.Activity, TempLanguageID, false),
                            ActivityDescription = ConcatBodyStr(BodyActivityDescription, BodyActivityDescriptionCounter, BodyType.ActivityDescription, TempLanguageID, false),
                            ActivityShortDescription = ConcatBodyStr(BodyActivityShortDescription, BodyActivityShortDescriptionCounter, BodyType.ActivityShortDescription, TempLanguageID, false),
                            TimeTableBlocked = bool.Parse(TimeTableBlocked),
                            Homework = Homework,
                            Comment = Comments,
                            Label = Label,
                            BlockType = BlockType,
                            Room = ConcatBodyStr(BodyRoom, BodyRoomCounter, BodyType.Room, TempLanguageID, false),
                            UmsHomework = UMSHomework,
                            UmsComment = UMSComments,
                            Verified = bVerified,
                            AbsenceStatus = AbsenceStatusInt,
                            AbsenceTooLate = AbsenceTooLateInt,
                            AllowAbsence = bAllowAbsence,
                            AllDayEvent = bAllDayEvent,
                            OtherActivity = bOtherActivity,
                            ExamEvent = bExamEvent,
                            Censor = bCensor,
                            IsPrivate = bIsPrivate,
                            MultipleDayEvent = false,

                            NumberOfParticipants = NumberOfParticipants,
                            NumberOfTeachers = NumberOfTeachers,
                            NumberOfRooms = NumberOfRooms,
                            NumberOfActivities = NumberOfActivities,
                            NumberOfCourses = NumberOfCourses,
                            WhenUpdated = WhenUpdated
                        };

                        // When the subject template filled nothing and comments are shown, the
                        // first row's comment becomes the subject. For an all-day event the
                        // assignment further down replaces this with the same fallback rule.
                        if (FAC.ShowComments && SubjectStringEmpty)
                        {
                            TimeTable[TimeTableEntriesCount].Subject = Comments;
                        }

                        // The literal color "(No category)" turns SetCategory off for the item,
                        // whatever the setting says.
                        if (FAC.Color == "(No category)")
                        {
                            TimeTable[TimeTableEntriesCount].SetCategory = false;
                        }

                        if (bAllDayEvent)
                        {
                            TimeTable[TimeTableEntriesCount].Subject = SkemaBrikkeEventSubjectLocation;
                        }

                        // The date strings are compared as text, and any difference marks the item
                        // as spanning several days.
                        if (Event_Date != Event_EndDate)
                        {
                            TimeTable[TimeTableEntriesCount].MultipleDayEvent = true;
                        }

                        // NoSubject is filled only for Danish and English settings languages. The
                        // item's LanguageID comes from FAC, not from Options.Language.
                        if(string.IsNullOrWhiteSpace(TimeTable[TimeTableEntriesCount].Subject))
                        {
                            switch(TimeTable[TimeTableEntriesCount].LanguageID)
                            {
                                case LanguageTypes.DanishLang:
                                    TimeTable[TimeTableEntriesCount].NoSubject = "Intet emne";
                                    break;
                                case LanguageTypes.EnglishLang:
                                case LanguageTypes.EnglishDevLang:
                                    TimeTable[TimeTableEntriesCount].NoSubject = "No subject";
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // A dropped event still reaches Initvars below, so its values do not leak
                        // into the next event.
                        NoSubjectCounter++;
                    }

                    // Clears all accumulator arrays and counters so the next event starts empty.
                    // This must happen for stored and dropped events alike.
                    Initvars();


                    // The teacher string and body are cleared here. The subject and location
                    // copies are refreshed from the templates at the next event start.
                    SkemaBrikkeTeacherLocation = "";
                    SkemaBrikkeBodyLocation.Clear();
                }
            }

            // The finally block already closed the connection, and Close on a closed SqlConnection
            // has no effect.
            LocalSQLDBConnection.Close();

            // here we resize the array if relevant data is removed
            if (NoSubjectCounter > 0)
            {
                // Keeps the first ArraySize - NoSubjectCounter + 1 items, which is exactly the
                // number stored. With 3 events and 1 dropped, that is 2 - 1 + 1 = 2.
                Array.Resize(ref TimeTable, ArraySize - NoSubjectCounter + 1);
                // If every event was dropped, the array has length zero, and that is reported as
                // null.
                if (TimeTable.Length == 0)
                {
                    TimeTable = null;
                }
            }

            // bAllDayEvent still holds the last event's flag. This throws only when every event
            // was dropped and the last one was all-day, and the message points to comments, the
            // fallback subject for such events.
            if ((bAllDayEvent) && (TimeTable == null))
            {
                throw new Exception("Try to include comments in body of appointments");
            }

            // Null only on the paths above; otherwise every slot holds an item.
            return TimeTable;

        }
        //-------------------

        public void Initvars()
        {
            // Empties every accumulator array and zeroes every counter; TimeTable calls it after
            // each event. ResetArrays clears the arrays in place and returns the same instance, so
            // these assignments keep the same array objects.
            SubjectActivity = ResetArrays(SubjectActivity);
            SubjectActivityDescription = ResetArrays(SubjectActivityDescription);
            SubjectActivityShortDescription = ResetArrays(SubjectActivityShortDescription);
            SubjectCourse = ResetArrays(SubjectCourse);
            SubjectCourseDescription = ResetArrays(SubjectCourseDescription);
            SubjectTeacherName = ResetArrays(SubjectTeacherName);
            SubjectTeacherInitials = ResetArrays(SubjectTeacherInitials);
            SubjectRoom = ResetArrays(SubjectRoom);
            SubjectRoomName = ResetArrays(SubjectRoomName);
            SubjectComments = ResetArrays(SubjectComments);
            SubjectHomework = ResetArrays(SubjectHomework);
            SubjectLabel = ResetArrays(SubjectLabel);
            SubjectBlockType = ResetArrays(SubjectBlockType);

            LocationActivity = ResetArrays(LocationActivity);
            LocationActivityDescription = ResetArrays(LocationActivityDescription);
            LocationActivityShortDescription = ResetArrays(LocationActivityShortDescription);
            LocationCourse = ResetArrays(LocationCourse);
            LocationCourseDescription = ResetArrays(LocationCourseDescription);
            LocationTeacherName = ResetArrays(LocationTeacherName);
            LocationTeacherInitials = ResetArrays(LocationTeacherInitials);
            LocationRoom = ResetArrays(LocationRoom);
            LocationRoomName = ResetArrays(LocationRoomName);
            LocationComments = ResetArrays(LocationComments);
            LocationHomework = ResetArrays(LocationHomework);
            LocationLabel = ResetArrays(LocationLabel);
            LocationBlockType = ResetArrays(LocationBlockType);

            TeacherActivity = ResetArrays(TeacherActivity);
            TeacherActivityDescription = ResetArrays(TeacherActivityDescription);
            TeacherActivityShortDescription = ResetArrays(TeacherActivityShortDescription);
            TeacherCourse = ResetArrays(TeacherCourse);
            TeacherCourseDescription = ResetArrays(TeacherCourseDescription);
            TeacherName = ResetArrays(TeacherName);
            TeacherInitials = ResetArrays(TeacherInitials);
            TeacherRoom = ResetArrays(TeacherRoom);
            TeacherRoomName = ResetArrays(TeacherRoomName);
            TeacherComments = ResetArrays(TeacherComments);
            TeacherHomework = ResetArrays(TeacherHomework);
            TeacherLabel = ResetArrays(TeacherLabel);
            TeacherBlockType = ResetArrays(TeacherBlockType);

            ActivityActivity = ResetArrays(ActivityActivity);
            ActivityActivityDescription = ResetArrays(ActivityActivityDescription);
            ActivityActivityShortDescription = ResetArrays(ActivityActivityShortDescription);
            ActivityCourse = ResetArrays(ActivityCourse);
            ActivityCourseDescription = ResetArrays(ActivityCourseDescription);
            ActivityName = ResetArrays(ActivityName);
            ActivityInitials = ResetArrays(ActivityInitials);
            ActivityRoom = ResetArrays(ActivityRoom);
            ActivityRoomName = ResetArrays(ActivityRoomName);
            ActivityComments = ResetArrays(ActivityComments);
            ActivityHomework = ResetArrays(ActivityHomework);
            ActivityLabel = ResetArrays(ActivityLabel);
            ActivityBlockType = ResetArrays(ActivityBlockType);

            // Arrays and counters must be reset together. AddToArr writes at the counter but
            // checks for duplicates by scanning the contents, so leftover values would be treated
            // as duplicates and skipped.
            SubjectActivityCounter = 0;
            SubjectActivityDescriptionCounter = 0;
            SubjectActivityShortDescriptionCounter = 0;
            SubjectCourseCounter = 0;
            SubjectCourseDescriptionCounter = 0;
            SubjectTeacherNameCounter = 0;
            SubjectTeacherInitialsCounter = 0;
            SubjectRoomCounter = 0;
            SubjectRoomNameCounter = 0;
            SubjectCommentsCounter = 0;
            SubjectHomeworkCounter = 0;
            SubjectLabelCounter = 0;
            SubjectBlockTypeCounter = 0;

            LocationActivityCounter = 0;
            LocationActivityDescriptionCounter = 0;
            LocationActivityShortDescriptionCounter = 0;
            LocationCourseCounter = 0;
            LocationCourseDescriptionCounter = 0;
            LocationTeacherNameCounter = 0;
            LocationTeacherInitialsCounter = 0;
            LocationRoomCounter = 0;
            LocationRoomNameCounter = 0;
            LocationCommentsCounter = 0;
            LocationHomeworkCounter = 0;
            LocationLabelCounter = 0;
            LocationBlockTypeCounter = 0;

            TeacherActivityCounter = 0;
            TeacherActivityDescriptionCounter = 0;
            TeacherActivityShortDescriptionCounter = 0;
            TeacherCourseCounter = 0;
            TeacherCourseDescriptionCounter = 0;
            TeacherNameCounter = 0;
            TeacherInitialsCounter = 0;
            TeacherRoomCounter = 0;
            TeacherRoomNameCounter = 0;
            TeacherCommentsCounter = 0;
            TeacherHomeworkCounter = 0;
            TeacherLabelCounter = 0;
            TeacherBlockTypeCounter = 0;

            ActivityActivityCounter = 0;
            ActivityActivityDescriptionCounter = 0;
            ActivityActivityShortDescriptionCounter = 0;
            ActivityCourseCounter = 0;
            ActivityCourseDescriptionCounter = 0;
            ActivityNameCounter = 0;
            ActivityInitialsCounter = 0;
            ActivityRoomCounter = 0;
            ActivityRoomNameCounter = 0;
            ActivityCommentsCounter = 0;
            ActivityHomeworkCounter = 0;
            ActivityLabelCounter = 0;
            ActivityBlockTypeCounter = 0;

            // Body arrays are reset the same way. Without this, BodyAdd would see the last event's
            // values as duplicates and skip them.
            BodyActivity = ResetArrays(BodyActivity);
            BodyActivityDescription = ResetArrays(BodyActivityDescription);
            BodyActivityShortDescription = ResetArrays(BodyActivityShortDescription);
            BodyCourse = ResetArrays(BodyCourse);
            BodyCourseDescription = ResetArrays(BodyCourseDescription);
            BodyTeacher = ResetArrays(BodyTeacher);
            BodyLektionsnummer = ResetArrays(BodyLektionsnummer);
            BodyComments = ResetArrays(BodyComments);
            BodyCourseLevel = ResetArrays(BodyCourseLevel);
            BodyHomework = ResetArrays(BodyHomework);
            BodyLabel = ResetArrays(BodyLabel);
            BodyBlockType = ResetArrays(BodyBlockType);
            BodyRoom = ResetArrays(BodyRoom);

            // Zeroing these counters also makes ConcatBodyStr return "" for every body part until
            // new values arrive.
            BodyActivityCounter = 0;
            BodyActivityDescriptionCounter = 0;
            BodyActivityShortDescriptionCounter = 0;
            BodyCourseCounter = 0;
            BodyCourseDescriptionCounter = 0;
            BodyTeacherCounter = 0;
            BodyLektionsnummerCounter = 0;
            BodyCommentsCounter = 0;
            BodyCourseLevelCounter = 0;
            BodyHomeworkCounter = 0;
            BodyLabelCounter = 0;
            BodyBlockTypeCounter = 0;
            BodyRoomCounter = 0;
        }

        /// <summary>
        /// Sets entries to null from index 0 up to the first null, relying on the arrays being
        /// filled contiguously from the start. {"A", "B", null, ...} has two slots cleared before
        /// the loop stops, instead of walking all 10000. Returns the array it was given.
        /// </summary>
        public static string[] ResetArrays(string[] Str)
        {
            // The bound i <= TimeTableMaxArrSize - 1 covers indices 0 to 9999, so the extra top
            // slot is not visited.
            for (int i = 0; i <= TimeTableMaxArrSize - 1; i++)
            {
                // The first null marks the end of the stored values, since AddToArr and BodyAdd
                // write only at the counter position.
                if (Str[i] == null) break;
                Str[i] = null;
            }
            // The same array instance is returned; callers assign it back to the field it came
            // from.
            return Str;
        }
    }
}
