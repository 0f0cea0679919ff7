namespace UMS.Common.Absence
{
    /// <summary>
    /// Attendance status of a lesson, as the absence tables store it (Absence_Color_settings.Type,
    /// the absence registrations' status). The first four are the ones the web site shows in colour.
    /// </summary>
    public enum AbsenceCodes
    {
        Present = 0,
        Late = 1,
        Legal = 2,
        Illegal = 3,
        Absence = 4,
        Company = 5,
        Sick = 6,
        SickWithMedicalCertificate = 7
    }
}
