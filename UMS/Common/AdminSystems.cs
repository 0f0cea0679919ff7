namespace UMS.Common
{
    /// <summary>The administrative systems users are read from (Students.AdminSystems_ID).</summary>
    public enum AdminSystems
    {
        Brugeradministration,
        Lectio,
        Ludus_Webservice,
        Microsoft_Office_365,
        Uddannelse_og_Forskning,
        esas,
        Aladdin,
        PowerSchool,
        STADS,
        SkemaBrikker,
        iSBU,
        MultiUsers
    }
}
