/*
 * Stores arbitrary objects in the ASP.NET Core session as System.Text.Json strings and reads them
 * back; a missing key yields default(T) instead of throwing.
 */
using Microsoft.AspNetCore.Http;
using System.Text;
using System.Text.Json;

namespace GuardianWebCore.Utils
{
    public static class SessionExtension
    {
        public static void SetObjectSession(this Microsoft.AspNetCore.Http.ISession session, string key, object value)
        {
            session.SetString(key, JsonSerializer.Serialize(value));
        }

        public static T GetObjectFromSession<T>(this Microsoft.AspNetCore.Http.ISession session, string key)
        {
            var value = session.GetString(key);
            return value == null ? default : JsonSerializer.Deserialize<T>(value);
        }
    }
}
