// Stand-in for the maker's Garranix.Classes (which we don't have): facts about Windows, read
// where Windows keeps them (HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion, the .NET setup
// key NDP, the Winlogon values) and this machine's memory and processors.
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Win32;

namespace Garranix.Classes
{
    public enum WindowsVersion
    {
        Unknown,
        Windows7,
        Windows8,
        Windows81,
        Windows10
    }

    public class WindowsVersionDetection
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public WindowsVersionDetection()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey))
            {
                object major = key?.GetValue("CurrentMajorVersionNumber");
                object minor = key?.GetValue("CurrentMinorVersionNumber");
                string version = major != null ? major + "." + (minor ?? 0) : key?.GetValue("CurrentVersion") as string;
                int build, revision;
                int.TryParse(key?.GetValue("CurrentBuildNumber") as string, out build);
                revision = Convert.ToInt32(key?.GetValue("UBR") ?? 0);

                switch (version)
                {
                    case "6.1": WindowsVersion = WindowsVersion.Windows7; break;
                    case "6.2": WindowsVersion = WindowsVersion.Windows8; break;
                    case "6.3": WindowsVersion = WindowsVersion.Windows81; break;
                    case "10.0": WindowsVersion = WindowsVersion.Windows10; break;
                    default: WindowsVersion = WindowsVersion.Unknown; break;
                }
                Version v;
                Version.TryParse(version, out v);
                OSVersion = new Version(v?.Major ?? 0, v?.Minor ?? 0, build, revision);
                WindowsEdition = key?.GetValue("EditionID") as string;
                ServicePack = key?.GetValue("CSDVersion") as string;
            }
        }

        public WindowsVersion WindowsVersion { get; private set; }

        public string WindowsEdition { get; private set; }

        /// <summary>Null on a release without service pack.</summary>
        public string ServicePack { get; private set; }

        public Version OSVersion { get; private set; }

        public bool Is64BitPlatform
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public bool Is32BitPlatform
        {
            get { return !Is64BitPlatform; }
        }

        public static bool IsApp32Bit
        {
            get { return !Environment.Is64BitProcess; }
        }
    }

    public class NetFrameworkVersion
    {
        public string Version { get; set; }

        public int SP { get; set; }

        public override string ToString()
        {
            return Version + (SP > 0 ? " SP" + SP : "");
        }
    }

    public static class FrameworkVersionDetection
    {
        /// <summary>
        /// Each version key under NDP (v2.0.50727, v3.5, v4\Full, ...) that carries a Version value.
        /// </summary>
        public static IEnumerable<NetFrameworkVersion> GetInstalledNetFrameworks()
        {
            var list = new List<NetFrameworkVersion>();
            using (RegistryKey ndp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
            {
                foreach (string name in ndp?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey key = ndp.OpenSubKey(name))
                    {
                        AddVersion(list, key);
                        using (RegistryKey full = key.OpenSubKey("Full"))
                            AddVersion(list, full);
                    }
                }
            }
            return list;
        }

        private static void AddVersion(List<NetFrameworkVersion> list, RegistryKey key)
        {
            string version = key?.GetValue("Version") as string;
            if (version != null)
                list.Add(new NetFrameworkVersion { Version = version, SP = Convert.ToInt32(key.GetValue("SP") ?? 0) });
        }
    }

    public class CpuInfo
    {
        public string Name { get; set; }

        public int CurrentClock { get; set; }

        public int Cores { get; set; }
    }

    public class SystemInfo
    {
        public ulong TotalPhysicalMemory { get; set; }

        public ulong MemoryCapacity { get; set; }

        public List<CpuInfo> Processors { get; set; }
    }

    public static class SystemInfoDetection
    {
        /// <summary>
        /// The memory of this machine; the processor as Windows describes it under
        /// HARDWARE\DESCRIPTION\System\CentralProcessor\0, with this machine's core count.
        /// </summary>
        public static SystemInfo GetSystemInfo()
        {
            ulong memory = new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory;
            using (RegistryKey cpu = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
            {
                return new SystemInfo
                {
                    TotalPhysicalMemory = memory,
                    MemoryCapacity = memory,
                    Processors = new List<CpuInfo>
                    {
                        new CpuInfo
                        {
                            Name = (cpu?.GetValue("ProcessorNameString") as string) ?? "Unknown",
                            CurrentClock = Convert.ToInt32(cpu?.GetValue("~MHz") ?? 0),
                            Cores = Environment.ProcessorCount
                        }
                    }
                };
            }
        }
    }

    /// <summary>The autologon values under Winlogon; setting null removes the value.</summary>
    public static class AutoLogon
    {
        private const string WinlogonKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";

        public static bool Enabled
        {
            get { return "1".Equals(Get("AutoAdminLogon")); }
        }

        public static string Username
        {
            get { return Get("DefaultUserName"); }
            set { Set("DefaultUserName", value); }
        }

        public static string Domain
        {
            get { return Get("DefaultDomainName"); }
            set { Set("DefaultDomainName", value); }
        }

        public static string Password
        {
            get { return Get("DefaultPassword"); }
            set { Set("DefaultPassword", value); }
        }

        private static string Get(string sName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WinlogonKey))
            {
                return key?.GetValue(sName) as string;
            }
        }

        private static void Set(string sName, string sValue)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(WinlogonKey))
            {
                if (sValue != null)
                    key.SetValue(sName, sValue);
                else
                    key.DeleteValue(sName, false);
            }
        }
    }

    /// <summary>A WebClient that sends HEAD instead of GET when HeadOnly is set.</summary>
    public class HeadClient : WebClient
    {
        public bool HeadOnly { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (HeadOnly && request is HttpWebRequest)
                request.Method = "HEAD";
            return request;
        }
    }
}
