// Stand-in for RSDPrerequisites_Downloader.exe, the .NET Framework 4.5 installer: it records the
// 4.5 release in the NDP v4 Full key, as the real installer leaves it, and exits 0.
using Microsoft.Win32;

namespace RSDPrerequisitesDownloader
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                key.SetValue("Release", 378389, RegistryValueKind.DWord);
                key.SetValue("Version", "4.5.50709");
                key.SetValue("Install", 1, RegistryValueKind.DWord);
            }
            return 0;
        }
    }
}
