/*
 * Loads theme layout templates and renders them to output files. LoadLayout finds
 * "<layout>.html.liquid" in the theme folder and keeps its text and its parsed DotLiquid template
 * in static case-insensitive maps keyed by the normalized path; on the first load of a layout it
 * also loads the layout's YAML strings into the given ResourceManager. RenderToFile writes a
 * template with the given hash as local variables, formatted with the invariant culture. The
 * static constructor registers the custom tags and the map filter before any template is parsed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using DocPacker.Templating.Context;
using DocPacker.Templating.Tags;
using DocPacker.Utility;

using DotLiquid;

namespace DocPacker.Templating.Liquid
{
    public class LiquidEngine
    {
        private const string LayoutFileNameFormat = "{0}.html.liquid";
        private const string YmlFileNameFormat = "{0}.html.yml";

        /// <summary>
        /// Static, so cached layout text and parsed templates are shared by every engine instance
        /// for the life of the process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Lazy<string>> layoutContentCache = new ConcurrentDictionary<string, Lazy<string>>(StringComparer.OrdinalIgnoreCase);
        private static readonly IDictionary<string, Template> templates = new ConcurrentDictionary<string, Template>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Tags must be registered before Template.Parse, or the parser would not recognize style,
        /// js, img and loc in layouts.
        /// </summary>
        static LiquidEngine()
        {
            Template.RegisterTag<Style>("style");
            Template.RegisterTag<JavaScript>("js");
            Template.RegisterTag<Image>("img");
            Template.RegisterTag<LocalizedString>("loc");

            Template.RegisterFilter(typeof(NameValueMapFilter));
        }

        public Template LoadLayout(string themeFolder, string layout, ResourceManager resource)
        {
            ValidationHelper.NotEmpty(themeFolder, "themeFolder");
            ValidationHelper.NotEmpty(layout, "layout");

            // The strings live beside the layouts in a "yml" subfolder, e.g. layout "Conceptual"
            // reads "yml\Conceptual.html.yml".
            var ymlFile = Path.Combine(themeFolder, "yml", string.Format(YmlFileNameFormat, layout));
            var file = FileUtility.EnsureFileExistsAndNormalize(themeFolder, string.Format(LayoutFileNameFormat, layout));

            // A cached template returns early, so the layout's YAML strings are loaded only during
            // the first call for each layout path in the process.
            if (templates.ContainsKey(file))
            {
                return templates[file];
            }

            var content = layoutContentCache.GetOrAdd(file, filePath =>
            {
                return FileUtility.ReadFile(filePath);
            });

            // The YAML path is not checked here; LoadYamlFile ignores a missing file.
            resource.GetStringResource(layout).LoadYamlFile(ymlFile);

            var templ = Template.Parse(content);

            // Only a non-null parse result is cached; otherwise the caller receives null and the
            // next call parses again.
            if (templ != null)
            {
                templates[file] = templ;
                return templ;
            }

            return null;
        }

        public void RenderToFile(Template template, string outputFile, Hash pageData)
        {
            // A null template returns without creating or truncating the output file.
            if (template == null)
            {
                return;
            }

            // FileMode.Create overwrites any existing output file.
            using (var fs = File.Open(outputFile, FileMode.Create))
            {
                template.Render(fs, new RenderParameters(CultureInfo.InvariantCulture)
                {
                    LocalVariables = pageData
                });
            }
        }
    }
}
