/*
 * Runs the system checks named in an application profile, shows a status icon for each check, then
 * lists their messages and sets the process exit code. The constructor reads the command-line
 * options, loads the profile and builds one label and PictureBox row per check. Load posts
 * CheckSystem to the UI thread, so the checks start once the form is shown. CheckSystem runs the
 * checks in order and updates each check's icon. For one profile name it also prints a summary
 * ticket. It then either exits on its own or shows a close button. Until CheckSystem finishes,
 * FormClosing cancels every close request.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Garranix.Classes;
using Garranix.Tools.Properties;

namespace Garranix.Tools
{
    public partial class Form1 : Form
    {
        private readonly bool _autoclose;
        private readonly bool _silent;
        private readonly ApplicationProfile _profile;
        private readonly List<ISystemCheck> _systemChecks;
        /// <summary>
        /// Stays false while checks run. It is set by CheckSystem when all checks are done, and by
        /// the close button before it calls Close.
        /// </summary>
        private bool _closeAllowed;


        public Form1()
        {
            InitializeComponent();

            StartPosition = FormStartPosition.CenterScreen;

            _autoclose = (Program.CommandLine.AutoClose != null);
            _silent = (Program.CommandLine.Silent != null);

            if (_autoclose) TheLog.WriteLine("AutoClose enabled");
            if (_silent) TheLog.WriteLine("Silent enabled");

            var basedir = Path.GetDirectoryName(Application.ExecutablePath);
            var filename = Program.CommandLine.FileName; 
            // A relative settings file name is resolved against the executable's directory, not
            // the working directory.
            if (filename != null && !Path.IsPathRooted(filename)) filename = Path.Combine(basedir, filename);
            if (File.Exists(filename))
            {
                TheLog.WriteLine("Loading settings from {0}", filename);
                _profile = ApplicationProfile.Load(filename);
            }
            else
            {
                TheLog.WriteLine("No settingsFile defined!");
                // Environment.Exit ends the process here, so the code below only runs once a
                // profile has been loaded.
                Environment.Exit(-1);
            }

            // Init
            _closeAllowed = false;
            Text = string.Format("System Req. {0}", _profile.ApplicationName);
            Utils.WriteSystemInfoToLog();
            // The checks must exist before CreateIconsAndLabels, which gives each one the
            // PictureBox that CheckSystem later sets icons on.
            _systemChecks = GetActiveSystemChecks(_profile);
            CreateIconsAndLabels(_systemChecks);
        }

        /// <summary>
        /// TopMost and Activate bring the window to the front. BeginInvoke queues CheckSystem on
        /// the UI thread, so it runs after Load returns rather than inside it.
        /// </summary>
        private void Form1Load(object sender, EventArgs e)
        {
            // Show the on top of everything
            TopMost = true;         
            Activate();

            // Start the check after the form finished loading
            BeginInvoke(new ThreadStart(CheckSystem));
        }

        /// <summary>
        /// A name that GetSystemCheck does not recognise, or that makes it throw, shows a warning
        /// box, is logged and is skipped. The result can therefore be shorter than UsedChecks:
        /// three names with one unknown give two checks.
        /// </summary>
        private static List<ISystemCheck> GetActiveSystemChecks(ApplicationProfile profile)
        {
            var checks = profile.UsedChecks.ToList<string>();
            var systemchecks = new List<ISystemCheck>();
            foreach (var check in checks)
            {
                try
                {
                    var systemCheck = SystemChecks.GetSystemCheck(check, profile);
                    if (systemCheck == null) throw new Exception(string.Format("Unknown system check <{0}>, make sure you are using the latest version.", check));
                    systemchecks.Add(systemCheck);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Warning",  MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    TheLog.WriteLine(LogType.Warning, string.Format("Unknown system check <{0}>, make sure you are using the latest version.", check), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return systemchecks;
        }

        /// <summary>
        /// Rows start at y=77 and are 40 px apart, with each label 5 px below its icon. With two
        /// checks the tops are 77 and 117, top ends at 157 and the form height becomes 187.
        /// </summary>
        private void CreateIconsAndLabels(IEnumerable<ISystemCheck> systemChecks)
        {
            TheLog.WriteLine("Creating Icons And Labels");
          
            var top = 77;
            foreach (var check in systemChecks)
            {
                var lbl = new Label();
                lbl.AutoSize = true;
                lbl.Font = new Font("Arial", 15F, FontStyle.Regular, GraphicsUnit.Point, 0);
                lbl.Location = new Point(82, top + 5);
                lbl.Size = new Size(113, 23);
                lbl.Text = check.Title;

                var pic = new PictureBox();
                pic.Location = new Point(37, top);
                pic.Size = new Size(32, 32);

                Controls.Add(lbl);
                Controls.Add(pic);

                check.PictureBox = pic;
                top += 40;
            }

            Height = top + 30;
            TheLog.WriteLine("Resizing form to {0}x{1}", Width, Height);
            CenterToScreen();
        }

        private void WriteShortSummaryToLog()
        {
            var biglength = _systemChecks.Max(check => check.Title.Length);
            
            TheLog.WriteLine();
            TheLog.WriteLine("----------------------");
            foreach (var check in _systemChecks)
            {
                // Only a check whose Result is false can show Failed or Warning. If it has both
                // kinds of message, Warning wins because it is tested last. With neither kind, it
                // still shows Success.
                var hasfails = check.Messages.Any(m => m.MessageType == MessageType.Failure);
                var haswarnings = check.Messages.Any(m => m.MessageType == MessageType.Warning);

                var result = "Success";
                if (!check.Result)
                {
                    if (hasfails)
                        result = "Failed";
                    if (haswarnings)
                        result = "Warning";
                }

                var line = string.Format("{0}  {1}", Utils.Append(check.Title, biglength),  result);
                TheLog.WriteLine(line);
            }
            TheLog.WriteLine("----------------------");
            TheLog.WriteLine();
        }

        /// <summary>
        /// Returns false without printing when SQL Server info is unavailable or the OESI version
        /// is G. Otherwise it builds a ticket of at most 40 characters per line, logs it, sends it
        /// to the printer and returns true.
        /// </summary>
        private bool PrintResult()
        {
            var info = OSTSystemInfo.GetSystemInfoFromSQLServer();
            if (info == null)
            {
                TheLog.WriteLine("Can't connect to SQL Server, aborting OPOS print");
                return false;
            }

            // Only print on A systems!
            var oesiVersion = info.OESIParams == null || !info.OESIParams.ContainsKey("OESI_Version") ? "A" : info.OESIParams["OESI_Version"];
            // A missing OESIParams dictionary or a missing OESI_Version key is treated as "A", so
            // printing goes ahead.
            if (oesiVersion.Equals("G"))
            {
                TheLog.WriteLine("Running on G system, result print not nessesary");
                return false;
            }

            var lines = new List<string>();
            lines.Add("========================================");
            lines.Add("");
            lines.Add("  Openstore G Suite Compatibility Test");
            lines.Add("");
            lines.Add("----------------------------------------");
            lines.Add(string.Format("Firma       {0}", info.DivisionName));
            lines.Add(string.Format("Filiaal {0} {1}", info.StoreNumber, info.StoreName));
            lines.Add(string.Format("Kassa    {0} {1}", info.TerminalNumber, info.TerminalName));
            lines.Add(string.Format("Datum       {0}", DateTime.Now.ToShortDateString()));
            lines.Add(string.Format("Tijd        {0}", DateTime.Now.ToShortTimeString()));
            lines.Add("----------------------------------------");
            lines.Add("");

            // Write lines with result
            var biglength = _systemChecks.Max(check => check.Title.Length);
            var failure = false;
            foreach (var check in _systemChecks)
            {
                var hasfails = check.Messages.Any(m => m.MessageType == MessageType.Failure);
                var haswarnings = check.Messages.Any(m => m.MessageType == MessageType.Warning);

                var title = Utils.Append(check.Title, biglength);
                var result = "Success";
                if (!check.Result)
                {
                    if (hasfails)
                    {
                        result = "Failed";
                        // failure is set as soon as a check has any Failure message. A check that
                        // also has a warning is printed as Warning yet still makes the verdict
                        // below NIET.
                        failure = true;
                    }
                    if (haswarnings)
                        result = "Warning";
                }
                var line = string.Format("{0}  {1}", title, result);
                // Lines longer than the 40-character ticket width are cut to their first 40
                // characters.
                if (line.Length > 40)
                {
                    TheLog.WriteLine(LogType.Warning, "Cutting line!");
                    lines.Add(line.Substring(0, 40));
                }
                else
                {
                    lines.Add(line);
                }
            }
            lines.Add("");
            lines.Add("----------------------------------------");
            lines.Add("");
            lines.Add("             Dit systeem is");
            if (!failure)
                lines.Add("                  <B>WEL<N>");
            else
                lines.Add("                  <B>NIET<N>");
            lines.Add("       compatible met de G versie");
            lines.Add("");
            lines.Add("========================================");

            foreach(var line in lines)
                TheLog.WriteLine(line);            

            // Send result to printer
            SendLinesToPrinter(lines);
            return true;
        }
        /// <summary>
        /// Writes the ticket under a new GUID name, copies it to today's summary log (replacing any
        /// earlier copy) and then renames it with a TR prefix. The TR-named file therefore appears
        /// only once its contents are fully written. If the print directory is missing, only a
        /// warning is logged.
        /// </summary>
        private void SendLinesToPrinter(IEnumerable<string> lines)
        {
            TheLog.WriteLine("Sending result to printer");
            var printdir = @"c:\WinPrint\OPOS\";

            if (Directory.Exists(printdir))
            {
                // Unique name!
                var g = Guid.NewGuid();
                var filename = g.ToString() + ".txt";

                var tempfile = Path.Combine(printdir, filename);
                var realfile = Path.Combine(printdir, "TR" + filename);

                File.WriteAllLines(tempfile, lines);
                File.Delete(string.Format(@"c:\LORROLIO\logs\Summary_GSuiteCompatibility{0:yyyyMMdd}.log", DateTime.Now));
                File.Copy(tempfile, string.Format(@"c:\LORROLIO\logs\Summary_GSuiteCompatibility{0:yyyyMMdd}.log", DateTime.Now));
                File.Move(tempfile, realfile);
            }
            else
            {
                TheLog.WriteLine(LogType.Warning, "OPOS Directory not found.");
            }
        }

        /// <summary>
        /// Builds a panel to the right of the icon column. Each check that has messages gets a
        /// heading, followed by one coloured label per message. Each new heading starts 15 px below
        /// the previous check's last message label.
        /// </summary>
        private void ShowMessages()
        {
            TheLog.WriteLine("Showing messages");

            Label lastlbl = null;
            var biggestwidth = 0;

            var panel = new Panel {Location = new Point(312, 21), Width = 400, AutoSize = false};
            foreach (var sc in _systemChecks.Where(sc => sc.Messages.Any()))
            {
                TheLog.WriteLine("Messages for " + sc.Title);
                var top = 0;
                if (lastlbl != null) top = 15 + lastlbl.Location.Y + lastlbl.Height;

                var lblinfo = new Label
                {
                    AutoSize = true,
                    Font = new Font("Arial", 15F, FontStyle.Regular, GraphicsUnit.Point, 0),
                    ForeColor = SystemColors.ControlDarkDark,
                    Size = new Size(169, 23),
                    Text = sc.Title,
                    Location = new Point(0, top)
                };
                panel.Controls.Add(lblinfo);

                var messagesHeight = 0.0f;

                foreach (var m in sc.Messages)
                {
                    TheLog.WriteLine(" - " + m.Message);
                    var lbl = new Label
                        {
                            AutoSize = true,
                            Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, 0),
                            ForeColor = Color.Black,
                        };
                    if (m.MessageType == MessageType.Failure) lbl.ForeColor = Color.DarkRed;
                    if (m.MessageType == MessageType.Warning) lbl.ForeColor = Color.Blue;
                    lbl.MaximumSize = new Size(400, 999);
                    lbl.Size = new Size(246, 23);
                    lbl.Text = " - " + m.Message;
                    // Messages start 26 px below their heading and stack by the measured heights
                    // summed in messagesHeight.
                    lbl.Location = new Point(4, top + 26 + (int)messagesHeight);

                    panel.Controls.Add(lbl);
                    lastlbl = lbl;
                    biggestwidth = Math.Max(biggestwidth, lbl.Width);

                    // Each label's measured height is added, so the next message is placed
                    // directly below it.
                    messagesHeight += Utils.GetLabelSize(m.Message, lbl).Height;
                }
            }

            // The form widens to the panel's left edge plus the widest message label plus a
            // margin. With a widest label of 300 px, the width becomes 646.
            Width = 316 + biggestwidth + 30;
            if (lastlbl != null)
            {
                panel.Height = lastlbl.Top + lastlbl.Height;
                //height limitment 80
                if (panel.Height > Height - 80)
                {
                    panel.Height = Height - 80;
                    panel.Width = Width - panel.Left - 5;
                    panel.AutoScroll = true;
                }
                panel.Top = (Height - 80 - panel.Height) / 2;
            }
            Controls.Add(panel);
            TheLog.WriteLine("Resizing form to {0}x{1}", Width, Height);
        }



        /// <summary>
        /// Runs on the UI thread. result is overwritten for each check and read right after
        /// Utils.Background returns, so each icon reflects that check alone. The overall outcome
        /// comes from the collected message types, not from result.
        /// </summary>
        private void CheckSystem()
        {
            TheLog.WriteLine("Starting system check");

            var result = true;
            var messages = new List<IMessage>();
            foreach (var check in _systemChecks)
            {
                TheLog.WriteLine("Initializing check <{0}>", check.Title);
                check.PictureBox.Image = Resources.icon_busy;

                Utils.Background(new ParameterizedThreadStart(state =>
                    {
                        try
                        {
                            result = check.RunChecks();
                            // Messages are collected only when RunChecks returns. A check that
                            // throws counts as failed, with the exception as its one message.
                            messages.AddRange(check.Messages);
                        }
                        catch(Exception exc)
                        {
                            TheLog.WriteLine("Error: System check caused an exception: " + exc);
                            check.Messages = new List<IMessage> { new SystemCheckMessage(check.Warning ? MessageType.Warning : MessageType.Failure, exc.Message) };
                            messages.AddRange(check.Messages);
                            result = false;
                        }
                    }));
                
                // The success icon is shown when result is true. Otherwise the icon depends on the
                // check's Warning flag: warning when it is set, failed when it is not.
                check.PictureBox.Image = result ? Resources.icon_success : (check.Warning ? Resources.icon_warning : Resources.icon_failed);
                Application.DoEvents();
            }

            TheLog.WriteLine("System check completed, {0} message returned", messages.Count);
            // From here on, closing the window is no longer blocked.
            _closeAllowed = true;

            var haserrors = messages.Any(m => m.MessageType == MessageType.Failure);
            var haswarnings = messages.Any(m => m.MessageType == MessageType.Warning);
            if (haswarnings || haserrors)
                Utils.WriteFailsAndWarningsToWarningLog(_systemChecks);

            // Only a profile named "Openstore Suite G", compared case-insensitively, prints the
            // ticket and writes the short summary.
            var printresult = (_profile.ApplicationName.Equals("Openstore Suite G", StringComparison.InvariantCultureIgnoreCase));
            if (printresult)
            {
                PrintResult();
                WriteShortSummaryToLog();
            }

            if (messages.Count > 0)
            {
                ShowMessages();
            }
            else
            {
                // With no messages to list, the form only grows by 70 px to make room for the
                // close button, which is anchored to the bottom edge.
                Height += 70;
            }

            // Any Failure message gives exit code -3, while warnings alone leave it at 0. After a
            // failure the program exits on its own only when both AutoClose and Silent are set.
            // After a success, AutoClose alone is enough.
            if (haserrors)
            {
                Environment.ExitCode = -3;
                if (_autoclose && _silent)
                {
                    TheLog.WriteLine("Pausing 3 seconds");
                    Application.DoEvents();
                    // DoEvents first lets pending painting show the final icons, since Sleep
                    // blocks the UI thread for the pause.
                    Thread.Sleep(3000);

                    TheLog.WriteLine("Closing down");
                    Environment.Exit(-3);
                }
            }
            else
            {
                Environment.ExitCode = 0;
                if (_autoclose)
                {
                    TheLog.WriteLine("Pausing 3 seconds");
                    Application.DoEvents();
                    Thread.Sleep(3000);

                    TheLog.WriteLine("Closing down");
                    Environment.Exit(0);
                }
            }

            TheLog.WriteLine("Showing close button");
            Activate();
            btnAfsluiten.Visible = true;
            CenterToScreen();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The flag is set before Close so that Form1_FormClosing does not cancel this close.
            _closeAllowed = true;
            TheLog.WriteLine("Closing");
            Close();
        }
      
        // Prevent closing the application.
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Until _closeAllowed is set, this cancels every close request, including the
            // title-bar button.
            if (!_closeAllowed)
            {
                TheLog.WriteLine("Blocking close");
                e.Cancel = true;
            }
        }
    }

    /// <summary>
    /// Interface message for a systemcheck.
    /// </summary>
    public class SystemCheckMessage : IMessage
    {
        /// <summary>
        /// CheckSystem uses this to turn a check's exception into its single message, typed as
        /// Warning or Failure according to the check's Warning flag.
        /// </summary>
        public SystemCheckMessage(MessageType type, string sMessage)
        {
            MessageType = type;
            Message = sMessage;
        }

        /// <summary>
        /// type of message
        /// </summary>
        public MessageType MessageType { get; set; }

        /// <summary>
        /// message in plain text.
        /// </summary>
        public string Message { get; set; }
    }
}
