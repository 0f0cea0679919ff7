/*
 * Deserialization root holding the $schema string and the releases-index list, whose elements
 * become DotNetRelease objects.
 */
using System.Collections.Generic;

namespace dalleFen.Helper.Setup.Models
{
    public class DotNetReleases
    {
        [Newtonsoft.Json.JsonProperty("$schema")]
        public string schema { get; set; }

        [Newtonsoft.Json.JsonProperty("releases-index")]
        public List<DotNetRelease> releasesindex { get; set; }
    }
}
