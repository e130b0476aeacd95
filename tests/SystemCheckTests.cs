/*
 * Exercises each of the checker's check kinds in-process. Run writes a one-check profile to a
 * temporary folder, loads it with ApplicationProfile.Load, takes the check from
 * SystemChecks.GetSystemCheck and runs it. Failed then lists the messages the check produced.
 * SetValues writes test data under HKLM in a registry folder that UsePrivateRegistry sets before
 * any test runs. Most tests use FailWhen='OneFailed' with one FailureMessage per element, so the
 * expected array names exactly the failing elements, in profile order. The last tests cover the
 * list rules FailWhen, Deny and OnlyWarn through RequiredFiles.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Xunit;

namespace Garranix.Tools.Tests
{
    /// <summary>
    /// The checker's check kinds and list rules, through ApplicationProfile.Load and
    /// SystemChecks.GetSystemCheck(...).RunChecks(), on this process's own registry folder.
    /// </summary>
    public class SystemCheckTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own folder, removed in
        /// Dispose.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "garranix-checks-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// A module initializer runs once when the test assembly loads, before any test code. Every
        /// test in this process therefore shares one fresh registry folder.
        /// </summary>
        [ModuleInitializer]
        internal static void UsePrivateRegistry()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "garranix-reg-" + Guid.NewGuid().ToString("N")));
        }

        public SystemCheckTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static void SetValues(string sKey, params object[] nameValues)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(sKey))
            {
                // nameValues alternates name and value. SetValue picks the kind from the value's
                // type, so an int becomes a DWord and a string a String; an odd count throws on
                // the last name.
                for (int i = 0; i < nameValues.Length; i += 2)
                    key.SetValue((string)nameValues[i], nameValues[i + 1]);
            }
        }

        /// <summary>Loads a profile with the one check and runs it.</summary>
        private ISystemCheck Run(string sCheck, string sXml)
        {
            string file = Path.Combine(_dir, "test.profile");
            File.WriteAllText(file, "<ApplicationProfile ApplicationName=\"Test\"><UsedChecks><Check>" + sCheck + "</Check></UsedChecks>" + sXml + "</ApplicationProfile>");
            ISystemCheck check = SystemChecks.GetSystemCheck(sCheck, ApplicationProfile.Load(file));
            check.RunChecks();
            return check;
        }

        /// <summary>With FailWhen OneFailed each failing element gives its own message.</summary>
        private static string[] Failed(ISystemCheck check)
        {
            return check.Messages.Select(m => m.Message).ToArray();
        }

        [Fact]
        public void CompatibleOS_MatchesVersionAndArchitecture()
        {
            // The values mimic Windows 10, whose CurrentVersion still reads 6.3. Because the 'ten'
            // element passes, the check must go by the major and minor numbers.
            SetValues(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", 10, "CurrentMinorVersionNumber", 0, "CurrentVersion", "6.3");
            var check = Run("CompatibleOS", "<CompatibleOS FailWhen='OneFailed'>" +
                "<OperatingSystem Version='Windows10' FailureMessage='ten' />" +
                "<OperatingSystem Version='Windows10' Architecture='" + (Environment.Is64BitOperatingSystem ? "x86" : "x64") + "' FailureMessage='arch' />" +
                "<OperatingSystem Version='Windows7' FailureMessage='seven' /></CompatibleOS>");
            Assert.Equal(new[] { "arch", "seven" }, Failed(check));
        }

        [Fact]
        public void CompatibleSQL_ComparesTheInstanceSetupVersion()
        {
            SetValues(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", "ACA", "MSSQL10.ACA");
            // Instance ACA maps to MSSQL10.ACA, whose setup version 10.0.1600.22 lies within 10 to
            // 10.50 but below 11, so only '2012' fails.
            SetValues(@"SOFTWARE\Microsoft\Microsoft SQL Server\MSSQL10.ACA\Setup", "Version", "10.0.1600.22");
            var check = Run("CompatibleSQL", "<CompatibleSQL FailWhen='OneFailed'>" +
                "<SQLServer FailureMessage='2008'><MinVersion Major='10' /><MaxVersion Major='10' Minor='50' /></SQLServer>" +
                "<SQLServer FailureMessage='2012'><MinVersion Major='11' /></SQLServer></CompatibleSQL>");
            Assert.Equal(new[] { "2012" }, Failed(check));
        }

        [Fact]
        public void RequiredSoftware_ChecksTheInstalledVersion()
        {
            SetValues(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0A1B}", "DisplayVersion", "5.2.1");
            var check = Run("RequiredSoftware", "<RequiredSoftware FailWhen='OneFailed'>" +
                "<Software Guid='{0A1B}' FailureMessage='in range'><MinVersion Major='5' /><MaxVersion Major='6' /></Software>" +
                "<Software Guid='{0A1B}' FailureMessage='too new'><MaxVersion Major='5' /></Software>" +
                "<Software Guid='{FFFF}' FailureMessage='missing' /></RequiredSoftware>");
            // 5.2.1 fits Major 5 to 6, yet fails MaxVersion Major 5. A max bound given only a
            // major number counts 5.2.1 as above 5.0. The unknown GUID fails as missing.
            Assert.Equal(new[] { "too new", "missing" }, Failed(check));
        }

        [Fact]
        public void DotNetFrameWork_FindsAFrameworkInRange()
        {
            SetValues(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version", "4.8.04084");
            var check = Run("DotNetFrameWork", "<DotNetFrameWork FailWhen='OneFailed'>" +
                "<FrameWork FailureMessage='4.5'><MinVersion Major='4' Minor='5' /></FrameWork>" +
                "<FrameWork FailureMessage='5'><MinVersion Major='5' /></FrameWork></DotNetFrameWork>");
            // The installed 4.8.04084 meets a minimum of 4.5 but not 5.
            Assert.Equal(new[] { "5" }, Failed(check));
        }

        [Fact]
        public void FreeSpaceNeeded_ComparesMegabytesAvailable()
        {
            // FreeSpace is in megabytes: 1 MB on / is available, 999999999999 MB is not, and a
            // drive Q:\ that does not exist fails rather than throws.
            var check = Run("FreeSpaceNeeded", "<FreeSpaceNeeded FailWhen='OneFailed'>" +
                "<Space Drive='/' FreeSpace='1' FailureMessage='one' />" +
                "<Space Drive='/' FreeSpace='999999999999' FailureMessage='huge' />" +
                "<Space Drive='Q:\\' FreeSpace='1' FailureMessage='no drive' /></FreeSpaceNeeded>");
            Assert.Equal(new[] { "huge", "no drive" }, Failed(check));
        }

        [Fact]
        public void WindowsUpdates_LooksForTheInstalledPackage()
        {
            SetValues(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages\Package_for_KB2533623~31bf3856ad364e35~amd64~~6.1.1.1", "CurrentState", 112);
            var check = Run("WindowsUpdates", "<WindowsUpdates FailWhen='OneFailed'>" +
                "<WindowsUpdate KB='KB2533623' FailureMessage='installed' />" +
                "<WindowsUpdate KB='253362' FailureMessage='prefix' /></WindowsUpdates>");
            // '253362' lies inside the package's KB number yet fails, so a partial number does not
            // match.
            Assert.Equal(new[] { "prefix" }, Failed(check));
        }

        [Fact]
        public void RequiredLibraries_FindsTheLibraryAndChecksItsVersion()
        {
            // The library beside the test assembly is found, and its version is at least 1 but
            // below 2.
            var check = Run("RequiredLibraries", "<RequiredLibraries FailWhen='OneFailed'>" +
                "<Library FileName='Garranix.Classes.dll' FailureMessage='found'><MinVersion Major='1' /></Library>" +
                "<Library FileName='Garranix.Classes.dll' FailureMessage='too old'><MinVersion Major='2' /></Library>" +
                "<Library FileName='missing.dll' FailureMessage='missing' /></RequiredLibraries>");
            Assert.Equal(new[] { "too old", "missing" }, Failed(check));
        }

        [Fact]
        public void RequiredFiles_ExpandsVariables()
        {
            File.WriteAllText(Path.Combine(_dir, "present.txt"), "");
            // The variable is set in this process, so %CHECKDIR% in FileName expands to _dir.
            Environment.SetEnvironmentVariable("CHECKDIR", _dir);
            var check = Run("RequiredFiles", "<RequiredFiles FailWhen='OneFailed'>" +
                "<File FileName='%CHECKDIR%/present.txt' FailureMessage='present' />" +
                "<File FileName='%CHECKDIR%/absent.txt' FailureMessage='absent' /></RequiredFiles>");
            Assert.Equal(new[] { "absent" }, Failed(check));
        }

        [Fact]
        public void CompatibleHardware_ComparesMemory()
        {
            // MinMemory 0 passes on any machine, and MaxMemory 1 lies below any real machine's
            // memory.
            var check = Run("CompatibleHardware", "<CompatibleHardware FailWhen='OneFailed'>" +
                "<Hardware MinMemory='0' FailureMessage='any' /><Hardware MaxMemory='1' FailureMessage='tiny' /></CompatibleHardware>");
            Assert.Equal(new[] { "tiny" }, Failed(check));
        }

        [Fact]
        public void WebsiteAvailable_AsksTheAddress()
        {
            var listener = new HttpListener();
            // The port is drawn from 20000 to 39999. port + 1 is expected to have no listener, so
            // the second address fails.
            int port = new Random().Next(20000, 40000);
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            // Only the first request is answered, with an empty response closed at once.
            listener.BeginGetContext(r => { var c = listener.EndGetContext(r); c.Response.Close(); }, null);
            try
            {
                var check = Run("WebsiteAvailable", "<WebsiteAvailable FailWhen='OneFailed'>" +
                    "<Website WebAddress='http://localhost:" + port + "/' FailureMessage='up' />" +
                    "<Website WebAddress='http://localhost:" + (port + 1) + "/' FailureMessage='down' /></WebsiteAvailable>");
                Assert.Equal(new[] { "down" }, Failed(check));
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void CustomExecutables_ComparesTheExitCode()
        {
            // true exits 0, the default expected code, and sh exits 3, as ExitCode asks. false
            // exits 1, and a program that cannot start fails too.
            var check = Run("CustomExecutables", "<CustomExecutables FailWhen='OneFailed'>" +
                "<Executable FileName='true' FailureMessage='zero' />" +
                "<Executable FileName='sh' Arguments='-c \"exit 3\"' ExitCode='3' FailureMessage='three' />" +
                "<Executable FileName='false' FailureMessage='one' />" +
                "<Executable FileName='no-such-program' FailureMessage='none' /></CustomExecutables>");
            Assert.Equal(new[] { "one", "none" }, Failed(check));
        }

        [Fact]
        public void DVDDrive_FailsWithoutDrive()
        {
            // The test machine is expected to have no DVD drive.
            var check = Run("DVDDrive", "<DVDDrive FailWhen='OneFailed'><Drive FailureMessage='no dvd' /></DVDDrive>");
            Assert.Equal(new[] { "no dvd" }, Failed(check));
        }

        [Fact]
        public void RequiredRegistryEntry_MatchesTheValuePattern()
        {
            SetValues(@"SOFTWARE\LORROLIO\Settings", "Mode", "Store 12");
            // SearchRegValue is a pattern: "store ##" matches "Store 12" despite the case, each #
            // against a digit, while "Office*" does not match.
            var check = Run("RequiredRegistryEntry", "<RequiredRegistryEntry FailWhen='OneFailed'>" +
                "<RegistryCheck FailureMessage='like'><SearchRegRoot>HKLM</SearchRegRoot><SearchRegKey>SOFTWARE\\LORROLIO\\Settings</SearchRegKey><SearchRegName>Mode</SearchRegName><SearchRegValue>store ##</SearchRegValue></RegistryCheck>" +
                "<RegistryCheck FailureMessage='unlike'><SearchRegRoot>HKLM</SearchRegRoot><SearchRegKey>SOFTWARE\\LORROLIO\\Settings</SearchRegKey><SearchRegName>Mode</SearchRegName><SearchRegValue>Office*</SearchRegValue></RegistryCheck>" +
                "</RequiredRegistryEntry>");
            Assert.Equal(new[] { "unlike" }, Failed(check));
        }

        [Fact]
        public void SavedProfileLoadsWithTheBoundsItWasSavedWith()
        {
            // Saving and loading keeps the bounds as set, including a MaxServicePack of 0.
            var profile = new ApplicationProfile { CompatibleHardware = new CheckList<Checks.CompatibleHardware>(), DotNetFrameWork = new CheckList<Checks.DotNetFrameWork>() };
            profile.CompatibleHardware.Add(new Checks.CompatibleHardware { MinMemory = 1024, MinMemoryX64 = 2048 });
            profile.DotNetFrameWork.Add(new Checks.DotNetFrameWork { MaxServicePack = 0 });
            string file = Path.Combine(_dir, "saved.profile");
            Assert.True(profile.Save(file));

            var loaded = ApplicationProfile.Load(file);
            var hardware = loaded.CompatibleHardware.Elements.Single();
            Assert.Equal(new[] { 1024, 2048 }, new[] { hardware.MinMemory, hardware.MinMemoryX64 });
            Assert.Equal(0, loaded.DotNetFrameWork.Elements.Single().MaxServicePack);
        }

        [Fact]
        public void UnknownCheckNameGivesNoCheck()
        {
            // An unknown check name gives null rather than throwing.
            Assert.Null(SystemChecks.GetSystemCheck("NoSuchCheck", new ApplicationProfile()));
        }

        /// <summary>
        /// These elements have no FailureMessage, so their failures report the list's own message,
        /// 'list'.
        /// </summary>
        private const string Present = "<File FileName='%CHECKDIR%/present.txt' />";
        private const string Absent = "<File FileName='%CHECKDIR%/absent.txt' />";

        private ISystemCheck RunFiles(string sListAttributes, params string[] elements)
        {
            File.WriteAllText(Path.Combine(_dir, "present.txt"), "");
            Environment.SetEnvironmentVariable("CHECKDIR", _dir);
            // Each call writes present.txt and sets CHECKDIR again; the list attributes go into
            // the RequiredFiles tag.
            return Run("RequiredFiles", "<RequiredFiles FailureMessage='list' " + sListAttributes + ">" + string.Concat(elements) + "</RequiredFiles>");
        }

        [Fact]
        public void OneFailed_FailsOnAnyFailureWithTheListMessageForElementsWithoutOne()
        {
            var check = RunFiles("FailWhen='OneFailed'", Present, Absent);
            // Under OneFailed, one absent file among present ones fails the list, with a single
            // message of type Failure.
            Assert.False(check.Result);
            Assert.Equal(new[] { "list" }, Failed(check));
            Assert.Equal(MessageType.Failure, check.Messages.Single().MessageType);
        }

        [Fact]
        public void AllFailed_FailsOnlyWhenNothingPasses()
        {
            Assert.True(RunFiles("FailWhen='AllFailed'", Absent, Present).Result);
            // Under AllFailed, a list with one passing element passes, and so does an empty list.
            Assert.True(RunFiles("FailWhen='AllFailed'").Result);
            var check = RunFiles("FailWhen='AllFailed'", Absent, Absent);
            Assert.False(check.Result);
            Assert.Equal(new[] { "list" }, Failed(check));
        }

        [Fact]
        public void AllFailed_DenyFailsWhenTheDeniedElementPasses()
        {
            // Deny turns a present file into a failure; as the only element, it makes all elements
            // fail.
            var check = RunFiles("FailWhen='AllFailed'", "<File FileName='%CHECKDIR%/present.txt' Deny='true' />");
            Assert.False(check.Result);
            Assert.Equal(new[] { "list" }, Failed(check));
            // A denied absent file counts as passing, as does Present.
            Assert.True(RunFiles("FailWhen='AllFailed'", Present, "<File FileName='%CHECKDIR%/absent.txt' Deny='true' />").Result);
        }

        [Fact]
        public void Never_NeverFails()
        {
            // Without FailWhen, the list passes and gives no message, even though the file is
            // missing.
            var check = RunFiles("", Absent);
            Assert.True(check.Result);
            Assert.Empty(check.Messages);
        }

        [Fact]
        public void OnlyWarn_TurnsFailuresIntoWarnings()
        {
            // OnlyWarn leaves Result false but sets Warning, and the message's type is Warning.
            var check = RunFiles("FailWhen='OneFailed' OnlyWarn='true'", Absent);
            Assert.False(check.Result);
            Assert.True(check.Warning);
            Assert.Equal(MessageType.Warning, check.Messages.Single().MessageType);
        }
    }
}
