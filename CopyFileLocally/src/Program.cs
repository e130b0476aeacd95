using System;
using System.IO;
using System.Threading;
using Garranix.Classes;

namespace Garranix.Tools
{
	internal static class Program
	{
		private const StringComparison IgnoreCase = StringComparison.InvariantCultureIgnoreCase;

		private static CommandLine _commandLine;

		[STAThread]
		private static void Main(string[] args)
		{
			using (RSDLog.InitLog())
			{
				try
				{
					TheLog.WriteLine("Commandline: {0}", Environment.CommandLine);

					_commandLine = CmdLineToClass.ParseArguments(args, new CommandLine());
					const string sTargetDir = @"C:\inetpub\oscupload\";
					// Runs before the copy, so a failure here ends in the catch below and nothing
					// is deployed.
					CleanupOldFiles(sTargetDir);
		            
					DeployFile(_commandLine.SourceFile, _commandLine.TargetFilename, sTargetDir);

				}
				catch (Exception ex)
				{
					// Every error is logged rather than rethrown, so the process exits normally
					// even on failure.
					TheLog.WriteLine(LogType.Error, "{0}", ex);
				}

			}
		}

		#region Reset Flags

		/// <summary>
		///     Remove a file from the disk (and resets all attributes / flags)
		/// </summary>
		/// <param name="sFile">File to remove from disk</param>
		/// <param name="bNoLog"></param>
		/// <returns>
		///     True if successfull.
		///     False if failed.
		/// </returns>
		public static bool RemoveFile(string sFile, bool bNoLog)
		{
			//normaal controle
			if (!(File.Exists(sFile)))
			{
				TheLog.WriteLine("File does not exists, skipping <{0}>", sFile);
				return true;
			}

			// Up to four attempts with a 3 second pause after each failure, for files briefly held
			// open by another process.
			for (int i = 0; i < 4; i++)
			{
				try
				{

					if (!bNoLog)
						TheLog.WriteLine("Removing file <{0}", sFile);
					ResetFlags(new FileInfo(sFile), bNoLog);
					File.Delete(sFile);
				}
				catch (Exception ex)
				{
					TheLog.WriteLine("WARNING deleting file <{0}>. Message <{1}>.", sFile, ex.Message);
					// Wait 3 seconds
					Thread.Sleep(3000);
					TheLog.WriteLine("Retrying...");
					// Try removing again
					continue;
				}
				// Reached only when the delete did not throw, ending the retries.
				break;
			}
			//nogmaal controle
			if (File.Exists(sFile))
			{
				TheLog.WriteLine("ERROR deleting file, File still exists. <{0}>.", sFile);
				return false;
			}

			return true;
		}

		/// <summary>
		/// resets alle flags etc.
		/// </summary>
		public static void ResetFlags(FileSystemInfo fsi, bool bNoLog)
		{

			// Read-only or hidden attributes can block deletion, so anything not exactly Normal is
			// reset.
			if (fsi.Attributes != FileAttributes.Normal)
			{
				// reset all directories and files tho readonly etc, need for delete
				if (!bNoLog)
					TheLog.WriteLine("Resetting Flags on <{0}>", fsi.FullName);
				fsi.Attributes = FileAttributes.Normal;

			}

			// cast is sucessfull, is a directory
			if (fsi is DirectoryInfo)
				foreach (var fileSystemInfo in ((DirectoryInfo) fsi).GetFileSystemInfos())
					ResetFlags(fileSystemInfo, bNoLog);
		}

		#endregion


		/// <summary>
		/// Remove all the old EXE files from a previous upgrade (OpenstoreSuiteGUpdater...)
		/// </summary>
		/// <param name="sTargetDir"></param>
		private static void CleanupOldFiles (string sTargetDir)
		{
			DirectoryInfo di = new DirectoryInfo(sTargetDir);
			// Only updater executables matching this pattern are removed; other files in the
			// folder are kept.
			foreach (FileInfo fi in di.EnumerateFiles("OpenStoreSuiteGUpdate*.exe"))
			{
				try
				{
					RemoveFile(fi.FullName, false);
				}
				catch (Exception ex)
				{
					TheLog.WriteLine(LogType.Error, "Failed to remove file " + fi.FullName + ": " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Copy the file to the target directory
		/// </summary>
		/// <param name="sLocalFullName"></param>
		/// <param name="sTargetFileName"></param>
		/// <param name="sTargetDir"></param>
		private static void DeployFile(string sLocalFullName, string sTargetFileName, string sTargetDir)
		{
			TheLog.WriteLine("Deploying File");

			if (sLocalFullName  == null)
			{
				TheLog.WriteLine(LogType.Error, "Source file parameter not set");
				return;
			}
			if (sTargetFileName == null)
			{
				TheLog.WriteLine(LogType.Error, "Target file parameter not set");
				return;
			}
			if (!File.Exists(sLocalFullName))
			{
				throw new FileNotFoundException(sLocalFullName);
			}
			sLocalFullName = Path.GetFullPath(sLocalFullName);
			string sTargetFullName = Path.GetFullPath(Path.Combine(sTargetDir, sTargetFileName));

			if (!Directory.Exists(sTargetDir))
			{
				TheLog.WriteLine(LogType.Error, "Target directory not found!: {0}", sTargetDir);
				return;
			}

			// Copying a file onto itself is skipped; paths are compared ignoring case because
			// Windows paths are case-insensitive.
			if (!sLocalFullName.Equals(sTargetFullName, IgnoreCase))
			{
				if (File.Exists(sTargetFullName))
				{
					// File.Copy without overwrite fails if the target exists, so the old file is
					// removed first; a failed removal is only logged and the copy then fails.
					RemoveFile(sTargetFullName, false);
				}
				TheLog.WriteLine("Copying <{0}> to <{1}", sLocalFullName, sTargetFullName);
				// Copy failures are retried through Retry.OnEx with the values 3 and 5.
				Retry.OnEx(3, 5, delegate { File.Copy(sLocalFullName, sTargetFullName); });
			}
		}
	}
}
