namespace DocPacker.Utility
{
    #region Using Namespaces

    using System;
    using System.IO;
    using System.Threading.Tasks;

    #endregion Using Namespaces

    /// <summary>
    /// Util class for File operation
    /// </summary>
    public static class FileUtility
    {
        #region Methods

        /// <summary>
        /// Read file content in async way
        /// </summary>
        /// <param name="filename">file path to read</param>
        /// <returns>file's content</returns>
        public static async Task<string> ReadFileAsync(string filename)
        {
            ValidationHelper.NotEmpty(filename, "filename");
            // File.OpenText reads UTF-8 and honours a byte order mark if one is present.
            using (var reader = File.OpenText(filename))
            {
                return await reader.ReadToEndAsync();
            }
        }

        /// <summary>
        /// Read file content
        /// </summary>
        /// <param name="filename">file path to read</param>
        /// <returns>file's content</returns>
        public static string ReadFile(string filename)
        {
            ValidationHelper.NotEmpty(filename, "filename");
            using (var reader = File.OpenText(filename))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Write content to file name, in async way
        /// </summary>
        /// <param name="filename">file path to write</param>
        /// <param name="content">content to write</param>
        /// <returns>Nothing</returns>
        public static async Task WriteFileAsync(string filename, string content)
        {
            ValidationHelper.NotEmpty(filename, "filename");
            // An empty content string is allowed and produces an empty file.
            ValidationHelper.NotNull(content, "content");

            // File.CreateText truncates an existing file and writes UTF-8 without a byte order
            // mark.
            using (var writer = File.CreateText(filename))
            {
                await writer.WriteAsync(content);
            }
        }

        /// <summary>
        /// Check if the file is existence
        /// </summary>
        /// <param name="parentFolder">parent folder path of the specific file</param>
        /// <param name="filename">file path to check</param>
        /// <returns>normalized file path if file is existing</returns>
        /// <exception cref="System.IO.FileNotFoundException">thrown when file is not existing</exception>
        public static string EnsureFileExistsAndNormalize(string parentFolder, string filename)
        {
            ValidationHelper.NotEmpty(parentFolder, "parentFolder");
            ValidationHelper.NotEmpty(filename, "filename");

            // An absolute filename replaces parentFolder in Path.Combine. The returned path is
            // absolute and has its ".." segments resolved.
            string processed = Path.GetFullPath(new Uri(Path.Combine(parentFolder, filename)).LocalPath);

            if (!File.Exists(processed))
            {
                // The message quotes the caller's inputs, not the resolved path.
                throw new FileNotFoundException(string.Format("Cannot find file {0} in path {1}", filename, parentFolder));
            }

            return processed;
        }

        #endregion Methods
    }
}
