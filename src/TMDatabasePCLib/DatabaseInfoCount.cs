/*
 * Gathers a snapshot of row counts for ten TimeMaster tables, plus counts of database functions
 * and tables, into public fields of a value type. Update zeroes every field and turns the
 * connection's KeepServerConnectionOpen flag on while the twelve queries run through DatabasePC.
 * It then restores the caller's flag. Failures are logged and reported as false rather than
 * thrown.
 */
namespace TMDatabasePCLib
{
    #region Using Directives

    using IXSALIA.Logging;

    #endregion Using Directives

    /// <summary>
    /// Because this is a struct, Update must be called on a variable rather than on a copy for the
    /// filled counts to reach the caller.
    /// </summary>
    public struct DatabaseInfoCount
    {
        public int CountAssignedMedia;

        public int CountAttendanceBoard;

        public int CountAttendanceName;

        public int CountAttendanceStatus;

        public int CountBookings;

        public int CountPermissions;

        public int CountStaffMasterData;

        public int CountDatabaseFunctions;

        public int CountDatabaseTables;

        public int CountStaffInfoData;

        public int CountTerminalTextData;

        public int CountTerminal;

        public bool Update(DatabasePCConnection dbConnection)
        {
            // Zeroing first means a failed run keeps only the counts read before the failure; for
            // example, if the tBookings query throws, the four fields filled above it keep their
            // values and the rest stay 0.
            ResetCounts();
            bool keepServerConnectionOpen = dbConnection.KeepServerConnectionOpen;
            // The flag stays true while the queries run; the previous line saved the original
            // value so the finally block can put it back.
            dbConnection.KeepServerConnectionOpen = true;
            try
            {
                // With the default schema the table name becomes "TimeMaster.tAssignedMedia".
                CountAssignedMedia = DatabasePC.SelectCountFromTable(dbConnection, DatabasePCConnection.ServerSchemaName + '.' + "tAssignedMedia");
                CountAttendanceBoard = DatabasePC.SelectCountFromTable(dbConnection, DatabasePCConnection.ServerSchemaName + '.' + "tAttendanceBoard");
                CountAttendanceName = DatabasePC.SelectCountFromTable(dbConnection, DatabasePCConnection.ServerSchemaName + '.' + "tAttendanceName");
                CountAttendanceStatus = DatabasePC.SelectCountFromTable(dbConnection, DatabasePCConnection.ServerSchemaName + '.' + "tAttendanceStatus");
                CountBookings = DatabasePC.SelectCountFromTable(dbConnection, DatabasePCConnection.ServerSchemaName + '.' + "tBookings");
                CountPermissions = DatabasePC.SelectCountFromTable(dbConnection, DatabasePCConnection.ServerSchemaName + '.' + "tPermissions");
                CountStaffMasterData = DatabasePC.SelectCountFromTable(dbConnection, DatabasePCConnection.ServerSchemaName + '.' + "tStaffMasterData");
                CountStaffInfoData = DatabasePC.SelectCountFromTable(dbConnection, DatabasePCConnection.ServerSchemaName + '.' + "tStaffInfoData");
                CountTerminal = DatabasePC.SelectCountFromTable(dbConnection, DatabasePCConnection.ServerSchemaName + '.' + "tTerminal");
                CountTerminalTextData = DatabasePC.SelectCountFromTable(dbConnection, DatabasePCConnection.ServerSchemaName + '.' + "tTerminalText");
                CountDatabaseFunctions = DatabasePC.CountDatabaseFunctions(dbConnection);
                CountDatabaseTables = DatabasePC.CountDatabaseTables(dbConnection);

                return true;
            }
            catch (System.Exception e)
            {
                Logger.AddExceptionToLog(e);
                return false;
            }
            finally
            {
                // Restoring a false value goes through the property setter, which closes the
                // server connection.
                dbConnection.KeepServerConnectionOpen = keepServerConnectionOpen;
            }
        }

        /// <summary>
        /// Update also calls this before it queries.
        /// </summary>
        public void ResetCounts()
        {
            CountAssignedMedia = 0;
            CountAttendanceBoard = 0;
            CountAttendanceName = 0;
            CountAttendanceStatus = 0;
            CountBookings = 0;
            CountPermissions = 0;
            CountStaffMasterData = 0;
            CountDatabaseTables = 0;
            CountDatabaseFunctions = 0;
            CountStaffInfoData = 0;
            CountTerminal = 0;
            CountTerminalTextData = 0;
        }
    }
}
