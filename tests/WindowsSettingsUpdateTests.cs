/*
 * Runs the settings updater with /silent against a sandbox registry and folder, and checks what it
 * changes. Each test imports .reg fragments built from the shared constants, runs the tool and
 * reads keys back with Export or reads files from the sandbox. Some tests run it twice, changing
 * the sandbox in between, so the second run checks what the tool does when earlier results are
 * already there.
 */
using System.IO;
using Xunit;

namespace Garranix.Tools.Tests
{
    /// <summary>WindowsSettingsUpdate, run with /silent on a registry folder, with the ssdal and reg stand-ins.</summary>
    public class WindowsSettingsUpdateTests
    {
        private const string CurrentVersion = @"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion]";
        /// <summary>
        /// Hex a is major version 10, which the tests name Windows10; Windows7 instead sets the
        /// older CurrentVersion string.
        /// </summary>
        private const string Windows10 = "\"CurrentMajorVersionNumber\"=dword:0000000a";
        private const string Windows7 = "\"CurrentVersion\"=\"6.1\"";
        private const string Winlogon = @"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon]";
        /// <summary>
        /// Holds a key header and its value joined by a line break, so one argument carries both
        /// lines.
        /// </summary>
        private const string Net45 = "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full]\r\n\"Release\"=dword:0005c615";
        /// <summary>
        /// Left open on purpose: callers append an account name and the closing bracket.
        /// </summary>
        private const string Users = @"[HKEY_LOCAL_MACHINE\SAM\SAM\Domains\Account\Users\Names\";

        /// <summary>
        /// Builds a minimal .sds file whose model attribute tells the two printer files apart in
        /// assertions.
        /// </summary>
        private static string Printer(string sModel)
        {
            return "<driver>\r\n<options model=\"" + sModel + "\" darkness=\"5\"/>\r\n";
        }

        [Fact]
        public void Windows10_ClearsAStaleAutologonAndBacksUpTecSettingsOnce()
        {
            using (var box = new Sandbox())
            {
                // Autologon is off but a user name and password remain, and the run is expected to
                // remove both.
                box.Import(CurrentVersion, Windows10, Net45, Winlogon, "\"AutoAdminLogon\"=\"0\"", "\"DefaultUserName\"=\"Kassa\"", "\"DefaultPassword\"=\"old\"");
                File.Copy(Path.Combine(Sandbox.BinDir, "ssdal.exe"), box.At("ssdal.exe"));
                Directory.CreateDirectory(box.At("printers"));
                File.WriteAllText(box.At("printers/Label1.sds"), Printer("B-EV4T"));
                File.WriteAllText(box.At("printers/Label2.sds"), Printer("B-SX4T"));

                Assert.Equal(0, box.Run("WindowsSettingsUpdate.exe", "/silent"));

                string winlogon = box.Export(@"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon");
                Assert.DoesNotContain("DefaultPassword", winlogon);
                Assert.DoesNotContain("DefaultUserName", winlogon);
                // The run copies each printer file into the tecsettings backup folder unchanged.
                Assert.Equal(Printer("B-EV4T"), File.ReadAllText(box.At(@"c:\LORROLIO\tecsettings\/Label1.sds")));
                Assert.Equal(Printer("B-SX4T"), File.ReadAllText(box.At(@"c:\LORROLIO\tecsettings\/Label2.sds")));

                // After the upgrade Label2 came back under its model name: the backup stays, the
                // printer is to be renamed back (which needs WMI).
                File.Move(box.At("printers/Label2.sds"), box.At("printers/B-SX4T.sds"));
                // Label1 changes after the backup, so the backup's content shows whether the
                // second run overwrote it.
                File.WriteAllText(box.At("printers/Label1.sds"), Printer("B-EV4T changed"));
                Assert.Equal(0, box.Run("WindowsSettingsUpdate.exe", "/silent"));
                string log = box.Log("WindowsSettingsUpdate");
                Assert.Contains("Backups already exist, canceling Export", log);
                Assert.Contains("Failed to rename printer 'B-SX4T' to 'Label2'", log);
                // The backup still holds the first content, so the existing backups were kept.
                Assert.Equal(Printer("B-EV4T"), File.ReadAllText(box.At(@"c:\LORROLIO\tecsettings\/Label1.sds")));
            }
        }

        [Fact]
        public void Windows10_EnablesTheDisabledAutologonAccount()
        {
            using (var box = new Sandbox())
            {
                // Autologon is on for an account whose Disabled flag is 1, and the run is expected
                // to set it to 0.
                box.Import(CurrentVersion, Windows10, Net45, Winlogon, "\"AutoAdminLogon\"=\"1\"", "\"DefaultUserName\"=\"Kassa\"",
                    Users + "Kassa]", "@=\"Kassa\"", "\"Disabled\"=dword:00000001");

                Assert.Equal(0, box.Run("WindowsSettingsUpdate.exe", "/silent"));

                Assert.Contains("\"Disabled\"=dword:00000000", box.Export(@"HKLM\SAM\SAM\Domains\Account\Users\Names\Kassa"));
            }
        }

        private static void AddAccounts(Sandbox box)
        {
            // Creates five accounts and an Administrators group listing four of them, all but
            // UVNCUser.
            box.Import(Users + "Administrator]", "@=\"Administrator\"", Users + "LORROLIO]", "@=\"LORROLIO\"", Users + "Support]", "@=\"Support\"",
                Users + "Kassa]", "@=\"Kassa\"", Users + "UVNCUser]", "@=\"UVNCUser\"",
                @"[HKEY_LOCAL_MACHINE\SAM\SAM\Domains\Builtin\Aliases\Names\Administrators]", "\"SID\"=\"S-1-5-32-544\"",
                "\"Members\"=hex(7):" + string.Join(",", System.Array.ConvertAll(System.Text.Encoding.Unicode.GetBytes("Administrator\0LORROLIO\0Support\0Kassa\0\0"), b => b.ToString("x2"))));
            // The run sees Administrator as the current user.
            box.Environment["USER"] = "Administrator";
        }

        [Fact]
        public void Windows7_AsTheAdministratorHidesLORROLIOsAdministrators()
        {
            using (var box = new Sandbox())
            {
                box.Import(CurrentVersion, Windows7, Net45, Winlogon, "\"AutoAdminLogon\"=\"1\"", "\"DefaultUserName\"=\"Administrator\"");
                AddAccounts(box);

                Assert.Equal(0, box.Run("WindowsSettingsUpdate.exe", "/silent"));

                string hidden = box.Export(@"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon\SpecialAccounts\UserList");
                // The other two group members are listed with 0, which hides them from the logon
                // screen.
                Assert.Contains("\"LORROLIO\"=dword:00000000", hidden);
                Assert.Contains("\"Support\"=dword:00000000", hidden);
                // Kassa, though a group member, and the non-member UVNCUser are not listed, and
                // neither is the autologon user.
                Assert.DoesNotContain("Kassa", hidden);
                Assert.DoesNotContain("UVNCUser", hidden);
                Assert.DoesNotContain("Administrator", hidden);
            }
        }

        [Fact]
        public void Windows7_AnUnguardedStepThatThrowsGivesMinusOne()
        {
            using (var box = new Sandbox())
            {
                // Autologon without user: HideAdministrators compares a null user name.
                box.Import(CurrentVersion, Windows7, Net45, Winlogon, "\"AutoAdminLogon\"=\"1\"");
                AddAccounts(box);

                Assert.Equal(-1, box.Run("WindowsSettingsUpdate.exe", "/silent"));
                Assert.Contains("NullReferenceException", box.Log("WindowsSettingsUpdate"));
            }
        }

        [Fact]
        public void InstallsDotNet45WhenItsReleaseIsMissing()
        {
            using (var box = new Sandbox())
            {
                // The registry starts empty, so the Release value afterwards comes from the run
                // itself.
                Assert.Equal(0, box.Run("WindowsSettingsUpdate.exe", "/silent"));

                Assert.Contains("\"Release\"=dword:0005c615", box.Export(@"HKLM\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"));
            }
        }

        [Fact]
        public void MovesTheHPPortMonitorToTheStandardOne()
        {
            using (var box = new Sandbox())
            {
                const string monitors = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Monitors\";
                box.Import(Net45, "[" + monitors + "HP Standard TCP/IP Port]", "\"Driver\"=\"hpptcpmon.dll\"",
                    "[" + monitors + @"HP Standard TCP/IP Port\Ports\IP_10.0.0.5]", "\"HostName\"=\"labelprinter\"");

                Assert.Equal(0, box.Run("WindowsSettingsUpdate.exe", "/silent"));

                // Export gives null once the key is gone.
                Assert.Null(box.Export(monitors + "HP Standard TCP/IP Port"));
                string standard = box.Export(monitors + "Standard TCP/IP Port");
                // Lower-cased so the match does not depend on the case of the value name.
                Assert.Contains("\"driver\"=\"tcpmon.dll\"", standard.ToLowerInvariant());
                // The port's HostName is carried over from the old monitor to the standard one.
                Assert.Contains("\"HostName\"=\"labelprinter\"", standard);

                // A reg that cannot import leaves the HP monitor as it was.
                box.Import("[" + monitors + "HP Standard TCP/IP Port]", "\"Driver\"=\"hpptcpmon.dll\"");
                // A shell script named reg that fails on import and passes every other command to
                // the real reg.exe under mono.
                File.WriteAllText(box.At("reg"), "#!/bin/sh\n[ \"$1\" = import ] && exit 1\nexec mono " + Path.Combine(Sandbox.BinDir, "reg.exe") + " \"$@\"\n");
                System.Diagnostics.Process.Start("chmod", "+x " + box.At("reg")).WaitForExit();
                // Putting the work folder first on PATH makes the run find this script before any
                // other reg.
                box.Environment["PATH"] = box.Work + ":" + System.Environment.GetEnvironmentVariable("PATH");
                Assert.Equal(0, box.Run("WindowsSettingsUpdate.exe", "/silent"));
                // Because the import failed, the old monitor key and its driver are left in place.
                Assert.Contains("hpptcpmon.dll", box.Export(monitors + "HP Standard TCP/IP Port"));
            }
        }
    }
}
