/*
 * Looks for an installed SQL Server instance whose setup version lies within MinVersion and
 * MaxVersion. RunSingleCheck reads the instance list under HKLM and follows each entry's data to
 * that instance's Setup key. It reads the Version string there and compares it as an XmlVersion
 * with both bounds. One instance in range is enough, and instances without a readable version are
 * logged and skipped.
 */
namespace Garranix.Tools.Checks
{
    using System.ComponentModel;
    using System.Xml.Serialization;
    using Microsoft.Win32;

    using Garranix.Classes;

    /// <summary>
    /// Passes when an installed SQL Server instance (Instance Names\SQL) has a Setup Version
    /// within MinVersion to MaxVersion, both inclusive.
    /// </summary>
    [XmlRoot]
    public class CompatibleSQL : ICheck
    {
        private const string SqlServerKey = @"SOFTWARE\Microsoft\Microsoft SQL Server\";

        [XmlIgnore]
        public string Title
        {
            get { return "SQL Server"; }
        }

        public CompatibleSQL()
        {
            FailureMessage = null;
            MinVersion = new XmlVersion(0, 0);
            // With neither element in the XML, the range is 0.0 to 99.0.
            MaxVersion = new XmlVersion(99, 0);
        }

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
            TheLog.WriteLine("    Needed SQL Server: {0} - {1}", MinVersion, MaxVersion);
            bool found = false;

            // Registry.LocalMachine opens the registry view that matches the process's bitness, so
            // a 32-bit process on 64-bit Windows reads the 32-bit view.
            using (RegistryKey instances = Registry.LocalMachine.OpenSubKey(SqlServerKey + @"Instance Names\SQL"))
            {
                // Without the Instance Names\SQL key no instance is registered, so the check fails
                // before any version is read.
                if (instances == null)
                {
                    TheLog.WriteLine("    No SQL Server instance installed");
                    return false;
                }

                // Each value name is an instance name, and its data is that instance's key name
                // under SqlServerKey, from which the Setup path is built.
                foreach (string instance in instances.GetValueNames())
                {
                    using (RegistryKey setup = Registry.LocalMachine.OpenSubKey(SqlServerKey + instances.GetValue(instance) + @"\Setup"))
                    {
                        // A missing Setup key and a Version value that is not a string both count
                        // as no version.
                        var version = setup == null ? null : setup.GetValue("Version") as string;
                        TheLog.WriteLine("    Found instance {0}: {1}", instance, version ?? "no version");
                        if (version == null)
                            continue;

                        var sqlVersion = new XmlVersion(version);
                        // Both bounds are inclusive. The loop goes on after a match, so every
                        // instance is still logged.
                        if (sqlVersion.CompareTo(MinVersion) >= 0 && sqlVersion.CompareTo(MaxVersion) <= 0)
                            found = true;
                    }
                }
            }
            return found;
        }
    }
}
