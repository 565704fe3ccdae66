/*
 * Newtonsoft.Json mapping for a theme configuration's "external" array, whose entries each hold a
 * "uri" and an "output" string.
 */
using System;

namespace DocPacker.Templating.Context
{
    public class ThemeConfig
    {
        /// <summary>
        /// Stays null when the JSON lacks "external", because nothing initializes it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("external")]
        public System.Collections.Generic.List<ExternalItem> Externals { get; set; }
    }

    public class ExternalItem
    {
        [Newtonsoft.Json.JsonProperty("uri")]
        public string Uri { get; set; }
        [Newtonsoft.Json.JsonProperty("output")]
        public string Output { get; set; }
    }
}
