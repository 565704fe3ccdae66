/*
 * Models one entry of the .manifest JSON array that Packer reads: a type, an original path and
 * output paths. JsonProperty maps keys such as ".html" that aren't valid C# names; any other
 * output keys land in Dependencies.
 */
namespace DocPacker
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class DocFile
    {
        public string type { get; set; }

        public string original { get; set; }

        public Output output { get; set; }
    }

    public class Output
    {
        [JsonProperty(".mta.json")]
        public string mtajson { get; set; }

        [JsonProperty(".html")]
        public string html { get; set; }

        [JsonProperty(".json")]
        public string json { get; set; }

        [JsonProperty("resource")]
        public string resource { get; set; }

        /// <summary>
        /// Gets or sets a list of dependency files for particular file
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, object> Dependencies { get; set; }
    }
}
