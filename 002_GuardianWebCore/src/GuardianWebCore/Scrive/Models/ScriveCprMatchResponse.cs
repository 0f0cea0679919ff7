/*
 * Request body and reply of the CPR match call, serialized in camelCase as "cpr" and "isMatch".
 */
using System.Net.Http.Headers;

namespace GuardianWebCore.Scrive.Models
{
    public class ScriveCprMatchResponse
    {
        public bool IsMatch { get; set; }
    }

    public class ScriveCprMatchRequest
    {
        public string Cpr { get; set; }
    }
}
