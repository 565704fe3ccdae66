namespace DocPacker.Templating.Context
{
    /// <summary>
    /// Class representing global context of the site
    /// </summary>
    public class SiteContext
    {
        /// <summary>
        /// Gets or sets the root folder.
        /// </summary>
        /// <value>
        /// The root folder.
        /// </value>
        public string RootFolder { get; set; }

        /// <summary>
        /// Gets or sets the source folder.
        /// </summary>
        /// <value>
        /// The source folder.
        /// </value>
        public string SourceFolder { get; set; }

        /// <summary>
        /// Gets or sets the themes folder.
        /// </summary>
        /// <value>
        /// The themes folder.
        /// </value>
        public string ThemesFolder { get; set; }

        /// <summary>
        /// Gets or sets the output folder.
        /// </summary>
        /// <value>
        /// The output folder.
        /// </value>
        public string OutputFolder { get; set; }

        /// <summary>
        /// Gets or sets the resource manager.
        /// </summary>
        /// <value>
        /// The resource manager.
        /// </value>
        public ResourceManager ResourceManager { get; set; }
    }
}
