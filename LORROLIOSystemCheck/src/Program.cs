/*
 * Entry point: parses the arguments into the shared static CommandLine, which the rest of the
 * program reads, then runs Form1 on the STA thread inside an open log. Any exception from parsing
 * or from the form is logged, and the process exits with code -8.
 */
using System;
using System.Windows.Forms;
using Garranix.Classes;

namespace Garranix.Tools
{
    static class Program
    {
        public static CommandLine CommandLine = null;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            using (RSDLog log = RSDLog.InitLog(false))
            {
                try
                {

                    CommandLine = CmdLineToClass.ParseArguments(args, new CommandLine());

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new Form1());
                }
                catch (Exception ex)
                {
                    TheLog.WriteLine(LogType.Error, "{0}", ex);
                    Environment.Exit(-8);
                }
            }
        }
    }
}
