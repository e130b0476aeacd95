// Stand-in for the TEC printer utility ssdal.exe. Its printers live in the folder "printers"
// beside the exe: one file <printer name>.sds a printer, holding that printer's settings, a
// <driver><options model="..."/> document without its closing root tag.
//   ssdal /a get modelname                          header line, then "<printer>: <model>" lines
//   ssdal /p "<printer>" settings export "<file>"   writes the printer's settings to the file
//   ssdal /p "<printer>" settings import "<file>"   takes the file's settings for the printer
//   ssdal /a settings import "<file>"               takes them for every printer of that model
// An unknown printer or command gives exit code 2.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SsdalStandIn
{
    internal static class Program
    {
        private static readonly string Printers = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printers");

        private static int Main(string[] args)
        {
            var printers = Directory.Exists(Printers) ? Directory.GetFiles(Printers, "*.sds") : new string[0];
            string command = string.Join(" ", args.Skip(args.Length > 0 && args[0] == "/p" ? 2 : 1).Take(2));

            if (args.Length == 3 && args[0] == "/a" && command == "get modelname")
            {
                Console.WriteLine("TEC Printer Utility - model names");
                foreach (string file in printers)
                    Console.WriteLine("{0}: {1}", Path.GetFileNameWithoutExtension(file), Model(File.ReadAllText(file)));
                return 0;
            }
            if (args.Length == 4 && args[0] == "/a" && command == "settings import")
            {
                string settings = File.ReadAllText(args[3]);
                foreach (string file in printers.Where(f => Model(File.ReadAllText(f)) == Model(settings)))
                    File.WriteAllText(file, settings);
                return 0;
            }

            string printer = args.Length == 5 && args[0] == "/p" ? printers.FirstOrDefault(f =>
                Path.GetFileNameWithoutExtension(f).Equals(args[1], StringComparison.OrdinalIgnoreCase)) : null;
            if (printer == null)
            {
                Console.Error.WriteLine("Unknown printer or command: " + string.Join(" ", args));
                return 2;
            }
            if (command == "settings export")
                File.Copy(printer, args[4], true);
            else if (command == "settings import")
                File.Copy(args[4], printer, true);
            else
                return 2;
            return 0;
        }

        private static string Model(string sSettings)
        {
            return Regex.Match(sSettings, "model=\"([^\"]*)\"").Groups[1].Value;
        }
    }
}
