/*
 * Unpacks a self-extracting container named on the command line into a fresh folder under the
 * user's temp directory. It then picks a profile from the SQL Server and store checks, runs the
 * check executable with that profile, and copies the executable's log into this tool's log. The
 * container path and a numeric stub size must both be given, or nothing is unpacked. The child's
 * exit code becomes this process's exit code, while any exception gives -1 and an error dialog.
 * The zip library is disposed in finally whenever it was created.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Garranix.Classes;

namespace Garranix.Tools
{
    class Program
    {
        static void Main(string[] args)   
        {         
            CmdParams oCmdParams = new CmdParams(args);            

            using (RSDLog oLog = RSDLog.InitLog())
            {
                GarranixDotNetZipLib oZipLib = null;

                try
                {                                                
                    // This early return, like the failed-load return below, leaves the exit code
                    // at its default of 0.
                    if (oCmdParams.Count == 0)
                    {
                        TheLog.WriteLine("No container defined");
                        return;
                    }

                    // check for SFX container
                    if (oCmdParams["SFXContainer"] != null && oCmdParams["SFXStubSize"] != null)
                    {
                        string sFileName = oCmdParams["SFXContainer"].Trim();
                        string sStubSize = oCmdParams["SFXStubSize"].Trim();

                        long stubSize = 0;
                        // A stub size that does not parse as a long, such as "12ab", leaves
                        // oZipLib null, so the run stops at the check below. A value such as
                        // "40960" is passed on with the full container path.
                        if (long.TryParse(sStubSize, out stubSize))
                        {
                            // it is a SFX container!
                            TheLog.WriteLine("Container is a SFX Archive");
                            sFileName = Path.GetFullPath(sFileName);

                            TheLog.WriteLine("Container: " + sFileName);
                            TheLog.WriteLine("Stubsize: " + stubSize);

                            oZipLib = new GarranixDotNetZipLib(sFileName, stubSize);
                        }
                    }

                    if (oZipLib == null)
                    {
                        TheLog.WriteLine("Failed to load container");
                        return;
                    }

                    string tempDirBase = "%temp%\\TORLADORSystemChecks";
                    string tempDir = Environment.ExpandEnvironmentVariables(tempDirBase);


                    // The old folder is removed first so files left by an earlier run cannot mix
                    // with the new unpack.
                    if (Directory.Exists(tempDir))
                    {
                        Retry.OnEx(3, 3, () => {

                            Directory.Delete(tempDir, true);
                        });
                    }

                    Directory.CreateDirectory(tempDir);
                    // The check's previous log is deleted before the run, so the log copied
                    // afterwards comes from this run only.
                    Retry.OnEx(3, 3, () => {
                        File.Delete(@"c:\lorrolio\logs\LORROLIOSystemCheck.log");

                    });

                    TheLog.WriteLine("Unpacking files to {0}", tempDir);

                    Unpack(oZipLib, tempDir);


                    TheLog.WriteLine("Working folder {0}", tempDir);
                    Tools.SetWorkingFolder(tempDir);

                    bool autoClose = RSDWarnings.WarningFileExists();

                    bool bNeedsSQL2008 = Tools.SystemNeedsSQL2008();
                    bool bSQLServerInstalled = Tools.SQLServerInstalled();
                    bool bOpenstoreInstalled = Tools.IsOpenstoreInstalled();
                    bool bSilent = false;
                    string sCmdParams = "";

                    // Only the first argument is compared, and it must match exactly, so "/silent"
                    // in any other position or letter case is not forwarded.
                    if (args != null && args.Length > 0)
                    {
                        if (args[0] == "/silent")
                        {
                            bSilent = true;
                        }
                    }

                    string profile = "";

                    // Exactly one of the three branches below applies and sets the profile,
                    // prefixed with "OS_" when the store check is true. For example, SQL needed,
                    // not installed, and store installed gives "OS_G Suite SQL Needed not
                    // found.profile".
                    if (bNeedsSQL2008)
                    {
                        if (bSQLServerInstalled)
                            profile = (bOpenstoreInstalled ? "OS_":"") + "G Suite SQL Needed and present.profile";
                    }

                    if (bNeedsSQL2008 && !bSQLServerInstalled)
                    {                            
                        profile = (bOpenstoreInstalled ? "OS_" : "") + "G Suite SQL Needed not found.profile";
                    }

                    if (!bNeedsSQL2008)
                    {
                        profile = (bOpenstoreInstalled ? "OS_" : "") + "G Suite SQL not needed.profile";
                    }

                    

                    // With autoClose and silent both true and profile P, this gives: /autoclose
                    // /silent /f="P". The quotes keep the spaces of the profile name inside one
                    // argument.
                    sCmdParams = string.Format("{0}{1} /f=\"{2}\"", autoClose ? "/autoclose " : "", bSilent ? "/silent " : "",  profile);

                    int iExitCode = Tools.RunProcess("LORROLIOSystemCheck.exe", sCmdParams);

                    // The check's log is appended after a separator line and then removed, so the
                    // next run starts without it.
                    if (System.IO.File.Exists(@"c:\lorrolio\logs\LORROLIOSystemCheck.log"))
                    {
                        TheLog.WriteLine("--------------------------------------");
                        Tools.AppendFile(@"c:\lorrolio\logs\LORROLIOSystemCheck.log");
                        Tools.RemoveFile(@"c:\lorrolio\logs\LORROLIOSystemCheck.log");
                    }

                    TheLog.WriteLine("Exitcode: " + iExitCode);
                    Environment.ExitCode = iExitCode;

                }
                catch (Exception oEx)
                {
                    TheLog.WriteLine(LogType.Error, oEx.Message);
                    Environment.ExitCode = -1;

                    // Any failure is logged, ends with exit code -1 and is also shown to the user,
                    // because a silent run would otherwise give no sign of it.
                    System.Windows.Forms.MessageBox.Show(@"Er is een fout opgetreden bij het uitvoeren van deze tool, gelieve contact op te nemen met support.", "Fout!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
                finally
                {
                    // oZipLib is still null when the parameters were missing or unusable, hence
                    // the check.
                    if (oZipLib != null)
                        oZipLib.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes every container entry into sTarget, replacing files of the same name, and skips
        /// any entry whose resolved path falls outside sTarget. It always returns true, and
        /// failures surface as exceptions.
        /// </summary>
        static bool Unpack(IZipLib zipLib, string sTarget)
        {

            TheLog.WriteLine("\tCopying files to {0}...", sTarget);
            Directory.CreateDirectory(sTarget);
            IEnumerable<string> files = zipLib.GetFiles();
            // The trailing separator stops a sibling such as "TORLADORSystemChecksX" from passing
            // the prefix check below.
            string sTargetBase = Path.GetFullPath(sTarget).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (string sFile in files)
            {
                // Leading backslashes are removed so that Path.Combine does not treat the entry as
                // rooted and drop sTarget.
                string relativeFileName = sFile.TrimStart('\\');

                // GetFullPath resolves ".." segments. An entry such as "..\x.dll" therefore ends
                // up outside sTarget and is skipped by the prefix check, which ignores letter
                // case.
                string sFullTargetFile = Path.GetFullPath(Path.Combine(sTarget, relativeFileName));

                if (!sFullTargetFile.StartsWith(sTargetBase, StringComparison.OrdinalIgnoreCase))
                {
                    TheLog.WriteLine("\tSkipping {0}: outside of {1}", sFile, sTarget);
                    continue;
                }

                // A file already at the target path is deleted before the entry's stream is
                // written there.
                if (File.Exists(sFullTargetFile))
                {
                    Tools.FileDelete(sFullTargetFile);
                }


                using (Stream stream = zipLib.GetFileStream(sFile))
                {
                    Tools.WriteStreamToFile(stream, sFullTargetFile);

                }
            }
            return true;
        }
    }
}
