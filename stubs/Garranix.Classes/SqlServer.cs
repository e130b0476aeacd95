// Stand-in for the maker's Garranix.Classes (which we don't have): SQL Server access. Installed
// instances and services come from the registry; everything else is plain T-SQL through SqlClient,
// values as parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Win32;

namespace Garranix.Classes
{
    public class ACADatabase
    {
        public string Name { get; set; }
    }

    public static class RSDSQLServerAccess
    {
        /// <summary>Starts MSSQLSERVER, or MSSQL$&lt;instance&gt;, when that service is stopped.</summary>
        public static void StartServerService(string sInstance, bool bWait)
        {
            string service = sInstance == null ? "MSSQLSERVER" : "MSSQL$" + sInstance;
            if (RSDService.GetServiceStatus(service) == ServiceStatus.Stopped)
                RSDService.StartService(service, bWait, 30000);
        }

        public static bool IsSqlServerInstalled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
            {
                return key != null && key.GetValueNames().Length > 0;
            }
        }

        /// <summary>SQLSERVERAGENT for the default instance (null), SQLAgent$&lt;INSTANCE&gt; otherwise.</summary>
        public static bool AgentServiceExists(string sInstance)
        {
            string service = sInstance == null ? "SQLSERVERAGENT" : "SQLAgent$" + sInstance.ToUpperInvariant();
            return RSDService.GetServiceStatus(service) != ServiceStatus.NotInstalled;
        }

        public static bool TestConnection(string sConnString)
        {
            try
            {
                using (var conn = new SqlConnection(sConnString))
                {
                    conn.Open();
                    return true;
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Warning, "Connection failed: {0}", ex.Message);
                return false;
            }
        }

        public static List<ACADatabase> GetDatabases(string sConnString)
        {
            var list = new List<ACADatabase>();
            using (var conn = new SqlConnection(sConnString))
            using (var cmd = new SqlCommand("SELECT name FROM master.dbo.sysdatabases", conn))
            {
                conn.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        list.Add(new ACADatabase { Name = reader.GetString(0) });
                }
            }
            return list;
        }

        /// <summary>Null when the list is null or holds no database of that name.</summary>
        public static ACADatabase FindDatabase(List<ACADatabase> databases, string sName)
        {
            return databases?.FirstOrDefault(d => d.Name.Equals(sName, StringComparison.OrdinalIgnoreCase));
        }

        public static bool JobExists(string sJob, SqlConnection conn)
        {
            using (var cmd = new SqlCommand("SELECT COUNT(*) FROM msdb.dbo.sysjobs WHERE name = @name", conn))
            {
                cmd.Parameters.Add("@name", SqlDbType.NVarChar, 128).Value = sJob;
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>The SQL Server Agent has a session on the server.</summary>
        public static bool IsSQLServer2008AgentConnected(SqlConnection conn)
        {
            using (var cmd = new SqlCommand("SELECT COUNT(*) FROM master.dbo.sysprocesses WHERE program_name LIKE @program", conn))
            {
                cmd.Parameters.Add("@program", SqlDbType.NVarChar, 128).Value = "SQLAgent%";
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }
    }

    public class RSDSQLServerJob
    {
        private readonly SqlConnection _conn;
        private readonly string _job;

        public RSDSQLServerJob(SqlConnection conn, string sJob)
        {
            _conn = conn;
            _job = sJob;
        }

        public void EnableJob(bool bEnable)
        {
            using (var cmd = new SqlCommand("EXEC msdb.dbo.sp_update_job @job_name = @job_name, @enabled = @enabled", _conn))
            {
                cmd.Parameters.Add("@job_name", SqlDbType.NVarChar, 128).Value = _job;
                cmd.Parameters.Add("@enabled", SqlDbType.TinyInt).Value = bEnable ? 1 : 0;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
