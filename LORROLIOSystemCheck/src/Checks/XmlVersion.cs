namespace Garranix.Tools.Checks
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    #region XmlVersion

    /// <summary>
    /// Summary Description for <see cref="XmlVersion"/>
    /// </summary>
    [XmlRoot("Version")]
    public class XmlVersion : IComparable
    {
        /// <summary>
        /// Gets or sets the Major Version.
        /// </summary>
        /// <value>The Major Version.</value>
        [XmlAttribute]
        [DefaultValue(0)]
        public int Major
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Minor Version.
        /// </summary>
        /// <value>The Minor Version.</value>
        [XmlAttribute]
        [DefaultValue(0)]
        public int Minor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Build Version.
        /// </summary>
        /// <value>The Build Version.</value>
        [XmlAttribute]
        [DefaultValue(0)]
        public int Build
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Revision Version.
        /// </summary>
        /// <value>The Revision Version.</value>
        [XmlAttribute]
        [DefaultValue(0)]
        public int Revision
        {
            get;
            set;
        }

        /// <summary>
        /// Default Constructor for <see cref="XmlVersion"/>
        /// </summary>
        public XmlVersion()
        {
            Major = 0;
            Minor = 0;
            Build = 0;
            Revision = 0;
        }
        /// <summary>
        /// System.Version reports -1 for a Build or Revision it was not given; such parts stay 0
        /// here. For example, Version(4,0) gives 4.0.0.0. A null argument throws.
        /// </summary>
        public XmlVersion(System.Version sysVersion)
        {
            if (sysVersion.Major > -1)
            {
                Major = sysVersion.Major;
            }
            if (sysVersion.Minor > -1)
            {

                Minor = sysVersion.Minor;
            }
            if (sysVersion.Build > -1)
            {

                Build = sysVersion.Build;
            }
            if (sysVersion.Revision > -1)
            {

                Revision = sysVersion.Revision;
            }
        }
        /// <summary>
        /// Constructor for <see cref="XmlVersion"/>
        /// </summary>
        /// <param name="nMajor"></param>
        /// <param name="nMinor"></param>
        /// <param name="nBuild"></param>
        /// <param name="nRevision"></param>
        public XmlVersion(int nMajor, int nMinor, int nBuild, int nRevision)
        {
            Major = nMajor;
            Minor = nMinor;
            Build = nBuild;
            Revision = nRevision;
        }

        public XmlVersion(int nMajor, int nMinor, int nBuild)
        {
            Major = nMajor;
            Minor = nMinor;
            Build = nBuild;
            Revision = 0;
        }

        public XmlVersion(int nMajor, int nMinor)
        {
            Major = nMajor;
            Minor = nMinor;
            Build = 0;
            Revision = 0;
        }

        /// <summary>
        /// Only the text before the first space is parsed. For example, "4.0.30319 SP1" gives
        /// 4.0.30319.0. Parts past the fourth are ignored. An empty string or a non-numeric part
        /// makes Int32.Parse throw FormatException.
        /// </summary>
        public XmlVersion(string sVersion)
        {
            string[] versions = sVersion.Split(' ')[0].Split('.');

            if (versions.Length > 0)
            {
                Major = Int32.Parse(versions[0]);
            }
            if (versions.Length > 1)
            {
                Minor = Int32.Parse(versions[1]);
            }
            if (versions.Length > 2)
            {
                Build = Int32.Parse(versions[2]);
            }
            if (versions.Length > 3)
            {
                Revision = Int32.Parse(versions[3]);
            }
        }

        /// <summary>
        /// <see cref="IComparable"/>
        /// </summary>
        /// <param name="obj">Instance of the <see cref="System.Object"/></param>
        /// <returns>Integer</returns>
        public int CompareTo(object obj)
        {
            // obj must be an XmlVersion: another type throws InvalidCastException and null throws.
            // A negative part makes the Version constructor throw ArgumentOutOfRangeException.
            var versionToCompare = (XmlVersion) obj;
            var f1 = new Version(Major, Minor, Build, Revision);
            var f2 = new Version(versionToCompare.Major, versionToCompare.Minor, versionToCompare.Build,
                                 versionToCompare.Revision);
            return f1.CompareTo(f2);
        }

        /// <summary>
        /// Converts to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Major + "." + Minor + "." + Build + "." + Revision;
        }
    }

    #endregion
}
