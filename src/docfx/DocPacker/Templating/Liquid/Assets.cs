/*
 * Liquid tags that turn an asset path written in a template into an HTML element whose URL is
 * relative to the page being rendered. Initialize stores the tag markup as the asset path, with
 * subclasses parsing extra options, and Render fills a per-class HTML pattern with the result of
 * GetRelativePath. That method resolves the path against the theme folder from the context's site
 * data and relates it to the page's absolute output path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DocPacker.Templating.Context;
using DocPacker.Utility;

using DotLiquid;

namespace DocPacker.Templating.Liquid
{
    public abstract class Asset: Tag
    {
        /// <summary>
        /// Starts as the whole markup; subclasses may overwrite it with one token of the markup.
        /// </summary>
        protected string _assetAddress;

        protected abstract string Output { get; }

        public override void Initialize(string tagName, string markup, List<string> tokens)
        {
            base.Initialize(tagName, markup, tokens);
            _assetAddress = markup;
        }

        public override void Render(DotLiquid.Context context, TextWriter result)
        {
            // The pattern's {0} receives the page-relative URL of the asset.
            result.Write(Output, GetRelativePath(context, _assetAddress));
        }

        protected string GetRelativePath(DotLiquid.Context context, string assetPath)
        {
            ValidationHelper.NotNull(context, "context");
            ValidationHelper.NotEmpty(assetPath, "assetPath");

            // If both the asset path starts with "_themes" and the theme folder ends with it, the
            // folder is stepped up one level to avoid doubling the segment: folder
            // "C:\site\_themes" and asset "_themes/css/a.css" combine to
            // "C:\site\_themes/css/a.css".
            var themeFolder = context["site.ThemesFolder"] as string;
            if (assetPath.StartsWith("_themes", System.StringComparison.OrdinalIgnoreCase) &&
                themeFolder.EndsWith("_themes", System.StringComparison.OrdinalIgnoreCase))
            {
                themeFolder = Path.GetDirectoryName(themeFolder);
            }
            // Filled by LiquidUtility through MetadataUtility.AddAbsolutePath before rendering; it
            // is the output HTML file, so URLs are relative to that page.
            var abspath = context["page.absolutePath"] as string;

            var baseAbspath = Path.Combine(themeFolder, assetPath);

            // The page path is used as a file base: page "C:\out\docs\p.html" and asset
            // "C:\out\css\s.css" give "../css/s.css".
            return PathUtility.MakeRelativePath(abspath, baseAbspath);
        }
    }

    public class JavaScript : Asset
    {
        protected override string Output
        {
            get { return "<script src=\"{0}\"></script>"; }
        }

        private string _initAddress;

        public override void Initialize(string tagName, string markup, List<string> tokens)
        {
            base.Initialize(tagName, markup, tokens);

            // Each space-separated token without '=' becomes the script path, the last one
            // winning; "data-main=value" sets the init script. Example: "lib/require.js
            // data-main=app/main" gives script "lib/require.js" and data-main "app/main".
            foreach (var item in markup.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (!item.Contains("="))
                {
                    _assetAddress = item;
                }
                else
                {
                    var keyValue = item.Split(new[] { '=' }, System.StringSplitOptions.RemoveEmptyEntries);
                    // Empty parts are dropped, so "data-main=" yields one part and is ignored;
                    // only the text before any second '=' is kept as the value.
                    if (keyValue.Length >= 2 && keyValue[0] == "data-main")
                    {
                        _initAddress = keyValue[1];
                    }
                }
            }
        }

        public override void Render(DotLiquid.Context context, TextWriter result)
        {
            // Without a data-main value the plain script pattern from the base class is used.
            if (string.IsNullOrWhiteSpace(this._initAddress))
            {
                base.Render(context, result);
            }
            else
            {
                // Both the script and the data-main path are made relative to the current page.
                result.Write("<script src=\"{0}\" data-main=\"{1}\"></script>",
                    this.GetRelativePath(context, _assetAddress),
                    this.GetRelativePath(context, _initAddress));
            }
        }
    }

    public class Style : Asset
    {
        protected override string Output
        {
            get { return "<link rel=\"stylesheet\" href=\"{0}\">"; }
        }
    }

    public class Image : Asset
    {
        private string _alt;

        protected override string Output
        {
            get { return "<img src=\"{0}\" alt=\"{1}\">"; }
        }

        public override void Initialize(string tagName, string markup, List<string> tokens)
        {
            base.Initialize(tagName, markup, tokens);
            // Splitting on single spaces keeps empty parts, so "a.png  logo" gives an empty alt,
            // and alt text cannot contain spaces because only the second part is kept.
            var parts = markup.Split(' ');
            if (!parts.Any())
            {
                return;
            }

            _assetAddress = parts[0];
            if (parts.Length >= 2)
            {
                _alt = parts[1];
            }
        }

        public override void Render(DotLiquid.Context context, TextWriter result)
        {
            // A null alt is written as empty text by the format call, giving alt="".
            result.Write(Output, GetRelativePath(context, _assetAddress), _alt);
        }
    }
}
