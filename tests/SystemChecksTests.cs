/*
 * Tests the system-check runner against a container made of an executable stub followed by a zip
 * archive, which each test builds in a fresh sandbox. BuildContainer copies the checker and three
 * entries into the zip, then writes the stub and the zip into one file and returns the stub
 * length, which the run receives as /SFXStubSize. The tests then assert on the run's exit code,
 * its log and which profile it picked.
 */
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Garranix.Tools.Tests
{
    /// <summary>SystemChecks: a container (an exe stub, then a zip) unpacked and the checker run from it.</summary>
    public class SystemChecksTests
    {
        /// <summary>
        /// Asks only for hardware with a minimum memory of 1, a profile the first run is expected
        /// to pass with exit code 0.
        /// </summary>
        private const string Passing = "<ApplicationProfile ApplicationName='G Suite'><UsedChecks><Check>CompatibleHardware</Check></UsedChecks>" +
            "<CompatibleHardware FailWhen='OneFailed'><Hardware MinMemory='1' /></CompatibleHardware></ApplicationProfile>";
        /// <summary>
        /// Requires a file named no-such-file, so a run that selects this profile fails its
        /// RequiredFiles check.
        /// </summary>
        private const string Failing = "<ApplicationProfile ApplicationName='G Suite'><UsedChecks><Check>RequiredFiles</Check></UsedChecks>" +
            "<RequiredFiles FailWhen='OneFailed'><File FileName='no-such-file' /></RequiredFiles></ApplicationProfile>";

        private static long BuildContainer(Sandbox box, string sNotNeededProfile = Passing)
        {
            byte[] stub = File.ReadAllBytes(Path.Combine(Sandbox.BinDir, "CopyFileLocally.exe"));
            var archive = new MemoryStream();
            // leaveOpen is true because disposing the archive writes its central directory into
            // the MemoryStream, which must stay open to be copied out afterwards.
            using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
            {
                zip.CreateEntryFromFile(Path.Combine(Sandbox.BinDir, "LORROLIOSystemCheck.exe"), "LORROLIOSystemCheck.exe");
                Add(zip, "G Suite SQL not needed.profile", sNotNeededProfile);
                // The failing profile sits under the name chosen once the registry shows the
                // database server is needed and present.
                Add(zip, "OS_G Suite SQL Needed and present.profile", Failing);
                // An entry whose name climbs above the unpack folder; the first test expects the
                // run to skip it and leave no file named x in the sandbox.
                Add(zip, @"..\x", "outside");
            }
            using (var file = File.Create(box.At("container.exe")))
            {
                file.Write(stub, 0, stub.Length);
                // The zip goes straight after the stub, so its first byte sits at offset
                // stub.Length.
                archive.WriteTo(file);
            }
            // The caller passes this length on as /SFXStubSize.
            return stub.Length;
        }

        private static void Add(ZipArchive zip, string sName, string sText)
        {
            // Disposing the writer closes the entry stream, which Create mode requires before the
            // next entry can be created.
            using (var writer = new StreamWriter(zip.CreateEntry(sName).Open()))
                writer.Write(sText);
        }

        [Fact]
        public void RunsTheCheckerWithTheProfileTheSystemNeeds()
        {
            using (var box = new Sandbox())
            {
                string stubSize = "/SFXStubSize=" + BuildContainer(box);
                string unpacked = box.Work + @"\TORLADORSystemChecks";
                File.WriteAllText(box.Work + @"\RSDWarnings.log", "");

                // With no database entries in the registry, the run picks the not-needed profile,
                // which passes.
                Assert.Equal(0, box.Run("SystemChecks.exe", "/silent", "/SFXContainer=container.exe", stubSize));
                string log = box.Log("SystemChecks");
                Assert.Contains("/f=\"G Suite SQL not needed.profile\"", log);
                Assert.Contains("Running CompatibleHardware", log);
                Assert.False(File.Exists(Path.Combine(unpacked, @"c:\lorrolio\logs\LORROLIOSystemCheck.log")));
                Assert.Contains(@"Skipping ../x", log);
                Assert.False(File.Exists(Path.Combine(box.Dir, "x")));

                // Openstore keeps its database here, on the ACA instance that is installed.
                box.Import(@"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{Openstore}]", "\"DisplayName\"=\"Openstore\"",
                    @"[HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBC.INI\Openstore]", "\"Server\"=\"localhost\\\\ACA\"",
                    @"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL]", "\"ACA\"=\"MSSQL10.ACA\"");
                // After the import, the run picks the other profile, whose RequiredFiles check
                // fails, giving -3.
                Assert.Equal(-3, box.Run("SystemChecks.exe", "/silent", "/SFXContainer=container.exe", stubSize));
                log = box.Log("SystemChecks");
                Assert.Contains("/f=\"OS_G Suite SQL Needed and present.profile\"", log);
                Assert.Contains("Running RequiredFiles", log);
                Assert.Contains("Exitcode: 253", log);
            }
        }

        [Fact]
        public void ReadsACheckerThatWritesMuchToStandardError()
        {
            using (var box = new Sandbox())
            {
                // seq 30000 writes the numbers 1 to 30000 to standard error (&amp; is the XML
                // escape for &); finding 29999 in the log shows that output near the end was read.
                string stubSize = "/SFXStubSize=" + BuildContainer(box, "<ApplicationProfile ApplicationName='G Suite'><UsedChecks><Check>CustomExecutables</Check></UsedChecks>" +
                    "<CustomExecutables FailWhen='OneFailed'><Executable FileName='sh' Arguments='-c \"seq 30000 >&amp;2\"' /></CustomExecutables></ApplicationProfile>");
                File.WriteAllText(box.Work + @"\RSDWarnings.log", "");

                Assert.Equal(0, box.Run("SystemChecks.exe", "/silent", "/SFXContainer=container.exe", stubSize));
                Assert.Contains("29999", box.Log("SystemChecks"));
            }
        }

        [Fact]
        public void ReportsAMissingOrUnreadableContainer()
        {
            using (var box = new Sandbox())
            {
                // With no arguments, the run logs the missing container and still exits 0.
                Assert.Equal(0, box.Run("SystemChecks.exe"));
                Assert.Contains("No container defined", box.Log("SystemChecks"));
                // A stub size of "many" is not a number, so loading fails, again with exit code 0.
                Assert.Equal(0, box.Run("SystemChecks.exe", "/SFXContainer=container.exe", "/SFXStubSize=many"));
                Assert.Contains("Failed to load container", box.Log("SystemChecks"));
            }
        }
    }
}
