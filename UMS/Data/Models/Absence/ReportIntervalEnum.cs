namespace UMS.Data.Models.Absence
{
    /// <summary>
    /// The period an absence report covers, stored as its number (PAP_Settings.TimeIntervalForCalculation)
    /// and sent as its number by the web pages. The parts name one period in several ways; each
    /// name shares its period's value. 0 is the period the user picks by two dates.
    /// </summary>
    public enum ReportIntervalEnum
    {
        Interval = 0,
        CustomInterval = Interval,
        ChooseInterval = Interval,
        Range = Interval,
        Custom = Interval,
        DateToDate = Interval,
        Last30Days = 1,
        OneMonth = Last30Days,
        Last7Days = 2,
        ThisMonth = 3,
        Mixed = 4,
        Mix = Mixed,
        LastMonth = 5,
        PreviousMonth = LastMonth,
        Last8Weeks = 6,
        LastWeeks = Last8Weeks,
        EverythineFromStartOfLearningPeriod = 7,
        AllTime = EverythineFromStartOfLearningPeriod,
        EducationPeriodLearninggroup = 8,
        UddannelsesForløb = EducationPeriodLearninggroup,
        SchoolPeriod = 9,
        Forløb = SchoolPeriod,
        CurrentYearFirstWeeksSchoolPeriode = 10,
        FromStartOfTheYearUnitlCurrentMonth = CurrentYearFirstWeeksSchoolPeriode,
        CurrentSemester = 11,
        Semester = CurrentSemester,
        Last2Months = 12,
        Current = 13,
        Interval90 = 14
    }

    public static class Enumeration
    {
        /// <summary>
        /// The text of an enum value: the first name declared with that value, so that a value
        /// with several names always gives the same text.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            var field = value.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .FirstOrDefault(f => f.GetValue(null).Equals(value));
            return field?.Name ?? value.ToString();
        }
    }
}
