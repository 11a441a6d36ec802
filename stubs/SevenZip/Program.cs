// Stand-in for 7-Zip's command-line tool (7za.exe), which the product installs beside the program: only the
// command the Music TV loader runs, "7za e -y -o<folder> <archive>", extracting every file of a zip archive
// into the folder without its paths and overwriting what is there. Exit code 0 on success, 2 on an error.
using System;
using System.IO;
using System.IO.Compression;

namespace SevenZip
{
    public static class Program
    {
        public static int Main(string[] args)
        {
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
