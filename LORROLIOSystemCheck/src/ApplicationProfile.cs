/*
 * Stores a named application profile: the names of the checks it uses, plus one optional CheckList
 * per check type, written to and read from an XML file. Save and Load share one static
 * XmlSerializer built by CreateSerializer. That serializer is configured with overrides so each
 * check type's items get their own element name. The constructor fills in the name and the
 * check-name list. Every CheckList property stays null until code sets it or a loaded file
 * contains it.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using Garranix.Classes;
using Microsoft.VisualBasic;

namespace Garranix.Tools
{
        /// <summary>
        /// With no name given, the root element takes the class name, ApplicationProfile.
        /// </summary>
        [XmlRoot]
        public class ApplicationProfile
        {
            /// <summary>
            /// XmlSerializer calls this parameterless constructor before it applies the file's
            /// values. So a file without the ApplicationName attribute loads as "Unknown".
            /// </summary>
            public ApplicationProfile()
            {
                ApplicationName = "Unknown";
                // Starting with an empty list keeps UsedChecks non-null for profiles built in code
                // and for files that have no UsedChecks element.
                UsedChecks = new List<string>();
            }
            [XmlAttribute]
            public string ApplicationName { get; set; }

            /// <summary>
            /// Written as &lt;UsedChecks&gt;&lt;Check&gt;name&lt;/Check&gt;…&lt;/UsedChecks&gt;,
            /// one Check element per string.
            /// </summary>
            [XmlArrayItem("Check"), XmlArray]
            public List<string> UsedChecks { get; set; }

            /// <summary>
            /// A null CheckList is left out of the XML on save. A missing element stays null after
            /// load, so readers of these properties must allow null.
            /// </summary>
            [XmlElement]
            public CheckList<Checks.CompatibleOS> CompatibleOS { get; set; }

            [XmlElement]
            public CheckList<Checks.CompatibleSQL> CompatibleSQL { get; set; }

            [XmlElement]
            public CheckList<Checks.RequiredSoftware > RequiredSoftware { get; set; }

            [XmlElement]
            public CheckList<Checks.RequiredFiles> RequiredFiles { get; set; }

            [XmlElement]
            public CheckList<Checks.RequiredLibraries> RequiredLibraries { get; set; }

            [XmlElement]
            public CheckList<Checks.DotNetFrameWork> DotNetFrameWork { get; set; }

            [XmlElement]
            public CheckList<Checks.FreeSpaceNeeded> FreeSpaceNeeded { get; set; }

            [XmlElement]
            public CheckList<Checks.WindowsUpdates> WindowsUpdates { get; set; }

            [XmlElement]
            public CheckList<Checks.WebsiteAvailable> WebsiteAvailable { get; set; }

            [XmlElement]
            public CheckList<Checks.CompatibleHardware> CompatibleHardware { get; set; }

            [XmlElement]
            public CheckList<Checks.CustomExecutables> CustomExecutables { get; set; }

            [XmlElement]
            public CheckList<Checks.DVDDrive> DVDDrive { get; set; }

            [XmlElement]
            public CheckList<Checks.RequiredRegistryEntry> RequiredRegistryEntry { get; set; }

            /// <summary>
            /// Shared by Save and Load. It is null until the first call to CreateSerializer.
            /// </summary>
            private static XmlSerializer _serializer;

            private static XmlSerializer CreateSerializer()
            {
                if (_serializer != null)
                    return _serializer;
                // Element names for each check type inside the profile XML, e.g.
                // <CompatibleOS><OperatingSystem .../></CompatibleOS>. A type left out here keeps
                // the default name "Elements".
                XmlAttributeOverrides overrides = new System.Xml.Serialization.XmlAttributeOverrides();
                overrides.AddOverride<Checks.CompatibleOS>("Elements", "OperatingSystem");
                overrides.AddOverride<Checks.CompatibleSQL>("Elements", "SQLServer");
                overrides.AddOverride<Checks.RequiredSoftware>("Elements", "Software");
                overrides.AddOverride<Checks.DotNetFrameWork>("Elements", "FrameWork");
                overrides.AddOverride<Checks.FreeSpaceNeeded>("Elements", "Space");
                overrides.AddOverride<Checks.WindowsUpdates>("Elements", "WindowsUpdate");
                overrides.AddOverride<Checks.CustomExecutables>("Elements", "Executable");
                overrides.AddOverride<Checks.RequiredFiles>("Elements", "File");
                overrides.AddOverride<Checks.RequiredLibraries>("Elements", "Library");
                overrides.AddOverride<Checks.CompatibleHardware>("Elements", "Hardware");
                overrides.AddOverride<Checks.WebsiteAvailable>("Elements", "Website");
                overrides.AddOverride<Checks.DVDDrive>("Elements", "Drive");
                overrides.AddOverride<Checks.RequiredRegistryEntry>("Elements" , "RegistryCheck");
                

                // A serializer with overrides is generated once and kept for later calls.
                _serializer = new XmlSerializer(typeof(ApplicationProfile), overrides);
                return _serializer;
            }

            /// <summary>
            /// FileMode.Create overwrites an existing file; any error returns false.
            /// </summary>
            public bool Save(string sFileName)
            {
                try
                {
                XmlSerializer serializer = CreateSerializer();

                using (FileStream fs = new FileStream(sFileName, FileMode.Create, FileAccess.Write))
                {
                    serializer.Serialize(fs, this);
                    // Returning inside the using block still disposes the stream first, so the
                    // file is flushed and closed before the caller sees true.
                    return true;
                }
                }
                catch (Exception)
                {
                    // The exception is discarded, so the caller cannot tell a bad path from a
                    // failed write.
                    return false;
                }
            }

            /// <summary>
            /// Errors from a missing file or malformed XML are not caught here and reach the
            /// caller.
            /// </summary>
            public static ApplicationProfile Load(string sFileName)
            {
                XmlSerializer serializer = CreateSerializer();

                using (FileStream fs = new FileStream(sFileName, FileMode.Open, FileAccess.Read))
                {
                    // Deserialize returns object. If the document's root is not
                    // ApplicationProfile, it throws InvalidOperationException, which propagates
                    // together with file errors.
                    return (ApplicationProfile)serializer.Deserialize(fs);
                }
            }



        }
}
