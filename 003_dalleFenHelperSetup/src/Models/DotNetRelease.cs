/*
 * Maps one releases-index entry, binding its hyphenated JSON names to properties through
 * JsonProperty.
 */
using Newtonsoft.Json;

namespace dalleFen.Helper.Setup.Models
{
    public class DotNetRelease
    {
        [JsonProperty("channel-version")]
        public string channelversion { get; set; }

        [JsonProperty("latest-release")]
        public string latestrelease { get; set; }
    }
}
