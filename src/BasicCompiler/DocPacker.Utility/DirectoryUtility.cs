namespace DocPacker.Utility
{
    #region Using Namespaces

    using System;
    using System.IO;

    #endregion Using Namespaces

    /// <summary>
    /// Utility class for directory concern
    /// </summary>
    public static class DirectoryUtility
    {
        /// <summary>
        /// Search up for specific directory path from given base directory path
        /// </summary>
        /// <param name="baseFolder">base directory path</param>
        /// <param name="folderName">specific directory name</param>
        /// <returns>directory path that finded</returns>
        public static string SearchUpForDirectory(string baseFolder, string folderName)
        {
            ValidationHelper.NotEmpty(baseFolder, "baseFolder");
            ValidationHelper.NotEmpty(folderName, "folderName");

            // baseFolder itself is checked first. For example, with "C:\a\b" and "_themes" it
            // tries C:\a\b\_themes, then C:\a\_themes, then C:\_themes.
            string folder = Path.Combine(baseFolder, folderName);
            while (!Directory.Exists(folder))
            {
                baseFolder = Path.GetDirectoryName(baseFolder);
                // Path.GetDirectoryName returns null past the root, which ends the search with
                // null.
                if (String.IsNullOrEmpty(baseFolder))
                {
                    return null;
                }

                folder = Path.Combine(baseFolder, folderName);
            }

            return folder;
        }

        /// <summary>
        /// Copy whole directory structure
        /// </summary>
        /// <param name="sourceFolder">source directory path to copy from</param>
        /// <param name="targetFolder">target directory path to copy to</param>
        public static void CopyDirectory(string sourceFolder, string targetFolder)
        {
            ValidationHelper.NotEmpty(sourceFolder, "sourceFolder");
            ValidationHelper.NotEmpty(targetFolder, "targetFolder");

            // The target is only created after the source is known to exist, so a bad source
            // leaves nothing behind.
            if (!Directory.Exists(sourceFolder))
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceFolder);
            }

            Directory.CreateDirectory(targetFolder);
            CopyFilesRecursively(new DirectoryInfo(sourceFolder), new DirectoryInfo(targetFolder));
        }

        /// <summary>
        /// Create parent folder for specific file and normalize the file path
        /// </summary>
        /// <param name="parentFolder">parent folder path to create</param>
        /// <param name="filename">the specific file path to be normalized</param>
        /// <returns>normalized file path</returns>
        public static string CreateParentFolderAndNormalize(string parentFolder, string filename)
        {
            ValidationHelper.NotEmpty(parentFolder, "parentFolder");
            ValidationHelper.NotEmpty(filename, "filename");

            // An absolute filename replaces parentFolder in Path.Combine.
            try
            {
                // The Uri round trip turns the combined path into a local path before it is made
                // absolute.
                string processed = Path.GetFullPath(new Uri(Path.Combine(parentFolder, filename)).LocalPath);
                Directory.CreateDirectory(Path.GetDirectoryName(processed));
                return processed;
            }
            catch
            {
                // Any failure, whether an invalid path or a folder that cannot be created, yields
                // an empty string, so callers must check for it.
                return String.Empty;
            }
        }

        /// <summary>
        /// Clone the directory content to target
        /// </summary>
        /// <param name="source">source directory to copy</param>
        /// <param name="target">taget directory for copy</param>
        private static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            // Subfolders are recreated even when empty. Existing files in the target are
            // overwritten.
            foreach (DirectoryInfo dir in source.GetDirectories())
            {
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
            }

            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
            }
        }
    }
}
