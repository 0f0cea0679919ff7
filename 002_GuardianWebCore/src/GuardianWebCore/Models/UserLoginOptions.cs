/*
 * Pairs one LoginType with the external Guid used for that login.
 */
using UMS;

namespace GuardianWebCore.Models
{
    public class UserLoginOptions
    {
        public LoginType LoginType { get; set; }
        public Guid ExternalId { get; set; }
    }
}
