/*
 * DotLiquid drops shaped like a page's git contributor JSON; the snake_case property names match
 * the JSON keys for deserialization and are the names templates read.
 */
using DotLiquid;

namespace DocPacker.Templating.Tags
{
    public class Author : Drop
    {
        public string profile_url { get; set; }
        public string display_name { get; set; }
        public string id { get; set; }
    }

    public class Contributor : Drop
    {
        public string profile_url { get; set; }
        public string display_name { get; set; }
        public string id { get; set; }
    }

    public class GitContributorInformation : Drop
    {
        public Author author { get; set; }
        public Contributor[] contributors { get; set; }
        public string update_at { get; set; }
    }
}
