/*
 * Account entry of username, properties and cookies; the JsonProperty names fix the JSON keys, so
 * renaming a C# property still reads saved data.
 */
namespace torsaTix.Core.Helpers
{
    using System.Collections.Generic;

    using global::MvvmCross;

    using Newtonsoft.Json;

    [Preserve(AllMembers = true)]
    public class User
    {
        [JsonProperty("Username")]
        public string Username { get; set; }

        [JsonProperty("Properties")]
        public Dictionary<string, string> Properties { get; set; }

        [JsonProperty("Cookies")]
        public Dictionary<string, string> Cookies { get; set; }
    }
}
