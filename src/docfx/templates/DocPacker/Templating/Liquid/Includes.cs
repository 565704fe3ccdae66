/*
 * DotLiquid file system that serves include templates from "<Root>/_includes/<name>.liquid",
 * caching their text in a static case-insensitive map shared by all instances. Before each read it
 * loads "<Root>/yml/<name>.yml", when present, into the string resource of the current page's
 * layout, so loc tags inside the include resolve against that layout's strings.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

using DocPacker.Utility;

using DotLiquid.FileSystems;
using DocPacker.Templating.Context;

namespace DocPacker.Templating.Liquid
{
    public class Includes : IFileSystem
    {
        private static readonly ConcurrentDictionary<string, Lazy<string>> includeContentCache = new ConcurrentDictionary<string, Lazy<string>>(StringComparer.OrdinalIgnoreCase);

        public string Root { get; set; }

        public Includes(string root)
        {
            this.Root = root;
        }

        public string ReadTemplateFile(DotLiquid.Context context, string templateName)
        {
            // Runs on every include read; StringResource skips YAML files it has already loaded.
            LoadTemplateResource(context, templateName);

            var file = Path.Combine(Root, "_includes", templateName + ".liquid");
            // Cached by full path, so an include edited after its first read keeps its old text
            // for the life of the process.
            var content = includeContentCache.GetOrAdd(file, filename =>
            {
                return FileUtility.ReadFile(filename);
            });

            return content;
        }

        private void LoadTemplateResource(DotLiquid.Context context, string templateName)
        {
            ResourceManager resource = context["site.ResourceManager"] as ResourceManager;
            var ymlFile = Path.Combine(Root, "yml", templateName + ".yml");
            if (File.Exists(ymlFile) && resource != null)
            {
                // When the YAML exists, page.layout must be non-empty, since GetStringResource
                // rejects an empty name.
                var layout = context["page.layout"] as string;
                resource.GetStringResource(layout).LoadYamlFile(ymlFile);
            }
        }
    }
}
