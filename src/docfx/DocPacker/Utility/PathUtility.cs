/*
 * Path helpers that normalize paths for comparison and caching, compute forward-slash relative
 * URLs, search ancestor folders and test containment. Inputs pass through Uri and
 * Path.GetFullPath, so a relative folder is resolved against the current directory.
 */
using System;
using System.IO;

namespace DocPacker.Utility
{
    public static class PathUtility
    {
        public static string NormalizeDirectoryPath(string folder)
        {
            ValidationHelper.NotEmpty(folder, "folder");
            // The trailing separator is trimmed so "docs\" and "docs" normalize to the same
            // string.
            return Path.GetFullPath(new Uri(Path.Combine(Environment.CurrentDirectory, folder)).LocalPath)
                .TrimEnd(Path.DirectorySeparatorChar);
        }

        public static string MakeRelativePath(string basePath, string absolutePath, bool isDirectoryBase = false)
        {
            // A missing base returns the target unchanged; a missing target returns null.
            if (string.IsNullOrEmpty(basePath))
                return absolutePath;

            if (string.IsNullOrEmpty(absolutePath))
                return null;

            // With isDirectoryBase a separator is appended so the base is read as a folder;
            // otherwise its last segment is treated as a file. Example: base "C:\a\b" and target
            // "C:\a\b\c.css" give "b/c.css" as a file base and "c.css" as a folder base.
            if (!basePath.EndsWith("/") && !basePath.EndsWith("\\") && isDirectoryBase)
            {
                basePath = basePath + Path.DirectorySeparatorChar.ToString();
            }

            var baseUri = new Uri(Path.GetFullPath(basePath));
            var targetUri = new Uri(Path.GetFullPath(absolutePath));

            // Problem caused by the different Uri based on different schema
            if (baseUri.Scheme != targetUri.Scheme)
            {
                return absolutePath;
            }

            // MakeRelativeUri escapes characters such as spaces as %20; unescaping restores them,
            // and backslashes become forward slashes.
            return Uri.UnescapeDataString(baseUri.MakeRelativeUri(targetUri).ToString()).BackSlashToForwardSlash();
        }

        public static string NormalizePath(string path)
        {
            ValidationHelper.NotEmpty(path);
            // new Uri needs an absolute path here, and a relative one throws UriFormatException;
            // upper-casing makes the result a case-insensitive key.
            return Path.GetFullPath(new Uri(path).LocalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToUpperInvariant();
        }

        public static string SearchUpForFile(string baseFolder, string filename)
        {
            ValidationHelper.NotEmpty(baseFolder, "baseFolder");
            ValidationHelper.NotEmpty(filename, "filename");

            // Checks baseFolder, then each parent: base "C:\a\b" with "x.json" only in "C:\a"
            // returns "C:\a\x.json"; null once no parent remains.
            for (var path = Path.Combine(baseFolder, filename); !File.Exists(path); path = Path.Combine(baseFolder, filename))
            {
                baseFolder = Path.GetDirectoryName(baseFolder);

                if (string.IsNullOrEmpty(baseFolder))
                {
                    return null;
                }
            }

            return Path.Combine(baseFolder, filename);
        }

        public static bool IsSubPathOf(string targetFileOrFolder, string rootFolder)
        {
            ValidationHelper.NotEmpty(targetFileOrFolder, "targetFileOrFolder");
            ValidationHelper.NotEmpty(rootFolder, "rootFolder");

            // Both sides end with a separator, so "C:\docs2" is not under "C:\docs" while a folder
            // counts as under itself; case is ignored.
            return (Path.GetFullPath(new Uri(targetFileOrFolder).LocalPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar)
                .StartsWith(NormalizeDirectoryPath(rootFolder) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsFileMatched(string rootFolder, string filename, string match)
        {
            ValidationHelper.NotEmpty(rootFolder, "rootFolder");
            ValidationHelper.NotEmpty(match, "match");

            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            // The match argument is the containing folder: true when rootFolder joined with
            // filename lies under match.
            return PathUtility.IsSubPathOf(Path.Combine(rootFolder, filename), match);
        }
    }
}
