namespace DocPacker
{
    #region Using Namespaces

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using DocPacker.Utility;
    using Minimatch;

    #endregion Using Namespaces
    /// <summary>
    /// The matcher list is static, so every caller in the process shares the rules from the most
    /// recent load.
    /// </summary>
    internal class IgnoreList
    {
        private static List<Minimatcher> _ignoreFileList = new List<Minimatcher>();

        /// <summary>
        /// Load .dpignorefile and save the found ignore file list.
        /// </summary>
        /// <param name="file">Path of the .dpignore file.</param>
        /// <exception cref="System.ApplicationException">Ignore file can not be found.</exception>
        /// <returns>Nothing.</returns>
        public static void SetIgnoreFileList(string file, string themeFolder, string outputFolder)
        {
            ValidationHelper.NotNull(file, "file");
            ValidationHelper.NotNull(themeFolder, "themeFolder");
            ValidationHelper.NotNull(outputFolder, "outputFolder");

            if (!File.Exists(file))
            {
                throw new ApplicationException("ignore file cannot be found: " + file);
            }
            // The list is replaced only when a file is loaded, so a theme without a .dpignore
            // keeps the previous theme's rules.
            _ignoreFileList.Clear();

            foreach (var line in File.ReadAllLines(file))
            {
                if (string.IsNullOrWhiteSpace(line.Trim()) || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }

                var pattern = line.Trim();
                if (pattern.StartsWith("${THEMES}"))
                {
                    pattern = pattern.Replace("${THEMES}", themeFolder).Replace('\\', '/');
                }
                else
                {
                    if (!pattern.StartsWith("**/"))
                    {
                        pattern = Path.Combine(outputFolder, "**/", pattern);
                    }
                    else
                    {
                        pattern = Path.Combine(outputFolder, pattern);
                    }
                    pattern = pattern.Replace('\\', '/');
                }

                // Matching ignores case and accepts backslash paths, as produced by Directory
                // enumeration.
                _ignoreFileList.Add(new Minimatcher(pattern, new Options { AllowWindowsPaths = true, IgnoreCase = true }));
            }
        }

        /// <summary>
        /// Check if the given file is on ignore file list.
        /// </summary>
        /// <param name="filePath">File to check.</param>
        /// <returns>Whether the file is ignored.</returns>
        public static bool IfFileIgnored(string filePath)
        {
            ValidationHelper.NotNull(filePath, "filePath");
            return _ignoreFileList.Any(ignoreFileMatcher => ignoreFileMatcher.IsMatch(filePath));
        }

        /// <summary>
        /// Check if the given file is on ignore folder list.
        /// </summary>
        /// <param name="folderPath">Folder to check.</param>
        /// <returns>Whether the folder is ignored.</returns>
        public static bool IfFolderIgnored(string folderPath)
        {
            ValidationHelper.NotNull(folderPath, "folderPath");
            // Adding a trailing "/" lets a pattern that ends in "/" match a folder.
            return _ignoreFileList.Any(ignoreFileMatcher => ignoreFileMatcher.IsMatch(folderPath + "/"));    //Use the folderPath + "/" matcher for folders.
        }
    }
}
