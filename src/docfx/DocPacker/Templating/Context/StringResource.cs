/*
 * Loads localized strings from YAML files into a per-instance map and answers lookups by key. Each
 * YAML document root is read as a sequence of mappings, and every mapping with both a uid and a
 * name contributes name under uid, with later files overwriting earlier keys. Files are tracked by
 * normalized path, so a file that was fully parsed is not read again by the same instance.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using DocPacker.Utility;

namespace DocPacker.Templating.Context
{
    using YamlDotNet.RepresentationModel;

    public class StringResource
    {
        private HashSet<string> _loadedFiles = new HashSet<string>();
        private Dictionary<string, string> _locStrings = new Dictionary<string, string>();
        private const string KeyUid = "uid";
        private const string KeyName = "name";

        public StringResource()
        {
        }

        public void LoadYamlFile(string fileName)
        {
            ValidationHelper.NotEmpty(fileName);

            // The upper-cased full path makes the key case-insensitive, so differently cased
            // spellings of one file count as the same file.
            var fileKey = PathUtility.NormalizePath(fileName);
            // A missing file is ignored and not recorded, so it can still be loaded later once it
            // exists.
            if (!File.Exists(fileName)) return;

            lock (_loadedFiles)
            {
                if (_loadedFiles.Contains(fileKey))
                {
                    return;
                }

                using (var input = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                using (var sr = new StreamReader(input, Encoding.UTF8))
                {
                    var yaml = new YamlStream();
                    yaml.Load(sr);

                    // An empty stream returns before the file is recorded, so it is parsed again
                    // on the next call.
                    if (yaml.Documents == null || yaml.Documents.Count < 1) return;

                    // The first document's root must be a sequence; any other root kind makes this
                    // cast throw.
                    var rootNode = (YamlSequenceNode)yaml.Documents[0].RootNode;
                    foreach (YamlNode node in rootNode.Children)
                    {
                        var ymlNode = node as YamlMappingNode;
                        if (ymlNode != null)
                        {
                            YamlNode uidNode;
                            ymlNode.Children.TryGetValue(new YamlScalarNode(KeyUid), out uidNode);
                            YamlNode nameNode;
                            ymlNode.Children.TryGetValue(new YamlScalarNode(KeyName), out nameNode);

                            if (uidNode != null && nameNode != null)
                            {
                                // A repeated uid, in this or an earlier file, replaces the earlier
                                // name.
                                _locStrings[(uidNode as YamlScalarNode).Value] = (nameNode as YamlScalarNode).Value;
                            }
                        }
                    }
                }
                // Recorded only after the whole file is parsed, so a file that throws part way is
                // retried later while the strings it already added stay in the map.
                _loadedFiles.Add(fileKey);
            }
        }

        public string GetValue(string key)
        {
            ValidationHelper.NotEmpty(key);

            // An unknown key yields an empty string rather than null; the loc tag treats empty or
            // blank values as missing.
            if (_locStrings.ContainsKey(key))
            {
                return _locStrings[key];
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
