/*
 * Static helpers shared by the checks and the form. They cover SQL connection tests and script
 * runners, the Openstore ODBC server lookup, logging of system details, writing check messages to
 * the warning file, and an XML serializer override for CheckList. RunCheck turns the per-check
 * results of a CheckList into one pass/fail value plus messages, according to its FailWhen and
 * OnlyWarn settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Threading;
using Garranix.Classes;
using Microsoft.VisualBasic;
using System.IO;
using System.Drawing;




namespace Garranix.Tools
{
    internal static class Utils
    {
        #region SQL Helpers
        
        /// <summary>
        /// Returns true only if Open succeeds and leaves the state Open. The connection is closed
        /// again, and a null connection or any exception gives false.
        /// </summary>
        public static bool CanOpenSQLConnection(this SqlConnection connection)
        {
            try
            {
                if (connection == null)
                    return false;

                connection.Open();

                bool ret = connection.State == System.Data.ConnectionState.Open;

                connection.Close();

                return ret;
            }
            catch
            {
                return false;
            }
            
        }

        public static bool TestConnection(string sqlConnString)
        {
            return new SqlConnection(sqlConnString).CanOpenSQLConnection();
        }

        #endregion

        #region Utils



        /// <summary>
        /// Returns the Server value of the Openstore ODBC entry in lower case, or "" if that value
        /// is missing or not a string. Returns null when the entry is absent or the lookup throws.
        /// </summary>
        public static string GetOpenstoreSQLServer()
        {
            try
            {
                ODBCEntry entry = ODBCEntries.GetEntry("Openstore" , true);
                if (entry == null)
                    return null;
                return (entry.Parameters["Server"].Value as string ?? "").ToLower();
            }
            catch (Exception)
            {
                TheLog.WriteLine(LogType.Error, "Can't access ODBC keys");
            }
            return null;
        }


        

        #endregion

        #region Pointless stuff

        #region String Helpers

        /// <summary>
        /// Pads with spacer or truncates so the result has exactly length characters.
        /// "ab".Append(4) gives "ab  ", "abcdef".Append(3) gives "abc", and null gives "" whatever
        /// the length. A negative length throws from Substring.
        /// </summary>
        public static string Append(this string value, int length, char spacer = ' ')
        {
            if (value == null)
                return "";
            if (length < value.Length)
                return value.Substring(0, length);
            if (length == value.Length)
                return value;

            int toAdd = length - value.Length;
            string ret = value;
            for (int i = 0; i < toAdd; i++)
            {
                ret += spacer;
            }
            return ret;
        }
        #endregion

        
        
        #endregion

        /// <summary>
        /// Logs Windows version and hardware details; a missing service pack is shown as RTM.
        /// </summary>
        public static void WriteSystemInfoToLog()
        {
            var versionDetection = new WindowsVersionDetection();
            var systemInfo = SystemInfoDetection.GetSystemInfo();

            TheLog.WriteLine("   Version     : {0}", versionDetection.WindowsVersion);
            TheLog.WriteLine("   Edition     : {0}", versionDetection.WindowsEdition);
            TheLog.WriteLine("   SP          : {0}", versionDetection.ServicePack ?? "RTM");
            TheLog.WriteLine("   Build       : {0}", versionDetection.OSVersion.Build);
            TheLog.WriteLine("   Revision    : {0}", versionDetection.OSVersion.Revision);
            TheLog.WriteLine("   Platform    : {0}", versionDetection.Is32BitPlatform ? "32-bit" : "64-bit");
            TheLog.WriteLine("   Application : {0}", WindowsVersionDetection.IsApp32Bit ? "32-bit" : "64-bit");
            TheLog.WriteLine("   64BitOS     : {0}", Environment.Is64BitOperatingSystem);
            // Converts bytes to megabytes and rounds: 8589934592 bytes becomes 8192Mb.
            TheLog.WriteLine("   Total Memory: {0}Mb", Math.Round((systemInfo.TotalPhysicalMemory / 1024.0) / 1024.0));
            TheLog.WriteLine("   Memory Capacity: {0}Mb", Math.Round((systemInfo.MemoryCapacity / 1024.0) / 1024.0));
            TheLog.WriteLine();
            TheLog.WriteLine("   Processors");
            foreach (CpuInfo item in systemInfo.Processors)
            {
                TheLog.WriteLine("      {0} - {1}Mhz, cores: {2}", item.Name, item.CurrentClock, item.Cores);
            }

        }


        /// <summary>
        /// Does nothing unless the warning file already exists; it then writes one "Type - Title:
        /// Message" line per message. Each check must have run first, since a null Messages, or an
        /// empty list behind Title, throws. Any exception stops the writing and is only logged.
        /// </summary>
        public static void WriteFailsAndWarningsToWarningLog(IEnumerable<ISystemCheck> systemChecks)
        {
            try
            {
            if (RSDWarnings.WarningFileExists())
            {
                TheLog.WriteLine("Writing failure messages to warning file");

                //write all fails and warnings to the warning file
                foreach (var item in systemChecks)
                {
                    foreach (var message in item.Messages)
                    {
                        string text = string.Format("{0} - {1}: {2}", message.MessageType, item.Title, message.Message);
                        RSDWarnings.AddLineToWarningFile(text);
                    }
                }

            }
            }
            catch (Exception)
            {
                TheLog.WriteLine("Failed to write fails to Warning messages.");
            }
        
        }


        /// <summary>
        /// Renames the Elements array of CheckList&lt;T&gt; in XML, so each check type gets its own
        /// element name.
        /// </summary>
        public static void AddOverride<T>(this XmlAttributeOverrides overrides, string originalName, string newName)
        {
            // Each array item is then written under newName; originalName must be the member being
            // renamed, such as "Elements".
            XmlAttributes attrs = new XmlAttributes();
            attrs.XmlElements.Add(new XmlElementAttribute(newName, typeof(T)));
            overrides.Add(typeof(CheckList<T>), originalName, attrs);
        }

        /// <summary>
        /// Runs every check and combines the results by FailWhen. Under OneFailed, each failing
        /// check adds a message with its own FailureMessage (or else the list's), and any failure
        /// fails the list. Under AllFailed, the list fails with one list message when no check
        /// passed, or when a passing check has Deny set. Any other setting, including the default
        /// Never, returns true with no messages, as does an empty list. OnlyWarn changes only the
        /// message type, not the return value.
        /// </summary>
        public static bool RunCheck<T>(CheckList<T> checks ,out List<IMessage> messages)  
        {
            messages = new List<IMessage>();

           

            TheLog.WriteLine("Running " + typeof(T).Name);

            bool ret = true;
            bool anyfail = false, anypass = false, deny = false;
            // Elements returns a copy. Each item is cast to ICheck here, so a T that is not an
            // ICheck throws InvalidCastException.
            foreach (ICheck check in checks.Elements)
            {
                bool cret = check.RunSingleCheck();

                if (checks.FailWhen == FailWhen.OneFailed && !cret)
                    messages.Add(new SystemCheckMessage(checks.OnlyWarn ? MessageType.Warning : MessageType.Failure, check.FailureMessage ?? checks.FailureMessage));

                TheLog.WriteLine("    ...{0}", (cret) ? "succeeded" : "failed");
                
                if (cret && check.Deny)
                    deny = true;

                if (cret)
                    anypass = true;
                else
                    anyfail = true;
            }

            if (checks.FailWhen == FailWhen.OneFailed && anyfail)
                ret = false;

            // Example: results fail, pass under AllFailed leave anypass true, so the list passes.
            // If the passing check has Deny set, it fails through the next branch instead.
            if (checks.FailWhen == FailWhen.AllFailed && anyfail && !anypass)
            {
                messages.Add(new SystemCheckMessage(checks.OnlyWarn ? MessageType.Warning : MessageType.Failure, checks.FailureMessage));
                ret = false;
            }

            if (checks.FailWhen == FailWhen.AllFailed && anypass && deny)
            {
                messages.Add(new SystemCheckMessage(checks.OnlyWarn ? MessageType.Warning : MessageType.Failure, checks.FailureMessage));
                ret = false;
            }

            TheLog.WriteLine("...{0}", (ret) ? "succeeded" : "failed");

           

            if (!ret && checks.OnlyWarn)
                TheLog.WriteLine("only warning");

            return ret;
        }

        /// <summary>
        /// Measures the text in the label's font, with no width limit from the label.
        /// </summary>
        public static Size GetLabelSize(string text, Label lbl)
        {
            return TextRenderer.MeasureText(text, lbl.Font);
        }



        #region Sql Helper functions

        /// <summary>
        /// Sends the whole file as one batch, so it cannot use GO separators. It opens sqlConn
        /// itself, so the connection must be passed closed, and it is left open afterwards. A
        /// missing file and any SQL or IO error both give false.
        /// </summary>
        public static bool RunSqlFile(string sFile, SqlConnection sqlConn)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(sFile);

            if (fileInfo.Exists)
            {
                try
                {
                   sqlConn.Open();
                    string script = File.ReadAllText(fileInfo.FullName);
                    System.Data.SqlClient.SqlCommand ExecCmd = new System.Data.SqlClient.SqlCommand(script, sqlConn);
                    ExecCmd.CommandTimeout = 3600;
                    ExecCmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }


        /// <summary>
        /// Same contract as RunSqlFile for a query string: the connection must be closed on entry,
        /// and any error gives false.
        /// </summary>
        public static bool RunSQLScript(string sQuery, SqlConnection sqlConn)
        {
            try
            {
                sqlConn.Open();
                SqlCommand cmd = new SqlCommand(sQuery, sqlConn);
                cmd.CommandTimeout = 3600;
                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }



        /// <summary>
        /// Runs start on a new thread with a null argument and blocks until that thread ends.
        /// Meanwhile it pumps the message loop every 10 ms so the window keeps repainting, which
        /// means events handled in that time can re-enter the UI code.
        /// </summary>
        public static void Background(System.Threading.ParameterizedThreadStart start)
        {
            Thread th = new Thread(start);
            th.Start();

            while (th.IsAlive)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

        }


        #endregion
    }

    

    

    

}
