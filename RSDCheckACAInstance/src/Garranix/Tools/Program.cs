/*
 * Logs which of three products are installed, with their versions, then runs RunningOnSQL2008 on
 * each installed one and sets a nonzero exit code if any of those calls returns false.
 */
using Garranix.Classes;
using System;

namespace Garranix.Tools
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (RSDLog theLog = RSDLog.InitLog(true))
            {
                // Stays true when no product is installed, so the exit code remains the default 0.
                bool bSuccess = true;

                if (Openstore.IsInstalled())
                {
                    var sOpenstore = Openstore.GetVersion();
                    TheLog.WriteLine("Openstore " + sOpenstore + " Installed");
                }
                if (Storelogix.IsInstalled())
                {
                    var theStorelogixVersion = Storelogix.GetVersion();
                    TheLog.WriteLine("Storelogix " + theStorelogixVersion + " Installed");
                }
                if (Storecenter.IsInstalled())
                {
                    // Storecenter's version comes from GetLocalVersion, not GetVersion as for the
                    // other two.
                    var theStorecenterVersion = Storecenter.GetLocalVersion();
                    TheLog.WriteLine("Storecenter " + theStorecenterVersion + " Installed");

                }
                // Each check runs only for an installed product and none stops early, so every
                // failing product gets its own log line.
                if (Openstore.IsInstalled() && !Openstore.RunningOnSQL2008())
                {
                    TheLog.WriteLine("No Instance in Openstore Servername");
                    bSuccess = false;
                }
                if (Storelogix.IsInstalled() && !Storelogix.RunningOnSQL2008())
                {
                    TheLog.WriteLine("No Instance in Storelogix Servername");
                    bSuccess = false;
                }
                if (Storecenter.IsInstalled() && !Storecenter.RunningOnSQL2008())
                {
                    TheLog.WriteLine("No Instance in Storecenter Servername");
                    bSuccess = false;
                }


                if (!bSuccess)
                {
                    // The only failure code, so the exit code shows that at least one check failed
                    // but not which one.
                    Environment.ExitCode = -1;
                }
            }


        }
    }
}
