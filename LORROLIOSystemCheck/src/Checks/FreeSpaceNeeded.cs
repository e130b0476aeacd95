/*
 * Compares the space available on one drive, in whole megabytes, with the configured minimum. Any
 * failure to open or read the drive is logged and fails the check.
 */
namespace Garranix.Tools.Checks
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Xml.Serialization;

    using Garranix.Classes;

    /// <summary>
    /// Passes when the drive has at least FreeSpace megabytes available.
    /// </summary>
    [XmlRoot]
    public class FreeSpaceNeeded : ICheck
    {
        [XmlIgnore]
        public string Title
        {
            get { return "Free Disk Space"; }
        }

        public FreeSpaceNeeded()
        {
            FailureMessage = null;
            Drive = @"C:\";
            // With FreeSpace left at 0, any drive that can be read passes.
            FreeSpace = 0;
        }

        [XmlAttribute]
        public string Drive { get; set; }

        /// <summary>
        /// Megabytes needed.
        /// </summary>
        [XmlAttribute]
        public long FreeSpace { get; set; }

        [XmlAttribute]
        public string FailureMessage { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool Deny { get; set; }

        public bool RunSingleCheck()
        {
            TheLog.WriteLine("    Needed free space on {0}: {1}Mb", Drive, FreeSpace);
            try
            {
                // Integer division rounds down twice: 1,572,863,999 bytes gives 1,535,999 KB, then
                // 1499 MB, so a need of 1500 fails. AvailableFreeSpace is the space the current
                // user may use, which quotas can make smaller than the drive's total free space.
                long freeMb = new DriveInfo(Drive).AvailableFreeSpace / 1024 / 1024;
                TheLog.WriteLine("    Found free space: {0}Mb", freeMb);
                return freeMb >= FreeSpace;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine("    Drive {0} not available: {1}", Drive, ex.Message);
                return false;
            }
        }
    }
}
