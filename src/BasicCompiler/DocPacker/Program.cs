/*
 * Parses command-line switches, checks the source, theme and type-mapping paths, and hands a
 * PackerOption to Packer.Pack. Switches are read in one left-to-right pass before any validation,
 * so -v or an unknown switch ends the run at once. The type mapping is a JSON object of type names
 * to kinds, with DefaultTypeMapping.json beside the entry assembly as the fallback; only the
 * "Content" kind changes how Packer treats an entry.
 */
namespace DocPacker
{
    #region Using Namespaces

    using DocPacker.Utility;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    #endregion Using Namespaces

    /// <summary>
    /// Command-line entry of the documentation packer
    /// </summary>
    internal class Program
    {
        #region Methods

        /// <summary>
        /// Entry function of DocPacker
        /// </summary>
        /// <param name="args">command-line arguments</param>
        /// <returns>0: success, -1: fail</returns>
        private static int Main(string[] args)
        {
            var typeMapping = string.Empty;
            var sourceFolder = string.Empty;
            var outputFolder = string.Empty;
            var themeFolder = string.Empty;
            var profileFile = string.Empty;
            var isPartial = false;
            var searchUp = false;

            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-r":
                        // Each value switch consumes the next argument. When the switch is the
                        // last argument, it is ignored and its value stays empty.
                        if ((++i) < args.Length)
                        {
                            sourceFolder = args[i];
                        }
                        break;

                    case "-o":
                        if ((++i) < args.Length)
                        {
                            outputFolder = args[i];
                        }
                        break;

                    case "-t":
                        if ((++i) < args.Length)
                        {
                            themeFolder = args[i];
                        }
                        break;

                    case "-m":
                        if ((++i) < args.Length)
                        {
                            profileFile = args[i];
                        }
                        break;
                    case "-n":
                        if ((++i) < args.Length)
                        {
                            typeMapping = args[i];
                        }
                        break;
                    // -s and -p are flags that take no value.
                    case "-s":
                        searchUp = true;
                        break;

                    case "-p":
                        isPartial = true;
                        break;

                    // Returns 0 before any validation, even when other switches are present.
                    case "-v":
                        ShowVersion();
                        return 0;

                    // Any unrecognized argument, including a stray value, prints help and fails.
                    case "-h":
                    default:
                        ShowHelp();
                        return -1;
                }
            }

            // Checked after parsing, so a lone -v still succeeds. Fewer than three arguments, such
            // as just "-r D:\Sources", cannot name both source and output folders.
            if (args.Length < 3)
            {
                ShowHelp();
                return -1;
            }

            sourceFolder = PathUtility.NormalizeDirectoryPath(sourceFolder);

            if (!Directory.Exists(sourceFolder))
            {
                Console.WriteLine("Error: Incorrect source folder, please check again");
                return -1;
            }

            // The theme folder is optional; when it is empty, Packer looks for _themes for each
            // manifest.
            if (!string.IsNullOrWhiteSpace(themeFolder))
            {
                themeFolder = PathUtility.NormalizeDirectoryPath(themeFolder);

                if (!Directory.Exists(themeFolder))
                {
                    Console.WriteLine("Error: Incorrect theme folder, please check again.");
                    return -1;
                }
            }

            outputFolder = PathUtility.NormalizeDirectoryPath(outputFolder);
            // The output folder is created up front; CreateDirectory does nothing if it already
            // exists.
            Directory.CreateDirectory(outputFolder);

            if (!string.IsNullOrWhiteSpace(profileFile))
            {
                profileFile = Path.GetFullPath(profileFile);
                // The profile is loaded into MetadataUtility before packing; Packer uses that
                // class to filter .mta.json content.
                MetadataUtility.LoadMetadataDefinition(profileFile);
            }

            if (string.IsNullOrWhiteSpace(typeMapping))
            {
                // Without -n, the mapping file is looked up in the folder of the entry assembly.
                typeMapping = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "DefaultTypeMapping.json");
            }

            if (!File.Exists(typeMapping))
            {
                Console.WriteLine("Error: Incorrect type mapping file:" + typeMapping);
                return -1;
            }

            // The mapping file must hold a flat JSON object of string keys and string values, or
            // deserialization throws here.
            var packer = new Packer(new PackerOption
            {
                SourceFolder = sourceFolder,
                OutputFolder = outputFolder,
                SourceThemeFolder = themeFolder,
                SearchUp = searchUp,
                Partial = isPartial,
                TypeMapping = JsonConvert.DeserializeObject<Dictionary<string, string>>(FileUtility.ReadFile(typeMapping))
            });

            // Exceptions from Pack, such as a failed ROBOTS check, are not caught here and end the
            // process without returning 0.
            packer.Pack();

            return 0;
        }

        /// <summary>
        /// Show help information
        /// </summary>
        private static void ShowHelp()
        {
            Console.WriteLine("This Program is to build home page. Please specify source and output folder.");
            Console.WriteLine("Format: DocPacker.exe -r [RepositoryRoot] -o [OutputFoler] -t [ThemeFolder] [-s] [-p]");
            Console.WriteLine();
            Console.WriteLine("-s\tWhether or not to search up for _themes folder.");
            Console.WriteLine("-p\tSpecifies the partial mode, in partial mode, the folder specified in -r paramater is a subfolder of a respostory.");
            Console.WriteLine();
            Console.WriteLine(@"Example 1: DocPacker.exe -r D:\Sources -o D:\BuildResult");
            Console.WriteLine(@"Example 2: DocPacker.exe -r D:\Sources -o D:\BuildResult -t D:\_themes");
            Console.WriteLine(@"Example 3: DocPacker.exe -r D:\Sources -o D:\BuildResult -s");
            Console.WriteLine(@"Example 4: DocPacker.exe -r D:\Sources\Topics -o D:\BuildResult -p");
        }

        /// <summary>
        /// Show version information
        /// </summary>
        public static void ShowVersion()
        {
            Console.WriteLine(Packer.Version.Value);
        }

        #endregion Methods
    }
}
