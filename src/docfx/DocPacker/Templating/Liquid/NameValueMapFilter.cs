using Newtonsoft.Json.Linq;

namespace DocPacker.Templating.Liquid
{
    public static class NameValueMapFilter
    {
        public static string NameValueMap(string Input, string map)
        {
            map = "{" + map + "}";
            JObject jmap = JObject.Parse(map);
            foreach (var entry in jmap)
            {
                if (Input.Contains(entry.Key))
                {
                    Input = Input.Replace(entry.Key, entry.Value.ToString());
                }
            }
            return Input;
        }
    }
}
