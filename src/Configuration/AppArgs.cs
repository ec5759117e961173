using System;
using System.IO;

namespace Solrarel.Configuration
{
    /// <summary>
    /// The command-line options, parsed once at the start of Main:
    ///   --config NAME         activate the configuration profile NAME
    ///   --show-window         open the main window at start
    ///   --diagnostics [DIR]   write diagnostics files, into DIR when given
    /// Anything else (such as the bare "self-update" that App reads) is left to its reader.
    /// </summary>
    public static class AppArgs
    {
        public static string Config { get; private set; }

        public static bool ShowWindow { get; private set; }

        public static bool Diagnostics { get; set; }

        public static string DiagnosticsDir { get; private set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".solrarel", "diagnostics");

        public static void Parse(string[] args)
        {
            Config = null;
            ShowWindow = false;
            Diagnostics = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--config":
                        if (i + 1 < args.Length)
                        {
                            Config = args[++i];
                        }
                        break;
                    case "--show-window":
                        ShowWindow = true;
                        break;
                    case "--diagnostics":
                        Diagnostics = true;
                        if (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
                        {
                            DiagnosticsDir = args[++i];
                        }
                        break;
                }
            }
        }
    }
}
