namespace UMS.Common.Office_365
{
    /// <summary>Kinds of Teams team that can be made for a group (Graph template per kind).</summary>
    public enum TeamTypes
    {
        Class,
        Standard,
        EducationStaff,
        EducationPLC,
        Custom
    }
}
