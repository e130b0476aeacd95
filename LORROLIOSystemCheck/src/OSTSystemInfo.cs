/*
 * Reads the store and terminal identity of this machine from the OSTdb database, plus every row of
 * OESI_Param, on the server named in the Openstore ODBC entry. GetSystemInfoFromSQLServer finds a
 * working login and loads the parameters. It then runs the identity query on the same open
 * connection and wraps the first row in an OSTSystemInfo. Each failure is logged and becomes a
 * null result rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Data.SqlClient;
using Garranix.Classes;
using System.Data.SqlTypes;

namespace Garranix.Tools
{
    internal class OSTSystemInfo
    {
		public string DivisionName;
		public string StoreNumber;
                public string StoreName;
        public string TerminalNumber;
        public string TerminalName;
        public Dictionary<string, string> OESIParams;

        public OSTSystemInfo(string sDivisionName, string sStoreNumber, string sStoreName, string sTerminalNumber, string sTerminalName, Dictionary<string, string> oesiParams)
        {
            DivisionName = sDivisionName;
			StoreNumber = sStoreNumber;
                        StoreName = sStoreName;
            TerminalNumber = sTerminalNumber;
            TerminalName = sTerminalName;
            OESIParams = oesiParams;
        }

        public static OSTSystemInfo GetSystemInfoFromSQLServer()
        {
            TheLog.WriteLine("Retreiving System Information for OST database");
            TheLog.WriteLine("----------------------");

            try
            {
                var SaLogin = "sa";       
                var DefaultPassword = "<sa-password>";
                var BlankPassword = "<sa-password-2>";

                // A null server means the Openstore ODBC entry is missing or unreadable, and the
                // method returns without trying SQL.
                string oesilocation = Utils.GetOpenstoreSQLServer();
                if (oesilocation == null)
                {
                    TheLog.WriteLine("ODBC not set, skipping");
                    return null;
                }

                var connString1 = @"Connection Timeout=60;Data Source=" + oesilocation + ";Initial Catalog=OSTdb; Integrated Security=SSPI;";
                var connString2 = @"Connection Timeout=60;Data Source=" + oesilocation + "; Initial Catalog=OSTdb; User Id = "+SaLogin+"; Password = "+DefaultPassword+"";
                var connString3 = @"Connection Timeout=60;Data Source=" + oesilocation + "; Initial Catalog=OSTdb; User Id = " + SaLogin + "; Password = "+BlankPassword+"";

                string connString = null;

                // Logins are tried in order: Windows integrated security first, then the two sa
                // passwords. The first one that opens is used, and each failed attempt can wait up
                // to the 60-second connection timeout.
                if (Utils.TestConnection(connString1))
                {
                    connString = connString1;
                }
                else if (Utils.TestConnection(connString2))
                {
                    connString = connString2;
                }
                else if (Utils.TestConnection(connString3))
                {
                    connString = connString3;
                }


                if (connString == null)
                {
                    TheLog.WriteLine("No SQL Connection available");
                    return null;
                }

                // Masks the password in a copy of the string, so only the masked form reaches the
                // log.
                var logBuilder = new SqlConnectionStringBuilder(connString);
                if (!string.IsNullOrEmpty(logBuilder.Password))
                    logBuilder.Password = "*****";
                TheLog.WriteLine("Using connection string: <{0}>", logBuilder.ConnectionString);
                SqlConnection sqlCon = new SqlConnection(connString);
                try
                {
                    sqlCon.Open();

                    // Loaded before the identity query, on the same connection. A failure there
                    // yields an empty dictionary and does not stop the query.
                    var oesiParam = GetOesiParam("OSTDb", sqlCon);
 
                    SqlCommand cmd = sqlCon.CreateCommand();
                    cmd.CommandTimeout = 3600;
                    // Pads or trims each column to a fixed width. StoreNumber '7' becomes '  7'
                    // and '1234' becomes '234', and TerminalNumber keeps its last two characters.
                    // The names are left-trimmed and cut to 28 or 16 characters. Only the terminal
                    // whose ServerName equals HOST_NAME(), the client machine name of this
                    // connection, is selected.
                    cmd.CommandText = "select"
                      + " LEFT(LTRIM(DivisionName), 28) as DivisionName,"
                      + " RIGHT(SPACE(3)+RTRIM(StoreNumber),3) as StoreNumber,"
                      + " LEFT(LTRIM(StoreName), 28) as StoreName,"
                      + " RIGHT(SPACE(2)+RTRIM(TerminalNumber),2) as TerminalNumber,"
                      + " LEFT(LTRIM(ServerName), 16) as TerminalName"
                      + " from OSTdb..OSSystemId as SI"
                      + " inner join OSTdb..OSStore as S"
                      + " on SI.SystemIdName = 'StoreId' and SI.SystemIdValue = S.StoreId"
                      + " cross join OSTdb..OSTerminal as T"
                      + " where T.ServerName = HOST_NAME()";

                    SqlDataReader dr = cmd.ExecuteReader();

                    // Only the first row is used. With no matching row the method falls through,
                    // logs the closing separator and returns null.
                    if (dr.Read())
                    {

						string sDivisionName = dr.GetSqlString(0).ToString();
                                                string sStoreNumber = dr.GetSqlString(1).ToString();
                                                string sStoreName = dr.GetSqlString(2).ToString();
                        string sTerminalNumber = dr.GetSqlString(3).ToString();
                        string sTerminalName = dr.GetSqlString(4).ToString();

                        TheLog.WriteLine("DivisionName: {0}", sDivisionName);
                        TheLog.WriteLine("StoreNumber: {0}", sStoreNumber);
                        TheLog.WriteLine("StoreName: {0}", sStoreName);
                        TheLog.WriteLine("terminalNumber: {0}", sTerminalNumber);
                        TheLog.WriteLine("TerminalName: {0}", sTerminalName);
                        // OESI_Version is missing when the parameter read failed; it is then logged
                        // empty.
                        TheLog.WriteLine("Oesi_Version: {0}", oesiParam.ContainsKey("OESI_Version") ? oesiParam["OESI_Version"] : "");

                        return new OSTSystemInfo(sDivisionName , sStoreNumber , sStoreName , sTerminalNumber , sTerminalName , oesiParam);
                    }
                }
                finally
                {
                    if (sqlCon != null)
                        sqlCon.Dispose();
                }	
            }
            catch (Exception ex)
            {
                // Any exception from opening or querying is logged, and the method returns null.
                TheLog.WriteLine(LogType.Error, ex.ToString());
            }

            // Reached only on the failure paths; a successful read returns before this separator
            // is logged.
            TheLog.WriteLine("----------------------");
            return null;
        }

        /// <summary>
        /// Switches the connection to db with USE, then reads every ParamName/ParamValue row of
        /// OESI_Param, trimming both. Any error discards the rows read so far and returns an empty
        /// dictionary. That includes a duplicate ParamName after trimming, which makes
        /// Dictionary.Add throw. The later identity query still works because it names OSTdb
        /// explicitly.
        /// </summary>
        private static Dictionary<string, string> GetOesiParam(string db, SqlConnection sqlConn)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("USE " + db + "; select * from OESI_Param", sqlConn);
                cmd.CommandTimeout = 3600;
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();

                    while (dr.Read())
                    {
                        string paramName = dr["ParamName"].ToString().Trim();
                        string paramValue = dr["ParamValue"].ToString().Trim();

                        dict.Add(paramName, paramValue);
                    }
                    dr.Close();
                    return dict;
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(ex.Message);
            }
            return new Dictionary<string, string>();
        }
    }
}
