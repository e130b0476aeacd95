/*
 * Checks that the SQL Server databases each installed application needs are present when it runs
 * locally and absent when it runs as a terminal, and returns the result as the process exit code.
 * Main fills two database lists, one from the default instance and one from the ACA instance, then
 * logs the installed products. It then runs the local and remote checks, OR-ing one FailedChecks
 * bit into the result for each failure. An exception replaces the collected bits with
 * UnknownError, and the finally block logs the value and exits with it.
 */
using System;
using System.Collections.Generic;
using Garranix.Classes;

namespace Garranix.Tools
{
	/// <summary>
	/// Each value is a distinct power of two, so failures combine into one exit code. For example,
	/// OpenstoreLocal | StorecenterLocal gives 5.
	/// </summary>
	[Flags]
	public enum FailedChecks
	{
		NotFailed = 0,
		OpenstoreLocal = 1,
		StorelogixLocal = 2,
		StorecenterLocal = 4,
		OpenstoreRemote = 8,
		StorelogixRemote = 16,
		UnknownError = 32,
	}

	public static class Program
	{
		#region Private Variables

		/// <summary>
		/// Main sets these. Each stays null when its instance's agent service is absent or the
		/// connection test fails, and is passed as-is to FindDatabase.
		/// </summary>
		private static List<ACADatabase> _sql2000Databases;
		private static List<ACADatabase> _sql2008Databases;

		#endregion

		#region Private Methods

		/// <summary>
		/// Chooses the list by flag: false searches the default-instance list and true searches the
		/// ACA-instance list.
		/// </summary>
		private static ACADatabase GetDatabase(string sDatabase, bool bSQL2008)
		{
			if (bSQL2008 == false)
			{
				return RSDSQLServerAccess.FindDatabase(_sql2000Databases, sDatabase);
			}
			else
			{
				return RSDSQLServerAccess.FindDatabase(_sql2008Databases, sDatabase);
			}
		}

		private static void Main(string[] args)
		{
			FailedChecks fcFailed;
			string sSQL2000ConnString, sSQL2008ConnString;

			fcFailed = FailedChecks.NotFailed;

			using (RSDLog rsdLog = RSDLog.InitLog(true, null, "", false, null))
			{

				try
				{
					// "." is the default local instance and @".\ACA" is the named instance on the
					// same machine.
					sSQL2000ConnString = CreateConnString(".", false);
					sSQL2008ConnString = CreateConnString(@".\ACA", true);

					// Reset before probing, so a skipped or unreachable instance leaves its list
					// null.
					_sql2000Databases = null;
					_sql2008Databases = null;

					if (RSDSQLServerAccess.IsSqlServerInstalled() == true)
					{
						// The null argument probes the default instance, and "aca" below probes
						// the named one that matches the .\ACA connection string.
						if (RSDSQLServerAccess.AgentServiceExists(null) == true)
						{
							TheLog.WriteLine("Retreiving SQL 2000 database");
							// The database list is fetched only after the connection test passes.
							if (RSDSQLServerAccess.TestConnection(sSQL2000ConnString) == true)
							{
								_sql2000Databases = RSDSQLServerAccess.GetDatabases(sSQL2000ConnString);

								TheLog.WriteLine("SQL Server 2000");
								foreach (var database in _sql2000Databases)
								{
									TheLog.WriteLine(database.Name);
								}
							}
							else
							{
								TheLog.WriteLine("Can't connect to SQL Server 2000");
							}
						}

						if (RSDSQLServerAccess.AgentServiceExists(@"aca") == true)
						{
							TheLog.WriteLine("Retreiving SQL 2008 database");
							if (RSDSQLServerAccess.TestConnection(sSQL2008ConnString) == true)
							{
								_sql2008Databases = RSDSQLServerAccess.GetDatabases(sSQL2008ConnString);

								TheLog.WriteLine("SQL Server 2008");
								foreach (var database in _sql2008Databases)
								{
									TheLog.WriteLine(database.Name);
								}
							}
							else
							{
								TheLog.WriteLine("Can't connect to SQL Server 2008");
							}
						}
					}
					else
					{
						TheLog.WriteLine("SQL Server not found on system.");
					}

					if (Openstore.IsInstalled() == true)
					{
						TheLog.WriteLine("Openstore {0} Installed", Openstore.GetVersion());
						TheLog.WriteLine("Top: {0}", Openstore.GetServer());
					}

					if (Storelogix.IsInstalled() == true)
					{
						TheLog.WriteLine("Storelogix {0} Installed", Storelogix.GetVersion());
						TheLog.WriteLine("Top: {0}", Storelogix.GetServer());
					}

					if (Storecenter.IsInstalled() == true)
					{
						TheLog.WriteLine("Storecenter {0} Installed", Storecenter.GetLocalVersion());
						TheLog.WriteLine("Server: {0}", Storecenter.GetServer());
					}

					// A non-terminal install must have its database in the instance that the
					// product reports it uses.
					if (Openstore.IsInstalled() == true &&
						Openstore.IsTerminal() == false)
					{
						TheLog.WriteLine("Openstore running locally, checking if database exists");

						// RunningOnSQL2008 picks which list is searched; a null match sets the
						// bit.
						if (GetDatabase("OSTdb", Openstore.RunningOnSQL2008()) == null)
						{
							TheLog.WriteLine("SQL connection failed");
							fcFailed |= FailedChecks.OpenstoreLocal;
						}
					}

					if (Storelogix.IsInstalled() == true &&
						Storelogix.IsTerminal() == false)
					{
						TheLog.WriteLine("Storelogix running locally, checking if database exists");

						if (GetDatabase("Storelogix", Storelogix.RunningOnSQL2008()) == null)
						{
							TheLog.WriteLine("Storelogix Database not found in SQL Server 2008");
							fcFailed |= FailedChecks.StorelogixLocal;
						}
					}

					if (Storecenter.IsInstalled() == true)
					{
						TheLog.WriteLine("Storecenter running locally, checking if database exists");

						if (GetDatabase("OSCdb", Storecenter.RunningOnSQL2008()) == null)
						{
							TheLog.WriteLine("OSCdb Database not found in SQL Server 2008");
							fcFailed |= FailedChecks.StorecenterLocal;
						}
					}

					// A terminal install must have no local copy of its database. Both instances
					// are searched, and a match in either sets the remote-failure bit.
					if (Openstore.IsInstalled() == true &&
						Openstore.IsTerminal() == true)
					{
						TheLog.WriteLine("Openstore running remotely, checking sql connection");
						ACADatabase pDatabaseSQL2000, pDatabaseSQL2008;
						pDatabaseSQL2000 = GetDatabase("OSTdb", false);
						pDatabaseSQL2008 = GetDatabase("OSTdb", true);

						if (pDatabaseSQL2000 != null)
						{
							TheLog.WriteLine("Database found on SQL Server 2000");
						}

						if (pDatabaseSQL2008 != null)
						{
							TheLog.WriteLine("Database found on SQL Server 2008");
						}

						if (pDatabaseSQL2000 != null ||
							pDatabaseSQL2008 != null)
						{
							TheLog.WriteLine(LogType.Error, "Database found locally!");
							fcFailed |= FailedChecks.OpenstoreRemote;
						}
					}

					if (Storelogix.IsInstalled() == true &&
						Storelogix.IsTerminal() == true)
					{
						TheLog.WriteLine("Storelogix running remotely, checking sql connection");
						ACADatabase pDatabaseSQL2000, pDatabaseSQL2008;
						pDatabaseSQL2000 = GetDatabase("Storelogix", false);
						pDatabaseSQL2008 = GetDatabase("Storelogix", true);

						if (pDatabaseSQL2000 != null)
						{
							TheLog.WriteLine("Database found on SQL Server 2000");
						}

						if (pDatabaseSQL2008 != null)
						{
							TheLog.WriteLine("Database found on SQL Server 2008");
						}

						if (pDatabaseSQL2000 != null ||
							pDatabaseSQL2008 != null)
						{
							TheLog.WriteLine(LogType.Error, "Database found locally!");
							fcFailed |= FailedChecks.StorelogixRemote;
						}
					}
				}
				catch (Exception ex)
				{
					TheLog.WriteLine(LogType.Error, "{0}", ex );
					// This is assignment, not OR, so any bits set before the exception are
					// discarded.
					fcFailed = FailedChecks.UnknownError;
				}
				finally
				{
					TheLog.WriteLine("Returning: " + fcFailed);
					// The flags value becomes the exit code; OpenstoreRemote with StorelogixRemote
					// exits with 24, and a clean run exits with 0.
					Environment.Exit((int)fcFailed);
				}
			}
		}



		/// <summary>
		/// Builds a connection string to the master database that uses Windows integrated security
		/// and a 60-second timeout. For example, "." gives "Connection Timeout=60;Data
		/// Source=.;Initial Catalog=master; Integrated Security=SSPI;".
		/// </summary>
		private static string CreateConnString(string sServer, bool bSQL2008)
		{
			string sConnString;

			if (bSQL2008 == false)
			{
				sConnString = "Connection Timeout=60" +
							  ";Data Source=" + sServer +
							  ";" +
							  "Initial Catalog=master; " +
							  "Integrated Security=SSPI;";
			}
			else
			{
				sConnString = "Connection Timeout=60" +
							  ";Data Source=" + sServer +
							  ";" +
							  "Initial Catalog=master; " +
							  "Integrated Security=SSPI;";
			}

			return sConnString;
		}

		#endregion
	}
}
