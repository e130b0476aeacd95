using System.IO;
using Garranix.Classes;
using Microsoft.Win32;

namespace Garranix.Tools
{
    /// <summary>
    /// What only SystemChecks needs of Tools; the rest is WindowsSettingsUpdate's Tools.cs, compiled in as well.
    /// </summary>
    internal static partial class Tools
    {
        public static void SetWorkingFolder(string sFolder)
        {
            Directory.SetCurrentDirectory(sFolder);
        }

        /// <summary>
        /// SQL Server 2008 is needed here when a product keeps its database on this machine.
        /// </summary>
        public static bool SystemNeedsSQL2008()
        {
            return (Openstore.IsInstalled() && !Openstore.IsTerminal())
                || (Storelogix.IsInstalled() && !Storelogix.IsTerminal())
                || Storecenter.IsInstalled();
        }

        /// <summary>
        /// The SQL Server 2008 instance ACA is installed.
        /// </summary>
        public static bool SQLServerInstalled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
            {
                return key != null && key.GetValue("ACA") != null;
            }
        }

        public static bool IsOpenstoreInstalled()
        {
            return Openstore.IsInstalled();
        }

        /// <summary>
        /// Appends the lines of a file to this program's log.
        /// </summary>
        public static void AppendFile(string sFile)
        {
            foreach (string line in File.ReadAllLines(sFile))
                TheLog.WriteLine(line);
        }

        public static void RemoveFile(string sFile)
        {
            SafeDelete(sFile);
        }

        public static void FileDelete(string sFile)
        {
            SafeDelete(sFile);
        }

        public static void WriteStreamToFile(Stream input, string sFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(sFile));
            using (Stream output = File.Create(sFile))
            {
                CopyStream(input, output);
            }
        }
    }
}
