/*
 * Builds a throwaway site in a new temp folder and gives tests helpers that write, read and test
 * files by path relative to that folder. The constructor writes a complete default site, and tests
 * overwrite parts of it through the chainable Write. Pack runs Packer in this process with the
 * console captured. Run starts the built DocPacker.dll through dotnet. Dispose deletes the whole
 * folder.
 */
namespace DocPacker.Tests
{
    #region Using Namespaces

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;

    #endregion Using Namespaces

    /// <summary>
    /// A small site written into its own temporary folder: SRC/repo holds a .manifest, pages, resources and a theme
    /// </summary>
    public sealed class TestSite : IDisposable
    {
        /// <summary>
        /// Five items cover the cases tests need: a page with metadata, a page whose .mta.json is
        /// never written, a Toc with three outputs, a Resource with two outputs, and a Resource
        /// whose output climbs above the repository with ../.
        /// </summary>
        public const string Manifest = @"[
  {""type"": ""Conceptual"", ""original"": ""articles/a.md"", ""output"": {"".html"": ""articles/a.html"", "".mta.json"": ""articles/a.mta.json""}},
  {""type"": ""Conceptual"", ""original"": ""articles/b.md"", ""output"": {"".html"": ""articles/b.html"", "".mta.json"": ""articles/b.mta.json""}},
  {""type"": ""Toc"", ""original"": ""toc.md"", ""output"": {"".html"": ""toc.html"", "".mta.json"": ""toc.mta.json"", "".json"": ""toc.json""}},
  {""type"": ""Resource"", ""original"": ""img.png"", ""output"": {""resource"": ""img.png"", ""pdf"": ""a.pdf""}},
  {""type"": ""Resource"", ""original"": ""outside.txt"", ""output"": {""resource"": ""../outside.txt""}}
]";

        public TestSite()
        {
            // The "N" format gives the GUID as 32 hex digits without hyphens, so each site gets a
            // folder of its own.
            this.Root = Path.Combine(Path.GetTempPath(), "docpacker-" + Guid.NewGuid().ToString("N"));
            // The metadata for a.md carries what the tests look for: robots, array values,
            // rawTitle and wordCount for renaming, and _op_hidden for the blacklist.
            this.Write("src/repo/.manifest", Manifest)
                .Write("src/repo/articles/a.html", "<p>Body</p>")
                .Write("src/repo/articles/a.mta.json", @"{""layout"": ""Conceptual"", ""title"": ""Hi"", ""robots"": ""noindex"", ""tags"": [""x"", ""y""], ""counts"": [1, 2], ""rawTitle"": ""Raw"", ""wordCount"": 3, ""_op_hidden"": ""h""}")
                .Write("src/repo/articles/b.html", "<p>No metadata</p>")
                .Write("src/repo/toc.html", "<p>toc</p>")
                .Write("src/repo/toc.mta.json", @"{""k"": ""v"", ""_op_x"": 1}")
                .Write("src/repo/toc.json", "{}")
                .Write("src/repo/img.png", "png")
                .Write("src/repo/a.pdf", "pdf")
                .Write("src/outside.txt", "outside")
                .Write("src/repo/_themes/Conceptual.html.liquid", "<main>{{ content }}</main>{{ page_metadata }}");
        }

        public string Root { get; private set; }

        public string Source
        {
            get { return this.PathOf("src"); }
        }

        public string PathOf(string relativePath)
        {
            return Path.Combine(this.Root, relativePath);
        }

        /// <summary>
        /// Creates missing parent folders, replaces any existing file, and returns this so writes
        /// can be chained.
        /// </summary>
        public TestSite Write(string relativePath, string content)
        {
            var file = this.PathOf(relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return this;
        }

        public string Read(string relativePath)
        {
            return File.ReadAllText(this.PathOf(relativePath));
        }

        /// <summary>
        /// Uses File.Exists, so a folder reports false, and tests check folders with
        /// Directory.Exists instead.
        /// </summary>
        public bool Exists(string relativePath)
        {
            return File.Exists(this.PathOf(relativePath));
        }

        /// <summary>
        /// Pack in this process, as Program does, and return what the packer printed
        /// </summary>
        public string Pack(string output, string source = null, string themes = null, bool searchUp = false, bool partial = false)
        {
            var log = new StringWriter();
            // The console writer is process-wide. Restoring it in finally keeps a throwing Pack
            // from leaving later output going into this log.
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                // The type mapping is fixed to Conceptual-to-Content. A null themes value leaves
                // Packer to find the theme folder itself.
                new Packer(new PackerOption
                {
                    SourceFolder = source ?? this.Source,
                    OutputFolder = this.PathOf(output),
                    SourceThemeFolder = themes,
                    SearchUp = searchUp,
                    Partial = partial,
                    TypeMapping = new Dictionary<string, string> { { "Conceptual", "Content" } }
                }).Pack();
            }
            finally
            {
                Console.SetOut(console);
            }

            return log.ToString();
        }

        /// <summary>
        /// Run the built program as users do: dotnet DocPacker.dll ARGS
        /// </summary>
        public static string Run(out int exitCode, string programFolder, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // ArgumentList passes each argument separately, so paths with spaces reach the program
            // intact.
            start.ArgumentList.Add(Path.Combine(programFolder ?? AppContext.BaseDirectory, "DocPacker.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }

            using (var process = Process.Start(start))
            {
                // Stderr is read asynchronously while stdout is read to the end. Reading both one
                // after the other could block if the child filled the stderr pipe first. Stderr
                // text is appended after stdout.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output + error.Result;
            }
        }

        public void Dispose()
        {
            // Deletes recursively, including any program copy made under Root.
            Directory.Delete(this.Root, true);
        }
    }
}
