/*
 * Wraps the external ssdal.exe command-line tool to list printers and to import or export their
 * settings. The constructor looks for the tool in the working folder, then on PATH, then in a
 * fixed Windows folder path. If it finds the tool, it caches the printer list by running the tool,
 * and Refresh reruns that query. Import and Export build argument strings, run the tool through
 * Tools.RunProcess and turn any non-zero exit code into a Win32Exception. When the tool is not
 * found, Printers stays null and the import and export methods return without doing anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Garranix.Tools
{
    public class SSDAL
    {
        public readonly string Executable;
        /// <summary>
        /// Stays null until a printer query succeeds; PrinterExists treats null as an empty list.
        /// </summary>
        private List<string> _printers;

        public SSDAL()
        {
            Executable = GetFullPath("ssdal.exe");

            if (Executable == null && File.Exists(@"c:\Windows\ssdal.exe"))
            {
                Executable = Path.GetFullPath(@"c:\Windows\ssdal.exe");
            }

            if (Executable != null)
            {
                _printers = GetPrinters();
            }
        }

        public void Refresh()
        {
            if (Executable != null)
            {
                _printers = GetPrinters();
            }
        }

        public bool Installed
        {
            // Checks the file again on every call, so a tool removed after construction counts as
            // not installed.
            get { return Executable != null && File.Exists(Executable); }
        }

        public IEnumerable<string> Printers
        {
            get { return _printers; }
        }

        public bool PrinterExists(string sPrinterName)
        {
            // The comparison ignores case, so "hp laser" matches "HP Laser".
            return Printers != null && Printers.Any(p => p.Equals(sPrinterName, StringComparison.InvariantCultureIgnoreCase));
        }

        private List<string> GetPrinters()
        {
            string output;
            int exitCode = Tools.RunProcess(Executable, "/a get modelname", out output);
            if (exitCode != 0)
            {
                // Because the constructor and Refresh call this, a failing query also throws from
                // them.
                throw new Win32Exception(exitCode);
            }

            // Skips the first non-empty line and keeps the text before the first colon of each
            // later line; for example, "Printer1: Model X" yields "Printer1", and lines without a
            // colon are dropped.
            string[] lines = output.Split(new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            var printers = new List<string>();
            for (int i = 1; i < lines.Length; i++)
            {
                String line = lines[i];
                if (line.Contains(':'))
                {
                    printers.Add(line.Substring(0, line.IndexOf(':')));
                }
            }
            return printers;
        }

        public void Import(string sFileName)
        {
            if (!Installed) return;

            // This overload passes /a where the overloads below pass /p with a device name.
            string arg = string.Format( @" /a settings import ""{0}""", sFileName);
            int exitCode = Tools.RunProcess(Executable, arg);
            if (exitCode != 0)
            {
                throw new Win32Exception(exitCode);
            }
        }

        public void Import(string sDevice, string sFileName)
        {
            if (!Installed) return;

            string arg = string.Format(@" /p ""{0}"" settings import ""{1}""", sDevice, sFileName);
            int exitCode = Tools.RunProcess(Executable, arg);
            if (exitCode != 0)
            {
                throw new Win32Exception(exitCode);
            }
        }

        public void Export(string sDevice, string sFileName)
        {
            if (!Installed) return;

            string arg = string.Format(@" /p ""{0}"" settings export ""{1}""", sDevice, sFileName);
            int exitCode = Tools.RunProcess(Executable, arg);
            if (exitCode != 0)
            {
                throw new Win32Exception(exitCode);
            }
        }

        private static string GetFullPath(string fileName)
        {
            if (File.Exists(fileName))
                return Path.GetFullPath(fileName);

            var values = Environment.GetEnvironmentVariable("PATH");
            // A missing PATH becomes one empty entry, which Path.Combine turns back into the bare
            // file name already checked above.
            string[] arrValues = (values ?? "").Split(';');

            var pathValue = from path in arrValues
                            select Path.Combine(path, fileName)
                into fullPath
                where File.Exists(fullPath)
                select fullPath;

            // The first match in PATH order wins; if nothing matches, the result is null.
            return pathValue.FirstOrDefault();
        }
    }
}
