/*
 * Runs two built tools in a fresh Sandbox and checks what they leave in the sandbox's files and
 * logs. CopyFileLocally replaces the OpenStoreSuiteGUpdate_*.exe files in the upload folder with
 * the given file. RSDCheckACAInstance sets its exit code by whether each installed product's ODBC
 * server names the ACA instance. Each test fills its sandbox with files or .reg lines, runs the
 * exe, and reads the exit code and the log under c:\lorrolio\logs.
 */
using System.IO;
using Xunit;

namespace Garranix.Tools.Tests
{
    public class CopyFileLocallyTests
    {
        [Fact]
        public void RemovesOldUpdatersAndCopiesTheFileUnderItsTargetName()
        {
            using (var box = new Sandbox())
            {
                // At maps the tool's Windows path into the sandbox's work folder, which is the
                // tool's working folder.
                string target = box.At(@"C:\inetpub\oscupload\");
                Directory.CreateDirectory(target);
                File.WriteAllText(Path.Combine(target, "OpenStoreSuiteGUpdate_1.0.exe"), "old");
                File.WriteAllText(Path.Combine(target, "keep.txt"), "other");
                File.WriteAllText(box.At("update.exe"), "new");

                Assert.Equal(0, box.Run("CopyFileLocally.exe", "/file=update.exe", "/target=OpenStoreSuiteGUpdate_2.0.exe"));

                Assert.False(File.Exists(Path.Combine(target, "OpenStoreSuiteGUpdate_1.0.exe")));
                // keep.txt survives, so only files that look like old updaters are removed, not
                // everything in the folder.
                Assert.True(File.Exists(Path.Combine(target, "keep.txt")));
                Assert.Equal("new", File.ReadAllText(Path.Combine(target, "OpenStoreSuiteGUpdate_2.0.exe")));
            }
        }

        [Fact]
        public void WithoutFileOnlyLogs()
        {
            using (var box = new Sandbox())
            {
                Directory.CreateDirectory(box.At(@"C:\inetpub\oscupload\"));

                // Without /file the run still exits 0; the tool only logs the missing source and
                // copies nothing.
                Assert.Equal(0, box.Run("CopyFileLocally.exe", "/target=OpenStoreSuiteGUpdate_2.0.exe"));

                Assert.Empty(Directory.GetFiles(box.At(@"C:\inetpub\oscupload\")));
                Assert.Contains("Source file parameter not set", box.Log("CopyFileLocally"));
            }
        }
    }

    public class RSDCheckACAInstanceTests
    {
        private static void Install(Sandbox box, string sProduct, string sServer)
        {
            // The Uninstall entry marks the product as installed, and the ODBC.INI entry holds the
            // Server value the tool inspects. Backslashes are doubled because .reg string values
            // escape them.
            box.Import(
                @"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{" + sProduct + "}]",
                "\"DisplayName\"=\"" + sProduct + "\"",
                "\"DisplayVersion\"=\"5.2.1\"",
                @"[HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBC.INI\" + sProduct + "]",
                "\"Server\"=\"" + sServer.Replace(@"\", @"\\") + "\"");
        }

        [Fact]
        public void FailsWhenAnInstalledProductHasNoAcaInstance()
        {
            using (var box = new Sandbox())
            {
                Install(box, "Openstore", @"localhost\ACA");
                Install(box, "Storelogix", "localhost");

                // Storelogix's server "localhost" has no ACA instance part, so the run gives -1
                // and names that product in the log.
                Assert.Equal(-1, box.Run("RSDCheckACAInstance.exe"));
                Assert.Contains("No Instance in Storelogix Servername", box.Log("RSDCheckACAInstance"));
            }
        }

        [Fact]
        public void PassesWhenEveryProductUsesTheAcaInstance()
        {
            using (var box = new Sandbox())
            {
                Install(box, "Openstore", @"SHOP01\ACA");
                // Another host and a lower-case "aca" still pass, so only the instance part is
                // compared, without regard to case.
                Install(box, "Storecenter", @"localhost\aca");

                Assert.Equal(0, box.Run("RSDCheckACAInstance.exe"));
            }
        }
    }
}
