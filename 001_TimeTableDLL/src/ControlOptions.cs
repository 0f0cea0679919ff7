/*
 * Holds a set of public, mutable settings as plain fields with no logic; the two strings start
 * null, and the two enums start at their zero value.
 */
using UMS.Common;

namespace TimeTableDLL
{
    public class ControlOptions
    {
        public bool OnlyUse_NewEntries;
        public bool UseAbsence_TimeTable;
        public bool UseAbsence_Stat_TimeTable;
        public bool Absence_Status;
        public bool Absence_TooLate;
        public bool Absence_Verified;
        public bool InternetBlock;
        public bool Prefix;
        public string CallerSystemName;
        public string SQLCriteria;
        public LanguageTypes Language;
        public ObjectTypes ObjectType;
    }
}
