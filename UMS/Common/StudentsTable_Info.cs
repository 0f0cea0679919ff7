/*
 * A plain holder for a user's name, postal address, phone numbers and mail addresses; every field
 * is a settable string with no checks or defaults, so a field that is never set stays null.
 */
namespace UMS.Common
{
    /// <summary>Contact information of a user, read from the Students table.</summary>
    public class StudentsTable_Info
    {
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Area { get; set; }
        public string Street { get; set; }
        public string PhoneNumber { get; set; }
        public string MobilePhone { get; set; }
        public string InternalPhone { get; set; }
        public string AlternateEmail { get; set; }
        public string PrivateMail { get; set; }
        public string WorkMail { get; set; }
    }
}
