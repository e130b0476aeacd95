/*
 * Applies a one-off set of Windows configuration updates and reports the outcome as a process exit
 * code: 0 on success, -1 on failure. Main parses the arguments, detects the Windows version, runs
 * the common computer configuration and then the version-specific steps. On Windows 10 it backs up
 * and restores label printer settings and repairs the autologon account. On Windows 7, 8 and 8.1
 * it backs up those settings and hides administrator accounts from the login screen. Both paths
 * then check for .NET 4.5 and migrate the HP print monitor key. The backup folder links the export
 * and restore steps, and HideAdministrators can replace the final message through a ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using Garranix.Classes;
using Garranix.InstallScript.Export;

namespace Garranix.Tools
{
    static class Program
    {
        /// <summary>
        /// Default final message, shown in a dialog or written to the log. HideAdministrators is
        /// the only step that can replace it.
        /// </summary>
        private const string MessageSuccess = "De Windows instellingen zijn bijgewerkt.";
        /// <summary>
        /// Composite format string whose {0} receives the comma-joined names from
        /// GetUnknownVisibleAdministrators, for example "userA, userB".
        /// </summary>
        private const string MessageSuccessUnknownAdminAccount = "Bij de upgrade naar Windows 10 wordt het " +
            "Administrator account geblokkeerd, gelieve het wachtwoord van een van de volgende gebruikers te " +
            "achterhalen voordat u upgrade: {0}\n";

        /// <summary>
        /// Fixed folder shared by ExportTecSettings and RestoreTecSettingsFromBackupDir. The .sds
        /// files stay on disk between runs, so a backup taken on an older Windows version can be
        /// restored in a later run on Windows 10.
        /// </summary>
        private const string TecBackupDir = @"c:\LORROLIO\tecsettings\";

        /// <summary>
        /// Threshold used by HideOldUnknownAdministratorAccounts. The comparison is strict, so a
        /// last login 91 days ago leads to hiding and one exactly 90 days ago does not.
        /// </summary>
        private const int DAYS_TO_ALLOW_ADMIN_ACCOUNT = 90;

        /// <summary>
        /// Windows Forms expects a single-threaded apartment on the thread that calls
        /// MessageBox.Show.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            string sMessage = MessageSuccess;
            // Declared outside the try so the catch can read it. If argument parsing throws, it
            // stays false and the error dialog is shown.
            bool bSilent = false;
            // The log stays open for the whole run and is disposed after either return.
            using (RSDLog log = RSDLog.InitLog())
            {
                try
                {
                    CmdParams Cmds = new CmdParams(args);
                    // Any non-null value for "silent" turns silent mode on. The value itself is
                    // not inspected.
                    bSilent = (Cmds["silent"] != null);
                    TheLog.WriteLine("Silent: {0}", bSilent);

                    WindowsVersionDetection osf = new WindowsVersionDetection();
                    TheLog.WriteLine("OS: {0}", osf.WindowsVersion);

                    // Runs for every Windows version before the version-specific steps. An
                    // exception here skips everything after it and goes straight to the catch.
                    RSDToolsInner.ConfigureComputer(false);

                    // Order matters here. Stale autologon credentials are cleared first. Export
                    // then restore both use the same folder, and because ExportTecSettings cancels
                    // when any .sds file already exists, a backup from an earlier run is restored
                    // instead of being overwritten.
                    if (osf.WindowsVersion == WindowsVersion.Windows10)
                    {
                        FixAutoLogon();

                        // Export Tec settings to safe place
                        ExportTecSettings(TecBackupDir);

                        // Restore Tec settings from safe place
                        RestoreTecSettingsFromBackupDir(TecBackupDir);

                        // Enable autologon account
                        ReenableAutologonAccount();
                    }

                    // On these versions settings are only backed up, not restored, so the files
                    // are waiting for a later run after an upgrade.
                    if (osf.WindowsVersion == WindowsVersion.Windows7 ||
                        osf.WindowsVersion == WindowsVersion.Windows8 ||
                        osf.WindowsVersion == WindowsVersion.Windows81)
                    {
                        // Export Tec settings to safe place
                        ExportTecSettings(TecBackupDir);

                        HideAdministrators(bSilent, ref sMessage);
                    }

                    // Runs on every version, independently of the branches above.
                    if (!Tools.IsDotNet45Installed())
                    {
                        Tools.StartNet45Installer();
                    }

                    // Fix HP TCP driver memory leak
                    FixHPTCPDriverMemoryLeak();

                    // In silent mode the result goes only to the log, so the run needs no user
                    // interaction.
                    if (!bSilent)
                    {
                        MessageBox.Show(
                            sMessage,
                            "Update gelukt",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        TheLog.WriteLine(sMessage);
                    }
                    TheLog.WriteLine("Done");
                    // Only exceptions that escape the steps reach the catch. The helpers that
                    // catch their own errors let the run still end with 0.
                    return 0;
                }
                catch (Exception ex)
                {
                    // Formatting the exception with {0} writes its full ToString text, including
                    // the stack trace.
                    TheLog.WriteLine("{0}", ex);

                    if (!bSilent)
                    {
                        MessageBox.Show("Deze fix is mislukt, gelieve contact op te nemen met LORROLIO Support",
                            "Fout!",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return -1;
                }
            }
        }

        /// <summary>
        /// Checks only under HKLM. The key is opened read-only and disposed at once, and a null
        /// result from OpenSubKey means the key is absent.
        /// </summary>
        private static bool RegKeyExists(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(name))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Moves the values of the HP print monitor key to the standard TCP/IP monitor. It exports
        /// the key with reg.exe, renames the key path in the text, imports it, deletes the HP key
        /// and points the standard monitor at tcpmon.dll. Returns true only when the HP key existed
        /// and the import reported success. It returns false when the key is absent, the import
        /// fails or any step throws, and such exceptions are logged.
        /// </summary>
        private static bool FixHPTCPDriverMemoryLeak()
        {
            TheLog.WriteLine("FixHPTCPDriverMemoryLeak");
            try
            {
                if (RegKeyExists(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\HP Standard TCP/IP Port"))
                {
                    // Deleting an older file first means a failed export leaves no file behind.
                    // ReadAllText then throws, and the catch returns false instead of importing
                    // stale content.
                    string exportPath = Environment.ExpandEnvironmentVariables(@"%temp%\regexportaca.reg");
                    SafeDelete(exportPath);
                    // reg.exe needs the hive prefix "HKLM". RegKeyExists omits it because it
                    // already goes through Registry.LocalMachine. The export's return value is not
                    // checked; the file read below stands in for that check.
                    ExportRegistryKey(exportPath, @"HKLM\SYSTEM\CurrentControlSet\Control\Print\Monitors\HP Standard TCP/IP Port");
                    string regContent = System.IO.File.ReadAllText(exportPath);

                    // The exported file still names the HP key, so rewriting the name and
                    // importing recreates the same values under the standard monitor key.
                    regContent = regContent.Replace("HP Standard TCP/IP Port", "Standard TCP/IP Port");
                    System.IO.File.WriteAllText(exportPath, regContent);
                    if (!ImportRegistryFile(exportPath))
                    {
                        return false;
                    }

                    // The HP key is deleted only after its content has been read and imported under
                    // the standard monitor, so a failed export or import removes nothing.
                    using (RegistryKey printmonitors = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors", true))
                    {
                        if (printmonitors != null)
                        {
                            printmonitors.DeleteSubKeyTree("HP Standard TCP/IP Port");
                        }
                    }

                    // The return value is ignored, so a temp file that cannot be deleted does not
                    // change the result.
                    SafeDelete(exportPath);

                    // Opened writable after the import. If the key does not exist, the driver
                    // value is not set, but the method still returns true.
                    using (RegistryKey standardTcpMonitor = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port", true))
                    {
                        if (standardTcpMonitor != null)
                        {
                            // Overwrites whatever "driver" value the imported file carried.
                            standardTcpMonitor.SetValue("driver", "tcpmon.dll");
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "FixHPTCPDriverMemoryLeak Failed: " + ex.Message);
            }
            return false;
        }
    
        /// <summary>
        /// Makes up to three attempts and waits i*1000 ms after each failure: 0 ms after the first,
        /// 1000 ms after the second and 2000 ms after the third. Returns true if the file is absent
        /// or was deleted, and false once all three attempts fail.
        /// </summary>
        private static bool SafeDelete(string file)
        {
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    if (System.IO.File.Exists(file))
                    {
                        System.IO.File.Delete(file);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    TheLog.WriteLine(LogType.Error, "Removing " + file + " Failed: " + ex.Message);
                    System.Threading.Thread.Sleep(i * 1000 /* ms */);
                }
            }
            return false;
        }

        private static bool ImportRegistryFile(string registryFile)
        {
            // Quoting keeps a path containing spaces, such as a temp folder under a user profile,
            // as one argument to reg.exe.
            string fileName = "\"" + registryFile + "\"";

            Process regKeyProcess = null;
            try
            {
                // WaitForExit blocks until reg.exe finishes. Failures to start are swallowed and
                // end in false.
                regKeyProcess = Process.Start(@"reg", "import " + fileName);
                if (regKeyProcess != null)
                {
                    regKeyProcess.WaitForExit();
                    // Only exit code 0 counts as success; on failure the caller keeps the HP
                    // monitor key.
                    return (regKeyProcess.ExitCode == 0);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every path, including the early return inside the try.
                if (regKeyProcess != null)
                    regKeyProcess.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Same pattern as ImportRegistryFile. /y makes reg.exe overwrite an existing destination
        /// without prompting, so the hidden child process never waits for input.
        /// </summary>
        private static bool ExportRegistryKey(string exportPath, string registryPath)
        {
            string fileName = "\"" + exportPath + "\"";
            string keyToExport = "\"" + registryPath + "\"";

            Process regKeyProcess = null;
            try
            {
                regKeyProcess = Process.Start(@"reg", "export " + keyToExport + " " + fileName + " /y");
                if (regKeyProcess != null)
                {
                    regKeyProcess.WaitForExit();
                    return regKeyProcess.ExitCode == 0;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (regKeyProcess != null)
                    regKeyProcess.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Clears the stored autologon domain, user name and password only when autologon is not
        /// enabled. Returns true only if a password was stored before clearing; when autologon is
        /// enabled nothing changes and it returns false.
        /// </summary>
        private static bool FixAutoLogon()
        {
            bool result = false;
            if (!AutoLogon.Enabled)
            {
                result = (AutoLogon.Password != null);
                AutoLogon.Domain = null;
                AutoLogon.Username = null;
                AutoLogon.Password = null;
            }
            return result;
        }

        /// <summary>
        /// Returns true only when the autologon account exists, is disabled and the enable call was
        /// made. Every other case returns false, including exceptions, which are logged.
        /// </summary>
        private static bool ReenableAutologonAccount()
        {
            try
            {
                if (!AutoLogon.Enabled)
                {
                    return false;
                }

                string username = AutoLogon.Username;
                TheLog.WriteLine("Autologon account: {0}", username);

                // A configured autologon user that no longer exists is left alone.
                if (RSDAccount.AccountExists(username))
                {
                    bool accountEnabled = RSDAccount.AccountEnabled(username);
                    if (!accountEnabled)
                    {
                        TheLog.WriteLine(LogType.Warning, "Autologon account is disabled!");
                        TheLog.WriteLine("Enabling account {0}", username);
                        RSDAccount.EnableAccount(username, true);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "{0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Acts only when the interactive user equals the account from GetAdministratorAccount.
        /// That test uses ==, so it is case-sensitive; otherwise the method only logs. Silent and
        /// interactive runs differ: a silent run only hides the fixed-name accounts, and only when
        /// autologon uses this same account. An interactive run hides more accounts and may rewrite
        /// sMessage.
        /// </summary>
        private static void HideAdministrators(bool bSilent, ref string sMessage)
        {
            string sCurrentUser = Environment.UserName;
            TheLog.WriteLine("Current user: {0}", sCurrentUser);
            string sUserToHide = Tools.GetAdministratorAccount();
            TheLog.WriteLine("Administrator user: {0}", sUserToHide);
            List<string> administratorAccounts = Tools.ListAdministratorAccounts();
            TheLog.WriteLine("Administrator accounts: {0}", string.Join(", ", administratorAccounts));

            if (sCurrentUser == sUserToHide)
            {
                // Removing the current user from the working list keeps it out of every hide step
                // below. List.Remove drops only the first exact match.
                administratorAccounts.Remove(sUserToHide);

                // The list returned here is discarded. The silent path never calls the broader
                // hiding or message steps.
                if (bSilent && AutoLogon.Enabled && AutoLogon.Username.Equals(sUserToHide, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only when upgrade
                    HideLORROLIOAdministratorAccounts(administratorAccounts);
                }

                if (!bSilent)
                {
                    // remainingAdmins holds the admins left after the fixed-name service accounts
                    // are hidden and removed.
                    List<string> remainingAdmins = HideLORROLIOAdministratorAccounts(administratorAccounts);

                    if (AutoLogon.Enabled)
                    {
                        if (AutoLogon.Username.Equals(sUserToHide, StringComparison.InvariantCultureIgnoreCase))
                        {
                            /* Hide other administrators if the account being hidden is the current account */
                            HideAllAdministratorAccounts(remainingAdmins);
                        }
                    }
                    else
                    {
                        // Not Autologon
                        HideOldUnknownAdministratorAccounts(administratorAccounts);

                        // The message names any accounts that are still visible after old ones
                        // were hidden, so the user can secure their passwords before an upgrade.
                        List<string> unknownAdmins = GetUnknownVisibleAdministrators(administratorAccounts);
                        if (unknownAdmins.Count > 0)
                        {
                            /* Visible account that did not login anymore */
                            sMessage = String.Format(
                                MessageSuccessUnknownAdminAccount,
                                string.Join(", ", unknownAdmins)
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides every name given, with no filtering.
        /// </summary>
        private static void HideAllAdministratorAccounts(IEnumerable<string> admins)
        {
            foreach (string admin in admins)
            {
                TheLog.WriteLine("Hiding account '{0}'", admin);
                RSDAccount.HideAccount(admin);
            }
        }

        /// <summary>
        /// Hides unknown visible admins whose last login is older than the threshold. For example,
        /// a last login 120 days ago gives diff 120 &gt; 90, so the account is hidden. An account
        /// with no recorded last login gives a null diff and is never hidden.
        /// </summary>
        private static void HideOldUnknownAdministratorAccounts(IEnumerable<string> admins)
        {
            var visibleAccounts = GetUnknownVisibleAdministrators(admins);

            // ToDictionary needs distinct names; a duplicate name throws ArgumentException.
            var accountsLastLogin = visibleAccounts.ToDictionary(
                a => a,
                RSDAccount.GetLastLogin)
            .Where(u =>
            {
                var today = DateTime.Now;
                var lastLogin = u.Value;
                // Lifted arithmetic: a null last login makes diff null, and the HasValue check
                // below then returns false.
                TimeSpan? diff = (lastLogin.HasValue) ? (today - lastLogin) : null;
                TimeSpan limit = new TimeSpan(DAYS_TO_ALLOW_ADMIN_ACCOUNT, 0, 0, 0);

                // If last login is more than 90 days. Hide
                return (diff.HasValue) && (diff > limit);
            });

            // Where is lazy, so the filter runs as this loop enumerates the dictionary.
            foreach (var admin in accountsLastLogin)
            {
                TheLog.WriteLine("Hiding account '{0}', last logged in on '{1}'", admin.Key, admin.Value);
                RSDAccount.HideAccount(admin.Key);
                visibleAccounts.Remove(admin.Key);
            }
        }

        /// <summary>
        /// Looks under the network adapter device class for the adapter whose ComponentId is
        /// "TEAMVIEWERVPN" and sets its *NdisDeviceType to 1 if it has another value. Returns true
        /// only when that value was written, and false when the class key is missing, no adapter
        /// matches, the value is already 1 or an exception occurs.
        /// </summary>
        private static bool FixTeamViewerVPNUndentifiedNetwork()
        {
            try
            {
                // Opens the 64-bit registry view explicitly, whatever the bitness of the process.
                using (RegistryKey localMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // Make sure we are in the right location => HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002BE10318}
                    using (RegistryKey networkAdapterDevice64Clasess = localMachine64.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002BE10318}", true))
                    {
                        if (networkAdapterDevice64Clasess == null)
                        {
                            return false;
                        }

                        string teamViewerKey = null;
                        // If several subkeys match, the last one enumerated wins.
                        foreach (var subKeyName in networkAdapterDevice64Clasess.GetSubKeyNames())
                        {
                            try
                            {
                                // Can't open property key probably requires system privilege
                                if (subKeyName == "Properties")
                                {
                                    continue;
                                }

                                using (RegistryKey subKey = networkAdapterDevice64Clasess.OpenSubKey(subKeyName))
                                {
                                    if (subKey != null)
                                    {
                                        // The "" default makes a missing value compare unequal.
                                        // object.Equals on a string value compares the text.
                                        object componentId = subKey.GetValue("ComponentId", "");
                                        if (componentId.Equals("TEAMVIEWERVPN"))
                                        {
                                            teamViewerKey = subKeyName;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An unreadable subkey is logged and the scan continues with the
                                // next one.
                                TheLog.WriteLine(LogType.Error, "{0}", ex);
                            }
                        }

                        if (!string.IsNullOrEmpty(teamViewerKey))
                        {
                            using (RegistryKey teamViewerKeySubKey = networkAdapterDevice64Clasess.OpenSubKey(teamViewerKey, true))
                            {
                                if (teamViewerKeySubKey != null)
                                {
                                    // A missing value reads as 0 and is therefore set to 1.
                                    int deviceType = (int)teamViewerKeySubKey.GetValue("*NdisDeviceType", 0);
                                    if (deviceType != 1)
                                    {
                                        TheLog.WriteLine("Changing Teamviewer VPN type");
                                        teamViewerKeySubKey.SetValue("*NdisDeviceType", 1);
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "{0}", ex);
            }
            return false;
        }

        /// <summary>
        /// Works only when SSDAL reports itself installed. It creates the folder if needed and
        /// writes one "&lt;printer&gt;.sds" file per printer. If any .sds file already exists, the
        /// whole export is cancelled so an earlier backup is never replaced. Exceptions are logged
        /// and not rethrown, so Main carries on.
        /// </summary>
        private static void ExportTecSettings(string sBackupDir)
        {
            try
            {
                var ssdal = new SSDAL();

                if (ssdal.Installed)
                {
                    TheLog.WriteLine("Exporting Tec settings to {0}", sBackupDir);

                    if (!Directory.Exists(sBackupDir))
                    {
                        Directory.CreateDirectory(sBackupDir);
                    }

                    var previousDataFiles = Directory.GetFiles(sBackupDir, "*.sds").ToList();
                    if (previousDataFiles.Any())
                    {
                        TheLog.WriteLine(LogType.Warning, "Backups already exist, canceling Export");
                        return;
                    }

                    foreach (string printerName in ssdal.Printers)
                    {
                        string backupFile = System.IO.Path.Combine(sBackupDir, printerName + ".sds");
                        TheLog.WriteLine("Exporting {0}", backupFile);

                        if (File.Exists(backupFile))
                        {
                            // An existing file of the same name is removed before exporting,
                            // retried through Retry.OnEx.
                            Retry.OnEx(2, 3, () => File.Delete(backupFile));
                        }

                        ssdal.Export(printerName, backupFile);
                    }

                    TheLog.WriteLine("Export completed");
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "{0}", ex);
            }
        }
    
        /// <summary>
        /// Restores backups for printers whose backed-up name no longer exists. It finds an
        /// installed printer of the same model, renames it to the backed-up name, refreshes and
        /// imports the settings file. Returns true when at least one rename succeeded. It returns
        /// false when the folder is missing, SSDAL is not installed, nothing matched or an
        /// exception escaped.
        /// </summary>
        private static bool RestoreTecSettingsFromBackupDir(string sBackupDir)
        {
            try
            {
                int importCount = 0;

                if (!Directory.Exists(sBackupDir))
                {
                    return false;
                }

                var ssdal = new SSDAL();

                if (ssdal.Installed)
                {
                    TheLog.WriteLine("Importing Tec settings from {0}", sBackupDir);

                    var dataFiles = Directory.GetFiles(sBackupDir, "*.sds").ToList();

                    // Maps file names to printer names, for example "Label 1.sds" gives "Label 1"
                    // and so does "Label 1.imported.sds". This list keeps backed-up printers from
                    // being chosen as rename targets.
                    List<string> backedUpPrinterNames = dataFiles
                        .Select((f) => Path.GetFileNameWithoutExtension(f.Replace(".imported.sds", ".sds")))
                        .ToList();

                    TheLog.WriteLine("Found backups for: " + string.Join(", ", backedUpPrinterNames));

                    foreach (string file in dataFiles)
                    {
                        string printerName = Path.GetFileNameWithoutExtension(file.Replace(".imported.sds", ".sds"));

                        // Backups whose printer still exists under its name are skipped, so no
                        // settings are imported for them.
                        if (!string.IsNullOrEmpty(printerName) && !ssdal.PrinterExists(printerName))
                        {
                            // Load TecSettings to determine driverId and match by driverId
                            TecSettings settings = TecSettings.Load(file);

                            // Printername will change sooner or later
                            string renameTo = ssdal.Printers.FirstOrDefault((p) =>
                                (p == settings.Options.Model || p.StartsWith(settings.Options.Model + " #")) &&
                                !backedUpPrinterNames.Contains(p)
                            );

                            if (renameTo != null)
                            {
                                TheLog.WriteLine("Importing {0}", file);
                                try
                                {
                                    Tools.RenamePrinter(renameTo, printerName);

                                    // Refreshing lets PrinterExists see the new name. The import
                                    // runs only if the renamed printer is found, but the rename is
                                    // counted either way.
                                    ssdal.Refresh();
                                    if (ssdal.PrinterExists(printerName))
                                    {
                                        ssdal.Import(printerName, file);
                                    }

                                    importCount++;
                                }
                                catch (Exception ex)
                                {
                                    // The rename or import failure is logged and the loop moves to
                                    // the next backup file.
                                    TheLog.WriteLine(LogType.Error, "Failed to rename printer '{0}' to '{1}': {2}", settings.Options.Model, printerName, ex);
                                    continue;
                                }
                            }
                            else
                            {
                                TheLog.WriteLine("Printer not found: " + settings.Options.Model + " for backup " + printerName);
                            }
                        }
                    }

                    TheLog.WriteLine("Import completed");

                    return importCount > 0;
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "{0}", ex);
            }
            return false;
        }

        /// <summary>
        /// Returns a new list without the fixed service account names, "Administrator" and any
        /// names returned by SpecialAccounts. All comparisons ignore case, and the input is not
        /// modified.
        /// </summary>
        private static List<string> GetUnknownVisibleAdministrators(IEnumerable<string> admins)
        {
            // Copy administratorAccounts list
            List<string> administratorAccounts = new List<string>(admins);

            /* These local accounts are hard coded on localized computers
                * and cannot be listed on the login screen since they are on the exclusion list
                * HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon\SpecialAccounts\UserList
                */
            administratorAccounts.RemoveAll((n) => n.Equals("UVNCUser", StringComparison.OrdinalIgnoreCase));
            administratorAccounts.RemoveAll((n) => n.Equals("Support", StringComparison.OrdinalIgnoreCase));
            administratorAccounts.RemoveAll((n) => n.Equals("LORROLIO", StringComparison.OrdinalIgnoreCase));
            administratorAccounts.RemoveAll((n) => n.Equals("LORROLIOLabelPrint", StringComparison.OrdinalIgnoreCase));

            /* Remove default admin account */
            administratorAccounts.RemoveAll((n) => n.Equals("Administrator", StringComparison.OrdinalIgnoreCase));

            /* Skip accounts that are hidden already */
            var hiddenAccounts = RSDAccount.SpecialAccounts();
            // Already hidden accounts are compared case-insensitively, as in HideAccount.
            administratorAccounts.RemoveAll((n) => hiddenAccounts.Any((a) => a.Equals(n, StringComparison.InvariantCultureIgnoreCase)));

            return administratorAccounts;
        }

        /// <summary>
        /// Hides each of the four fixed service accounts that appears in the input. Returns a copy
        /// of the input without them, leaving the caller's list untouched.
        /// </summary>
        private static List<string> HideLORROLIOAdministratorAccounts(IEnumerable<string> admins)
        {
            TheLog.WriteLine("Hiding Administrator accounts from login screen");

            // Copy administratorAccounts list
            List<string> administratorAccounts = new List<string>(admins);

            /* These local accounts are hard coded on localized computers
                * and cannot be listed on the login screen since they are on the exclusion list
                * HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon\SpecialAccounts\UserList
                */
            HideAccount(administratorAccounts, "UVNCUser");
            HideAccount(administratorAccounts, "Support");
            HideAccount(administratorAccounts, "LORROLIO");
            HideAccount(administratorAccounts, "LORROLIOLabelPrint");

            return administratorAccounts;
        }

        /// <summary>
        /// Hides the account under its fixed spelling and then removes every case variant from the
        /// list. A name that is not in the list is not hidden.
        /// </summary>
        private static void HideAccount(List<string> remainingAdmins, string account)
        {
            // Account names are compared ignoring case, as Windows does: "support" is hidden by the
            // "Support" entry.
            if (remainingAdmins.Any((a) => a.Equals(account, StringComparison.OrdinalIgnoreCase)))
            {
                RSDAccount.HideAccount(account);
                remainingAdmins.RemoveAll((a) => a.Equals(account, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
