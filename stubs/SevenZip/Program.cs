// Stand-in for 7-Zip's command-line tool (7za.exe), which the product installs beside the program: only the
// command the Music TV loader runs, "7za e -y -o<folder> <archive>", extracting every file of a zip archive
// into the folder without its paths and overwriting what is there. Exit code 0 on success, 2 on an error.
// Like 7-Zip it reads its command line itself: quotes group, a backslash is a plain character, so the loader's
// -o"<temp folder>\" is that folder on Windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SevenZip
{
    public static class Program
    {
        // The words of the command line after the program's: spaces and tabs outside quotes part them, quotes
        // are dropped. (Environment.CommandLine is the raw line on Windows; mono rebuilds it from the arguments,
        // quoting those with spaces.)
        private static string[] Arguments(string commandLine)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false;
            foreach (char c in commandLine)
            {
                if ((c == ' ' || c == '\t') && !quoted)
                {
                    if (word.Length > 0)
                    {
                        words.Add(word.ToString());
                    }
                    word.Clear();
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else
                {
                    word.Append(c);
                }
            }
            if (word.Length > 0)
            {
                words.Add(word.ToString());
            }
            words.RemoveAt(0);
            return words.ToArray();
        }

        public static int Main()
        {
            string[] args = Arguments(Environment.CommandLine);
            if (args.Length < 2 || args[0] != "e")
            {
                Console.Error.WriteLine("usage: 7za e [-y] -o<folder> <archive>");
                return 2;
            }
            string folder = ".";
            foreach (string arg in args)
            {
                if (arg.StartsWith("-o"))
                {
                    folder = arg.Substring(2);
                }
            }
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(args[args.Length - 1]))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.Name.Length > 0)
                        {
                            entry.ExtractToFile(Path.Combine(folder, entry.Name), true);
                            Console.WriteLine("Extracting  " + entry.Name);
                        }
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error: " + ex.Message);
                return 2;
            }
        }
    }
}
