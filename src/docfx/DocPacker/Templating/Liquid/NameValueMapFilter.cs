/*
 * Liquid filter that wraps the argument in braces, parses it as JSON and replaces each key found
 * in the input with its value, in map order, so one replacement's output can be matched by a later
 * key.
 */
using Newtonsoft.Json.Linq;

namespace DocPacker.Templating.Liquid
{
    public static class NameValueMapFilter
    {
        public static string NameValueMap(string input, string map)
        {
            map = "{" + map + "}";
            JObject jmap = JObject.Parse(map);
            foreach (var entry in jmap)
            {
                if (input.Contains(entry.Key))
                {
                    input = input.Replace(entry.Key, entry.Value.ToString());
                }
            }
            return input;
        }
    }
}
