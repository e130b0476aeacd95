/*
 * Runs an external program as a check and compares its exit code with the expected one.
 * Environment variables in FileName and Arguments are expanded first. The process is started
 * directly, without a window, and the call blocks until it ends. Any exception while starting or
 * waiting is logged and fails the check.
 */
namespace Garranix.Tools.Checks
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    using Garranix.Classes;

    /// <summary>
    /// Runs the program with its arguments and passes when it exits with ExitCode (0 unless
    /// given); a program that can't be started fails.
    /// </summary>
    [XmlRoot]
    public class CustomExecutables : ICheck
    {
        [XmlIgnore]
        public string Title
        {
            get { return "Custom Checks"; }
        }

        public CustomExecutables()
        {
            FailureMessage = null;
            FileName = "";
            Arguments = "";
            ExitCode = 0;
        }

        [XmlAttribute]
        public string FileName { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string Arguments { get; set; }

        [XmlAttribute]
        [DefaultValue(0)]
        public int ExitCode { get; set; }

        [XmlAttribute]
        public string FailureMessage { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool Deny { get; set; }

        public bool RunSingleCheck()
        {
            string file = Environment.ExpandEnvironmentVariables(FileName);
            // The log shows FileName expanded but Arguments as written in the XML.
            TheLog.WriteLine("    Running {0} {1}", file, Arguments);
            try
            {
                // Arguments falls back to an empty string because ExpandEnvironmentVariables
                // throws on null.
                var startInfo = new ProcessStartInfo(file, Environment.ExpandEnvironmentVariables(Arguments ?? ""));
                // With UseShellExecute false, FileName must be an executable rather than a
                // document opened by its associated program, and CreateNoWindow only takes effect
                // this way.
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                using (Process process = Process.Start(startInfo))
                {
                    // WaitForExit without an argument waits with no time limit.
                    process.WaitForExit();
                    TheLog.WriteLine("    Exit code {0}, expected {1}", process.ExitCode, ExitCode);
                    return process.ExitCode == ExitCode;
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine("    Failed to run {0}: {1}", file, ex.Message);
                return false;
            }
        }
    }
}
