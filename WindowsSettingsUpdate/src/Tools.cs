/*
 * Collects helper routines: running external processes with captured output, extracting embedded
 * resources to disk, checking for and launching the .NET 4.5 installer, finding administrator
 * accounts, and renaming printers through WMI. RunProcess is the core; StartNet45Installer and
 * SSDAL both call it, and it logs the command, its stderr and its exit code through TheLog.
 * Several helpers catch and log their own exceptions. RunProcess, ExtractResource, CopyStream and
 * RenamePrinter let failures reach the caller.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using Garranix.Classes;

namespace Garranix.Tools
{
    internal static partial class Tools
    {
        /// <summary>
        /// Overload for callers that do not need stdout; the output is still read in full and then
        /// discarded.
        /// </summary>
        public static int RunProcess(string sProcess, string sArguments)
        {
            string output;
            return RunProcess(sProcess, sArguments, out output);
        }

        public static void SafeDelete(string target)
        {
            // Tries up to three times with no pause between attempts; after a third failure the
            // file stays in place and no exception reaches the caller.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    File.Delete(target);
                }
                catch (Exception ex)
                {
                    TheLog.WriteLine("Failed to remove file: " + ex.Message);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Gets if the .NET 4.5+ Framework is installed
        /// </summary>
        /// <returns></returns>
        public static bool IsDotNet45Installed()
        {
            try
            {
                // Opens the 64-bit view explicitly so a 32-bit process is not redirected to the
                // WOW6432Node copy of the key.
                using (var regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey ndpKey = regKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    if (ndpKey != null)
                    {
                        // A missing Release value becomes 0 and so counts as not installed; a
                        // value that is not an int makes the cast throw, which is logged and gives
                        // false.
                        int releaseKey = (int)(ndpKey.GetValue("Release") ?? 0);
                        return releaseKey >= 378389;
                    }
                }
                
            }
            catch(Exception ex)
            {
                TheLog.WriteLine(LogType.Error, ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Starts the .NET 4.5 installer
        /// </summary>
        public static void StartNet45Installer()
        {
            try
            {
                TheLog.WriteLine("Unpacking .NET 4.5 installer");

                // %temp% is expanded from the environment, so the folder follows the current
                // user's temp path.
                string sTempPath = Environment.ExpandEnvironmentVariables(@"%temp%\dotnet\");
                string sInstallerFile = Path.Combine(sTempPath, "RSDPrerequisites_Downloader.exe");
                
                if (!Directory.Exists(sTempPath))
                {
                    Directory.CreateDirectory(sTempPath);
                }

                // An old copy is removed first; File.Create in ExtractResource would truncate it
                // anyway if deletion fails.
                if (File.Exists(sInstallerFile))
                {
                    SafeDelete(sInstallerFile);
                }

                ExtractResource("RSDPrerequisites_Downloader.exe", sInstallerFile);

                TheLog.WriteLine("Starting .NET 4.5 installer");

                // The exit code is ignored, so an installer failure shows only in the log.
                RunProcess(sInstallerFile, "/clone_wait /hide_progress");

            }
            catch(Exception ex)
            {
                TheLog.WriteLine(LogType.Error, ex.ToString());
            }
        }

        public static void ExtractResource(string name, string target)
        {
            // Uses Program's namespace directly, without the ".Resources." segment that
            // ModuleInitializer inserts.
            string ns = typeof(Program).Namespace;
            string resourceName = ns + "." + name;

            using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                using (Stream output = File.Create(target))
                {
                    CopyStream(resourceStream, output);
                }
            }
        }

        public static void CopyStream(Stream input, Stream output)
        {
            // Copies in 8 KB chunks until Read returns 0 and leaves both streams open for the
            // caller to dispose.
            byte[] buffer = new byte[8192];

            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Executes a process
        /// </summary>
        /// <param name="sProcess">Process to execute</param>
        /// <param name="sArguments">Arguments to add</param>
        /// <returns></returns>
        public static int RunProcess(string sProcess, string sArguments, out string output)
        {
            TheLog.WriteLine(string.Format("Running process: {0} {1}", sProcess, sArguments));

            int nProcExitCode;
            // Windows finds a bare name in the working folder. Mono finds neither that nor a path
            // holding '\', so there the program is started through mono itself.
            if (File.Exists(sProcess) && Type.GetType("Mono.Runtime") != null)
            {
                sArguments = "\"" + Path.GetFullPath(sProcess) + "\" " + sArguments;
                sProcess = "mono";
            }
            // Redirecting the streams requires UseShellExecute to be false.
            var startInfo = new ProcessStartInfo(sProcess, sArguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            var proc = Process.Start(startInfo);

            // Both streams are redirected, so they are drained here before waiting for exit;
            // stderr is read alongside stdout, so a child filling either pipe cannot block.
            var errorRead = proc.StandardError.ReadToEndAsync();
            output = proc.StandardOutput.ReadToEnd();
            // Result blocks until the stderr reader reaches end of stream, which happens when the
            // child closes it.
            string error = errorRead.Result;

            proc.WaitForExit();

            try
            {
                nProcExitCode = proc.ExitCode;
                // This one exit code is treated as success.
                if (nProcExitCode == -2146234327)
                    nProcExitCode = 0;
            }
            catch (Exception)
            {
                TheLog.WriteLine("Failed to retreive exit code, defaulting to 0");
                nProcExitCode = 0;
            }

            proc.Close();

            
            // Text on stderr is logged as an error but does not change the returned code.
            if(!string.IsNullOrEmpty(error))
            {
                TheLog.WriteLine(LogType.Error, error);
            }

            TheLog.WriteLine(String.Concat("Process returned: ", nProcExitCode));

            return nProcExitCode;
        }

        /// <summary>
        /// Lists the local accounts that are members of the administrators group
        /// </summary>
        /// <returns></returns>
        public static List<string> ListAdministratorAccounts()
        {
            var admins = new List<string>();

            // Resolving the group name from its well-known SID keeps the membership check working
            // where the group has a localized name.
            string sAdminGroupName = RSDAccount.GetNameFromSid("S-1-5-32-544", false); //"S-1-5-32-544" - BUILTIN\Administrators

            foreach (string account in RSDAccount.ListAccounts())
            {
                try
                {
                    // An account that fails to load or check is logged and skipped, so the
                    // returned list can be partial.
                    using (DirectoryEntry ad = RSDAccount.GetAccount(account))
                    {
                        bool bIsAdministrator = RSDAccount.UserExistsInGroup(ad, sAdminGroupName);
                        if (bIsAdministrator)
                            admins.Add(account);
                    }
                }
                catch (Exception ex)
                {
                    TheLog.WriteLine(LogType.Error, "Failed to update user '{0}': {1}", account, ex);
                }
            }
            
            return admins;
        }

        /// <summary>
        /// Gets the administrator account name from local machine
        /// </summary>
        /// <returns></returns>
        public static string GetAdministratorAccount()
        {
            IEnumerable<string> accounts = RSDAccount.ListAccounts();

            foreach (string account in accounts)
            {
                try
                {
                    var p = new NTAccount(account);
                    var s = (SecurityIdentifier)p.Translate(typeof(SecurityIdentifier));
                    string stringSID = s.ToString();

                    // Matches a machine or domain account SID (S-1-5-21-…) ending in RID 500,
                    // which identifies the built-in administrator even after it has been renamed.
                    if ((stringSID.EndsWith("-500")) && (stringSID.StartsWith("S-1-5-21")))
                    {
                        return account;
                    }
                }
                catch (Exception ex)
                {
                    // Failures here go to the console, not to TheLog.
                    System.Console.WriteLine("Failed to resolve account {0}: {1}", account, ex.Message);
                }
            }

            // Falls back to the default name when no account matches.
            return "Administrator";
        }

        public static bool RenamePrinter(string sPrinterName, string sNewPrinterName)
        {
            TheLog.WriteLine("Renaming printer from {0} to {1}", sPrinterName, sNewPrinterName);

            var ms = new ManagementScope(ManagementPath.DefaultPath);
            ms.Connect();

            var q = new SelectQuery();
            // Escapes backslashes and single quotes for the WQL string literal; for example,
            // \\srv\P'1 becomes \\\\srv\\P\'1.
            q.QueryString = "SELECT * FROM Win32_Printer WHERE Name = '" + sPrinterName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";

            var s = new ManagementObjectSearcher(ms, q);
            ManagementObjectCollection objectCol = s.Get();
            // When no printer matches, the method returns false without attempting a rename.
            if (objectCol.Count == 0)
            {
                return false;
            }


            foreach (ManagementObject printer in objectCol)
            {
                var result = printer.InvokeMethod("RenamePrinter", new object[] { sNewPrinterName });

                // Codes 1 and 5 raise an access error and 1801 an invalid-name error; any other
                // code moves on to the next matching printer, and if none returns 0 the method
                // returns false.
                switch ((uint)result)
                {
                    case 0:
                        return true;

                    case 1:
                        throw new AccessViolationException("Access Denied");

                    case 5:
                        throw new AccessViolationException("Access Denied");

                    case 1801:
                        throw new ArgumentException("Invalid Printer Name");

                }
            }
            
            return false;
        }
    }
}
