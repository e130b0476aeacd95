// Stand-in for the maker's Garranix.Classes (which we don't have): the installed products,
// read where Windows keeps them: the Uninstall key (DisplayName, DisplayVersion) and the
// product's ODBC data source (HKLM\SOFTWARE\ODBC\ODBC.INI\<dsn>, value Server).
using System;
using System.Linq;
using Microsoft.Win32;

namespace Garranix.Classes
{
    public class RSDInstallInfo
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        public string Version { get; private set; }

        /// <summary>Null when Uninstall\&lt;guid&gt; does not exist.</summary>
        public static RSDInstallInfo LoadInstallInfo(string sGuid)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + sGuid))
            {
                return key == null ? null : new RSDInstallInfo { Version = key.GetValue("DisplayVersion") as string };
            }
        }

        internal static string FindVersion(string sDisplayName)
        {
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                if (uninstall == null)
                    return null;
                foreach (string name in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey key = uninstall.OpenSubKey(name))
                    {
                        if (sDisplayName.Equals(key.GetValue("DisplayName") as string, StringComparison.OrdinalIgnoreCase))
                            return key.GetValue("DisplayVersion") as string ?? "";
                    }
                }
            }
            return null;
        }
    }

    public class ODBCParameter
    {
        public object Value { get; internal set; }
    }

    public class ODBCEntry
    {
        private readonly RegistryKey _key;

        internal ODBCEntry(RegistryKey key)
        {
            _key = key;
        }

        /// <summary>A value the entry lacks gives a parameter whose Value is null.</summary>
        public ODBCEntry Parameters
        {
            get { return this; }
        }

        public ODBCParameter this[string sName]
        {
            get { return new ODBCParameter { Value = _key.GetValue(sName) }; }
        }
    }

    public static class ODBCEntries
    {
        /// <summary>
        /// Null when the data source does not exist; bIncludeWow64 also looks at the 32-bit data
        /// sources of a 64-bit Windows.
        /// </summary>
        public static ODBCEntry GetEntry(string sDsn, bool bIncludeWow64)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ODBC\ODBC.INI\" + sDsn);
            if (key == null && bIncludeWow64)
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\ODBC\ODBC.INI\" + sDsn);
            return key == null ? null : new ODBCEntry(key);
        }
    }

    internal static class Product
    {
        internal static string Server(string sDsn)
        {
            ODBCEntry entry = ODBCEntries.GetEntry(sDsn, true);
            return entry == null ? null : entry.Parameters["Server"].Value as string;
        }

        /// <summary>The server's host is this machine: ".", "(local)", localhost or its own name.</summary>
        internal static bool IsLocal(string sServer)
        {
            string host = sServer.Split('\\', ',')[0].Trim();
            return new[] { ".", "(local)", "localhost", "127.0.0.1", Environment.MachineName }.Contains(host, StringComparer.OrdinalIgnoreCase);
        }

        internal static bool IsTerminal(string sDsn)
        {
            string server = Server(sDsn);
            return server != null && !IsLocal(server);
        }

        internal static bool OnAcaInstance(string sDsn)
        {
            string server = Server(sDsn);
            return server != null && server.Trim().EndsWith(@"\ACA", StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class Openstore
    {
        public static bool IsInstalled() { return GetVersion() != null; }
        public static string GetVersion() { return RSDInstallInfo.FindVersion("Openstore"); }
        public static string GetServer() { return Product.Server("Openstore"); }
        public static bool IsTerminal() { return Product.IsTerminal("Openstore"); }
        public static bool RunningOnSQL2008() { return Product.OnAcaInstance("Openstore"); }
    }

    public static class Storelogix
    {
        public static bool IsInstalled() { return GetVersion() != null; }
        public static string GetVersion() { return RSDInstallInfo.FindVersion("Storelogix"); }
        public static string GetServer() { return Product.Server("Storelogix"); }
        public static bool IsTerminal() { return Product.IsTerminal("Storelogix"); }
        public static bool RunningOnSQL2008() { return Product.OnAcaInstance("Storelogix"); }
    }

    public static class Storecenter
    {
        public static bool IsInstalled() { return GetLocalVersion() != null; }
        public static string GetLocalVersion() { return RSDInstallInfo.FindVersion("Storecenter"); }
        public static string GetServer() { return Product.Server("Storecenter"); }
        public static bool RunningOnSQL2008() { return Product.OnAcaInstance("Storecenter"); }
    }
}
