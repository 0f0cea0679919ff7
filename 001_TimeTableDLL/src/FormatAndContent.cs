/*
 * Declares two enums and a settings class that is made only of public fields and has no methods.
 * The class pairs a row of Show flags, which mostly match BodyType members by name, with a grid of
 * Include flags. The grid has four regions (Employee, Student, Room, Activity), each with Subject,
 * Location and Teacher groups, and each group holds thirteen flags plus a string that starts
 * empty. These three group names match three of the four StringType members; Body has no group.
 * Every flag starts false, so a new instance selects nothing until its fields are set.
 */
using System.Collections.Generic;
using UMS.Common;

namespace TimeTableDLL
{
    /// <summary>
    /// Members take implicit values 0 to 14 in declaration order, so Activity is 0 and Room is 14.
    /// ActivityShortDescription is 9, after Homework, not next to ActivityDescription. Inserting or
    /// reordering members shifts these numbers for anything that stores or casts them as integers.
    /// </summary>
    public enum BodyType
    {
        Activity,
        ActivityDescription,
        Course,
        CourseDescription,
        LessonNumber,
        Teacher,
        Comments,
        CourseLevel,
        Homework,
        ActivityShortDescription,
        /// <summary>
        /// UMS_Comments and UMS_Homework are the two members with no matching Show flag in
        /// FormatAndContent.
        /// </summary>
        UMS_Comments,
        UMS_Homework,
        Label,
        BlockType,
        Room
    }

    /// <summary>
    /// Implicit values run Subject 0, Location 1, Body 2, Teacher 3.
    /// </summary>
    public enum StringType
    {
        Subject,
        Location,
        Body,
        Teacher
    }

    /// <summary>
    /// Every member is a public field, so any holder of an instance can change it, and no
    /// combination is checked here. For example, two flags in one group, such as TeacherName and
    /// TeacherInitials, may both be true.
    /// </summary>
    public class FormatAndContent
    {
        public int ID;
        public bool SetCategory;

        /// <summary>
        /// Starts as an empty list rather than null, so callers can add to it or enumerate it
        /// without a null check unless the field is reassigned.
        /// </summary>
        public List<int> AdminServerIDs = new List<int>();
        /// <summary>
        /// Defaults to Swedish, while ControlOptions.Language has no initializer and starts at the
        /// zero value of LanguageTypes.
        /// </summary>
        public LanguageTypes LanguageID = LanguageTypes.Swedish;

        // FORMAT
        //  Colors
        public string Color = "(No category)";

        //  Content
        public bool ShowActivity;
        /// <summary>
        /// Together with ShowActivity above, this row has thirteen Show flags. They match BodyType
        /// members by name, except that ShowTeachers pairs with Teacher. Color above starts as the
        /// literal text (No category) rather than an empty string.
        /// </summary>
        public bool ShowActivityDescription;
        public bool ShowActivityShortDescription;
        public bool ShowCourse;
        public bool ShowCourseDescription;
        public bool ShowTeachers;
        public bool ShowLessonNumber;
        public bool ShowComments;
        public bool ShowCourseLevel;
        public bool ShowHomework;
        public bool ShowLabel;
        public bool ShowBlockType;
        public bool ShowRoom;

        /// <summary>
        /// Starts at 3; no range is enforced here, so zero or negative values can be stored.
        /// </summary>
        public int WhenUpdatedNotifyInterval = 3;

        #region Employee
        /// <summary>
        /// Employee Subject group: thirteen flags in the order that every group in all four regions
        /// repeats, followed by the EmployeeSubject string.
        /// </summary>
        public bool IncludeEmployeeSubjectActivity;
        public bool IncludeEmployeeSubjectActivityDescription;
        public bool IncludeEmployeeSubjectActivityShortDescription;
        public bool IncludeEmployeeSubjectCourse;
        public bool IncludeEmployeeSubjectCourseDescription;
        public bool IncludeEmployeeSubjectTeacherName;
        /// <summary>
        /// TeacherName and TeacherInitials, like Room and RoomName, are separate flags, so both,
        /// either or neither can be set.
        /// </summary>
        public bool IncludeEmployeeSubjectTeacherInitials;
        public bool IncludeEmployeeSubjectRoom;
        public bool IncludeEmployeeSubjectRoomName;
        public bool IncludeEmployeeSubjectComments;
        public bool IncludeEmployeeSubjectHomework;
        public bool IncludeEmployeeSubjectLabel;
        public bool IncludeEmployeeSubjectBlockType;
        /// <summary>
        /// Starts empty rather than null, as do the other eleven group strings, so string
        /// operations on it need no null check.
        /// </summary>
        public string EmployeeSubject = "";

        /// <summary>
        /// Employee Location group, with the same thirteen-flag order as the Subject group above.
        /// </summary>
        public bool IncludeEmployeeLocationActivity;
        public bool IncludeEmployeeLocationActivityDescription;
        public bool IncludeEmployeeLocationActivityShortDescription;
        public bool IncludeEmployeeLocationCourse;
        public bool IncludeEmployeeLocationCourseDescription;
        public bool IncludeEmployeeLocationTeacherName;
        public bool IncludeEmployeeLocationTeacherInitials;
        public bool IncludeEmployeeLocationRoom;
        public bool IncludeEmployeeLocationRoomName;
        public bool IncludeEmployeeLocationComments;
        public bool IncludeEmployeeLocationHomework;
        public bool IncludeEmployeeLocationLabel;
        public bool IncludeEmployeeLocationBlockType;
        public string EmployeeLocation = "";

        /// <summary>
        /// Employee Teacher group. Here Teacher appears both as the group name and inside the
        /// TeacherName and TeacherInitials flags, so IncludeEmployeeTeacherTeacherName is the
        /// TeacherName flag of the Teacher group.
        /// </summary>
        public bool IncludeEmployeeTeacherActivity;
        public bool IncludeEmployeeTeacherActivityDescription;
        public bool IncludeEmployeeTeacherActivityShortDescription;
        public bool IncludeEmployeeTeacherCourse;
        public bool IncludeEmployeeTeacherCourseDescription;
        public bool IncludeEmployeeTeacherTeacherName;
        public bool IncludeEmployeeTeacherTeacherInitials;
        public bool IncludeEmployeeTeacherRoom;
        public bool IncludeEmployeeTeacherRoomName;
        public bool IncludeEmployeeTeacherComments;
        public bool IncludeEmployeeTeacherHomework;
        public bool IncludeEmployeeTeacherLabel;
        public bool IncludeEmployeeTeacherBlockType;
        public string EmployeeTeacher = "";

        #endregion

        #region Student
        /// <summary>
        /// Student region repeats the Employee layout field for field under the Student prefix. A
        /// flag added to one group has no counterpart in the other groups until it is added to each
        /// of them by hand.
        /// </summary>
        public bool IncludeStudentSubjectActivity;
        public bool IncludeStudentSubjectActivityDescription;
        public bool IncludeStudentSubjectActivityShortDescription;
        public bool IncludeStudentSubjectCourse;
        public bool IncludeStudentSubjectCourseDescription;
        public bool IncludeStudentSubjectTeacherName;
        public bool IncludeStudentSubjectTeacherInitials;
        public bool IncludeStudentSubjectRoom;
        public bool IncludeStudentSubjectRoomName;
        public bool IncludeStudentSubjectComments;
        public bool IncludeStudentSubjectHomework;
        public bool IncludeStudentSubjectLabel;
        public bool IncludeStudentSubjectBlockType;
        public string StudentSubject = "";

        /// <summary>
        /// Student Location group, with the same thirteen flags and a trailing string.
        /// </summary>
        public bool IncludeStudentLocationActivity;
        public bool IncludeStudentLocationActivityDescription;
        public bool IncludeStudentLocationActivityShortDescription;
        public bool IncludeStudentLocationCourse;
        public bool IncludeStudentLocationCourseDescription;
        public bool IncludeStudentLocationTeacherName;
        public bool IncludeStudentLocationTeacherInitials;
        public bool IncludeStudentLocationRoom;
        public bool IncludeStudentLocationRoomName;
        public bool IncludeStudentLocationComments;
        public bool IncludeStudentLocationHomework;
        public bool IncludeStudentLocationLabel;
        public bool IncludeStudentLocationBlockType;
        public string StudentLocation = "";

        /// <summary>
        /// Student Teacher group, with the same thirteen flags and a trailing string.
        /// </summary>
        public bool IncludeStudentTeacherActivity;
        public bool IncludeStudentTeacherActivityDescription;
        public bool IncludeStudentTeacherActivityShortDescription;
        public bool IncludeStudentTeacherCourse;
        public bool IncludeStudentTeacherCourseDescription;
        public bool IncludeStudentTeacherTeacherName;
        public bool IncludeStudentTeacherTeacherInitials;
        public bool IncludeStudentTeacherRoom;
        public bool IncludeStudentTeacherRoomName;
        public bool IncludeStudentTeacherComments;
        public bool IncludeStudentTeacherHomework;
        public bool IncludeStudentTeacherLabel;
        public bool IncludeStudentTeacherBlockType;
        public string StudentTeacher = "";
        #endregion

        #region Room
        /// <summary>
        /// Room region repeats the layout again. Room is both the region prefix and a flag name, so
        /// IncludeRoomSubjectRoom is the Room flag of the Room region's Subject group, and
        /// IncludeRoomSubjectRoomName is its RoomName flag.
        /// </summary>
        public bool IncludeRoomSubjectActivity;
        public bool IncludeRoomSubjectActivityDescription;
        public bool IncludeRoomSubjectActivityShortDescription;
        public bool IncludeRoomSubjectCourse;
        public bool IncludeRoomSubjectCourseDescription;
        public bool IncludeRoomSubjectTeacherName;
        public bool IncludeRoomSubjectTeacherInitials;
        public bool IncludeRoomSubjectRoom;
        public bool IncludeRoomSubjectRoomName;
        public bool IncludeRoomSubjectComments;
        public bool IncludeRoomSubjectHomework;
        public bool IncludeRoomSubjectLabel;
        public bool IncludeRoomSubjectBlockType;
        public string RoomSubject = "";

        /// <summary>
        /// Room Location group, with the same thirteen flags and a trailing string.
        /// </summary>
        public bool IncludeRoomLocationActivity;
        public bool IncludeRoomLocationActivityDescription;
        public bool IncludeRoomLocationActivityShortDescription;
        public bool IncludeRoomLocationCourse;
        public bool IncludeRoomLocationCourseDescription;
        public bool IncludeRoomLocationTeacherName;
        public bool IncludeRoomLocationTeacherInitials;
        public bool IncludeRoomLocationRoom;
        public bool IncludeRoomLocationRoomName;
        public bool IncludeRoomLocationComments;
        public bool IncludeRoomLocationHomework;
        public bool IncludeRoomLocationLabel;
        public bool IncludeRoomLocationBlockType;
        public string RoomLocation = "";

        /// <summary>
        /// Room Teacher group, with the same thirteen flags and a trailing string.
        /// </summary>
        public bool IncludeRoomTeacherActivity;
        public bool IncludeRoomTeacherActivityDescription;
        public bool IncludeRoomTeacherActivityShortDescription;
        public bool IncludeRoomTeacherCourse;
        public bool IncludeRoomTeacherCourseDescription;
        public bool IncludeRoomTeacherTeacherName;
        public bool IncludeRoomTeacherTeacherInitials;
        public bool IncludeRoomTeacherRoom;
        public bool IncludeRoomTeacherRoomName;
        public bool IncludeRoomTeacherComments;
        public bool IncludeRoomTeacherHomework;
        public bool IncludeRoomTeacherLabel;
        public bool IncludeRoomTeacherBlockType;
        public string RoomTeacher = "";
        #endregion

        #region Activity
        /// <summary>
        /// Activity region, the last of the four. Activity is both the region prefix and the first
        /// flag name, so IncludeActivitySubjectActivity is the Activity flag of the Activity
        /// region's Subject group.
        /// </summary>
        public bool IncludeActivitySubjectActivity;
        public bool IncludeActivitySubjectActivityDescription;
        public bool IncludeActivitySubjectActivityShortDescription;
        public bool IncludeActivitySubjectCourse;
        public bool IncludeActivitySubjectCourseDescription;
        public bool IncludeActivitySubjectTeacherName;
        public bool IncludeActivitySubjectTeacherInitials;
        public bool IncludeActivitySubjectRoom;
        public bool IncludeActivitySubjectRoomName;
        public bool IncludeActivitySubjectComments;
        public bool IncludeActivitySubjectHomework;
        public bool IncludeActivitySubjectLabel;
        public bool IncludeActivitySubjectBlockType;
        public string ActivitySubject = "";

        /// <summary>
        /// Activity Location group, with the same thirteen flags and a trailing string.
        /// </summary>
        public bool IncludeActivityLocationActivity;
        public bool IncludeActivityLocationActivityDescription;
        public bool IncludeActivityLocationActivityShortDescription;
        public bool IncludeActivityLocationCourse;
        public bool IncludeActivityLocationCourseDescription;
        public bool IncludeActivityLocationTeacherName;
        public bool IncludeActivityLocationTeacherInitials;
        public bool IncludeActivityLocationRoom;
        public bool IncludeActivityLocationRoomName;
        public bool IncludeActivityLocationComments;
        public bool IncludeActivityLocationHomework;
        public bool IncludeActivityLocationLabel;
        public bool IncludeActivityLocationBlockType;
        public string ActivityLocation = "";

        /// <summary>
        /// Activity Teacher group, with the same thirteen flags and a trailing string.
        /// </summary>
        public bool IncludeActivityTeacherActivity;
        public bool IncludeActivityTeacherActivityDescription;
        public bool IncludeActivityTeacherActivityShortDescription;
        public bool IncludeActivityTeacherCourse;
        public bool IncludeActivityTeacherCourseDescription;
        public bool IncludeActivityTeacherTeacherName;
        public bool IncludeActivityTeacherTeacherInitials;
        public bool IncludeActivityTeacherRoom;
        public bool IncludeActivityTeacherRoomName;
        public bool IncludeActivityTeacherComments;
        public bool IncludeActivityTeacherHomework;
        public bool IncludeActivityTeacherLabel;
        public bool IncludeActivityTeacherBlockType;
        /// <summary>
        /// The last of the twelve group strings, which also starts empty.
        /// </summary>
        public string ActivityTeacher = "";
        #endregion
    }
}
