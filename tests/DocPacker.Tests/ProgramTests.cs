/*
 * Runs the built DocPacker.dll as a child process through TestSite.Run and checks exit codes,
 * console text and packed files. Unlike PackerTests, these runs go through the program's own
 * argument parsing and its DocPacker.dll.config. That means defaults such as the type mapping come
 * from the program, not from the fixed PackerOption in TestSite.Pack. Only the robots test edits
 * the config, and it first copies the whole build output into the site folder so the shared copy
 * stays untouched.
 */
namespace DocPacker.Tests
{
    #region Using Namespaces

    using System;
    using System.IO;
    using Newtonsoft.Json.Linq;
    using Xunit;

    #endregion Using Namespaces

    /// <summary>
    /// Tests that run the built program through its command line and its DocPacker.dll.config, as users run it
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void MetadataProfileHidesAndRenamesMetaTags()
        {
            using (var site = new TestSite())
            {
                // The profile keeps title visible but renames its meta tag to og:title, and hides
                // layout.
                site.Write("profile.json", @"{""title"": {""is_visible"": true, ""display_name"": ""og:title""}, ""layout"": {""is_visible"": false}}");

                int exitCode;
                TestSite.Run(out exitCode, null, "-r", site.Source, "-o", site.PathOf("out"), "-m", site.PathOf("profile.json"));

                var html = site.Read("out/repo/articles/a.html");
                Assert.Equal(0, exitCode);
                Assert.Contains("<meta name=\"og:title\" content=\"Hi\" />", html);
                // Robots is not named in the profile and is still written, with the tag name in
                // upper case.
                Assert.Contains("<meta name=\"ROBOTS\" content=\"noindex\" />", html);
                Assert.DoesNotContain("name=\"layout\"", html);
                Assert.DoesNotContain("name=\"title\"", html);
            }
        }

        /// <summary>
        /// With no -n option, Conceptual pages render through Conceptual.html.liquid and get the
        /// &lt;main&gt; wrapper. Mapping Conceptual to Reference instead leaves a.html as its bare
        /// body.
        /// </summary>
        [Fact]
        public void TypeMappingDecidesWhichPagesRender()
        {
            using (var site = new TestSite())
            {
                int exitCode;
                TestSite.Run(out exitCode, null, "-r", site.Source, "-o", site.PathOf("default"));
                Assert.Equal(0, exitCode);
                Assert.StartsWith("<main><p>Body</p></main>", site.Read("default/repo/articles/a.html"));

                site.Write("mapping.json", @"{""Conceptual"": ""Reference""}");
                TestSite.Run(out exitCode, null, "-r", site.Source, "-o", site.PathOf("mapped"), "-n", site.PathOf("mapping.json"));
                Assert.Equal(0, exitCode);
                Assert.Equal("<p>Body</p>", site.Read("mapped/repo/articles/a.html"));
            }
        }

        /// <summary>
        /// Runs with no options and relies on the program's default configuration to drop _op_
        /// keys.
        /// </summary>
        [Fact]
        public void BlacklistedMetadataIsLeftOut()
        {
            using (var site = new TestSite())
            {
                int exitCode;
                TestSite.Run(out exitCode, null, "-r", site.Source, "-o", site.PathOf("out"));

                Assert.Equal(0, exitCode);
                var page = JObject.Parse(site.Read("out/repo/articles/a.mta.json"));
                // Ordinary keys such as title survive. The _op_hidden key from the source is
                // dropped, and so is _op_rawTitle, which PackerTests shows the packer derives from
                // rawTitle.
                Assert.Equal("Hi", (string)page["title"]);
                Assert.Null(page["_op_hidden"]);
                Assert.Null(page["_op_rawTitle"]);
                Assert.Null(JObject.Parse(site.Read("out/repo/toc.mta.json"))["_op_x"]);
                // No _op_ text reaches the rendered page either.
                Assert.DoesNotContain("_op_", site.Read("out/repo/articles/a.html"));
            }
        }

        [Fact]
        public void RobotsCheckStopsAPackWhoseThemeIsNotNoIndexNoFollow()
        {
            using (var site = new TestSite())
            {
                // Copies every file of the build output so that editing this private
                // DocPacker.dll.config cannot affect other tests. Dispose deletes the copy along
                // with Root.
                var program = site.PathOf("program");
                Directory.CreateDirectory(program);
                foreach (var file in Directory.GetFiles(AppContext.BaseDirectory))
                {
                    File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
                }

                var config = Path.Combine(program, "DocPacker.dll.config");
                var settings = File.ReadAllText(config);
                // A plain text replace switches the check on. If the config does not hold exactly
                // this attribute text, nothing changes and the first run below would not stop.
                File.WriteAllText(config, settings.Replace("\"NoIndexNoFollowCheck\" value=\"false\"", "\"NoIndexNoFollowCheck\" value=\"true\""));
                // A theme page whose ROBOTS value holds only NOINDEX must fail the check.
                site.Write("src/repo/_themes/page.html", "<p/>")
                    .Write("src/repo/_themes/page.mta.json", @"{""ROBOTS"": ""NOINDEX""}");

                int exitCode;
                var output = TestSite.Run(out exitCode, program, "-r", site.Source, "-o", site.PathOf("stopped"));
                // The check fails with a nonzero exit and names the offending .mta.json. Because
                // a.html is never written, the check has to run before any packing.
                Assert.NotEqual(0, exitCode);
                Assert.Contains("Missing NOINDEX or NOFOLLOW in file " + site.PathOf("src/repo/_themes/page.mta.json"), output);
                Assert.False(site.Exists("stopped/repo/articles/a.html"));

                // With both NOINDEX and NOFOLLOW present, the same theme passes and the pack
                // completes.
                site.Write("src/repo/_themes/page.mta.json", @"{""ROBOTS"": ""NOINDEX, NOFOLLOW""}");
                output = TestSite.Run(out exitCode, program, "-r", site.Source, "-o", site.PathOf("checked"));
                Assert.Equal(0, exitCode);
                Assert.Contains("Perform NoIndexNoFollowCheck.", output);
                Assert.True(site.Exists("checked/repo/articles/a.html"));

                // Removing the setting entirely, rather than setting it to false, makes the
                // program log a bypass and skip the check, even for an empty {} metadata file.
                File.WriteAllText(config, settings.Replace("<add key=\"NoIndexNoFollowCheck\" value=\"false\" />", string.Empty));
                site.Write("src/repo/_themes/page.mta.json", "{}");
                output = TestSite.Run(out exitCode, program, "-r", site.Source, "-o", site.PathOf("bypassed"));
                Assert.Equal(0, exitCode);
                Assert.Contains("Bypass NoIndexNoFollowCheck since it is not configured in App.config.", output);
                Assert.True(site.Exists("bypassed/repo/articles/a.html"));
            }
        }

        [Fact]
        public void CommandLineShowsVersionHelpAndErrors()
        {
            using (var site = new TestSite())
            {
                int exitCode;
                // -v prints a four-part version number and nothing else, then exits with 0.
                Assert.Matches(@"^\d+\.\d+\.\d+\.\d+\s*$", TestSite.Run(out exitCode, null, "-v"));
                Assert.Equal(0, exitCode);

                // -1 as the shell sees it
                foreach (var args in new[] { new[] { "-h" }, new[] { "-r", site.Source, "-o", "out", "-x" }, new[] { "-r", site.Source } })
                {
                    // Asking for help, passing an unknown -x, and leaving out -o all print the
                    // usage text and exit with 255.
                    Assert.Contains("Format: DocPacker.exe -r [RepositoryRoot]", TestSite.Run(out exitCode, null, args));
                    Assert.Equal(255, exitCode);
                }

                // A missing source folder, a missing theme folder and a missing mapping file each
                // print their own error and also exit with 255.
                Assert.Contains("Error: Incorrect source folder, please check again", TestSite.Run(out exitCode, null, "-r", site.PathOf("missing"), "-o", site.PathOf("out")));
                Assert.Equal(255, exitCode);
                Assert.Contains("Error: Incorrect theme folder, please check again.", TestSite.Run(out exitCode, null, "-r", site.Source, "-o", site.PathOf("out"), "-t", site.PathOf("missing")));
                Assert.Equal(255, exitCode);
                Assert.Contains("Error: Incorrect type mapping file:" + site.PathOf("missing.json"), TestSite.Run(out exitCode, null, "-r", site.Source, "-o", site.PathOf("out"), "-n", site.PathOf("missing.json")));
                Assert.Equal(255, exitCode);

                // Neither level of new/out exists yet; the run creates both and writes the
                // manifest.
                TestSite.Run(out exitCode, null, "-r", site.Source, "-o", site.PathOf("new/out"));
                Assert.Equal(0, exitCode);
                Assert.True(site.Exists("new/out/repo/.manifest"));
            }
        }
    }
}
