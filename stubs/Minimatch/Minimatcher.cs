// Stand-in for the Minimatch package, which no registry here serves: only the members that
// DocPacker's IgnoreList calls, with the matching handed on to the DotNet.Glob package.
namespace Minimatch
{
    #region Using Namespaces

    using DotNet.Globbing;

    #endregion Using Namespaces

    /// <summary>
    /// Options for a <see cref="Minimatcher"/>
    /// </summary>
    public class Options
    {
        /// <summary>
        /// Gets or sets a value indicating whether a backslash in a path is taken as a folder separator
        /// </summary>
        public bool AllowWindowsPaths { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether case is ignored when matching
        /// </summary>
        public bool IgnoreCase { get; set; }
    }

    /// <summary>
    /// Matches paths against one glob pattern: * within a folder, ** across folders, ? and [ab]
    /// </summary>
    public class Minimatcher
    {
        private readonly Glob glob;

        private readonly Options options;

        /// <summary>
        /// Initializes a new instance of the <see cref="Minimatcher"/> class.
        /// </summary>
        /// <param name="pattern">The glob pattern</param>
        /// <param name="options">The matching options</param>
        public Minimatcher(string pattern, Options options)
        {
            this.options = options;
            var globOptions = new GlobOptions();
            globOptions.Evaluation.CaseInsensitive = this.options.IgnoreCase;
            this.glob = Glob.Parse(this.Normalize(pattern), globOptions);
        }

        /// <summary>
        /// Check whether the given path matches the pattern
        /// </summary>
        /// <param name="input">The path to check</param>
        /// <returns>Whether the path matches</returns>
        public bool IsMatch(string input)
        {
            return this.glob.IsMatch(this.Normalize(input));
        }

        private string Normalize(string path)
        {
            return this.options.AllowWindowsPaths ? path.Replace('\\', '/') : path;
        }
    }
}
