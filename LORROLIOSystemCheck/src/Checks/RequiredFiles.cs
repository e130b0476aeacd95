/*
 * Checks that a single file exists, after environment variables such as %windir% in FileName are
 * expanded, and logs the expanded path.
 */
namespace Garranix.Tools.Checks
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Xml.Serialization;

    using Garranix.Classes;

    /// <summary>
    /// Passes when the file exists; environment variables in FileName are expanded.
    /// </summary>
    [XmlRoot]
    public class RequiredFiles : ICheck
    {
        [XmlIgnore]
        public string Title
        {
            get { return "Required Files"; }
        }

        public RequiredFiles()
        {
            FailureMessage = null;
            FileName = "";
        }

        [XmlAttribute]
        public string FileName { get; set; }

        [XmlAttribute]
        public string FailureMessage { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool Deny { get; set; }

        public bool RunSingleCheck()
        {
            string file = Environment.ExpandEnvironmentVariables(FileName);
            // File.Exists returns false rather than throwing for a missing, inaccessible or
            // malformed path, and for a directory, so the empty default fails.
            bool exists = File.Exists(file);
            TheLog.WriteLine("    File {0} {1}", file, exists ? "found" : "not found");
            return exists;
        }
    }
}
