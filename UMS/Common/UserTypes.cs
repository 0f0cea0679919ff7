namespace UMS.Common
{
    /// <summary>The kinds of user, as Students.UserTypes_ID stores them.</summary>
    public enum UserTypes
    {
        Employee = 0,
        Student = 1,
        Multi = 2,
        Guest = 3,
        Teacher = 4,
        Employee_Private = 5,
        Employee_External = 6
    }
}
