/*
 * Checks whether any installed .NET Framework falls inside an inclusive version range and,
 * optionally, a service pack range. XmlSerializer fills the bounds from attributes and elements.
 * The default constructor sets wide bounds: versions 0.0.0 to 99.0.0 and service packs 0 to 99.
 * RunSingleCheck gets the installed frameworks from FrameworkVersionDetection, turns each version
 * into an XmlVersion and compares it with MinVersion and MaxVersion.
 */
namespace Garranix.Tools.Checks
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using Garranix.Classes;

    /// <summary>
    /// <see cref="DotNetFrameWork"/>
    /// </summary>
    [XmlRoot]
    public class DotNetFrameWork:ICheck
    {
        #region Properties

        [XmlIgnore]
        public string Title
        {
            get
            {
                return ".NET Framework";
            }
        }

        /// <summary>
        /// Gets or sets the failure message.
        /// </summary>
        /// <value>The failure message.</value>
        [XmlAttribute]
        public string FailureMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Minimum Version.
        /// </summary>
        /// <value>The Min Version.</value>
        [XmlElement]
        public XmlVersion MinVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the max version.
        /// </summary>
        /// <value>The max version.</value>
        [XmlElement]
        public XmlVersion MaxVersion
        {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue(0)]
        public int MinServicePack
        {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue(99)]
        public int MaxServicePack
        {
            get;
            set;
        }

        /// <summary>
        /// Whether check shall fail or succeed if conditions met
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool Deny
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for <see cref="DotNetFrameWork"/>
        /// </summary>
        public DotNetFrameWork()
        {
            FailureMessage = null;
            // XmlSerializer runs this constructor first and then sets only the members present in
            // the XML, so a missing MinVersion or MaxVersion element leaves the range open at that
            // end.
            MinVersion = new XmlVersion(0, 0, 0);
            MaxVersion = new XmlVersion(99, 0, 0);
            MinServicePack = 0;
            MaxServicePack = 99;
        }

        /// <summary>
        /// Constructor for <see cref="DotNetFrameWork"/>
        /// </summary>
        /// <param name="sFailureMessage">Instance of the <see cref="System.String"/></param>
        /// <param name="minVersion"></param>
        /// <param name="maxVersion"></param>
        /// <param name="minServicePack"></param>
        /// <param name="maxServicePack"> </param>
        public DotNetFrameWork(string sFailureMessage, XmlVersion minVersion, XmlVersion maxVersion, int minServicePack, int maxServicePack)
        {
            FailureMessage = sFailureMessage;
            MinVersion = minVersion;
            MaxVersion = maxVersion;
            MinServicePack = minServicePack;
            MaxServicePack = maxServicePack;
        }

        #endregion

        public bool RunSingleCheck()
        {
            TheLog.WriteLine("    Running .Net Framework Check");

            bool isFrameworkOk = false;
            // The loop does not stop at a match, and once isFrameworkOk is true no later framework
            // sets it back. One matching entry is enough, and an empty list returns false.
            var frameworks = FrameworkVersionDetection.GetInstalledNetFrameworks();

            foreach (var netFrameworkVersion in frameworks)
            {
                var sp = netFrameworkVersion.SP;
                var newVersion = new XmlVersion(netFrameworkVersion.Version);
                TheLog.WriteLine("        Found framework: {0}", netFrameworkVersion.ToString());
                TheLog.WriteLine("        Found framework: {0} SP:{1}", newVersion.ToString(), sp.ToString());
                TheLog.WriteLine("        Needed framework: {0} - {1}", MinVersion.ToString(), MaxVersion.ToString());

                if ((newVersion.CompareTo(MinVersion) >= 0)
                    && (newVersion.CompareTo(MaxVersion) <= 0))
                {
                    // A MaxServicePack of zero or less turns off the service pack test, so every
                    // version in range passes.
                    if (MaxServicePack > 0)
                    {
                        TheLog.WriteLine("        Needed SP: {0} - {1}", MinServicePack, MaxServicePack);
                        // The service pack range includes MinServicePack but not MaxServicePack.
                        // With the defaults 0 and 99, service packs 0 through 98 pass and 99
                        // fails.
                        if (sp >= MinServicePack && sp < MaxServicePack)
                        {
                            isFrameworkOk = true;
                        }
                    }
                    else
                    {
                        isFrameworkOk = true;
                    }
                }
            }

            return isFrameworkOk;
        }
    }
}
