/*
 * Checks that a piece of software, looked up by its Guid through RSDInstallInfo.LoadInstallInfo,
 * is installed at a version inside an inclusive MinVersion–MaxVersion range. The name, Guid,
 * bounds and failure text are read from XML as attributes and elements, while Title is excluded
 * from serialization and is the same for every instance. RunSingleCheck logs each step and returns
 * true only when install info is found and its version lies within both bounds.
 */
using System;
using System.Xml.Serialization;
using Garranix.Classes;

namespace Garranix.Tools.Checks
{
    [XmlRoot]
    public class RequiredSoftware : ICheck
    {
        [XmlIgnore] public string Title { get {return "Installed Software";} }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. An element that gives no
        /// bounds accepts any version from 0.0 up to 99.0.
        /// </summary>
        public RequiredSoftware()
        {
            FailureMessage = null;
            Name = "Unknown";
            Guid = "";
            MinVersion = new XmlVersion(0, 0);
            MaxVersion = new XmlVersion(99, 0);
        }

        public RequiredSoftware(string sFailureMessage, string sName, string guid, XmlVersion minVersion, XmlVersion maxVersion)
        {
            FailureMessage = sFailureMessage;
            Name = sName;
            Guid = guid;
            MinVersion = minVersion;
            MaxVersion = maxVersion;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Guid { get; set; }

        [XmlElement]
        public XmlVersion MinVersion { get; set; }

        [XmlElement]
        public XmlVersion MaxVersion { get; set; }


        /// <summary>
        /// A null result from LoadInstallInfo counts as not installed and returns false without any
        /// version comparison.
        /// </summary>
        public bool RunSingleCheck()
        {
            TheLog.WriteLine("    Searching for {0}", Name);
            var b = false;

            var ii = RSDInstallInfo.LoadInstallInfo(Guid);
            if (ii != null)
            {
                TheLog.WriteLine("    Software found, checking version");
                var fileVersion = new XmlVersion(ii.Version);

                TheLog.WriteLine("        Needed version: {0} - {1}", MinVersion, MaxVersion);
                TheLog.WriteLine("        Found version: {0}", fileVersion);

                // Both bounds are inclusive, so a found version equal to MinVersion or to
                // MaxVersion passes.
                if ((fileVersion.CompareTo(MinVersion) >= 0) && (fileVersion.CompareTo(MaxVersion) <= 0))
                    b = true;
                else
                    TheLog.WriteLine("Incompatible version of '" + Name + "' found.");
            }
            else
                TheLog.WriteLine(Name + " not installed.");
            return (b);
        }

        [XmlAttribute]
        public string FailureMessage { get; set; }

        /// <summary>
        /// With DefaultValue(false), XmlSerializer leaves the attribute out when Deny is false, and
        /// a missing attribute deserializes as false.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool Deny { get; set; }

        /// <summary>
        /// Tekst die bij de debug uitvoer wordt gebruikt.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name;
        }
    }
}
