using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DocPacker.Templating.Context
{
    /// <summary>
    /// Class representing attributes in the final file manifest
    /// </summary>
    public class ManifestItem
    {
        /// <summary>
        /// Shown code never assigns this constant to Type.
        /// </summary>
        public const string TypeResource = "Resource";

        /// <summary>
        /// Initializes a new instance of the <see cref="ManifestItem"/> class.
        /// </summary>
        public ManifestItem() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManifestItem"/> class.
        /// </summary>
        /// <param name="file">The file to create the manifest from.</param>
        public ManifestItem(DocFile file)
        {
            // Both file and file.output must be non-null, or this constructor throws a
            // NullReferenceException.
            this.Type = file.type;
            this.Original = file.original;
            // Dependencies is written through JsonExtensionData, so each entry becomes an extra
            // property of the "output" object beside ".html", ".mta.json", ".json" and "resource".
            // A key equal to one of those names would clash with them. When it is null, no extra
            // properties are written. Assignment shares the source dictionary rather than copying
            // it.
            this.Output = new Output
            {
                Html = file.output.html,
                MtaJson = file.output.mtajson,
                TocJson = file.output.json,
                Resource = file.output.resource,
                Dependencies = file.output.Dependencies
            };

        }

        /// <summary>
        /// Gets or sets the type of the file.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the original path to the file.
        /// </summary>
        /// <value>
        /// The original path.
        /// </value>
        [JsonProperty("original")]
        public string Original { get; set; }

        /// <summary>
        /// Gets or sets the output paths for the file.
        /// </summary>
        /// <value>
        /// The output.
        /// </value>
        [JsonProperty("output")]
        public Output Output { get; set; }
    }

    /// <summary>
    /// Class representing the output attributes in the manifest
    /// </summary>
    public class Output
    {
        /// <summary>
        /// Gets or sets the final html path.
        /// </summary>
        /// <value>
        /// The HTML.
        /// </value>
        [JsonProperty(".html")]
        public string Html { get; set; }

        /// <summary>
        /// Gets or sets the MTA JSON path.
        /// </summary>
        /// <value>
        /// The MTA json.
        /// </value>
        [JsonProperty(".mta.json")]
        public string MtaJson { get; set; }

        /// <summary>
        /// Gets or sets a file that represents the current resource, this is usually used for media files.
        /// </summary>
        /// <value>
        /// The resource.
        /// </value>
        [JsonProperty("resource")]
        public string Resource { get; set; }

        /// <summary>
        /// Gets or sets the JSON path.
        /// </summary>
        /// <value>
        /// Gets or sets the JSON path.
        /// </value>
        [JsonProperty(".json")]
        public string TocJson { get; set; }

        //https://www.newtonsoft.com/json/help/html/T_Newtonsoft_Json_JsonExtensionDataAttribute.htm
        [JsonExtensionData]
        public Dictionary<string, object> Dependencies { get; set; }
    }
}
