/*
 * Packs built documentation into an output folder, one pass per .manifest file. For each manifest
 * it finds a _themes folder, can check theme HTML for ROBOTS metadata, loads the static ignore
 * list and copies the themes into the output. Entries whose type maps to "Content" are rendered
 * through Liquid templates after all plain copies finish. Every other listed file is copied, and
 * .mta.json files are filtered through MetadataUtility. Outside partial mode it then writes a new
 * .manifest listing the entries plus any extra files found under the output theme folder.
 */
namespace DocPacker
{
    #region Using Namespaces

    using DocPacker.Templating.Context;
    using DocPacker.Templating.Liquid;
    using DocPacker.Utility;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    #endregion Using Namespaces

    /// <summary>
    /// Pack the files with given option
    /// </summary>
    public class Packer
    {
        /// <summary>
        /// Packer version
        /// Version is read from assembly
        /// </summary>
        public static Lazy<string> Version = new Lazy<string>(() =>
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        });

        /// <summary>
        /// Initializes a new instance of Packer class
        /// </summary>
        /// <param name="option">The packer option</param>
        public Packer(PackerOption option)
        {
            this.Option = option;
        }

        /// <summary>
        /// Gets or sets the packer option
        /// </summary>
        public PackerOption Option { get; set; }

        /// <summary>
        /// Pack the files to output folder.
        /// </summary>
        public void Pack()
        {
            // Partial mode uses only the one .manifest found by searching up from the source
            // folder. Otherwise every file named exactly ".manifest" anywhere under the source
            // folder is packed, each as its own repository.
            var manifestFiles = Option.Partial ? new[] { PathUtility.SearchUpForFile(this.Option.SourceFolder, ".manifest") } : Directory.EnumerateFiles(this.Option.SourceFolder, ".manifest", SearchOption.AllDirectories);

            // Null entries are skipped, so a null search-up result packs nothing.
            foreach (var manifestFile in manifestFiles.Where(file => file != null))
            {
                var manifestItems = new List<ManifestItem>();
                // Get repo folder and populate manifest file base path
                var repoFolder = Path.GetFullPath(Path.GetDirectoryName(manifestFile));
                // The manifest must be a JSON array of DocFile entries; malformed JSON throws here
                // and stops the whole run.
                var docFiles = JsonConvert.DeserializeObject<DocFile[]>(File.ReadAllText(manifestFile));

                // Decides where this repository lands under the output folder. Outside partial
                // mode the output mirrors the manifest folder's place under the source folder; in
                // partial mode output goes straight into the output folder.
                var repoRelativePath = Option.Partial
                    ? string.Empty
                    : PathUtility.MakeRelativePath(this.Option.SourceFolder, Path.GetDirectoryName(manifestFile) + Path.DirectorySeparatorChar, true);


                // An explicit -t theme folder is used for every manifest; otherwise each manifest
                // looks for _themes beside itself.
                var themesFolder = !String.IsNullOrEmpty(this.Option.SourceThemeFolder) ? this.Option.SourceThemeFolder : Path.Combine(repoFolder, "_themes");

                // If user don't specify the theme folder or set search up, then try to search the theme folder
                if (!Directory.Exists(themesFolder) && this.Option.SearchUp)
                {
                    // SearchUpForDirectory walks parent folders and returns null once it passes
                    // the root, which the next check catches.
                    themesFolder = DirectoryUtility.SearchUpForDirectory(repoFolder, "_themes");
                }

                // A manifest without any theme folder is skipped with a message rather than
                // failing the run.
                if (string.IsNullOrEmpty(themesFolder) || !Directory.Exists(themesFolder))
                {
                    Console.WriteLine("Cannot find source theme folder for " + manifestFile);
                    continue;
                }

                try
                {
                    // The AppSettings value must parse as true or false. A missing key passes null
                    // to Boolean.Parse, which throws ArgumentNullException into the catch below.
                    if (Boolean.Parse(ConfigurationManager.AppSettings["NoIndexNoFollowCheck"]))
                    {
                        Console.WriteLine("Perform NoIndexNoFollowCheck.");
                        CheckNoIndexNoFollow(themesFolder);
                    }
                }
                catch (Exception e) when (!(e is ApplicationException))
                {
                    // The filter lets the ApplicationException from a failed check escape Pack.
                    // Any other exception, whether a parse error or an IO error inside the check,
                    // only prints this message and packing goes on.
                    Console.WriteLine("Bypass NoIndexNoFollowCheck since it is not configured in App.config.");
                }


                // IgnoreList is static and only reset by SetIgnoreFileList. If this theme folder
                // has no .dpignore, patterns loaded for an earlier manifest in the same run still
                // apply.
                var ignoreListFile = Path.Combine(themesFolder, ".dpignore");
                if (File.Exists(ignoreListFile))
                {
                    IgnoreList.SetIgnoreFileList(ignoreListFile, themesFolder, this.Option.OutputFolder);
                }

                // Copy themes first
                var outputTheme = PathUtility.NormalizeDirectoryPath(Path.Combine(this.Option.OutputFolder, repoRelativePath, "_themes"));

                // In partial mode the theme copy is skipped when the source theme folder already
                // is the output theme folder, since it would copy files onto themselves. Outside
                // partial mode the copy always runs.
                if (!this.Option.Partial || PathUtility.NormalizePath(themesFolder) != PathUtility.NormalizePath(outputTheme))
                {
                    Directory.CreateDirectory(outputTheme);
                    // Ignore patterns are tested only on top-level entries. A subfolder is checked
                    // as its path plus "/" and then copied whole, so patterns for files inside it
                    // are not applied here.
                    foreach (var folder in Directory.EnumerateDirectories(themesFolder))
                    {
                        if (!IgnoreList.IfFolderIgnored(folder))
                        {
                            DirectoryUtility.CopyDirectory(folder, Path.Combine(outputTheme, Path.GetFileName(folder)));
                        }
                        else
                        {
                            Console.WriteLine("Ignoring folder: {0}.", folder);
                        }
                    }
                    foreach (var file in Directory.EnumerateFiles(themesFolder))
                    {
                        if (!IgnoreList.IfFileIgnored(file))
                        {
                            // Existing files in the output theme are overwritten.
                            new FileInfo(file).CopyTo(Path.Combine(outputTheme, Path.GetFileName(file)), true);
                        }
                        else
                        {
                            Console.WriteLine("Ignoring file: {0}.", file);
                        }
                    }
                }

                // Templates see the manifest folder as both root and source, and see the copied
                // output theme rather than the source theme.
                var siteContext = new SiteContext
                {
                    RootFolder = repoFolder,
                    SourceFolder = repoFolder,
                    ThemesFolder = outputTheme,
                    OutputFolder = PathUtility.NormalizeDirectoryPath(Path.Combine(this.Option.OutputFolder, repoRelativePath)),
                    ResourceManager = new ResourceManager()
                };

                // DotLiquid's FileSystem is a static setting, so it is reset for each manifest
                // before any template renders; includes then resolve from this manifest's output
                // theme.
                DotLiquid.Template.FileSystem = new Includes(siteContext.ThemesFolder);
                Console.WriteLine("Info: Start BuildPages under " + repoFolder);
                var tasks = new List<Task>();
                var contentFiles = new List<DocFile>();

                foreach (var file in docFiles)
                {
                    // Entries whose type maps to "Content" are held back for template rendering. A
                    // missing or unmapped type counts as non-content, and its html and mta.json
                    // outputs are copied directly.
                    if (!string.IsNullOrEmpty(file.type) && this.Option.TypeMapping.ContainsKey(file.type) && this.Option.TypeMapping[file.type] == "Content")
                    {
                        // When partial is turned on, there might be some files with common prefix, so we still need to check is it's matched the files pattern
                        if (FilterPartial(siteContext.RootFolder, file.output.html, this.Option.SourceFolder))
                        {
                            contentFiles.Add(file);
                        }
                    }
                    else
                    {
                        if (FilterPartial(siteContext.RootFolder, file.output.html, this.Option.SourceFolder))
                        {
                            tasks.Add(TryCopyFile(siteContext.RootFolder, file.output.html, siteContext.OutputFolder, siteContext.ThemesFolder));
                        }

                        if (FilterPartial(siteContext.RootFolder, file.output.mtajson, this.Option.SourceFolder))
                        {
                            // Metadata goes through TryCopyMetaDataFile so its fields are filtered
                            // rather than copied verbatim.
                            tasks.Add(TryCopyMetaDataFile(siteContext.RootFolder, file.output.mtajson, siteContext.OutputFolder, siteContext.ThemesFolder));
                        }
                    }

                    // Resource and json outputs are copied for every entry, content or not.
                    if (FilterPartial(siteContext.RootFolder, file.output.resource, this.Option.SourceFolder))
                    {
                        tasks.Add(TryCopyFile(siteContext.RootFolder, file.output.resource, siteContext.OutputFolder, siteContext.ThemesFolder));
                    }

                    if (FilterPartial(siteContext.RootFolder, file.output.json, this.Option.SourceFolder))
                    {
                        tasks.Add(TryCopyFile(siteContext.RootFolder, file.output.json, siteContext.OutputFolder, siteContext.ThemesFolder));
                    }

                    if (file.output.Dependencies != null && file.output.Dependencies.Count > 0)
                    {
                        foreach (var dependency in file.output.Dependencies)
                        {
                            // Only non-blank string values are copied; any other JSON value gives
                            // null from the cast and is skipped.
                            if (!string.IsNullOrWhiteSpace(dependency.Value as string) && FilterPartial(siteContext.RootFolder, dependency.Value as string, this.Option.SourceFolder))
                            {
                                tasks.Add(TryCopyFile(siteContext.RootFolder, dependency.Value as string, siteContext.OutputFolder, siteContext.ThemesFolder));
                            }
                        }
                    }

                    // Every entry is recorded, including ones filtered out in partial mode; the
                    // list is only written outside partial mode.
                    manifestItems.Add(new ManifestItem(file));
                }

                // All copies finish before rendering starts. WaitAll rethrows any failed copy as
                // an AggregateException, which ends the run.
                Task.WaitAll(tasks.ToArray());
                tasks.Clear();

                foreach (var docFile in contentFiles)
                {
                    // Rendering runs concurrently across content files, using the SiteContext and
                    // the DotLiquid file system set above.
                    tasks.Add(LiquidUtility.ProcessTemplate(siteContext, docFile));
                }

                Task.WaitAll(tasks.ToArray());

                //We don't generate manifest file when running in partial mode
                if (!this.Option.Partial)
                {
                    // Generate existing manifest file for later verification use
                    Console.WriteLine("Info: Start GenerateManifest under " + siteContext.OutputFolder);
                    // Must run after all copies and renders, since it scans the output theme
                    // folder for files not already listed in the manifest.
                    AddThemesManifestItems(manifestItems, siteContext.OutputFolder, outputTheme);

                    // Overwrites any .manifest already in this repository's output folder.
                    File.WriteAllText(Path.Combine(siteContext.OutputFolder, ".manifest"), JsonConvert.SerializeObject(manifestItems));
                }
            }
        }

        /// <summary>
        /// Outside partial mode every file passes; in partial mode PathUtility.IsFileMatched
        /// decides for each output path.
        /// </summary>
        private bool FilterPartial(string rootFolder, string filename, string sourceFolder)
        {
            return !this.Option.Partial || PathUtility.IsFileMatched(rootFolder, filename, sourceFolder);
        }

        /// <summary>
        /// Parses the source .mta.json as a flat JSON object, filters it through MetadataUtility
        /// and writes the result. An empty name or a missing source file is skipped silently, and
        /// invalid JSON throws.
        /// </summary>
        private static async Task TryCopyMetaDataFile(string srcDir, string srcFile, string destDir, string themeFolder)
        {
            if (string.IsNullOrEmpty(srcFile))
            {
                return;
            }

            var dest = Path.Combine(destDir, srcFile);
            PathUtility.NormalizeDirectoryPath(Path.GetDirectoryName(dest));
            var src = Path.Combine(srcDir, srcFile);

            // Example: destDir D:\out with srcFile ..\x.txt resolves to D:\x.txt, which is not
            // under D:\out\, so the entry is skipped with a message.
            if (!IsInsideFolder(destDir, dest) || !IsInsideFolder(srcDir, src))
            {
                Console.WriteLine("Skipping file outside of its folder: {0}", srcFile);
                return;
            }

            if (File.Exists(src))
            {
                // Creates any nested output folders the relative name needs before writing.
                Directory.CreateDirectory(Path.GetDirectoryName(dest));

                var fileContent = await FileUtility.ReadFileAsync(src);
                var filteredContent = MetadataUtility.FilterMetadata(JsonConvert.DeserializeObject<Dictionary<string, object>>(fileContent));

                await FileUtility.WriteFileAsync(dest, JsonConvert.SerializeObject(filteredContent));
            }
        }

        /// <summary>
        /// Streams a raw byte copy of one listed file from the repository to the same relative path
        /// in the output. It skips an empty name, a path outside either folder and a missing
        /// source, the same as TryCopyMetaDataFile.
        /// </summary>
        private static async Task TryCopyFile(string srcDir, string srcFile, string destDir, string themeFolder)
        {
            if (string.IsNullOrEmpty(srcFile))
            {
                return;
            }

            var dest = Path.Combine(destDir, srcFile);
            PathUtility.NormalizeDirectoryPath(Path.GetDirectoryName(dest));
            var src = Path.Combine(srcDir, srcFile);
            if (!IsInsideFolder(destDir, dest) || !IsInsideFolder(srcDir, src))
            {
                Console.WriteLine("Skipping file outside of its folder: {0}", srcFile);
                return;
            }

            if (File.Exists(src))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dest));

                using (var source = File.Open(src, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // FileMode.Create truncates an existing destination, so a rerun overwrites
                    // older output.
                    using (var destination = new FileStream(dest, FileMode.Create, FileAccess.Write, FileShare.Write))
                    {
                        await source.CopyToAsync(destination);
                    }
                }
            }
        }

        /// <summary>
        /// Compares full paths case-insensitively after forcing a trailing separator on the folder,
        /// so D:\out2\a.txt is not taken as inside D:\out.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Called with the repository output folder as rootFolder and the output theme folder as
        /// outputFolder. Collects every output path already in the manifest. Then it adds a
        /// resource item for each file under the output theme that is not yet listed and not
        /// ignored, keyed by its path relative to rootFolder and compared case-insensitively.
        /// </summary>
        private static void AddThemesManifestItems(List<ManifestItem> manifestItems, string rootFolder, string outputFolder)
        {
            ValidationHelper.NotNull(manifestItems, "manifestItems");
            ValidationHelper.NotEmpty(rootFolder, "rootFolder");
            ValidationHelper.NotEmpty(outputFolder, "outputFolder");

            HashSet<string> existingOutputs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var manifestItem in manifestItems)
            {
                if (!string.IsNullOrEmpty(manifestItem.Output.Html))
                {
                    existingOutputs.Add(manifestItem.Output.Html);
                }

                if (!string.IsNullOrEmpty(manifestItem.Output.MtaJson))
                {
                    existingOutputs.Add(manifestItem.Output.MtaJson);
                }

                if (!string.IsNullOrEmpty(manifestItem.Output.TocJson))
                {
                    existingOutputs.Add(manifestItem.Output.TocJson);
                }

                if (!string.IsNullOrEmpty(manifestItem.Output.Resource))
                {
                    existingOutputs.Add(manifestItem.Output.Resource);
                }

                if (manifestItem.Output.Dependencies != null)
                {
                    foreach (var dependency in manifestItem.Output.Dependencies)
                    {
                        if (!string.IsNullOrEmpty(dependency.Value as string))
                        {
                            existingOutputs.Add(dependency.Value as string);
                        }
                    }
                }
            }

            foreach (string file in Directory.GetFiles(outputFolder, "*.*", SearchOption.AllDirectories))
            {
                var fileKey = PathUtility.MakeRelativePath(rootFolder, file, true);

                if (IgnoreList.IfFileIgnored(file))
                {
                    Console.WriteLine("Ignore file in metadata file: {0}", file);
                }

                if (!existingOutputs.Contains(fileKey) && !IgnoreList.IfFileIgnored(file))
                {
                    string mtaJsonFile = null;
                    // An .html file with a same-named sibling, such as a.html next to a.mta.json,
                    // records that metadata path; the .mta.json file still gets its own resource
                    // item unless it is already listed.
                    if (string.Equals(Path.GetExtension(file), ".html", StringComparison.OrdinalIgnoreCase) && File.Exists(Path.ChangeExtension(file, ".mta.json")))
                    {
                        mtaJsonFile = Path.ChangeExtension(fileKey, ".mta.json");
                    }

                    manifestItems.Add(new ManifestItem
                    {
                        Type = ManifestItem.TypeResource,
                        Original = fileKey,
                        Output = new DocPacker.Templating.Context.Output
                        {
                            Resource = fileKey,
                            MtaJson = mtaJsonFile,
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Every .html file under the theme folder needs a sibling .mta.json with exactly one
        /// ROBOTS key, in any case, whose value holds both NOINDEX and NOFOLLOW. Any breach throws
        /// ApplicationException, which Pack lets escape.
        /// </summary>
        private void CheckNoIndexNoFollow(string themeFolder)
        {
            var htmlFiles = Directory.GetFiles(themeFolder, "*.html", SearchOption.AllDirectories);
            foreach (var htmlFilePath in htmlFiles)
            {
                var mtajsonFilePath = Path.ChangeExtension(htmlFilePath, ".mta.json");
                if (File.Exists(mtajsonFilePath))
                {
                    var mtajsonContent = File.ReadAllText(mtajsonFilePath);
                    Dictionary<string, object> meta;
                    try
                    {
                        meta = JsonConvert.DeserializeObject<Dictionary<string, object>>(mtajsonContent);
                    }
                    catch
                    {
                        throw new ApplicationException(string.Format("Cannot parse file {0} as a json file.", mtajsonFilePath));
                    }

                    // Keys are matched case-insensitively, so "robots" and "ROBOTS" in one file
                    // count as two entries and fail below.
                    var robotsMatches = meta.Where(x => string.Equals(x.Key, "ROBOTS", StringComparison.OrdinalIgnoreCase)).ToArray();
                    if (robotsMatches.Length == 1)
                    {
                        // The value is upper-cased and split on spaces and commas. "noindex,
                        // nofollow" gives NOINDEX and NOFOLLOW and passes, while "noindex" alone
                        // fails. A null value becomes an empty string and fails too.
                        var robotsValues = Convert.ToString(robotsMatches[0].Value).ToUpper().Split(" ,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        if (!robotsValues.Contains("NOINDEX") || !robotsValues.Contains("NOFOLLOW"))
                        {
                            throw new ApplicationException(string.Format("Missing NOINDEX or NOFOLLOW in file {0}.", mtajsonFilePath));
                        }
                    }

                    if (robotsMatches.Length > 1)
                    {
                        throw new ApplicationException(string.Format("Multiple ROBOTS entries in file {0}.", mtajsonFilePath));
                    }

                    if (robotsMatches.Length == 0)
                    {
                        throw new ApplicationException(string.Format("No ROBOTS entries in file {0}.", mtajsonFilePath));
                    }
                }
                else
                {
                    throw new ApplicationException(string.Format("No mta.json file for {0}.", htmlFilePath));
                }
            }
        }
    }
}
