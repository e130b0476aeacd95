/*
 * Checks whether a Windows update is installed by looking for its KB number in the package key
 * names under Component Based Servicing. A missing Packages key counts as not installed.
 */
namespace Garranix.Tools.Checks
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Serialization;
    using Microsoft.Win32;

    using Garranix.Classes;

    /// <summary>
    /// Passes when the update (KB number) is installed, as Windows records it among the packages
    /// of Component Based Servicing (Package_for_KB...).
    /// </summary>
    [XmlRoot]
    public class WindowsUpdates : ICheck
    {
        [XmlIgnore]
        public string Title
        {
            get { return "Windows Updates"; }
        }

        public WindowsUpdates()
        {
            FailureMessage = null;
            KB = "";
        }

        /// <summary>
        /// The update, e.g. KB2533623 or 2533623.
        /// </summary>
        [XmlAttribute]
        public string KB { get; set; }

        [XmlAttribute]
        public string FailureMessage { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool Deny { get; set; }

        public bool RunSingleCheck()
        {
            // "2533623" becomes "KB2533623". The prefix test ignores case, so "kb2533623" is kept
            // as written, and the later search ignores case too.
            string kb = KB.StartsWith("KB", StringComparison.OrdinalIgnoreCase) ? KB : "KB" + KB;
            TheLog.WriteLine("    Searching for update {0}", kb);

            using (RegistryKey packages = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages"))
            {
                // Package key names run on as "Package_for_KB2533623~...". Requiring "~" right
                // after the number keeps KB253362 from matching KB2533623's packages. As with any
                // HKLM read here, the registry view follows the process's bitness.
                bool found = packages != null && packages.GetSubKeyNames()
                    .Any(p => p.IndexOf("_for_" + kb + "~", StringComparison.OrdinalIgnoreCase) >= 0);
                TheLog.WriteLine("    Update {0} {1}", kb, found ? "installed" : "not installed");
                return found;
            }
        }
    }
}
