/*
 * Prepares page metadata dictionaries for templates and output. It converts JSON-derived values
 * into types DotLiquid can use, renames or temporarily adds keys, drops keys whose names start
 * with a configured blacklist prefix, and renders visible entries as HTML meta tags. Visibility
 * and display names come from an optional JSON definition file loaded into static state, while the
 * blacklist is read once from app settings. Callers normalize metadata first with
 * ApplyToGitContributor, ApplyToArray and MigrateMetadata, so BuildPageMetadata sees typed lists
 * instead of JArrays.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;

using DocPacker.Templating.Tags;

namespace DocPacker.Utility
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Shape of one value in the definition JSON, whose keys are metadata names; is_visible and
    /// display_name decide whether and how an entry becomes a meta tag.
    /// </summary>
    public class MetadataDefinitionEntry
    {
        [JsonProperty("type")]
        public string DataType { get; set; }

        [JsonProperty("is_visible")]
        public bool IsVisible { get; set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; set; }
    }

    public static class MetadataUtility
    {
        public const string OpRawTitle = "_op_rawTitle";
        public const string RawTitle = "rawTitle";
        public const string OpWordCount = "_op_wordCount";
        public const string WordCount = "wordCount";

        /// <summary>
        /// {0} is the display name and {1} the HTML-encoded value; one tag is emitted per value.
        /// </summary>
        private const string MetadataTemplate = "<meta name=\"{0}\" content=\"{1}\" />";

        private const string BlackListConfigKey = "BlacklistMetadata.StartsWith";
        private const string AbsolutePathKey = "absolutePath";
        private const string GitContributorInformationKey = "_op_gitContributorInformation";
        /// <summary>
        /// Stays null when the setting is absent or empty, which turns filtering off.
        /// </summary>
        private static string[] blacklistMetadata = null;
        /// <summary>
        /// Starts empty, so before any definition file is loaded every metadata entry counts as
        /// visible under its own name.
        /// </summary>
        private static IDictionary<string, MetadataDefinitionEntry> definitions = new Dictionary<string, MetadataDefinitionEntry>();

        static MetadataUtility()
        {
            var blacklistValue = ConfigurationManager.AppSettings[BlackListConfigKey];
            if (!string.IsNullOrEmpty(blacklistValue))
            {
                // Split on commas without trimming: "_op_,ms." blacklists keys starting with
                // "_op_" or "ms.", while "_op_, ms." would need a leading space.
                blacklistMetadata = blacklistValue.Split(',');
            }
        }

        public static void LoadMetadataDefinition(string definitionFilePath)
        {
            try
            {
                // Replaces the whole map; any read or parse exception leaves an empty map, making
                // every entry visible.
                definitions = JsonConvert.DeserializeObject<Dictionary<string, MetadataDefinitionEntry>>(FileUtility.ReadFile(definitionFilePath));
            }
            catch
            {
                definitions = new Dictionary<string, MetadataDefinitionEntry>();
            }
        }

        /// <summary>
        /// An entry is included when it is breadcrumb_path or toc_rel, or has no definition, or its
        /// definition is null or visible. Example: "ms.topic" without a definition shows as
        /// "ms.topic"; a definition with is_visible false hides it unless the key is one of the two
        /// forced names.
        /// </summary>
        private static bool TryGetMetadataDisplayNameIfVisible(string metadataName, out string displayName)
        {
            bool shouldIncludeInPage = false;
            if (metadataName.Equals("breadcrumb_path", StringComparison.OrdinalIgnoreCase) ||
                metadataName.Equals("toc_rel", StringComparison.OrdinalIgnoreCase))
            {
                shouldIncludeInPage = true;
            }

            MetadataDefinitionEntry metadataDefinitionEntry = null;
            if (!definitions.TryGetValue(metadataName, out metadataDefinitionEntry) || metadataDefinitionEntry == null || metadataDefinitionEntry.IsVisible)
            {
                shouldIncludeInPage = true;
            }

            if (!shouldIncludeInPage)
            {
                displayName = null;
                return false;
            }

            // The definition's display name wins; without one the metadata key itself is the tag
            // name.
            displayName = metadataDefinitionEntry?.DisplayName ?? metadataName;
            // "robots" in any casing is written as "ROBOTS".
            if (displayName.Equals("robots", StringComparison.OrdinalIgnoreCase))
            {
                displayName = displayName.ToUpperInvariant();
            }

            return true;
        }

        public static void AddAbsolutePath(IDictionary<string, object> metadata, string absPath)
        {
            ValidationHelper.NotNull(metadata, "metadata");
            metadata[AbsolutePathKey] = absPath;
        }

        public static void RemoveAbsolutePath(IDictionary<string, object> metadata)
        {
            ValidationHelper.NotNull(metadata, "metadata");
            metadata.Remove(AbsolutePathKey);
        }

        public static void ApplyToGitContributor(IDictionary<string, object> metadata)
        {
            ValidationHelper.NotNull(metadata, "metadata");
            if (metadata.ContainsKey(GitContributorInformationKey) && metadata[GitContributorInformationKey] != null)
            {
                // The value is serialized to text and deserialized, so a JSON object from the
                // metadata becomes a drop templates can walk.
                GitContributorInformation gitContributorInformation = JsonConvert.DeserializeObject<GitContributorInformation>(metadata[GitContributorInformationKey].ToString());
                metadata[GitContributorInformationKey] = gitContributorInformation;
            }
        }

        /// <summary>
        /// Moves a value to a new key, overwriting any existing target; when the original key is
        /// absent nothing changes.
        /// </summary>
        public static void MigrateMetadata(IDictionary<string, object> metadata, string originalKey, string targetKey)
        {
            ValidationHelper.NotNull(metadata, "metadata");
            ValidationHelper.NotEmpty(originalKey, "originalKey");
            ValidationHelper.NotEmpty(targetKey, "targetKey");
            if (metadata.ContainsKey(originalKey))
            {
                metadata[targetKey] = metadata[originalKey];
                metadata.Remove(originalKey);
            }
        }

        /// <summary>
        /// Since Json.NET will convert '[]' to JArray, cast JArray to normal type to allow standard Array operation in DotLiquid
        /// </summary>
        public static void ApplyToArray(IDictionary<string, object> metadata)
        {
            ValidationHelper.NotNull(metadata, "metadata");
            // Keys are copied first because assigning values while enumerating the live key
            // collection would fail.
            foreach (var key in metadata.Keys.ToArray())
            {
                var value = metadata[key];
                if (value is JArray)
                {
                    metadata[key] = JArrayCast(value as JArray);
                }
            }
        }

        /// <summary>
        /// Build metadata for current page which contains meta-tag and telemetry. Metadata which has no impact on
        /// the website's display should not be added to this collection.
        /// </summary>
        /// <param name="metadata">The metadata of current page.</param>
        /// <returns>String of page metadata.</returns>
        public static string BuildPageMetadata(IDictionary<string, object> metadata)
        {
            // Blacklisted keys are removed first; each remaining non-null visible value yields one
            // tag per element, e.g. tags ["a","b"] gives two meta tags named "tags".
            var builder = new StringBuilder();
            var filteredMetadata = FilterMetadata(metadata);

            foreach (var item in filteredMetadata)
            {
                string metadataDisplayName;
                if (item.Value != null && TryGetMetadataDisplayNameIfVisible(item.Key, out metadataDisplayName))
                {
                    foreach (var value in GetMetaValues(item.Value))
                    {
                        // Only the value is HTML-encoded; the display name is inserted as it
                        // stands.
                        builder.AppendLine(string.Format(MetadataTemplate, metadataDisplayName, HttpUtility.HtmlEncode(value)));
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns a new dictionary when a blacklist is configured and the same instance otherwise,
        /// so callers must not rely on getting a copy.
        /// </summary>
        public static IDictionary<string, object> FilterMetadata(IDictionary<string, object> metadata)
        {
            if (blacklistMetadata != null)
            {
                return metadata.Where(
                    metadataItem => blacklistMetadata.All(blackList => !metadataItem.Key.StartsWith(blackList))).ToDictionary(item => item.Key, item => item.Value);
            }

            return metadata;
        }

        /// <summary>
        /// The element type is chosen from the first element only, so an array like [1,"x"] fails
        /// converting "x" to long. Float, Uri and other kinds stay JArray, and an empty array
        /// becomes an empty ArrayList.
        /// </summary>
        private static object JArrayCast(JArray array)
        {
            if (array == null)
            {
                return null;
            }

            if (array.Count > 0)
            {
                switch (array[0].Type)
                {
                    case JTokenType.Integer:
                        return array.ToObject<List<long>>();
                    case JTokenType.Boolean:
                        return array.ToObject<List<bool>>();
                    case JTokenType.String:
                        return array.ToObject<List<string>>();
                    case JTokenType.Date:
                        return array.ToObject<List<DateTime>>();
                    case JTokenType.Object:
                        return array.ToObject<List<JObject>>();

                    // currently floating, integer, and URL(String) cover all docfx requirements
                    // and they are the only format throughout various formats, so no need to cast
                    case JTokenType.Float:
                    case JTokenType.Uri:
                    default:
                        return array;
                }
            }

            return new System.Collections.ArrayList();
        }

        /// <summary>
        /// Booleans are lower-cased to "true" or "false" to match JSON spelling.
        /// </summary>
        private static IEnumerable<string> GetMetaValues(object obj)
        {
            string converted = Convert.ToString(obj);
            if (obj is bool)
            {
                converted = converted.ToLowerInvariant();
            }

            // Only generic lists, as produced by JArrayCast, are split into one string per
            // element, with null and empty elements skipped; everything else yields a single
            // string.
            if (obj is System.Collections.IList && obj.GetType().IsGenericType)
            {
                var array = obj as System.Collections.IEnumerable;
                if (array != null)
                {
                    return array.Cast<object>().Select(Convert.ToString).Where(s => !string.IsNullOrEmpty(s));
                }
            }

            return new[] { converted };
        }
    }
}
