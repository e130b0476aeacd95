/*
 * Command-line tool that enables or disables one SQL Server Agent job. Main parses the arguments
 * and ConnectToSQLServer finds the server through the Openstore ODBC entry. WaitForSQLServerAgent
 * then waits for the agent to connect, the job's existence is checked, and the enable or disable
 * call runs inside Retry.OnEx. Main returns -1 when the job is missing, -2 for any exception it
 * catches and -3 when no connection opens; otherwise it returns Retry.OnEx's result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Garranix.Classes;

namespace Garranix.Tools
{
    static class Program
    {
        /// <summary>
        /// Returns an open connection to master, or null. Each login goes through
        /// Utils.OpenSQLConnection, which makes four open attempts with three 60 s pauses between
        /// them. A login that fails every time therefore costs at least three minutes, plus up to
        /// 60 s of connection timeout per attempt, before the next login is tried.
        /// </summary>
        public static SqlConnection ConnectToSQLServer()
        {
            string sqlUserId = "sa";
            string sqlUserPassword = "<sa-password>";
            string sqlUserPasswordOld = "<old-sa-password>";


            // find the server
            string sqlServer = Utils.GetOpenstoreSQLServer();
            // Null means the Openstore entry is missing or reading it threw; both cases are
            // already logged or reported here.
            if (sqlServer == null)
            {
                TheLog.WriteLine(LogType.Error, "ODBC not set");
                return null;
            }

            // Either slash separator is accepted. The name comes back lowercased from
            // GetOpenstoreSQLServer, so "HOST\ACA" also matches.
            if (sqlServer.ToLower().EndsWith(@"\aca") || sqlServer.ToLower().EndsWith(@"/aca"))
            {
                // if openstore is set to the ACA sql server, start the mssql$aca service automatically
                RSDSQLServerAccess.StartServerService("ACA", true);
            }
            else
            {
                // try starting the default instance
                RSDSQLServerAccess.StartServerService(null, true);
            }

            // make connection
            string connWinAuth = "Connection Timeout=60;" +
             "Data Source=" + sqlServer + ";" +
                            "Initial Catalog=master; " +
                            "Integrated Security=SSPI;";

            string connNewPwd = string.Format(@"Connection Timeout=60;Data Source={0}; Initial Catalog=master; User Id = {1}; Password = {2}", sqlServer, sqlUserId, sqlUserPassword);
            string connOldPwd = string.Format(@"Connection Timeout=60;Data Source={0}; Initial Catalog=master; User Id = {1}; Password = {2}", sqlServer, sqlUserId, sqlUserPasswordOld);

            // Windows authentication is tried first, then the sa login with the current password,
            // then the older one. The first connection that opens wins.
            SqlConnection sqlConn = Utils.OpenSQLConnection(connWinAuth);

            if (sqlConn == null)
            {
                sqlConn = Utils.OpenSQLConnection(connNewPwd);
            }

            if (sqlConn == null)
            {
                sqlConn = Utils.OpenSQLConnection(connOldPwd);
            }

            if (sqlConn == null)
            {
                TheLog.WriteLine(LogType.Error, "No SQL Connection available to server: {0}", sqlServer);
                return null;
            }

            return sqlConn;
        }

        [STAThread]
        static int Main(string[] sArgs)
        {
            int nRet = 0;
            RSDLog log = RSDLog.InitLog(true, null, "", false, null);
            try
            {
                CommandLine cmdLine = CmdLineToClass.ParseArguments<CommandLine>(sArgs, new CommandLine());

                // Throwing rather than returning routes a missing job name to the catch below,
                // which logs it and exits with -2.
                if (String.IsNullOrEmpty(cmdLine.Job))
                    throw new Exception("Job not defined");
                
                SqlConnection sqlConn = ConnectToSQLServer();

                if(sqlConn == null)
                {
                    return -3;
                }
                TheLog.WriteLine("Using connection string: <{0}>", sqlConn.ConnectionString);
                // 300 s becomes 60 polls spaced 5 s apart inside WaitForSQLServerAgent.
                bool jobAgentExists = WaitForSQLServerAgent(sqlConn, 300);
                if (jobAgentExists)
                {
                    TheLog.WriteLine("SQL Server Agent Running");
                }
                else
                {
                    throw new Exception("SQL Server Agent NOT Running");
                }

                // The job is only checked for here; returning -1 leaves it untouched.
                if (!RSDSQLServerAccess.JobExists(cmdLine.Job, sqlConn))
                {
                    TheLog.WriteLine(LogType.Warning, "Job not found: {0}", cmdLine.Job);
                    return -1;
                }

                // nRet takes whatever Retry.OnEx returns; the action itself yields 0 after the
                // edit.
                nRet = Retry.OnEx(60, 3, () =>
                {
                    // Without the disable switch the job is enabled, so passing only a job name
                    // re-enables it.
                    if (cmdLine.Disable)
                    {
                        TheLog.WriteLine("Disabling job {0}", cmdLine.Job);
                        new RSDSQLServerJob(sqlConn, cmdLine.Job).EnableJob(false);
                    }
                    else
                    {
                        TheLog.WriteLine("Enabling job {0}", cmdLine.Job);
                        new RSDSQLServerJob(sqlConn, cmdLine.Job).EnableJob(true);
                    }
                    return 0;
                });                
            }
            catch (Exception e)
            {
                TheLog.WriteLine(LogType.Error, "{0}", e);
                nRet = -2;
            }
            finally
            {
                log?.Dispose();
            }
            return nRet;
        }

        /// <summary>
        /// Polls the agent up to nTimeoutInSeconds / 5 times, sleeping 5 s after each failed check,
        /// and starts SQLAgent$ACA whenever it reports Stopped. Integer division matters: a timeout
        /// of 4 gives zero polls, so only the final check decides the result.
        /// </summary>
        static bool WaitForSQLServerAgent(SqlConnection sqlConn, int nTimeoutInSeconds)
        {
            int nIter = 0;
            int nMaxIter = nTimeoutInSeconds / 5;

            while ((!RSDSQLServerAccess.IsSQLServer2008AgentConnected(sqlConn)) && (nIter < nMaxIter))
            {
                // The ACA instance's agent service is the one checked and started, whichever
                // server the connection points to.
                ServiceStatus ss = RSDService.GetServiceStatus("SQLAgent$ACA");
                if (ss == ServiceStatus.Stopped)
                {
                    RSDService.StartService("SQLAgent$ACA", true, 10000);
                }
                System.Threading.Thread.Sleep(5000);
                nIter++;
            }

            // Reaching the iteration limit without a connected agent counts as a timeout. The
            // message's "5min" matches only the 300 s passed by Main.
            if (nIter >= nMaxIter && !RSDSQLServerAccess.IsSQLServer2008AgentConnected(sqlConn))
            {
                TheLog.WriteLine(LogType.Error, "Timeout (5min) expired, Sql Server Agent not connected.");
                return false;
            }

            // If at least one poll was needed, another 60 s passes before returning true. An agent
            // already connected on the first check adds no delay.
            if (nIter > 0)
            {
                System.Threading.Thread.Sleep(60 * 1000);
            }

            return true;
        }
    }

    /// <summary>
    /// These properties are filled by CmdLineToClass.ParseArguments in Main from the "disable" and
    /// "job" arguments.
    /// </summary>
    public class CommandLine : ICmdLineClass
    {
        [Argument(new string[] { "disable" }, HelpText = "Disable the job")]
        public bool Disable { get; set; }

        [Argument(new string[] { "job" }, HelpText = "The job you want to edit")]
        public string Job { get; set; }

        public string GetHelpDescription()
        {
            return "Edit Job";
        }
    }

    static class Utils
    {
        /// <summary>
        /// Opens the connection and reports whether its state is Open. On an exception it logs and
        /// waits 60 s, then calls itself with attempt + 1. Starting from 0, that means four opens
        /// at most: attempts 0, 1, 2 and 3, the last returning false without sleeping.
        /// </summary>
        public static bool OpenSQLConnection(this SqlConnection connection, int attempt = 0)
        {
            try
            {
                if (connection == null)
                {
                    TheLog.WriteLine(LogType.Error, @"Connection is null");
                    return false;
                }

                connection.Open();

                return connection.State == System.Data.ConnectionState.Open;
            }
            catch (Exception ex)
            {
                string connStr = "";
                if (connection != null)
                {
                    SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder(connection.ConnectionString);
                    // The password is stripped from the logged connection string; the connection's
                    // own string is left as it is.
                    connStrBuilder.Remove("Password");
                    connStr = connStrBuilder.ConnectionString;
                }
                TheLog.WriteLine(LogType.Warning, @"Connection '{0}' test unsuccessful: {1}", connStr, ex.Message);
                if (attempt >= 3)
                {
                    return false;
                }
                TheLog.WriteLine(LogType.Warning, @"Retrying ({0})", attempt + 1);
                System.Threading.Thread.Sleep(60000);
                return OpenSQLConnection(connection, ++attempt);
            }
        }
        // always returns connection object or null if it fails to open
        public static SqlConnection OpenSQLConnection(string sqlConnString)
        {
            // Any failure, including all retries, is reported as null rather than as an exception.
            SqlConnection sqlConn = new SqlConnection(sqlConnString);
            if (OpenSQLConnection(sqlConn))
                return sqlConn;
            else
                return null;
        }

        /// <summary>
        /// Returns the Server parameter of the Openstore ODBC entry, lowercased. A value that is
        /// not a string becomes an empty string. A missing entry or any exception while reading
        /// gives null.
        /// </summary>
        public static string GetOpenstoreSQLServer()
        {
            try
            {
                //open ODBC\Openstore
                ODBCEntry openStore = ODBCEntries.GetEntry("Openstore", true);
                if (openStore == null)
                {
                    return null;
                }
                return (openStore.Parameters["Server"].Value as string ?? "").ToLower();
            }
            catch (Exception e)
            {
                TheLog.WriteLine(LogType.Error, "Can't access ODBC keys: " + e.Message);
                return null;
            }
        }
    }
}
