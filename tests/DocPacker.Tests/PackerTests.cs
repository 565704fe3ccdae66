// Packer, LiquidEngine, IgnoreList and Template.FileSystem keep static state: no test runs beside another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DocPacker.Tests
{
    #region Using Namespaces

    using System.IO;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using Xunit;

    #endregion Using Namespaces

    public class PackerTests
    {
        /// <summary>
        /// The toc item's extra image output makes img.png the target of two copies in one pack.
        /// </summary>
        [Fact]
        public void PackRepositoryCopiesFilesAndThemesAndWritesManifest()
        {
            using (var site = new TestSite())
            {
                // the toc shares img.png with the resource item: both copies run at once
                site.Write("src/repo/.manifest", TestSite.Manifest.Replace("\"toc.json\"", "\"toc.json\", \"image\": \"img.png\""));
                // Returns the log, unused here; the checks below read the output tree.
                site.Pack("out");

                // Theme files are copied into the repository output's _themes folder.
                Assert.True(site.Exists("out/repo/_themes/Conceptual.html.liquid"));
                // Toc is not in the Conceptual-to-Content mapping, so its HTML is copied
                // unchanged.
                Assert.Equal("<p>toc</p>", site.Read("out/repo/toc.html"));
                Assert.Equal("v", (string)JObject.Parse(site.Read("out/repo/toc.mta.json"))["k"]);
                Assert.True(site.Exists("out/repo/toc.json"));
                Assert.True(site.Exists("out/repo/img.png"));
                // a.pdf comes from the Resource item's "pdf" key, so every output key of a
                // Resource is copied, not only "resource".
                Assert.True(site.Exists("out/repo/a.pdf"));
                // The "../outside.txt" output points above the repository folder, and nothing may
                // land at out/outside.txt.
                Assert.False(site.Exists("out/outside.txt"));

                var manifest = JArray.Parse(site.Read("out/repo/.manifest"));
                // Items keep their input order. One more Resource entry is appended last for the
                // theme file, with its own path as the resource output.
                Assert.Equal(
                    new[] { "articles/a.md", "articles/b.md", "toc.md", "img.png", "outside.txt", "_themes/Conceptual.html.liquid" },
                    manifest.Select(item => (string)item["original"]));
                Assert.Equal("Resource", (string)manifest.Last["type"]);
                Assert.Equal("_themes/Conceptual.html.liquid", (string)manifest.Last["output"]["resource"]);
            }
        }

        [Fact]
        public void ContentPageIsRenderedThroughItsLayout()
        {
            using (var site = new TestSite())
            {
                // The layout uses every variable, tag and filter the engine offers.
                // Conceptual.html.yml defines greeting twice, and the later name is expected to
                // win.
                site.Write("src/repo/_themes/Conceptual.html.liquid", "{{ content }}|{{ page.title }}|{{ page._op_rawTitle }}|{{ page_metadata }}|{% style css/site.css %}|{% js js/a.js data-main=js/main.js %}|{% img img/logo.png Logo %}|{% loc greeting %}|{% include header %}|{{ 'a-b' | name_value_map: '\"a\":\"z\"' }}")
                    .Write("src/repo/_themes/_includes/header.liquid", "<header>{% loc headerText %}</header>")
                    .Write("src/repo/_themes/yml/Conceptual.html.yml", "- uid: greeting\n  name: Hello\n- uid: greeting\n  name: Hello reader\n")
                    .Write("src/repo/_themes/yml/header.yml", "- uid: headerText\n  name: Head text\n");

                var log = site.Pack("out");

                var html = site.Read("out/repo/articles/a.html");
                // page._op_rawTitle renders Raw, so the renamed metadata is already visible to the
                // layout.
                Assert.StartsWith("<p>Body</p>|Hi|Raw|", html);
                Assert.Contains("<meta name=\"title\" content=\"Hi\" />", html);
                // Array values become one meta tag per element, joined by a newline. Stripping \r
                // lets the check pass with either line ending.
                Assert.Contains("<meta name=\"tags\" content=\"x\" />\n<meta name=\"tags\" content=\"y\" />", html.Replace("\r", string.Empty));
                Assert.Contains("<meta name=\"counts\" content=\"1\" />\n<meta name=\"counts\" content=\"2\" />", html.Replace("\r", string.Empty));
                // Theme paths are made relative from articles/a.html to the theme copy, giving
                // ../_themes/. The data-main argument of js is rewritten the same way.
                Assert.Contains("|<link rel=\"stylesheet\" href=\"../_themes/css/site.css\">|", html);
                Assert.Contains("|<script src=\"../_themes/js/a.js\" data-main=\"../_themes/js/main.js\"></script>|", html);
                Assert.Contains("|<img src=\"../_themes/img/logo.png\" alt=\"Logo\">|", html);
                // Reading the tail in order: loc picks the second greeting entry; include renders
                // header.liquid with strings from its own header.yml; name_value_map turns "a-b"
                // into "z-b" using the "a":"z" pair.
                Assert.EndsWith("|Hello reader|<header>Head text</header>|z-b", html);

                var metadata = JObject.Parse(site.Read("out/repo/articles/a.mta.json"));
                Assert.Equal("Raw", (string)metadata["_op_rawTitle"]);
                // rawTitle and wordCount come out renamed with an _op_ prefix, keeping their
                // values, and the unprefixed keys are removed.
                Assert.Equal(3, (int)metadata["_op_wordCount"]);
                Assert.Null(metadata["rawTitle"]);
                Assert.Null(metadata["wordCount"]);

                // b.md has no .mta.json file, so its page is logged as ignored and no output is
                // written for it.
                Assert.Contains("Ignore file articles/b.html", log);
                Assert.False(site.Exists("out/repo/articles/b.html"));
            }
        }

        [Fact]
        public void ThemeFolderComesFromOptionRepositoryOrSearchUp()
        {
            using (var site = new TestSite())
            {
                // An explicit themes option is used even though src/repo/_themes also exists.
                site.Write("themes/Conceptual.html.liquid", "given {{ content }}");
                site.Pack("given", themes: site.PathOf("themes"));
                Assert.Equal("given <p>Body</p>", site.Read("given/repo/articles/a.html"));

                // Moving _themes to Root leaves the repository with no theme. Without SearchUp,
                // the packer logs the manifest path and writes nothing for repo.
                Directory.Move(site.PathOf("src/repo/_themes"), site.PathOf("_themes"));
                var log = site.Pack("none");
                Assert.Contains("Cannot find source theme folder for " + site.PathOf("src/repo/.manifest"), log);
                Assert.False(Directory.Exists(site.PathOf("none/repo")));

                // SearchUp finds _themes at Root, above src/repo, and copies it into the output as
                // if it were local.
                site.Pack("found", searchUp: true);
                Assert.StartsWith("<main><p>Body</p></main>", site.Read("found/repo/articles/a.html"));
                Assert.True(site.Exists("found/repo/_themes/Conceptual.html.liquid"));
            }
        }

        [Fact]
        public void PartialModeWritesOnlyFilesUnderTheSourceFolder()
        {
            using (var site = new TestSite())
            {
                // articles2 begins with the source folder's name but lies beside it
                site.Write("src/repo/.manifest", TestSite.Manifest.Replace("\"toc.html\"", "\"articles2/toc.html\"")).Write("src/repo/articles2/toc.html", "toc");
                // In partial mode with the articles folder as source, a.html lands at
                // out/articles/a.html, with no repo folder in between.
                site.Pack("out", source: site.PathOf("src/repo/articles"), partial: true);

                Assert.StartsWith("<main><p>Body</p></main>", site.Read("out/articles/a.html"));
                // The file is skipped even though its path begins with the source path's text.
                Assert.False(site.Exists("out/articles2/toc.html"));
                // Resources and the .manifest lie outside the source folder, so partial mode
                // writes neither.
                Assert.False(site.Exists("out/img.png"));
                Assert.False(site.Exists("out/.manifest"));
            }
        }

        [Fact]
        public void IgnoreListKeepsThemeFilesFromCopyAndOutputsFromManifest()
        {
            using (var site = new TestSite())
            {
                // The # line is a comment, so the layout stays copied. The blank line is skipped.
                // The ${THEMES} lines name a theme folder and a theme file to leave uncopied. *.md
                // lets readme.md be copied but keeps it out of the manifest.
                site.Write("src/repo/_themes/.dpignore", "# ${THEMES}/Conceptual.html.liquid\n\n${THEMES}/css/\n${THEMES}/notes.txt\n*.md\n")
                    .Write("src/repo/_themes/css/site.css", "css")
                    .Write("src/repo/_themes/notes.txt", "notes")
                    .Write("src/repo/_themes/js/readme.md", "readme");

                var log = site.Pack("out");

                // The log reports full paths, which shows ${THEMES} expanding to the real theme
                // folder.
                Assert.Contains("Ignoring folder: " + site.PathOf("src/repo/_themes/css"), log);
                Assert.Contains("Ignoring file: " + site.PathOf("src/repo/_themes/notes.txt"), log);
                Assert.False(Directory.Exists(site.PathOf("out/repo/_themes/css")));
                Assert.False(site.Exists("out/repo/_themes/notes.txt"));
                Assert.True(site.Exists("out/repo/_themes/js/readme.md"));

                var outputs = JArray.Parse(site.Read("out/repo/.manifest")).Select(item => (string)item["original"]).ToArray();
                Assert.Contains("_themes/Conceptual.html.liquid", outputs);
                Assert.DoesNotContain("_themes/js/readme.md", outputs);
            }
        }
    }
}
