/*
 * Runs a SQL Server script, read from a file or passed as a string, by splitting it into batches
 * at lines that hold only GO and running each batch in order over one open connection. The number
 * of batches run is logged and returned. Any failure is logged and rethrown, and the connection is
 * closed in every case.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Text.RegularExpressions;

using IXSALIA.Logging;

namespace TMDatabasePCLib
{
	public class SqlScriptExecuter
	{
		private string connectionString;

		public SqlScriptExecuter ( string connectionString )
		{
			this.connectionString = connectionString;
		}

		/// <summary>
		/// Reads the whole file as text before any connection is opened, so file errors are raised
		/// before the database is contacted.
		/// </summary>
		public int Execute(string fileName)
		{
            return ExecuteSQLString(File.ReadAllText(fileName));
		}


        public int ExecuteSQLString(string sqlString)
        {
            int commandCount = 0;

            SqlConnection sqlConn = null;
            try
            {
                sqlConn = new SqlConnection(this.connectionString);
                sqlConn.Open();

                List<string> commands = ParseSqlScript(sqlString);
                // Execute each SQL statement with its own SqlCommand
                foreach (string cmdText in commands)
                {
                    using SqlCommand sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.CommandType = CommandType.Text;
                    sqlComm.CommandText = cmdText;

                    sqlComm.ExecuteNonQuery();
                    commandCount++;
                } // foreach (string cmdText in commands)

                // A script with only whitespace and GO lines yields no batches, and this is raised
                // as an error instead of returning zero.
                if (commandCount == 0)
                {
                    throw new Exception("No commands found");
                }
            } // try
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                throw ex;
            }
            finally
            {
                if (sqlConn != null)
                {
                    sqlConn.Close();
                }
            }

            Logger.AddToLog(String.Format("ExecuteSQL: {0} Anweisungen ausgeführt", commandCount));

            return commandCount;            
        }

		private List<string> ParseSqlScript(string sqlScript)
		{
			List<string> result = new List<string>();

			// Commands are separated by lines that hold only 'GO'
			string[] cmds = Regex.Split(sqlScript, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

			foreach (string cmd in cmds) 
			{
				// Whitespace between two separators is filtered out here.
				var cleanCmd = cmd.Trim();
				if (!string.IsNullOrEmpty(cleanCmd))
				{
					result.Add(cleanCmd);
				}
			} // foreach

			return result;
		}
	}
}
