namespace DocPacker
{
    using System.Collections.Generic;

    /// <summary>
    /// Options for Packer
    /// </summary>
    public class PackerOption
    {
        /// <summary>
        /// Gets or sets a value indicating whether the source folder is a local git repository or subfolder within a git repository
        /// </summary>
        public bool Partial { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether search up the themes folder
        /// </summary>
        public bool SearchUp { get; set; }

        /// <summary>
        /// Gets or sets the path for source folder
        /// </summary>
        public string SourceFolder { get; set; }

        /// <summary>
        /// Gets or sets the path for output folder
        /// </summary>
        public string OutputFolder { get; set; }

        /// <summary>
        /// Gets or sets the path for source theme folder
        /// </summary>
        public string SourceThemeFolder { get; set; }

        /// <summary>
        /// Gets or sets the content type mapping file
        /// </summary>
        public IDictionary<string, string> TypeMapping { get; set; }
    }
}
