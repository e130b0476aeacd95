/*
 * Runs EditJob, CheckDatabases and LORROLIOSystemCheck against a live SQL Server instance,
 * localhost\ACA, reached with integrated sign-in. The tests check each tool's exit codes and logs,
 * and also query the server directly. Query opens a new connection for each call and binds its one
 * string argument to @value. OpenstoreOn registers Openstore as installed, with its ODBC Server
 * value. The slip test changes OSTdb's OESI_Version and sets it back to "A" in a finally block, so
 * later runs find the non-G state.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace Garranix.Tools.Tests
{
    /// <summary>
    /// The jobs that talk to SQL Server, against the stand-in that tests/run starts (Windows sign-in
    /// through its Kerberos realm): EditJob, CheckDatabases and the checker's slip.
    /// </summary>
    public class SqlServerJobTests
    {
        /// <summary>
        /// A ten-second connection timeout makes an absent server fail the test quickly.
        /// </summary>
        private const string Aca = @"Data Source=localhost\ACA;Integrated Security=SSPI;Connection Timeout=10";

        private static object Query(string sSql, string sValue)
        {
            using (var conn = new SqlConnection(Aca))
            using (var cmd = new SqlCommand(sSql, conn))
            {
                conn.Open();
                // Every statement passed in names its one argument @value, sent as an
                // NVarChar(128) parameter.
                cmd.Parameters.Add("@value", SqlDbType.NVarChar, 128).Value = sValue;
                return cmd.ExecuteScalar();
            }
        }

        private static void OpenstoreOn(Sandbox box, string sServer)
        {
            box.Import(@"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{Openstore}]", "\"DisplayName\"=\"Openstore\"",
                @"[HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBC.INI\Openstore]", "\"Server\"=\"" + sServer.Replace(@"\", @"\\") + "\"");
        }

        [Fact]
        public void EditJob_DisablesAndEnablesTheAgentJob()
        {
            using (var box = new Sandbox())
            {
                OpenstoreOn(box, @"localhost\ACA");
                const string enabled = "SELECT enabled FROM msdb.dbo.sysjobs WHERE name = @value";

                // /disable sets sysjobs.enabled to 0, and a run without it sets it back to 1. The
                // two queries therefore check each step in turn.
                Assert.Equal(0, box.Run("EditJob.exe", "/job=OST Cleanup", "/disable"));
                Assert.Equal(0, Convert.ToInt32(Query(enabled, "OST Cleanup")));
                Assert.Equal(0, box.Run("EditJob.exe", "/job=OST Cleanup"));
                Assert.Equal(1, Convert.ToInt32(Query(enabled, "OST Cleanup")));

                // An unknown job gives -1, and a run without /job gives -2 and logs "Job not
                // defined".
                Assert.Equal(-1, box.Run("EditJob.exe", "/job=No Such Job"));
                Assert.Equal(-2, box.Run("EditJob.exe"));
                Assert.Contains("Job not defined", box.Log("EditJob"));
            }
        }

        private static int CheckDatabases(string sOpenstoreServer)
        {
            using (var box = new Sandbox())
            {
                // The Instance Names key lists a default instance and the ACA instance, and the
                // two service keys give each one an agent. Only the Openstore server value differs
                // between the calls below.
                box.Import(@"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL]", "\"MSSQLSERVER\"=\"MSSQL.1\"", "\"ACA\"=\"MSSQL10.ACA\"",
                    @"[HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\SQLSERVERAGENT]", @"[HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\SQLAgent$ACA]");
                OpenstoreOn(box, sOpenstoreServer);
                return box.Run("CheckDatabases.exe");
            }
        }

        [Fact]
        public void CheckDatabases_FindsEachDatabaseWhereItsProductRuns()
        {
            Assert.Equal(0, CheckDatabases(@"localhost\ACA"));
            Assert.Equal(1, CheckDatabases("localhost"));
            // With everything else fixed, the exit code follows the Openstore server alone: the
            // ACA instance here gives 0, the default instance 1, and the ACA instance on another
            // host 8.
            Assert.Equal(8, CheckDatabases(@"SHOP01\ACA"));
        }

        [Fact]
        public void Checker_PrintsTheGSuiteSlipUnlessTheSystemIsG()
        {
            using (var box = new Sandbox())
            {
                OpenstoreOn(box, @"localhost\ACA");
                string printDir = box.At(@"c:\WinPrint\OPOS\");
                Directory.CreateDirectory(printDir);
                string profile = box.At("suite.profile");
                File.WriteAllText(profile, "<ApplicationProfile ApplicationName='Openstore Suite G'><UsedChecks><Check>RequiredFiles</Check><Check>CompatibleHardware</Check></UsedChecks>" +
                    "<RequiredFiles FailWhen='OneFailed'><File FileName='no-such-file' /></RequiredFiles>" +
                    "<CompatibleHardware FailWhen='OneFailed'><Hardware MinMemory='1' /></CompatibleHardware></ApplicationProfile>");

                // RequiredFiles fails on a missing file and CompatibleHardware passes with
                // MinMemory 1. The run gives -3, and the slip lists one failure and one success.
                Assert.Equal(-3, box.Run("LORROLIOSystemCheck.exe", "/f=" + profile, "/autoclose", "/silent"));

                string[] slips = Directory.GetFiles(printDir, "TR*.txt");
                string slip = File.ReadAllText(Assert.Single(slips));
                Assert.Contains("Filiaal   7 Centrum", slip);
                // The till line holds the machine name cut to 16 characters; a 20-character name
                // keeps its first 16, and a shorter one is kept whole.
                Assert.Contains("Kassa     1 " + Environment.MachineName.Substring(0, Math.Min(16, Environment.MachineName.Length)), slip);
                Assert.Contains("Required Files   Failed", slip);
                Assert.Contains("Hardware Checks  Success", slip);
                Assert.Contains("<B>NIET<N>", slip);
                // The summary log, named with today's date as yyyyMMdd, holds the same text as the
                // printed slip.
                Assert.Equal(slip, File.ReadAllText(box.At(string.Format(@"c:\LORROLIO\logs\Summary_GSuiteCompatibility{0:yyyyMMdd}.log", DateTime.Now))));

                const string version = "UPDATE OSTdb.dbo.OESI_Param SET ParamValue = @value WHERE ParamName = 'OESI_Version'";
                Query(version, "G");
                try
                {
                    // With OESI_Version "G", the checker logs that printing is skipped. The folder
                    // still holds only the first run's slip.
                    box.Run("LORROLIOSystemCheck.exe", "/f=" + profile, "/autoclose", "/silent");
                    Assert.Contains("Running on G system, result print not nessesary", box.Log("LORROLIOSystemCheck"));
                    Assert.Single(Directory.GetFiles(printDir, "TR*.txt"));
                }
                finally
                {
                    Query(version, "A");
                }
            }
        }
    }
}
