// Stand-in for the maker's Garranix.Classes (which we don't have): plain stand-ins for parts of
// Windows itself. A service exists when HKLM\SYSTEM\CurrentControlSet\Services\<name> exists, and
// its run state is the stand-in value State there. The local account database: accounts are keys
// under HKLM\SAM\SAM\Domains\Account\Users\Names\<name> (stand-in values: the name as spelt, Disabled, LastLogon),
// groups are keys under HKLM\SAM\SAM\Domains\Builtin\Aliases\Names\<name> (values SID and Members).
// Hiding an account is the real Winlogon\SpecialAccounts\UserList value.
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;

namespace Garranix.Classes
{
    public enum ServiceStatus
    {
        NotInstalled,
        Stopped,
        Running
    }

    public static class RSDService
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";

        public static ServiceStatus GetServiceStatus(string sService)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + sService))
            {
                if (key == null)
                    return ServiceStatus.NotInstalled;
                return "Running".Equals(key.GetValue("State")) ? ServiceStatus.Running : ServiceStatus.Stopped;
            }
        }

        public static void StartService(string sService, bool bWait, int nTimeoutMs)
        {
            TheLog.WriteLine("Starting service {0}", sService);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + sService, true))
            {
                if (key == null)
                    throw new InvalidOperationException("Service not found: " + sService);
                key.SetValue("State", "Running");
            }
        }
    }

    public static class RSDAccount
    {
        private const string UsersKey = @"SAM\SAM\Domains\Account\Users\Names\";
        private const string AliasesKey = @"SAM\SAM\Domains\Builtin\Aliases\Names";
        private const string UserListKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon\SpecialAccounts\UserList";

        public static IEnumerable<string> ListAccounts()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UsersKey))
            {
                return key == null ? new List<string>() : key.GetSubKeyNames().Select(n => AccountName(key, n)).ToList();
            }
        }

        // Mono's registry keeps key names in lower case: the key's default value keeps the name as
        // Windows spells it.
        private static string AccountName(RegistryKey users, string sKey)
        {
            using (RegistryKey key = users.OpenSubKey(sKey))
            {
                return key.GetValue("") as string ?? sKey;
            }
        }

        public static bool AccountExists(string sAccount)
        {
            return ListAccounts().Contains(sAccount, StringComparer.OrdinalIgnoreCase);
        }

        public static bool AccountEnabled(string sAccount)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UsersKey + sAccount))
            {
                return key != null && Convert.ToInt32(key.GetValue("Disabled") ?? 0) == 0;
            }
        }

        public static void EnableAccount(string sAccount, bool bEnable)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UsersKey + sAccount, true))
            {
                key.SetValue("Disabled", bEnable ? 0 : 1, RegistryValueKind.DWord);
            }
        }

        /// <summary>Null when the account never logged on.</summary>
        public static DateTime? GetLastLogin(string sAccount)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UsersKey + sAccount))
            {
                string value = key?.GetValue("LastLogon") as string;
                return value == null ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The name of the local group with this SID, e.g. S-1-5-32-544 for Administrators.</summary>
        public static string GetNameFromSid(string sSid, bool bIncludeDomain)
        {
            using (RegistryKey aliases = Registry.LocalMachine.OpenSubKey(AliasesKey))
            {
                foreach (string name in aliases?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey group = aliases.OpenSubKey(name))
                    {
                        if (sSid.Equals(group.GetValue("SID") as string))
                            return bIncludeDomain ? @"BUILTIN\" + name : name;
                    }
                }
            }
            return null;
        }

        public static DirectoryEntry GetAccount(string sAccount)
        {
            return new DirectoryEntry("WinNT://" + Environment.MachineName + "/" + sAccount + ",user");
        }

        public static bool UserExistsInGroup(DirectoryEntry account, string sGroup)
        {
            string path = account.Path;
            string user = path.Substring(path.LastIndexOf('/') + 1).Split(',')[0];
            using (RegistryKey group = Registry.LocalMachine.OpenSubKey(AliasesKey + @"\" + sGroup))
            {
                var members = group?.GetValue("Members") as string[] ?? new string[0];
                return members.Contains(user, StringComparer.OrdinalIgnoreCase);
            }
        }

        public static void HideAccount(string sAccount)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UserListKey))
            {
                key.SetValue(sAccount, 0, RegistryValueKind.DWord);
            }
        }

        /// <summary>The accounts hidden from the login screen.</summary>
        public static IEnumerable<string> SpecialAccounts()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UserListKey))
            {
                return key == null ? new List<string>() : key.GetValueNames().ToList();
            }
        }
    }
}

namespace Garranix.InstallScript.Export
{
    using Garranix.Classes;

    public static class RSDToolsInner
    {
        /// <summary>Stand-in: the computer's configuration is Windows' own; only the request is logged.</summary>
        public static void ConfigureComputer(bool bRestart)
        {
            TheLog.WriteLine("ConfigureComputer asked (restart: {0})", bRestart);
        }
    }
}
