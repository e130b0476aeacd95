/*
 * Checks the operating system against the version and architecture set from the XML element.
 * RunSingleCheck logs the wanted and the found system, fails on any version mismatch, and only
 * then looks at the platform, and only when Architecture is x86 or x64. Attributes missing from
 * the XML keep the constructor's values, Unknown and All.
 */
namespace Garranix.Tools.Checks
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    using Garranix.Classes;

    /// <summary>
    /// Passes when the running Windows is the version the element names, on the architecture it
    /// names (All skips the platform test).
    /// </summary>
    [XmlRoot]
    public class CompatibleOS : ICheck
    {
        [XmlIgnore]
        public string Title
        {
            get { return "Operating System"; }
        }

        public CompatibleOS()
        {
            FailureMessage = null;
            Version = WindowsVersion.Unknown;
            Architecture = Architecture.All;
        }

        [XmlAttribute]
        public WindowsVersion Version { get; set; }

        [XmlAttribute]
        [DefaultValue(Architecture.All)]
        public Architecture Architecture { get; set; }

        [XmlAttribute]
        public string FailureMessage { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool Deny { get; set; }

        public bool RunSingleCheck()
        {
            var detection = new WindowsVersionDetection();
            TheLog.WriteLine("    Needed OS: {0} ({1})", Version, Architecture);
            // Any platform that is not 64-bit is logged as x86.
            TheLog.WriteLine("    Found OS: {0} ({1})", detection.WindowsVersion, detection.Is64BitPlatform ? "x64" : "x86");

            // The match is exact, so any other value fails, including a later release.
            if (detection.WindowsVersion != Version)
                return false;
            if (Architecture == Architecture.x86)
                return detection.Is32BitPlatform;
            if (Architecture == Architecture.x64)
                return detection.Is64BitPlatform;
            return true;
        }
    }
}
