namespace Garranix.Tools.Checks
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using Garranix.Classes;

    /// <summary>
    /// All skips the platform test. x86 and x64 are checked against the running Windows platform.
    /// </summary>
    public enum Architecture
    {
        x86,
        x64,
        All
    }

    [XmlRoot]
    public class CompatibleHardware : ICheck
    {

        #region Properties

        [XmlIgnore]
        public string Title
        {
            get
            {
                return "Hardware Checks";
            }
        }

        [XmlAttribute]
        [DefaultValue(Architecture.All)]
        public Architecture Architecture { get; set; }

        /// <summary>
        /// Memory bounds are in megabytes, matching the MB conversion in RunSingleCheck.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int MinMemory { get; set; }

        [XmlAttribute]
        [DefaultValue(1048576)]
        public int MaxMemory { get; set; }

        [XmlAttribute]
        [DefaultValue(2048)]
        public int MinMemoryX64
        {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue(1048576)]
        public int MaxMemoryX64
        {
            get;
            set;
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

        #region Static Fields

        /// <summary>
        /// Gets the System Info.
        /// </summary>
        /// <value><see cref="SystemInfo"/></value>
        private static SystemInfo _systemInfo;
        /// <summary>
        /// These statics are shared by all instances and are filled once, by the first constructor
        /// to run Init.
        /// </summary>
        private static WindowsVersionDetection _windowsVersion;

        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor for <see cref="CompatibleHardware"/>
        /// </summary>
        public CompatibleHardware()
        {
            // These match the DefaultValues that XmlSerializer uses to decide when to omit an
            // attribute on write, so a saved profile loads with the same values.
            MinMemory = 0;
            MaxMemory = 1048576;
            MinMemoryX64 = 2048;
            MaxMemoryX64 = 1048576;
            Architecture = Architecture.All;
            FailureMessage = null;
            Init();
        }

        /// <summary>
        /// Constructor for <see cref="CompatibleHardware"/>
        /// </summary>
        /// <param name="sFailureMessage">Instance of the <see cref="System.String"/></param>
        /// <param name="minMemory">Minimum amount of Memory</param>
        /// <param name="maxMemory">Maximum amount of Memory</param>
        public CompatibleHardware(string sFailureMessage, int minMemory, int maxMemory)
        {
            MinMemory = minMemory;
            MaxMemory = maxMemory;
            FailureMessage = sFailureMessage;
            Init();
        }

        #endregion

        #region Methods

        public bool RunSingleCheck()
        {
            bool toReturn = false;

            TheLog.WriteLine("     Needed Physical Memory: {0}Mb - {1}Mb", MinMemory, MaxMemory);
            // The larger of the two readings is used. Dividing by 1024 twice turns bytes into MB,
            // for example 8589934592 becomes 8192.
            var totalMem = Math.Max(_systemInfo.TotalPhysicalMemory, _systemInfo.MemoryCapacity);
            double totalMemoryMb = totalMem / 1024.0 / 1024.0;

            // Both memory bounds are exclusive, so exactly 1024 MB fails a MinMemory of 1024.
            if (CheckArchitecture(this.Architecture) && totalMemoryMb > MinMemory && totalMemoryMb < MaxMemory)
            {
                toReturn = true;
            }
            return toReturn;
        }

        private void Init()
        {
            // get system info if not set yet.
            if (_systemInfo == null)
            {
                _systemInfo = SystemInfoDetection.GetSystemInfo();
            }
            if (_windowsVersion == null)
            {
                _windowsVersion = new WindowsVersionDetection();
            }
        }

        private bool CheckArchitecture(Architecture architecture)
        {
            // All returns before logging, so only a real platform test appears in the log.
            if (architecture == Architecture.All)
            {
                return true;
            }
            TheLog.WriteLine("          Check for Architecture {0}", architecture.ToString());
            switch (architecture)
            {
                case Architecture.x86:
                    return _windowsVersion.Is32BitPlatform;
                case Architecture.x64:
                    return _windowsVersion.Is64BitPlatform;
                case Architecture.All:
                    { 
                        return true;

                    }
                default:
                    return false;
            }
        }

        #endregion
    }
}
