namespace UMS.Common
{
    /// <summary>The order users are listed in on merge letters.</summary>
    public enum SortOrder
    {
        NameSorted,
        FullNameSorted,
        SLI_IDSorted
    }
}
