/*
 * Drives rendering of one document. ProcessTemplate reads the page's metadata JSON and, when it
 * names a layout, normalizes the metadata and calls RenderFile; whenever the metadata file exists
 * it then writes the filtered metadata beside the output HTML as "<name>.mta.json". RenderFile
 * builds the Liquid variables from the source HTML, the metadata and the site context, loads the
 * layout through one shared LiquidEngine and renders it to the output path. The page's
 * absolutePath entry exists only while RenderFile runs, for asset tags to compute relative URLs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using DocPacker.Templating.Context;
using DocPacker.Templating.Liquid;

namespace DocPacker.Utility
{
    using System.IO;

    using DotLiquid;

    using Newtonsoft.Json;

    public static class LiquidUtility
    {
        /// <summary>
        /// Lazy creation gives all callers one engine instance.
        /// </summary>
        private static Lazy<LiquidEngine> engine = new Lazy<LiquidEngine>(() => new LiquidEngine());

        public static async Task ProcessTemplate(SiteContext context, DocFile file)
        {
            ValidationHelper.NotNull(context, "context");
            ValidationHelper.NotNull(file, "file");

            string metadataPath = Path.Combine(context.RootFolder, file.output.mtajson);
            if (!File.Exists(metadataPath))
            {
                Console.WriteLine("Ignore file {0} since metadata file {1} doesn't exist", file.output.html, metadataPath);
                return;
            }

            string metadataContent = await FileUtility.ReadFileAsync(metadataPath);
            var metadata = JsonConvert.DeserializeObject<Dictionary<string, object>>(metadataContent);

            // A missing or non-string layout skips rendering, but the metadata is still filtered
            // and written below.
            if (metadata.ContainsKey("layout") && !string.IsNullOrEmpty(metadata["layout"] as string))
            {
                string template = metadata["layout"] as string;

                // Contributor data becomes a drop and arrays become lists, then the raw title and
                // word count are moved to their "_op_" keys before the template sees them.
                MetadataUtility.ApplyToGitContributor(metadata);
                MetadataUtility.ApplyToArray(metadata);

                MetadataUtility.MigrateMetadata(metadata, MetadataUtility.RawTitle, MetadataUtility.OpRawTitle);
                MetadataUtility.MigrateMetadata(metadata, MetadataUtility.WordCount, MetadataUtility.OpWordCount);

                await RenderFile(context, template, file.output.html, metadata);
            }

            var filteredMetadata = MetadataUtility.FilterMetadata(metadata);

            // Example: html "docs/a.html" with output folder "C:\out" writes
            // "C:\out\docs\a.mta.json".
            await FileUtility.WriteFileAsync(Path.Combine(Path.GetDirectoryName(Path.Combine(context.OutputFolder, file.output.html)), Path.GetFileNameWithoutExtension(file.output.html) + ".mta.json"), JsonConvert.SerializeObject(filteredMetadata));
        }

        public static async Task RenderFile(SiteContext siteContext, string layout, string htmlFileName, IDictionary<string, object> page)
        {
            ValidationHelper.NotNull(siteContext, "siteContext");
            ValidationHelper.NotEmpty(layout, "layout");
            ValidationHelper.NotEmpty(htmlFileName, "htmlFileName");
            ValidationHelper.NotNull(page, "page");

            var engine = LiquidUtility.engine.Value;

            // The output file's parent folders are created first, so RenderToFile can open the
            // file.
            var outputFileName = DirectoryUtility.CreateParentFolderAndNormalize(siteContext.OutputFolder, htmlFileName);

            // Asset tags read this as page.absolutePath to make URLs relative to the output file.
            MetadataUtility.AddAbsolutePath(page, outputFileName);

            // The source HTML at the same relative path under RootFolder becomes the "content"
            // variable; if reading fails, task.Result rethrows inside the continuation.
            Hash pageData = await FileUtility.ReadFileAsync(FileUtility.EnsureFileExistsAndNormalize(siteContext.RootFolder, htmlFileName))
                                .ContinueWith(task => CreatePageData(siteContext, task.Result, page));
            var innerTemplate = engine.LoadLayout(siteContext.ThemesFolder, layout, siteContext.ResourceManager);
            
            #region Finally Render Parent Layout

            if (innerTemplate != null) 
            {
                // Parsed templates are cached and shared, so the lock serializes concurrent
                // renders of the same layout.
                lock (innerTemplate)
                {
                    engine.RenderToFile(innerTemplate, outputFileName, pageData);
                }
            }

            // Removed after rendering so the absolute output path is not written into the
            // .mta.json file that ProcessTemplate saves next.
            MetadataUtility.RemoveAbsolutePath(page);

            #endregion
        }

        /// <summary>
        /// Exposes content, page, page_metadata and site; tags read site members such as
        /// ThemesFolder and ResourceManager through these names.
        /// </summary>
        private static Hash CreatePageData(SiteContext siteContext, string content, IDictionary<string, object> page)
        {
            return Hash.FromAnonymousObject(
                new
                {
                    content = content,
                    page = page,
                    page_metadata = MetadataUtility.BuildPageMetadata(page),
                    site = Hash.FromAnonymousObject(siteContext)
                });
        }
    }
}
