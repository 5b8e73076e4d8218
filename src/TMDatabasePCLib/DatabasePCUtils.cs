/*
 * Sets up and inspects the SQL Server database used by this program: it finds, attaches, creates
 * and drops the database, creates and checks the timemaster login and user, counts bookings not
 * yet transferred, handles the SA login and compares permission byte arrays. Every method is
 * static. Most open their own SqlConnection from a connection string held by DatabasePCConnection,
 * while overloads that take an open connection let several steps share one session. Most failures
 * are caught, logged through Logger and turned into false, zero, a partial list or an errorMessage
 * out value. The few private helpers that throw are called only inside catching callers. The one
 * piece of shared mutable state is the databaseCreated flag. Full creation runs in a fixed order:
 * existence check, database and tables script, stored procedure script, then the synchronization
 * row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using System.Data;
using System.IO.Ports;
using System.IO;
using System.Linq;
using System.Data.SqlClient;
using IXSALIA.Logging;

namespace TMDatabasePCLib
{
    /// <summary>
    /// Holds no instance state; the only mutable static field is databaseCreated. The SA connection
    /// string is fixed once, when the type is initialized.
    /// </summary>
    public class DatabasePCUtils
    {
        /// <summary>
        /// Written only by the two CreateDatabaseAndTables overloads. It becomes true when the last
        /// script run reported more than zero commands, and false when it reported zero. It stays
        /// false when creation was skipped because the database already existed. Because it is
        /// static, it is shared by all callers in the process.
        /// </summary>
        private static bool databaseCreated = false;
        /// <summary>
        /// Relative file name, so it resolves against the process's current directory.
        /// CreateDatabaseAndTables() reads it, and CreateDatabase() deletes it afterwards.
        /// </summary>
        private const string FilenameCreateDatabaseSqlScript = "CreateTmwIPTermDatabase.sql";
        private const string FilenameCreateProcedureSqlScript = "CreateTmwIPTermDatabaseProcedures.sql";

        #region MDF/LDF migration

        /// <summary>
        /// The expected mdf lives in the same directory as the master database's data file. If that
        /// directory lookup fails, GetDirectoryOfMasterDatabase returns an empty string, and the
        /// bare file name is then checked against the current directory.
        /// </summary>
        public static bool TmwIPTermDatabaseFileExists()
        {
            return File.Exists(GetTmwIPTermDatabaseFilepath());
        }

        /// <summary>
        /// Every call queries the server again through sp_helpfile and logs the assumed path. For
        /// example, a directory of "C:\SQL\DATA\" combined with "TmwIPTerm.mdf" gives
        /// "C:\SQL\DATA\TmwIPTerm.mdf". The directory already ends with a separator because only
        /// the master file name was stripped from it.
        /// </summary>
        private static string GetTmwIPTermDatabaseFilepath()
        {
            string path = GetDirectoryOfMasterDatabase();
      string filePath = Path.Combine(path, "TmwIPTerm.mdf");
      Logger.AddToLog("Angenommener Dateipfad für Datenbankdatei: " + filePath);
            return filePath;
        }

        /// <summary>
        /// Builds the path the same way as the data file path, but for the log file. This is a
        /// separate server round trip.
        /// </summary>
        private static string GetTmwIPTermDatabaseLogFilepath()
        {
            string path = GetDirectoryOfMasterDatabase();
            string filePath = Path.Combine(path, "TmwIPTerm_log.ldf");
            Logger.AddToLog("Angenommener Dateipfad für Datenbanklogdatei: " + filePath);
            return filePath;
        }

        /// <summary>
        /// Reattaches an mdf/ldf pair found in the master data directory. Both files are first
        /// renamed with a tick-count suffix, for example "TmwIPTerm.mdf_" followed by the digits of
        /// DateTime.Now.Ticks, so the attached database runs from the new names. If the mdf is
        /// missing, the method returns false and touches nothing. The ldf has no existence check of
        /// its own, so a missing log file makes File.Move throw, and that exception leaves this
        /// method.
        /// </summary>
        public static bool ConnectExistingTmwIPTermDatabaseFile()
        {
            if (TmwIPTermDatabaseFileExists())
            {
                string databaseFilePath = GetTmwIPTermDatabaseFilepath();
                // Now.Ticks is read separately for the data file and the log file, so the two
                // suffixes can differ. The attach step receives both new paths explicitly and does
                // not rely on the suffixes matching.
                string databaseFilePathNew = databaseFilePath + "_" + DateTime.Now.Ticks.ToString();
                string databaseLogFilepath = GetTmwIPTermDatabaseLogFilepath();
                string databaseLogFilepathNew = databaseLogFilepath + "_" + DateTime.Now.Ticks.ToString();
                // The files are moved before the attach is tried. If the attach then fails, the
                // files keep their new names, the method returns false, and a later call no longer
                // finds TmwIPTerm.mdf.
                File.Move(databaseFilePath, databaseFilePathNew);
                File.Move(databaseLogFilepath,databaseLogFilepathNew);
                return ConnectExistingTmwIPTermDatabaseFile(databaseFilePathNew, databaseLogFilepathNew);
            }
            return false;
        }

        /// <summary>
        /// Creates the database user timemaster for the login of the same name, with default schema
        /// TimeMaster, in the database reached by TmwIPTermDatabaseConnectionString. The login must
        /// exist first (see CreateDBLoginTimemaster). If the user already exists, or the connection
        /// cannot be opened, the error is logged and the method returns false.
        /// </summary>
        public static bool CreateDBUserTimemaster()
        {
            try
            {
                // The connection is not in a using block. If Open throws, control goes straight to
                // the outer catch and the inner finally never runs. Once Open has succeeded, the
                // inner finally closes the connection on both success and failure.
                SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.TmwIPTermDatabaseConnectionString);
                sqlConnection.Open();
                try
                {
                    SqlCommand sqlCommand = sqlConnection.CreateCommand();
                    sqlCommand.CommandText = "CREATE USER timemaster FOR LOGIN timemaster WITH DEFAULT_SCHEMA = TimeMaster";
                    sqlCommand.ExecuteNonQuery();
                    Logger.AddToLog("Datenbankuser angelegt");
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.AddExceptionToLog(ex);
                    return false;
                }
                finally
                {
                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Creates the server login timemaster with a fixed password, default database TmwIPTerm
        /// and password policy checks turned off. The statement runs over the TmwIPTerm connection
        /// string, so that database must already be reachable with the current credentials. If the
        /// login already exists, the statement fails and the method returns false;
        /// UpdateDBLoginTimemaster covers that case.
        /// </summary>
        public static bool CreateDBLoginTimemaster()
        {
            try
            {
                SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.TmwIPTermDatabaseConnectionString);
                sqlConnection.Open();
                try
                {
                    SqlCommand sqlCommand = sqlConnection.CreateCommand();
                    sqlCommand.CommandText = "CREATE LOGIN timemaster WITH PASSWORD = '<TIMEMASTER_PASSWORD>', DEFAULT_DATABASE = TmwIPTerm, CHECK_POLICY = OFF";
                    sqlCommand.ExecuteNonQuery();
                    Logger.AddToLog("Datenbanklogin angelegt");
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.AddExceptionToLog(ex);
                    return false;
                }
                finally
                {
                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Sets the password, default database and policy flag of an existing timemaster login to
        /// the same values that CreateDBLoginTimemaster uses. If the login does not exist, the
        /// ALTER fails and the method returns false.
        /// </summary>
        public static bool UpdateDBLoginTimemaster()
        {
          try
          {
            SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.TmwIPTermDatabaseConnectionString);
            sqlConnection.Open();
            try
            {
              SqlCommand sqlCommand = sqlConnection.CreateCommand();
              sqlCommand.CommandText = "ALTER LOGIN timemaster WITH PASSWORD = '<TIMEMASTER_PASSWORD>', DEFAULT_DATABASE = TmwIPTerm, CHECK_POLICY = OFF";
              sqlCommand.ExecuteNonQuery();
              Logger.AddToLog("Datenbanklogin aktualisiert");
              return true;
            }
            catch (Exception ex)
            {
              Logger.AddExceptionToLog(ex);
              return false;
            }
            finally
            {
              sqlConnection.Close();
            }
          }
          catch (Exception ex)
          {
            Logger.AddExceptionToLog(ex);
            return false;
          }
        }

        /// <summary>
        /// Returns every database name from sys.databases, read through the master connection. On
        /// failure it returns whatever rows were read before the error, so an empty or short list
        /// does not by itself show that something went wrong.
        /// </summary>
        public static List<string> GetDatabaseNames()
        {
            List<string> list = new List<string>();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.MasterDatabaseConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = sqlConnection.CreateCommand();
                        sqlCommand.CommandText = "SELECT name FROM sys.databases";
                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            while (sqlDataReader.Read())
                            {
                                list.Add(sqlDataReader.GetString(0));
                            }
                            return list;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                        return list;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return list;
            }
        }

        /// <summary>
        /// Attaches the given files as a new database named ServerDatabaseName. The caller passes
        /// the renamed paths produced by the public overload.
        /// </summary>
        private static bool ConnectExistingTmwIPTermDatabaseFile(string databaseFilePath, string databaseLogFilepath)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.MasterDatabaseConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        string tmwIPTermDatabaseFilepath = GetTmwIPTermDatabaseFilepath();
                        SqlCommand sqlCommand = sqlConnection.CreateCommand();
                        sqlCommand.CommandType = CommandType.Text;
                        // Single quotes in the paths are doubled so that each path stays one SQL
                        // string literal; for example C:\O'Hara\a.mdf becomes 'C:\O''Hara\a.mdf'.
                        // The database name is concatenated as it is. The first FILENAME entry is
                        // taken as the data file and the second as the log file.
                        sqlCommand.CommandText = "CREATE DATABASE " + DatabasePCConnection.ServerDatabaseName + " ON (FILENAME = '" + databaseFilePath.Replace("'", "''") + "'), (FILENAME = '" + databaseLogFilepath.Replace("'", "''") + "') FOR ATTACH";
                        sqlCommand.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                        return false;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Matches timemaster case-insensitively against the db_owner members read from sysmembers.
        /// If that query fails it yields an empty list, which makes this method return false.
        /// </summary>
        public static bool LoginTimemasterHasDbOwnerRule()
        {
            foreach (string current in GetLoginsWithDBOwnerRuleForDatabaseTmwIPTerm())
            {
                if ("timemaster".Equals(current, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the principal named ServerLoginUsername is a db_owner member in the
        /// database of ServerConnectionString. A null username is sent as an empty string, which
        /// matches no principal, so the method returns false. Any error also gives false.
        /// </summary>
        public static bool TimeMasterHasDBOwnerRigth()
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.ServerConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = sqlConnection.CreateCommand();
                        sqlCommand.CommandType = CommandType.Text;
                        // The outer join keeps role memberships whose member is the principal with
                        // the given name. The IN subquery keeps only member ids that belong to
                        // db_owner. A principal in db_owner and two other roles therefore counts
                        // 3, which is why the test is > 0 and not == 1.
                        sqlCommand.CommandText = "SELECT COUNT(*) FROM sys.database_role_members, sys.database_principals WHERE member_principal_id = principal_id and name = @loginName and member_principal_id IN (SELECT member_principal_id FROM sys.database_role_members, sys.database_principals WHERE role_principal_id = principal_id and name = 'db_owner')";
                        sqlCommand.Parameters.AddWithValue("@loginName", DatabasePCConnection.ServerLoginUsername ?? string.Empty);
                        return (int)sqlCommand.ExecuteScalar() > 0;
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                        return false;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads db_owner members from the sysmembers compatibility view inside the TmwIPTerm
        /// database. Only column 0 (username) is collected; dbname is selected but not read. On
        /// failure it returns the names read so far.
        /// </summary>
        public static List<string> GetLoginsWithDBOwnerRuleForDatabaseTmwIPTerm()
        {
            List<string> list = new List<string>();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.TmwIPTermDatabaseConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = sqlConnection.CreateCommand();
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.CommandText = "SELECT USER_NAME(memberuid) as username, DB_NAME() as dbname FROM sysmembers WHERE (USER_NAME(groupuid) IN ('db_owner'))";
                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            while (sqlDataReader.Read())
                            {
                                list.Add(sqlDataReader.GetString(0));
                            }
                            return list;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                        return list;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return list;
            }
        }

        /// <summary>
        /// Runs sp_change_users_login for the user timemaster in TmwIPTerm. With this action the
        /// procedure links the database user to a login of the same name and uses the given
        /// password if it has to create that login. This matters after attaching database files,
        /// where the user's security identifier may not match any login on this server.
        /// </summary>
        public static bool AutofixDBUser()
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.TmwIPTermDatabaseConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = sqlConnection.CreateCommand();
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.CommandText = "sp_change_users_login";
                        // The procedure parameters are bound by the names written here. LoginName
                        // is passed as DBNull so that the procedure picks the login itself.
                        sqlCommand.Parameters.Add(new SqlParameter("@Action ", "Auto_Fix"));
                        sqlCommand.Parameters.Add(new SqlParameter("@UserNamePattern ", "timemaster"));
                        sqlCommand.Parameters.Add(new SqlParameter("@LoginName  ", DBNull.Value));
                        sqlCommand.Parameters.Add(new SqlParameter("@Password  ", "<TIMEMASTER_PASSWORD>"));
                        sqlCommand.ExecuteNonQuery();
                        Logger.AddToLog("AutofixDBUser done");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                        return false;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Adds timemaster to db_owner in TmwIPTerm through sp_addrolemember. The database user
        /// must already exist, created by CreateDBUserTimemaster or linked by AutofixDBUser, or the
        /// call fails and the method returns false.
        /// </summary>
        public static bool AddDatabaseRoleForTimeMaster()
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.TmwIPTermDatabaseConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = sqlConnection.CreateCommand();
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.CommandText = "sys.sp_addrolemember";
                        sqlCommand.Parameters.Add(new SqlParameter("@rolename", "db_owner"));
                        sqlCommand.Parameters.Add(new SqlParameter("@membername", "timemaster"));
                        sqlCommand.ExecuteNonQuery();
                        Logger.AddToLog("Datenbankrolle angelegt");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                        return false;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return false;
            }
        }

        #endregion MDF/LDF migration

        #region check database and user existence

        /// <summary>
        /// Returns true when the login is found, and also when the caller lacks ALTER ANY LOGIN and
        /// so cannot see every login; callers therefore treat "unknown" as "exists". errorMessage
        /// stays an empty string in the unknown case. It becomes null when the listing succeeds,
        /// and holds the exception text when the listing fails, in which case the partial list
        /// decides the result.
        /// </summary>
        public static bool DatabaseLoginTimemasterExistsOrCanNotBeDetermined(out string errorMessage)
        {
            errorMessage = string.Empty;
            // Without that server permission, sys.server_principals shows only part of the logins,
            // so a name missing from the list would prove nothing. That is why a failed or
            // negative permission check returns true.
            if (CanLoggedInUserSeeAllDatabaseLogins())
            {
                foreach (string current in GetAllDatabaseLoginsKnownByLoggedInUser(out errorMessage))
                {
                    if ("timemaster".Equals(current, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern for database users of TmwIPTerm, gated on the database permission ALTER ANY
        /// USER. The loop does not stop at the first match, but the result is the same. A failed
        /// permission query also counts as undetermined and yields true.
        /// </summary>
        public static bool DatabaseUserTimemasterExistsOrCanNotBeDetermined()
        {
            bool result = false;
            if (CanLoggedInUserSeeAllDatabaseUsersOfPlus6DB())
            {
                foreach (string current in GetAllDatabaseUsersOfPlus6DBKnownByLoggedInUser())
                {
                    if ("timemaster".Equals(current, StringComparison.CurrentCultureIgnoreCase))
                    {
                        result = true;
                    }
                }
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Reads sys.database_principals in TmwIPTerm and collects column 0 of each row as a
        /// string; callers compare it against user names. On failure it returns the rows read so
        /// far.
        /// </summary>
        public static List<string> GetAllDatabaseUsersOfPlus6DBKnownByLoggedInUser()
        {
            List<string> list = new List<string>();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.TmwIPTermDatabaseConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = sqlConnection.CreateCommand();
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.CommandText = "SELECT * FROM sys.database_principals";
                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            while (sqlDataReader.Read())
                            {
                                list.Add(sqlDataReader.GetString(0));
                            }
                            return list;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                        return list;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return list;
            }
        }

        /// <summary>
        /// Returns true only when fn_my_permissions lists ALTER ANY LOGIN exactly once for the
        /// current login at server scope. Zero rows, or any error, gives false.
        /// </summary>
        public static bool CanLoggedInUserSeeAllDatabaseLogins()
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.MasterDatabaseConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = sqlConnection.CreateCommand();
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.CommandText = "SELECT COUNT(*) FROM fn_my_permissions(NULL, 'SERVER') WHERE permission_name = 'ALTER ANY LOGIN'";
                        return (int)sqlCommand.ExecuteScalar() == 1;
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                        return false;
                    }
                    finally
                    {
                        sqlConnection.Close();
                        // Clearing the pool after Close discards the pooled physical connection
                        // for this connection string. The next Open then performs a new login and
                        // does not reuse this session, which matters when logins or permissions
                        // change between checks.
                        SqlConnection.ClearPool(sqlConnection);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Database-scope counterpart of CanLoggedInUserSeeAllDatabaseLogins. It asks for ALTER ANY
        /// USER inside TmwIPTerm and clears that connection's pool in the same way.
        /// </summary>
        public static bool CanLoggedInUserSeeAllDatabaseUsersOfPlus6DB()
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.TmwIPTermDatabaseConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = sqlConnection.CreateCommand();
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.CommandText = "SELECT COUNT(*) FROM fn_my_permissions(NULL, 'DATABASE') WHERE permission_name = 'ALTER ANY USER'";
                        return (int)sqlCommand.ExecuteScalar() == 1;
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                        return false;
                    }
                    finally
                    {
                        sqlConnection.Close();
                        SqlConnection.ClearPool(sqlConnection);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Lists server principal names through the master connection. errorMessage is null on
        /// success and holds the exception message on failure; the list then contains only the rows
        /// read before the error. Its pool is cleared afterwards, like the permission checks.
        /// </summary>
        public static List<string> GetAllDatabaseLoginsKnownByLoggedInUser(out string errorMessage)
        {
            errorMessage = null;
            List<string> list = new List<string>();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.MasterDatabaseConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = sqlConnection.CreateCommand();
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.CommandText = "SELECT name FROM sys.server_principals";
                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            while (sqlDataReader.Read())
                            {
                                list.Add(sqlDataReader.GetString(0));
                            }
                            return list;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                        errorMessage = ex.Message;
                        return list;
                    }
                    finally
                    {
                        sqlConnection.Close();
                        SqlConnection.ClearPool(sqlConnection);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                errorMessage = ex.Message;
                return list;
            }
        }

        /// <summary>
        /// Runs sys.sp_helpfile in master and reads column 2, the physical file name, of each row.
        /// The first row whose path contains "master.mdf" wins, with that text removed; for example
        /// "C:\SQL\DATA\master.mdf" yields "C:\SQL\DATA\". If no row matches, or any error occurs,
        /// the result is an empty string.
        /// </summary>
        private static string GetDirectoryOfMasterDatabase()
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.MasterDatabaseConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        SqlCommand sqlCommand = sqlConnection.CreateCommand();
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.CommandText = "sys.sp_helpfile";
                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            string path = string.Empty;
                            while (sqlDataReader.Read())
                            {
                                path = sqlDataReader.GetString(2);
                                // Contains and Replace are ordinal and case-sensitive, so a file
                                // listed as "MASTER.MDF" does not match and leaves the result
                                // empty. Replace removes every occurrence of the text, not just
                                // the trailing one.
                                if (path.Contains("master.mdf"))
                                {
                                    path = path.Replace("master.mdf", string.Empty);
                                    break;
                                }
                                // The path is reset on every row that does not match, so only a
                                // master.mdf row can leave a non-empty result.
                                path = string.Empty;
                            }
                            return path;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.AddExceptionToLog(ex);
                        return string.Empty;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Discards the error text. With this overload, a database that does not exist and a check
        /// that could not run both come back as false.
        /// </summary>
        public static bool CheckDatabaseExists(string databaseName)
        {
            string errorMessage;
            return CheckDatabaseExists(databaseName, out errorMessage);
        }

        /// <summary>
        /// First tries CreateDatabaseConnectionString. If that raises a SqlException, the exception
        /// is logged and the check is repeated over ServerConnectionStringWithoutInitialCatalog.
        /// The inner overload catches query errors itself, so the fallback is triggered mainly by
        /// Open failing. A null errorMessage means the check ran, which lets CreateDatabase tell
        /// "absent" (false, null) from "unknown" (false, message).
        /// </summary>
        public static bool CheckDatabaseExists(string databaseName, out string errorMessage)
        {
            bool result = false;
            errorMessage = null;
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.CreateDatabaseConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        result = CheckDatabaseExists(sqlConnection, databaseName, out errorMessage);
                        return result;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (SqlException ex)
            {
                Logger.AddExceptionToLog(ex);
                Logger.AddToLog("Versuche Ermittlung über Datenbankbenutzer");
                // The fallback connection's own failures overwrite errorMessage and leave result
                // false. The first exception is only logged.
                using (SqlConnection sqlConnection2 = new SqlConnection(DatabasePCConnection.ServerConnectionStringWithoutInitialCatalog))
                {
                    try
                    {
                        sqlConnection2.Open();
                        try
                        {
                            result = CheckDatabaseExists(sqlConnection2, databaseName, out errorMessage);
                        }
                        finally
                        {
                            sqlConnection2.Close();
                        }
                    }
                    catch (Exception ex2)
                    {
                        errorMessage = ex2.Message;
                        Logger.AddExceptionToLog(ex2);
                    }
                }
            }
            catch (Exception ex3)
            {
                // Exceptions other than SqlException, for example a malformed connection string
                // that Open rejects, skip the fallback entirely.
                errorMessage = ex3.Message;
                Logger.AddExceptionToLog(ex3);
            }
            return result;
        }

        /// <summary>
        /// Uses the caller's open connection and leaves it open; sys.databases is server-wide, so
        /// the connection's current database does not matter. Query errors become errorMessage,
        /// with the full exception chain from GetFullExceptionMessage, and the result stays false.
        /// </summary>
        public static bool CheckDatabaseExists(SqlConnection connection, string databaseName, out string errorMessage)
        {
            bool result = false;
            errorMessage = null;
            try
            {
                using (SqlCommand sqlCommand = connection.CreateCommand())
                {
                    sqlCommand.CommandText = "SELECT name FROM sys.databases";
                    using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlDataReader.Read())
                        {
                            string name = sqlDataReader.GetString(0);
                            // String.Equals here is ordinal and case-sensitive: "tmwipterm" does
                            // not match a database listed as "TmwIPTerm", even on a server whose
                            // collation treats them as the same name.
                            if (name.Equals(databaseName))
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                errorMessage = Logger.GetFullExceptionMessage(ex);
            }
            return result;
        }

        /// <summary>
        /// Counts tables with this name in INFORMATION_SCHEMA.TABLES of the database reached by
        /// ServerConnectionString, across all schemas. The result is true only for exactly one
        /// match, so the same table name in two schemas gives a count of 2 and false. errorMessage
        /// is null on success; it is set by the inner catch for query errors and by the outer catch
        /// when Open fails.
        /// </summary>
        public static bool CheckTableExists(string tableName, out string errorMessage)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.ServerConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        bool result = false;
                        errorMessage = null;
                        try
                        {
                            SqlCommand sqlCommand = sqlConnection.CreateCommand();
                            sqlCommand.CommandText = "SELECT COUNT(*) FROM Information_Schema.Tables WHERE TABLE_NAME = @tableName";
                            sqlCommand.Parameters.AddWithValue("tableName", tableName);
                            return (int)sqlCommand.ExecuteScalar() == 1;
                        }
                        catch (Exception ex)
                        {
                            Logger.AddExceptionToLog(ex);
                            errorMessage = ex.Message;
                        }
                        return result;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex2)
            {
                errorMessage = ex2.Message;
                Logger.AddExceptionToLog(ex2);
                return false;
            }
        }

        /// <summary>
        /// Detects a timemaster login that exists but rejects the stored credentials. The probe
        /// runs only when the login exists or cannot be determined, and the login listing produced
        /// no error. It opens master as timemaster. A successful open returns false. A single-line
        /// SqlException whose message names timemaster counts as rejected credentials and returns
        /// true. Every other failure returns false with its message.
        /// </summary>
        public static bool CheckIsTimemasterLoginWithWrongCredentialsExisting(out string errorMessage)
        {
            if (DatabaseLoginTimemasterExistsOrCanNotBeDetermined(out errorMessage) && string.IsNullOrEmpty(errorMessage))
            {
                SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.MasterDatabaseAsTimemasterUserConnectionString);
                try
                {
                    sqlConnection.Open();
                    sqlConnection.Close();
                }
                catch (SqlException ex)
                {
                    // Only a message that names the user and contains no CRLF is treated as a
                    // credential rejection. Multi-line messages and messages about other problems
                    // are passed on in errorMessage.
                    if (ex.Message.Contains("timemaster") && !ex.Message.Contains("\r\n"))
                    {
                        return true;
                    }
                    errorMessage = ex.Message;
                }
                catch (Exception ex2)
                {
                    errorMessage = ex2.Message;
                }
                return false;
            }
            return false;
        }

        #endregion check database and user existence

        #region create, delete database

        /// <summary>
        /// Mirrors databaseCreated. It is true only after a script run in this process actually
        /// executed commands; it stays false when creation was skipped because the database already
        /// existed.
        /// </summary>
        public static bool DatabaseCreated
        {
            get
            {
                return databaseCreated;
            }
        }

        /// <summary>
        /// Passing null for both scripts selects the bundled script files. Both files are deleted
        /// afterwards, whatever the result; File.Delete does not throw for a missing file. After
        /// this, a later call that really has to create the database has no script file left to
        /// read.
        /// </summary>
        public static bool CreateDatabase()
        {
            string errorMessage;
            bool result = CreateDatabase(null, null, out errorMessage);

            // remove the script files after creation
            File.Delete(FilenameCreateDatabaseSqlScript);
            File.Delete(FilenameCreateProcedureSqlScript);

            return result;
        }

        /// <summary>
        /// A null or empty string selects the procedure script file; anything else is run as SQL.
        /// Any exception becomes false with its message. On success errorMessage is an empty
        /// string, not null.
        /// </summary>
        public static bool CreateDatabaseProcedures(string sqlStringProcedure, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                // create stored procedures
                if (string.IsNullOrEmpty(sqlStringProcedure))
                {
                    CreateStoredProcedures();
                }
                else
                {
                    CreateStoredProcedures(sqlStringProcedure);
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                Logger.AddExceptionToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Adds the initial row to the synchronization table; the database and tables must already
        /// exist. Errors are logged and give false, with no message returned.
        /// </summary>
        public static bool InitializeTables()
        {
            try
            {
                // initialize synchronization table
                InitializeSynchronizationTable();
                return true;
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the given SQL over the master connection, but only when the database exists. If the
        /// database is missing and the existence check itself succeeded, the method logs this and
        /// returns true, treating "nothing to do yet" as success.
        /// </summary>
        public static bool CreateDBUserAndAddDatabaseMembership(string sqlString, out string errorMessage)
        {
            errorMessage = null;
            if (CheckDatabaseExists(DatabasePCConnection.ServerDatabaseName, out errorMessage))
            {
                try
                {
                    SqlScriptExecuter sqlScriptExecuter = new SqlScriptExecuter(DatabasePCConnection.MasterDatabaseConnectionString);
                    sqlScriptExecuter.ExecuteSQLString(sqlString);
                    DatabasePCUtils.StaticLogItRelease("Datenbankbenutzer angelegt");
                    return true;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    Logger.AddExceptionToLog(ex);
                    return false;
                }
            }
            // A non-null message here means the existence check failed, not that the database is
            // absent, so the method reports an error and returns false.
            if (errorMessage != null)
            {
                DatabasePCUtils.StaticLogErrorRelease("Datenbanknutzer kann nicht erzeugt werden. Grund: " + errorMessage);
                return false;
            }
            DatabasePCUtils.StaticLogItRelease(string.Format("Datenbank {0} existiert noch nicht!", DatabasePCConnection.ServerDatabaseName));
            return true;
        }

        /// <summary>
        /// Creates only the database and its tables. Stored procedures and the synchronization row
        /// are left to CreateDatabaseProcedures and InitializeTables. An existing database returns
        /// true untouched.
        /// </summary>
        public static bool CreateDatabase(string sqlStringCreate, out string errorMessage)
        {
            errorMessage = null;
            if (CheckDatabaseExists(DatabasePCConnection.ServerDatabaseName, out errorMessage))
            {
                DatabasePCUtils.StaticLogItRelease(string.Format("Datenbank {0} existiert bereits -> nicht neu erzeugen", DatabasePCConnection.ServerDatabaseName));
                return true;
            }
            // A false result with a message means the server could not be queried, so nothing is
            // created. Only false with a null message leads to creation.
            if (errorMessage != null)
            {
                DatabasePCUtils.StaticLogErrorRelease(string.Format("Zugriffsfehler auf SQL-Server; Datenbank {0} kann nicht erzeugt werden", DatabasePCConnection.ServerDatabaseName));
                return false;
            }
            DatabasePCUtils.StaticLogItRelease(string.Format("Datenbank {0} existiert nicht -> neu erzeugen", DatabasePCConnection.ServerDatabaseName));
            try
            {
                // create database and tables
                if (string.IsNullOrEmpty(sqlStringCreate))
                {
                    CreateDatabaseAndTables();
                }
                else
                {
                    CreateDatabaseAndTables(sqlStringCreate);
                }
                DatabasePCUtils.StaticLogItRelease(string.Format("Datenbank {0} neu erzeugt", DatabasePCConnection.ServerDatabaseName));
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                Logger.AddExceptionToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the full creation sequence. Procedures and the synchronization row must come after
        /// the tables, because they run over ServerConnectionString, which points into the new
        /// database. If a later step throws, the database is left half built and the method returns
        /// false. The next call then sees the database as existing and returns true without
        /// finishing the missing steps.
        /// </summary>
        public static bool CreateDatabase(string sqlStringCreate, string sqlStringProcedure, out string errorMessage)
        {
            errorMessage = null;
            if (CheckDatabaseExists(DatabasePCConnection.ServerDatabaseName, out errorMessage))
            {
                DatabasePCUtils.StaticLogItRelease(string.Format("Datenbank {0} existiert bereits -> nicht neu erzeugen", DatabasePCConnection.ServerDatabaseName));
                return true;
            }
            if (errorMessage != null)
            {
                DatabasePCUtils.StaticLogErrorRelease(string.Format("Zugriffsfehler auf SQL-Server; Datenbank {0} kann nicht erzeugt werden", DatabasePCConnection.ServerDatabaseName));
                return false;
            }
            DatabasePCUtils.StaticLogItRelease(string.Format("Datenbank {0} existiert nicht -> neu erzeugen", DatabasePCConnection.ServerDatabaseName));
            try
            {
                // create database and tables
                if (string.IsNullOrEmpty(sqlStringCreate))
                {
                    CreateDatabaseAndTables();
                }
                else
                {
                    CreateDatabaseAndTables(sqlStringCreate);
                }
                // create stored procedures
                if (string.IsNullOrEmpty(sqlStringProcedure))
                {
                    CreateStoredProcedures();
                }
                else
                {
                    CreateStoredProcedures(sqlStringProcedure);
                }
                // initialize synchronization table
                InitializeSynchronizationTable();

                DatabasePCUtils.StaticLogItRelease(string.Format("Datenbank {0} neu erzeugt", DatabasePCConnection.ServerDatabaseName));
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                Logger.AddExceptionToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Drops the login named ServerLoginUsername, then drops the database, all on one
        /// CreateDatabaseConnectionString session. When the credential probe reports a timemaster
        /// login with rejected credentials, the login drop is skipped and only the probe's message
        /// is logged. The method returns true only if every attempted step succeeded.
        /// </summary>
        public static bool DeleteDatabase(out string errorMessage)
        {
            errorMessage = null;
            bool result = true;
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.CreateDatabaseConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        string checkMessage;
                        if (DatabasePCUtils.CheckIsTimemasterLoginWithWrongCredentialsExisting(out checkMessage))
                        {
                            if (!string.IsNullOrEmpty(checkMessage))
                            {
                                Logger.AddErrorToLog(checkMessage);
                            }
                        }
                        else if (!DatabasePCUtils.DoDeleteLogin(sqlConnection, out errorMessage))
                        {
                            // DoDeleteLogin sets a message whenever it returns false, so result
                            // becomes false here. The message is then overwritten by the
                            // CheckDatabaseExists call that follows.
                            result = (errorMessage == null);
                        }
                        if (DatabasePCUtils.CheckDatabaseExists(sqlConnection, DatabasePCConnection.ServerDatabaseName, out errorMessage))
                        {
                            // The && short-circuits: after a failed login drop, DoDeleteDatabase
                            // is not called at all and the database is kept.
                            result = result && DatabasePCUtils.DoDeleteDatabase(sqlConnection, out errorMessage);
                        }
                        else
                        {
                            // When the database is already absent, this step counts as success,
                            // but only if the existence check produced no error.
                            result &= (errorMessage == null);
                        }
                        if (errorMessage != null)
                        {
                            Logger.AddErrorToLog(errorMessage);
                        }
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                Logger.AddExceptionToLog(ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Opens CreateDatabaseConnectionString and delegates to the connection overload, which
        /// switches the session into the application database. Errors give 0 together with the full
        /// exception text. The finally calls Close even when Open failed; Close on an unopened
        /// connection does nothing.
        /// </summary>
        public static int CountNonTransferredBookingsMaster(out string errorMessage)
        {
            SqlConnection connection = new SqlConnection(DatabasePCConnection.CreateDatabaseConnectionString);
            try
            {
                connection.Open();
                return DatabasePCUtils.CountNonTransferredBookings(connection, out errorMessage);
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                errorMessage = Logger.GetFullExceptionMessage(ex);
                return 0;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Counts rows of tBookings in schema ServerSchemaName with IsTransferred = 0. A missing
        /// database returns 0 with a null message, and a failed existence check returns 0 with a
        /// message. So 0 means "none pending" only when errorMessage is null.
        /// </summary>
        public static int CountNonTransferredBookings(out string errorMessage)
        {
            errorMessage = null;
            if (!CheckDatabaseExists(DatabasePCConnection.ServerDatabaseName, out errorMessage))
            {
                return 0;
            }
            int result = 0;
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.ServerConnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                        {
                            // Schema and table are concatenated into the text; the schema is not
                            // quoted. COUNT(*) comes back as an int, which the cast relies on.
                            sqlCommand.CommandText = "SELECT COUNT (*) FROM " + DatabasePCConnection.ServerSchemaName + ".tBookings WHERE IsTransferred = 0";
                            result = (int)sqlCommand.ExecuteScalar();
                        }
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                errorMessage = Logger.GetFullExceptionMessage(ex);
            }
            return result;
        }

        /// <summary>
        /// Same count, but on the caller's connection. The USE statement changes the session's
        /// current database, and it stays changed after return, so later commands on this
        /// connection run inside ServerDatabaseName.
        /// </summary>
        public static int CountNonTransferredBookings(SqlConnection connection, out string errorMessage)
        {
            errorMessage = null;
            if (!CheckDatabaseExists(connection, DatabasePCConnection.ServerDatabaseName, out errorMessage))
            {
                return 0;
            }
            int result = 0;
            try
            {
                using (SqlCommand sqlCommand = connection.CreateCommand())
                {
                    sqlCommand.CommandText = "USE " + DatabasePCConnection.ServerDatabaseName;
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.CommandText = "SELECT COUNT (*) FROM " + DatabasePCConnection.ServerSchemaName + ".tBookings WHERE IsTransferred = 0";
                    result = (int)sqlCommand.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                errorMessage = Logger.GetFullExceptionMessage(ex);
            }
            return result;
        }

        /// <summary>
        /// Inserts UpdateIDManualKey with value 0 into tSynchronization. Exceptions are not caught
        /// here; CreateDatabase and InitializeTables catch them.
        /// </summary>
        private static void InitializeSynchronizationTable()
        {
            using (SqlConnection sqlConnection = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                sqlConnection.Open();
                try
                {
                    using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                    {
                        // The two string parts join as ")VALUES" without a space. SQL Server still
                        // parses that, because the parenthesis ends the column list.
                        sqlCommand.CommandText = "INSERT INTO " + DatabasePCConnection.ServerSchemaName + ".tSynchronization (UpdateKey, UpdateValue)" + "VALUES (@updateIDManualKey, @updateIDManualValue)";
                        sqlCommand.Parameters.AddWithValue("@updateIDManualKey", DatabaseConstants.UpdateIDManualKey);
                        sqlCommand.Parameters.AddWithValue("@updateIDManualValue", 0);
                        sqlCommand.ExecuteNonQuery();
                    }
                }
                finally
                {
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Runs the database script file over CreateDatabaseConnectionString and records in
        /// databaseCreated whether any command ran. If the executer throws, the flag keeps its
        /// previous value and the exception goes to the caller.
        /// </summary>
        private static int CreateDatabaseAndTables()
        {
            SqlScriptExecuter sqlScriptExecuter = new SqlScriptExecuter(DatabasePCConnection.CreateDatabaseConnectionString);
            int commandCount = sqlScriptExecuter.Execute(FilenameCreateDatabaseSqlScript);
            databaseCreated = (commandCount > 0);
            return commandCount;
        }

        /// <summary>
        /// Same as the file variant, but runs the SQL text supplied by the caller.
        /// </summary>
        private static int CreateDatabaseAndTables(string sqlString)
        {
            SqlScriptExecuter sqlScriptExecuter = new SqlScriptExecuter(DatabasePCConnection.CreateDatabaseConnectionString);
            int commandCount = sqlScriptExecuter.ExecuteSQLString(sqlString);
            databaseCreated = (commandCount > 0);
            return commandCount;
        }

        /// <summary>
        /// Runs over ServerConnectionString, which points into the application database, so the
        /// database must exist before this is called.
        /// </summary>
        private static int CreateStoredProcedures()
        {
            SqlScriptExecuter sqlScriptExecuter = new SqlScriptExecuter(DatabasePCConnection.ServerConnectionString);
            return sqlScriptExecuter.Execute(FilenameCreateProcedureSqlScript);
        }

        private static int CreateStoredProcedures(string sqlString)
        {
            SqlScriptExecuter sqlScriptExecuter = new SqlScriptExecuter(DatabasePCConnection.ServerConnectionString);
            return sqlScriptExecuter.ExecuteSQLString(sqlString);
        }

        /// <summary>
        /// Three steps in order. SINGLE_USER WITH ROLLBACK IMMEDIATE disconnects other sessions and
        /// rolls back their open transactions. USE master moves this session out of the target
        /// database, which cannot be dropped while this session is using it. Then DROP DATABASE
        /// runs. If a later step fails, the earlier ones stay in effect, for example the database
        /// remains in single-user mode.
        /// </summary>
        private static bool DoDeleteDatabase(SqlConnection connection, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                SqlCommand sqlCommand = connection.CreateCommand();
                // The database name is formatted into the statement unquoted, as in the other DDL
                // built in this class.
                sqlCommand.CommandText = string.Format("ALTER DATABASE {0} SET SINGLE_USER WITH ROLLBACK IMMEDIATE", DatabasePCConnection.ServerDatabaseName);
                sqlCommand.ExecuteNonQuery();
                Logger.AddToLog(string.Format("DoDeleteDatabase: SQL-Cmd {0} ok", sqlCommand.CommandText));
                sqlCommand.CommandText = "USE master";
                sqlCommand.ExecuteNonQuery();
                Logger.AddToLog(string.Format("DoDeleteDatabase: SQL-Cmd {0} ok", sqlCommand.CommandText));
                sqlCommand.CommandText = "DROP DATABASE " + DatabasePCConnection.ServerDatabaseName;
                sqlCommand.ExecuteNonQuery();
                Logger.AddToLog(string.Format("DoDeleteDatabase: SQL-Cmd {0} ok", sqlCommand.CommandText));
                return true;
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// On a SqlException it checks again whether the login is still listed. If it is now absent
        /// from a list the caller is allowed to see in full, the drop counts as done: the result is
        /// true and errorMessage is reset to null. If the login is still present, or presence
        /// cannot be determined, the method returns false with the original message.
        /// </summary>
        private static bool DoDeleteLogin(SqlConnection connection, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                // DROP LOGIN fails while that login has open sessions. ClearAllPools releases this
                // process's idle pooled connections, including any opened as that login, before
                // the drop is tried.
                SqlConnection.ClearAllPools();
                SqlCommand sqlCommand = connection.CreateCommand();
                try
                {
                    sqlCommand.CommandText = "DROP LOGIN " + DatabasePCConnection.ServerLoginUsername;
                    sqlCommand.ExecuteNonQuery();
                    Logger.AddToLog(string.Format("DoDeleteLogin: SQL-Cmd {0} ok", sqlCommand.CommandText));
                    return true;
                }
                catch (SqlException ex)
                {
                    errorMessage = ex.Message;
                    Logger.AddExceptionToLog(ex);
                    Logger.AddToLog(string.Format("DoDeleteLogin Fehler bei: {0}, war schon gelöscht oder noch bestehende Verbindungen?", sqlCommand.CommandText));
                    string checkMessage;
                    // The check's own message is not used; only its true or false result decides
                    // between false and "already deleted".
                    if (DatabasePCUtils.DatabaseLoginTimemasterExistsOrCanNotBeDetermined(out checkMessage))
                    {
                        return false;
                    }
                    errorMessage = null;
                    return true;
                }
            }
            catch (Exception ex2)
            {
                Logger.AddExceptionToLog(ex2);
                errorMessage = ex2.Message;
                return false;
            }
        }

        /// <summary>
        /// Switches the connection into the application database and drops the database user named
        /// ServerLoginUsername. On a SqlException it returns false with the full exception chain.
        /// The session stays in the application database either way.
        /// </summary>
        private static bool DoDeleteUser(SqlConnection connection, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                SqlCommand sqlCommand = connection.CreateCommand();
                try
                {
                    sqlCommand.CommandText = "USE " + DatabasePCConnection.ServerDatabaseName;
                    sqlCommand.ExecuteNonQuery();
                    Logger.AddToLog(string.Format("DoDeleteUser: SQL-Cmd {0} ok", sqlCommand.CommandText));
                    sqlCommand.CommandText = "DROP USER " + DatabasePCConnection.ServerLoginUsername;
                    sqlCommand.ExecuteNonQuery();
                    Logger.AddToLog(string.Format("DoDeleteUser: SQL-Cmd {0} ok", sqlCommand.CommandText));
                    return true;
                }
                catch (SqlException ex)
                {
                    Logger.AddToLog(string.Format("DoDeleteUser SQL-Exception bei: {0}, war schon gelöscht?", sqlCommand.CommandText));
                    errorMessage = Logger.GetFullExceptionMessage(ex);
                    Logger.AddToLog(errorMessage);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
                errorMessage = ex.Message;
                return false;
            }
        }

        #endregion create,delete database

        #region SA account

        /// <summary>
        /// Built once, when the type is initialized, from ServerDBSource at that moment. Later
        /// changes to ServerDBSource do not reach this string. No Initial Catalog is given, so the
        /// login's default database applies.
        /// </summary>
        private static string SAconnectionString = "Data Source=" + DatabasePCConnection.ServerDBSource + "; User ID = SA; Password = <SA_PASSWORD>";

        /// <summary>
        /// Opens a connection as SA and lists databases. The result is true only if that query
        /// raised no error. A refused login, or any other exception, is logged as a plain message
        /// and gives false.
        /// </summary>
        public static bool IsSaAccountActivated()
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(SAconnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        string errorMessage;
                        // Listing databases serves only as a probe that the SA session works;
                        // whether master is found is ignored, and only errorMessage counts.
                        CheckDatabaseExists(sqlConnection, "master", out errorMessage);
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            Logger.AddToLog("SQL-Anmeldung SA-Konto zugelassen!");
                            return true;
                        }
                        Logger.AddToLog("SQL-Anmeldung SA-Konto nicht zugelassen: errorMessage=" + errorMessage);
                        return false;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddToLog("SQL-Anmeldung SA-Konto nicht zugelassen: exception=" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Disables the SA login using an SA session, so SA must still be usable at this point. On
        /// failure the error is logged and the message is returned with false.
        /// </summary>
        public static bool DeactivateSaAccount(out string errorMessage)
        {
            errorMessage = null;
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(SAconnectionString))
                {
                    sqlConnection.Open();
                    try
                    {
                        using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                        {
                            sqlCommand.CommandText = "ALTER LOGIN SA DISABLE";
                            sqlCommand.ExecuteNonQuery();
                            return true;
                        }
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog("DeactivateSysAdminAccount failed: " + ex.Message);
                errorMessage = ex.Message;
                return false;
            }
        }

        #endregion SA account

        #region Output

        /// <summary>
        /// Writes to the normal log with a "DB: " prefix in every build, unlike the DebugPrint
        /// methods below.
        /// </summary>
        public static void StaticLogItRelease(string text)
        {
      IXSALIA.Logging.Logger.AddToLog("DB: " + text);
        }

        /// <summary>
        /// Same "DB: " prefix, but written as an error entry.
        /// </summary>
        public static void StaticLogErrorRelease(string text)
        {
      IXSALIA.Logging.Logger.AddErrorToLog("DB: " + text);
        }

        /// <summary>
        /// ConditionalAttribute("DEBUG") makes the compiler drop every call, including the
        /// evaluation of its arguments, when DEBUG is not defined. Only a start and end marker per
        /// table name is logged; no table contents.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("DEBUG")]
        public static void DebugPrintDataSet(DataSet databaseSet)
        {
            try
            {
                foreach (DataTable table in databaseSet.Tables)
                {
                  IXSALIA.Logging.Logger.AddToLog(String.Format("DB: Start Table {0}", table.TableName));
                  IXSALIA.Logging.Logger.AddToLog(String.Format("DB: End Table {0}", table.TableName));
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
            }
        }

        /// <summary>
        /// Also compiled away without DEBUG. It logs a start and end marker for each row, without
        /// the row's values.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("DEBUG")]
        public static void DebugPrintTable(DataTable table)
        {
            try
            {
                foreach (DataRow row in table.Rows)
                {
                    IXSALIA.Logging.Logger.AddToLog(String.Format("DB: Start Row"));
                    IXSALIA.Logging.Logger.AddToLog(String.Format("DB: End Row"));
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
            }
        }

        /// <summary>
        /// Logs each column as name followed by value, because the format places argument {1}, the
        /// column name, first; for example "DB:   Count: 5". Also removed from non-DEBUG builds.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("DEBUG")]
        private static void DebugPrintRow(DataTable table, DataRow row)
        {
            try
            {
                foreach (DataColumn column in table.Columns)
                {
                  IXSALIA.Logging.Logger.AddToLog(String.Format("DB:   {1}: {0}", row[column], column.ColumnName));
                }
            }
            catch (Exception ex)
            {
                Logger.AddExceptionToLog(ex);
            }
        }

        #endregion

        #region Permission handling

        /// <summary>
        /// Reads up to the first four bytes as a little-endian unsigned number and compares it with
        /// recordPermission. For example, {0x01, 0x02} gives 1 + (2 &lt;&lt; 8) = 513, so it
        /// matches 513. Bytes after the fourth are ignored. A null array returns false, and an
        /// empty array throws IndexOutOfRangeException when index 0 is read.
        /// </summary>
        public static bool IsPermission(byte[] sqlPermission, UInt32 recordPermission)
        {
            // Fast exit
            if (sqlPermission == null) return false;

            int length = System.Math.Min(4, sqlPermission.Length);
            UInt32 sqlValue = sqlPermission[0];

            // Calculate value of SQL permission
            for (int i = 1; i < length; ++i)
            {
                // The shifted byte is an int, so i = 3 with a byte of 0x80 or above yields a
                // negative value; for example, 0x80 << 24 is int.MinValue. In the default
                // unchecked context the cast back to UInt32 keeps the bit pattern, 0x80000000. The
                // bytes occupy separate bit ranges, so += behaves like a bitwise OR.
                sqlValue += (UInt32)(sqlPermission[i] << (i * 8));
            }
            return (sqlValue == recordPermission);
        }

        public static bool IsPermission(byte[] sqlPermission, byte[] recordPermission)
        {
            // Fast exit
            if (sqlPermission == null || recordPermission == null) return false;

            // Compares the two arrays over their common length. The extra bytes of the longer one
            // must all be zero, so {1, 2} equals {1, 2, 0, 0} but not {1, 2, 0, 1}. Two empty
            // arrays compare as equal, and either one being null gives false.
            int length = System.Math.Min(sqlPermission.Length, recordPermission.Length);
            for (int index = 0; index < length; ++index)
            {
                if (sqlPermission[index] != recordPermission[index])
                {
                    return false;
                }
            }
            // Check if remaining bytes are all zero
            if (sqlPermission.Length > length)
            {
                // Trailing zero bytes do not change a little-endian value, so arrays of different
                // widths that hold the same number compare as equal.
                for (int index = length; index < sqlPermission.Length; ++index)
                {
                    if (sqlPermission[index] != 0)
                        return false;
                }
            }
            else if (recordPermission.Length > length)
            {
                for (int index = length; index < recordPermission.Length; ++index)
                {
                    if (recordPermission[index] != 0)
                        return false;
                }
            }
            return true;
        }

        #endregion

    }
}
