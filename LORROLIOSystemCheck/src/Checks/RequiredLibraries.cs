/*
 * Finds a library by name in a fixed list of folders and, when bounds are set, checks its file
 * version against them. The first existing path in folder order wins, so a copy beside the program
 * shadows one in the system folder, and only that copy's version is tested. Either bound may be
 * null and is then skipped. With both null, finding the file is enough.
 */
namespace Garranix.Tools.Checks
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    using Garranix.Classes;

    /// <summary>
    /// Passes when the library is found where Windows looks for DLLs (the program's folder, the
    /// system folder, the Windows folder, the working folder, then PATH), with a file version
    /// within MinVersion to MaxVersion where those are given.
    /// </summary>
    [XmlRoot]
    public class RequiredLibraries : ICheck
    {
        [XmlIgnore]
        public string Title
        {
            get { return "Required Libraries"; }
        }

        public RequiredLibraries()
        {
            FailureMessage = null;
            FileName = "";
        }

        [XmlAttribute]
        public string FileName { get; set; }

        [XmlElement]
        public XmlVersion MinVersion { get; set; }

        [XmlElement]
        public XmlVersion MaxVersion { get; set; }

        [XmlAttribute]
        public string FailureMessage { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool Deny { get; set; }

        public bool RunSingleCheck()
        {
            TheLog.WriteLine("    Searching for library {0}", FileName);

            // The folders are tried in this order. PATH is split on Path.PathSeparator, ';' on
            // Windows, and a missing PATH adds a single empty entry.
            var folders = new[]
                {
                    AppDomain.CurrentDomain.BaseDirectory,
                    Environment.SystemDirectory,
                    Environment.GetEnvironmentVariable("windir"),
                    Environment.CurrentDirectory
                }
                .Concat((Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator));

            // Empty entries, such as the one a trailing ';' in PATH leaves, are dropped. A rooted
            // FileName makes Path.Combine ignore the folder, so that exact path is tested.
            // FirstOrDefault stops at the first path that exists.
            string file = folders.Where(f => !string.IsNullOrEmpty(f))
                .Select(f => Path.Combine(f, FileName))
                .FirstOrDefault(File.Exists);

            if (file == null)
            {
                TheLog.WriteLine("    Library {0} not found", FileName);
                return false;
            }
            TheLog.WriteLine("    Found {0}", file);

            if (MinVersion == null && MaxVersion == null)
                return true;

            // The version comes from the file's version resource. A file without one gives an
            // empty or null string, which fails below.
            string fileVersion = FileVersionInfo.GetVersionInfo(file).FileVersion;
            TheLog.WriteLine("        Needed version: {0} - {1}", MinVersion, MaxVersion);
            TheLog.WriteLine("        Found version: {0}", fileVersion);
            if (string.IsNullOrEmpty(fileVersion))
                return false;

            var version = new XmlVersion(fileVersion);
            // Both bounds are inclusive. For example, with MinVersion 2.0 and no MaxVersion,
            // version 2.0 itself passes.
            return (MinVersion == null || version.CompareTo(MinVersion) >= 0)
                && (MaxVersion == null || version.CompareTo(MaxVersion) <= 0);
        }
    }
}
