namespace UMS.Data.Models.Absence.Students
{
    /// <summary>A student's minutes in a period: all lessons, and those present, late, legal or illegal absent.</summary>
    public class StudentAbsence
    {
        public float TotalMinutes { get; set; }
        public float Present { get; set; }
        public float Late { get; set; }
        public float Legal { get; set; }
        public float Illegal { get; set; }
    }

    /// <summary>A student's minutes in one week of a period (one bar of the bar chart).</summary>
    public class StudentAbsenceWeek : StudentAbsence
    {
        public int Year { get; set; }
        public int Week { get; set; }
    }

    /// <summary>An activity a student took part in during a period, and its activity type.</summary>
    public class StudentAbsencePrActivity
    {
        public int SLI_ID { get; set; }
        public string activity { get; set; }
        public string activityType { get; set; }
    }

    /// <summary>Who a set of student days belongs to.</summary>
    public class StudentAbsenceDaysStudent
    {
        public int SLI_ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A student's days in a period.</summary>
    public class StudentAbsenceDaysInfo
    {
        public StudentAbsenceDaysStudent Info { get; set; }
        public StudentAbsenceDayWithReasons[] Days { get; set; }
    }

    /// <summary>One day of a student: the lesson minutes it had, and the minutes absent.</summary>
    public class StudentAbsenceDay
    {
        public DateTime Date { get; set; }
        public int AvailableMinutes { get; set; }
        public int AbsenceMinutes { get; set; }
    }

    /// <summary>One day of a student with the reasons the student, the office and the teachers gave.</summary>
    public class StudentAbsenceDayWithReasons : StudentAbsenceDay
    {
        public string[] StudentReasons { get; set; }
        public string[] AdminReasons { get; set; }
        public string[] TeacherReasons { get; set; }
    }
}
