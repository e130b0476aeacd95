/*
 * Checks the Windows registry for a subkey, a named value, or a named value matching a pattern, in
 * the hive and registry view its properties choose. RunSingleCheck passes the deserialized
 * settings to the static CheckPackageByReg. That method opens the base key and picks one of three
 * tests according to which of the name and value strings are null or empty. When nothing matches,
 * the miss is logged and the result is false.
 */
namespace Garranix.Tools.Checks
{
    using System.Security;
    using System.Security.Permissions;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    using Microsoft.Win32;

    using Garranix.Classes;

    /// <summary>
    /// These are flag values. A combined value such as HKLM | HKCU matches no case in
    /// CheckPackageByReg, which then returns false.
    /// </summary>
    [Flags]
    public enum SearchRegRoot : short
    {
        None = 0,
        HKLM = 1,
        HKCU = 2
    }

    /// <summary>
    /// Summary Description for <see cref="RequiredRegistryEntry"/>
    /// </summary>
    [XmlRoot]
    public class RequiredRegistryEntry : ICheck
    {
        [XmlIgnore]
        public string Title
        {
            get { return "System Settings"; }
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
        /// <summary>
        /// whether we have 64bit operating system and want to check emulated 32bit registry
        /// </summary>
        [XmlElement]
        [DefaultValue(false)]
        public bool Wow64
        {
            get;
            set;
        }
        /// <summary>
        /// Gets and Sets the search registry root
        /// </summary>
        [XmlElement]
        [DefaultValue(SearchRegRoot.None)]
        public SearchRegRoot SearchRegRoot
        {
            get;
            set;
        }
        /// <summary>
        /// The default constructor leaves SearchRegKey, SearchRegName and SearchRegValue null, and
        /// they stay null unless the XML supplies them. DefaultValue("") only controls when the
        /// serializer omits them. In CheckPackageByReg, null and an empty string choose different
        /// tests.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public string SearchRegKey
        {
            get;
            set;
        }
        [XmlElement]
        [DefaultValue("")]
        public string SearchRegName
        {
            get;
            set;
        }
        [XmlElement]
        [DefaultValue("")]
        public string SearchRegValue
        {
            get;
            set;
        }

        /// <summary>
        /// Default Constructor for <see cref="RequiredRegistryEntry"/>
        /// </summary>
        public RequiredRegistryEntry()
        {
            FailureMessage = null;
        }

        /// <summary>
        /// Constructor for <see cref="RequiredRegistryEntry"/>
        /// </summary>
        /// <param name="sFailureMessage">Instance of the <see cref="System.String"/></param>
        /// <param name="sSearchRegKey">Instance of the <see cref="System.String"/></param>
        /// <param name="sSearchRegName">Instance of the <see cref="System.String"/></param>
        /// <param name="sSearchRegValue">Instance of the <see cref="System.String"/></param>
        public RequiredRegistryEntry(string sFailureMessage, string sSearchRegKey, string sSearchRegName, string sSearchRegValue)
        {
            FailureMessage = sFailureMessage;
            SearchRegKey = sSearchRegKey;
            SearchRegName = sSearchRegName;
            SearchRegValue = sSearchRegValue;
        }

        public bool RunSingleCheck()
        {
            TheLog.WriteLine("    Checking Registry Entry {0}\\{1}", this.SearchRegRoot, SearchRegKey);
            return CheckPackageByReg(this.SearchRegRoot, SearchRegKey, SearchRegName, SearchRegValue, Wow64);
        }

        public static bool CheckPackageByReg(SearchRegRoot searchRegRoot, string sRegKey, string sRegName,
                                             string sRegValue, bool isWow64)
        {
            // A None root or an empty key path fails at once, before any registry key is opened.
            if (searchRegRoot == SearchRegRoot.None || string.IsNullOrEmpty(sRegKey))
            {
                return false;
            }

            RegistryKey baseKey;
            switch (searchRegRoot)
            {
                case SearchRegRoot.None:
                    return false;
                case SearchRegRoot.HKLM:
                    // When isWow64 is true the 32-bit view of the hive is opened; otherwise the
                    // 64-bit view is opened. The HKCU case below follows the same rule.
                    baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, isWow64 ? RegistryView.Registry32 : RegistryView.Registry64);
                    break;
                case SearchRegRoot.HKCU:
                    baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, isWow64 ? RegistryView.Registry32 : RegistryView.Registry64);
                    break;
                default:
                    return false;
            }

            // First test: with key, name and value all non-empty, the stored value is converted
            // with ToString and matched against sRegValue as a Visual Basic Like pattern. Text
            // comparison ignores case, so a stored 4.5.2 matches the pattern 4.*.
            if ((!string.IsNullOrEmpty(sRegKey)) && (!string.IsNullOrEmpty(sRegName)) && (!string.IsNullOrEmpty(sRegValue)))
            {
                using (var subKey = baseKey.OpenSubKey(sRegKey, false))
                {
                    if (subKey != null)
                    {
                        object regValue = subKey.GetValue(sRegName);
                        if (regValue != null)
                        {
                            string foundValue = regValue.ToString();
                            if (Microsoft.VisualBasic.CompilerServices.Operators.LikeString(foundValue, sRegValue, Microsoft.VisualBasic.CompareMethod.Text))
                            {
                                TheLog.WriteLine("\tFound: Registry (key/value) <{0}\\{1}={2}>", sRegKey, sRegName, sRegValue);
                                return true;
                            }
                            else
                            {
                                // On a pattern mismatch this warning is logged and control falls
                                // through. The later tests need sRegValue to be null, so the
                                // method ends at Not Found.
                                TheLog.WriteLine(LogType.Warning, "\tValue found but not a string!");
                            }
                        }
                    }
                }
            }
            // Second test: a null sRegValue asks only whether the named value exists. An empty
            // string is not null, so an empty sRegValue matches neither this test nor the first.
            if ((!string.IsNullOrEmpty(sRegKey)) && (!string.IsNullOrEmpty(sRegName)) && sRegValue == null)
            {
                using (var subKey = baseKey.OpenSubKey(sRegKey, false))
                {
                    if (subKey != null)
                    {
                        var regValue = subKey.GetValue(sRegName);
                        if (regValue != null)
                        {
                            TheLog.WriteLine("\tFound: Registry (key) <{0}\\{1}>", sRegKey, sRegName);
                            return true;
                        }
                    }
                }
            }

            // Third test: with both name and value null, the subkey merely existing is enough.
            if ((!string.IsNullOrEmpty(sRegKey)) && sRegName == null && sRegValue == null)
            {
                using (var subKey = baseKey.OpenSubKey(sRegKey, false))
                {
                    if (subKey != null)
                    {
                        TheLog.WriteLine("\tFound: Registry (subkey) <{0}>", sRegKey);
                        return true;
                    }
                }
            }
            // This is reached when no test matched, including the case where the subkey or the
            // value is absent.
            TheLog.WriteLine("\tNot Found: Registry <{0}\\{1}={2}>", sRegKey, sRegName, sRegValue);

            return false;
        }
    }
}
