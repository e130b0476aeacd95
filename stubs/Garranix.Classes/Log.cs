// Stand-in for the maker's Garranix.Classes (which we don't have): the log and the warning file.
using System;
using System.IO;
using System.Text;

namespace Garranix.Classes
{
    public enum LogType
    {
        Warning,
        Error
    }

    /// <summary>
    /// The program's log, c:\lorrolio\logs\&lt;exe name&gt;.log unless another file is named. The full
    /// path is fixed when the log is opened, so a later change of working folder does not move it.
    /// </summary>
    public sealed class RSDLog : IDisposable
    {
        internal static RSDLog Current;
        private static readonly object Sync = new object();
        private readonly StreamWriter _writer;

        private RSDLog(string sLogFile, bool bAppend)
        {
            string fullPath = Path.GetFullPath(sLogFile);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            var stream = new FileStream(fullPath, bAppend ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
        }

        /// <summary>
        /// The three forms called: InitLog(), InitLog(bAppend) and InitLog(true, null, "", false, null).
        /// </summary>
        public static RSDLog InitLog(bool bAppend = true, string sLogFile = null, string sHeader = "", bool bConsole = false, string sUnused = null)
        {
            string exeName = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "log");
            var log = new RSDLog(sLogFile ?? @"c:\lorrolio\logs\" + exeName + ".log", bAppend);
            Current = log;
            if (!string.IsNullOrEmpty(sHeader))
                TheLog.WriteLine(sHeader);
            return log;
        }

        internal void Write(string sLine)
        {
            lock (Sync)
            {
                _writer.WriteLine(sLine);
            }
        }

        public void Dispose()
        {
            lock (Sync)
            {
                if (Current == this)
                    Current = null;
                _writer.Dispose();
            }
        }
    }

    public static class TheLog
    {
        public static void WriteLine()
        {
            Write(null, "");
        }

        public static void WriteLine(string sMessage, params object[] args)
        {
            Write(null, sMessage, args);
        }

        public static void WriteLine(LogType type, string sMessage, params object[] args)
        {
            Write(type, sMessage, args);
        }

        // Only formatted when arguments are given: messages may carry braces of their own.
        private static void Write(LogType? type, string sMessage, params object[] args)
        {
            string text = (args != null && args.Length > 0) ? string.Format(sMessage, args) : sMessage;
            string prefix = type.HasValue ? "[" + type.Value + "] " : "";
            RSDLog.Current?.Write(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, prefix, text));
        }
    }

    /// <summary>
    /// The warning file that an installer creates in %temp% to collect warnings; lines are only
    /// appended while it exists.
    /// </summary>
    public static class RSDWarnings
    {
        private static string WarningFile
        {
            get { return Environment.ExpandEnvironmentVariables(@"%temp%\RSDWarnings.log"); }
        }

        public static bool WarningFileExists()
        {
            return File.Exists(WarningFile);
        }

        public static void AddLineToWarningFile(string sLine)
        {
            if (WarningFileExists())
                File.AppendAllText(WarningFile, sLine + Environment.NewLine);
        }
    }
}
