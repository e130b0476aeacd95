/*
 * Passes when any drive the system lists has the CDRom type, which DVD drives report as well.
 */
namespace Garranix.Tools.Checks
{
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    using Garranix.Classes;

    /// <summary>
    /// Passes when the machine has a CD/DVD drive.
    /// </summary>
    [XmlRoot]
    public class DVDDrive : ICheck
    {
        [XmlIgnore]
        public string Title
        {
            get { return "DVD Drive"; }
        }

        public DVDDrive()
        {
            FailureMessage = null;
        }

        [XmlAttribute]
        public string FailureMessage { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool Deny { get; set; }

        public bool RunSingleCheck()
        {
            // DriveType is read without testing IsReady, so a drive with no disc still counts, and
            // Any stops at the first match.
            bool found = DriveInfo.GetDrives().Any(d => d.DriveType == DriveType.CDRom);
            TheLog.WriteLine("    DVD drive {0}", found ? "found" : "not found");
            return found;
        }
    }
}
