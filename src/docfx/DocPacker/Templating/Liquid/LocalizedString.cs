/*
 * The "loc" tag writes a localized string for the current page's layout. Initialize keeps the
 * trimmed markup as the string id, and Render looks up the layout's StringResource through the
 * manager found under site.ResourceManager, throwing ApplicationException when the value is empty
 * or blank.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DocPacker.Templating.Context;
using DocPacker.Utility;

using DotLiquid;

namespace DocPacker.Templating.Liquid
{
    public class LocalizedString : Tag
    {
        private string _stringId;

        public override void Initialize(string tagName, string markup, List<string> tokens)
        {
            ValidationHelper.NotEmpty(markup, null);

            // Surrounding whitespace is trimmed, so "{% loc  title %}" looks up "title".
            this._stringId = markup.Trim();
        }

        public override void Render(DotLiquid.Context context, TextWriter result)
        {
            string layout = context["page.layout"] as string;
            var resources = context["site.ResourceManager"] as ResourceManager;

            // If the page has no layout or the site exposes no resource manager, the tag writes
            // nothing rather than failing.
            if (!string.IsNullOrWhiteSpace(layout) && resources != null)
            {
                StringResource resource = resources.GetStringResource(layout);
                if (resource != null)
                {
                    // An empty or whitespace-only value counts as missing, so the render fails
                    // instead of silently writing nothing.
                    if (!string.IsNullOrWhiteSpace(resource.GetValue(this._stringId)))
                    {
                        result.Write(resource.GetValue(this._stringId));
                    }
                    else
                    {
                        throw new ApplicationException(string.Format("Can't find the localized string {0} for template {1}.", this._stringId, layout));
                    }
                }
                else
                {
                    throw new ApplicationException(string.Format("Can't find the string resources for template {0}.", layout));
                }
            }
        }
    }
}
