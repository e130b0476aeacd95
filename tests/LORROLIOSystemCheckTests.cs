/*
 * Runs LORROLIOSystemCheck.exe in a Sandbox with /autoclose and /silent against small hand-written
 * profiles. Each test reads the exit code, the log and RSDWarnings.log in the work folder. A run
 * gives 0 when its used checks pass, -3 when a check fails or throws, and -1 without a profile.
 */
using System.IO;
using Xunit;

namespace Garranix.Tools.Tests
{
    /// <summary>The checker's window under Xvfb, run the way SystemChecks runs it.</summary>
    public class LORROLIOSystemCheckTests
    {
        [Fact]
        public void AutoCloseSilentRunPassesThenFailsWithSummaryAndWarnings()
        {
            using (var box = new Sandbox())
            {
                string profile = box.At("suite.profile");
                File.WriteAllText(profile, "<ApplicationProfile ApplicationName='Openstore Suite G'><UsedChecks><Check>RequiredFiles</Check></UsedChecks>" +
                    "<RequiredFiles FailWhen='OneFailed'><File FileName='" + box.At("shop.ini") + "' FailureMessage='shop.ini missing' /></RequiredFiles></ApplicationProfile>");
                // shop.ini exists for the first run, so RequiredFiles passes; deleting it below
                // makes the second run fail with the same profile.
                File.WriteAllText(box.At("shop.ini"), "");

                Assert.Equal(0, box.Run("LORROLIOSystemCheck.exe", "/f=" + profile, "/autoclose", "/silent"));
                Assert.Contains("Required Files  Success", box.Log("LORROLIOSystemCheck"));

                File.Delete(box.At("shop.ini"));
                string warnings = box.Work + @"\RSDWarnings.log";
                // The warnings file starts empty, so the text read afterwards is only what the
                // failing run wrote.
                File.WriteAllText(warnings, "");

                Assert.Equal(-3, box.Run("LORROLIOSystemCheck.exe", "/f=" + profile, "/autoclose", "/silent"));
                Assert.Contains("Required Files  Failed", box.Log("LORROLIOSystemCheck"));
                // The warning line is "Failure - <check title>: <FailureMessage>", here the one
                // failing File element.
                Assert.Equal("Failure - Required Files: shop.ini missing", File.ReadAllText(warnings).Trim());
            }
        }

        [Fact]
        public void ACheckThatThrowsFailsTheRun()
        {
            using (var box = new Sandbox())
            {
                // Installed without a DisplayVersion: the version check throws.
                box.Import(@"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0A1B}]", "\"DisplayName\"=\"Shop\"");
                string profile = box.At("software.profile");
                File.WriteAllText(profile, "<ApplicationProfile ApplicationName='G Suite'><UsedChecks><Check>RequiredSoftware</Check></UsedChecks>" +
                    "<RequiredSoftware FailWhen='OneFailed'><Software Guid='{0A1B}' /></RequiredSoftware></ApplicationProfile>");
                string warnings = box.Work + @"\RSDWarnings.log";
                File.WriteAllText(warnings, "");

                Assert.Equal(-3, box.Run("LORROLIOSystemCheck.exe", "/f=" + profile, "/autoclose", "/silent"));
                // The text after the title comes from the thrown error, so only the prefix is
                // compared.
                Assert.StartsWith("Failure - Installed Software: ", File.ReadAllText(warnings));
            }
        }

        [Fact]
        public void WithoutProfileExitsMinusOne()
        {
            using (var box = new Sandbox())
            {
                // Without /f the run stops before any check, gives -1 and logs the missing
                // settings file.
                Assert.Equal(-1, box.Run("LORROLIOSystemCheck.exe", "/autoclose"));
                Assert.Contains("No settingsFile defined!", box.Log("LORROLIOSystemCheck"));
            }
        }
    }
}
