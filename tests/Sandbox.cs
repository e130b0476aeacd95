using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Garranix.Tools.Tests
{
    /// <summary>
    /// A private work folder and registry folder (MONO_REGISTRY_PATH) for one run of a program,
    /// run under mono the way a user runs it.
    /// </summary>
    public sealed class Sandbox : IDisposable
    {
        public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string RepoRoot = Path.GetFullPath(Path.Combine(BinDir, "../../../.."));

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "garranix-" + Guid.NewGuid().ToString("N"));
        public string Work { get { return Path.Combine(Dir, "work"); } }
        public string Reg { get { return Path.Combine(Dir, "reg"); } }

        /// <summary>More environment for the programs run, e.g. USER.</summary>
        public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();

        public Sandbox()
        {
            Directory.CreateDirectory(Work);
            Directory.CreateDirectory(Reg);
        }

        /// <summary>Path of a file the programs name with a Windows path, inside the work folder.</summary>
        public string At(string sWindowsPath)
        {
            return Path.Combine(Work, sWindowsPath);
        }

        /// <summary>Fills the registry folder from .reg lines (below the header).</summary>
        public void Import(params string[] lines)
        {
            string file = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".reg");
            File.WriteAllText(file, "Windows Registry Editor Version 5.00\r\n\r\n" + string.Join("\r\n", lines) + "\r\n");
            Assert(Run("reg.exe", "import", file) == 0, "reg import failed");
        }

        /// <summary>The key as .reg text, or null when it does not exist.</summary>
        public string Export(string sKey)
        {
            string file = Path.Combine(Dir, "export.reg");
            return Run("reg.exe", "export", sKey, file, "/y") == 0 ? File.ReadAllText(file) : null;
        }

        public string Log(string sExeName)
        {
            string file = At(@"c:\lorrolio\logs\" + sExeName + ".log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>Runs a built exe under mono in the work folder; the exit code as Windows gives it.</summary>
        public int Run(string sExe, params string[] args)
        {
            string sExePath = Path.Combine(BinDir, sExe);
            var start = new ProcessStartInfo("mono", "\"" + sExePath + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
            start.UseShellExecute = false;
            start.WorkingDirectory = Work;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Reg;
            start.EnvironmentVariables["temp"] = Work;
            start.EnvironmentVariables["PATH"] = Path.Combine(RepoRoot, "stubs", "reg") + ":" + System.Environment.GetEnvironmentVariable("PATH");
            foreach (var pair in Environment)
                start.EnvironmentVariables[pair.Key] = pair.Value;
            using (Process process = Process.Start(start))
            {
                Assert(process.WaitForExit(300000), sExePath + " did not end");
                return (sbyte)process.ExitCode;
            }
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition)
                throw new InvalidOperationException(message);
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
