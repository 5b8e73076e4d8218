/*
 * Reads and writes a SQL Server database of time bookings, staff master data, permissions,
 * attendance boards, terminal texts and key/value settings, and exports chosen tables to a
 * compressed sync file. Most read methods open a short-lived SqlConnection from
 * DatabasePCConnection.ServerConnectionString. The merge methods instead fill DataTables through
 * SqlDataAdapter and SqlCommandBuilder pairs on the shared DatabasePCConnection, change only the
 * cells that differ, and write back with Update. Incremental readers select rows whose UpdateID
 * lies in (min, max], a counter that database triggers advance in tSynchronization, and many can
 * read a matching _Tombstone table to learn about deletions. The constructor creates missing
 * tables and triggers before any other call can run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using TMCommonLib;
using TMCommonLib.Data;

using TMWinHelperLib.LeserdatenImport;

namespace TMDatabasePCLib
{
    /// <summary>
    /// An instance owns one DatabasePCConnection plus cached commands and adapters built on it. The
    /// constructor talks to the database at once, so creating an instance fails when the server
    /// cannot be reached. The static members near the end take a connection from the caller, or
    /// create their own, and never touch instance state.
    /// </summary>
    public class DatabasePC : IDisposable
    {
        #region fields

        /// <summary>
        /// Shared connection wrapper used by the schema checks, the cached delete command, the
        /// adapter-based merge methods and Dispose. The per-call readers do not use it; they open
        /// their own SqlConnection from the static connection string, so they work whatever state
        /// this one is in.
        /// </summary>
        private DatabasePCConnection dbConnection = new DatabasePCConnection();

        /// <summary>
        /// The three booking adapters are built once in the constructor on the shared connection
        /// and released in Dispose. They cover a staff member's unsent bookings, the distinct
        /// StaffIDs that have unsent bookings, and transferred bookings within a time range.
        /// </summary>
        private SqlDataAdapter adapterNewBookings = null;
        private SqlDataAdapter adapterNewBookingsDistinctStaffID = null;
        private SqlDataAdapter adapterAddOldBookings = null;
        
        /// <summary>
        /// Set once the managed resources have been released, so a second Dispose call, or the
        /// finalizer running after Dispose, finds it true and does nothing.
        /// </summary>
        private bool disposed = false;
        private SqlCommand updateCmd = null;
        /// <summary>
        /// Reused by every DeleteBookingsOlderThan call. The statement text and parameter types are
        /// fixed in the constructor, and only the two parameter values change between calls.
        /// </summary>
        private SqlCommand deleteBookingsOlderThanCmd = null;
        /// <summary>
        /// Reused by DeleteTransferredTimeBooking. It identifies one booking by MediaID, MediaType,
        /// BookingTimestamp and DeviceID, and it only matches rows already flagged as transferred.
        /// </summary>
        private SqlCommand deleteBookingCmd = null;

        /// <summary>
        /// Supplies the MediaType half of the (MediaID, MediaType) key. StoreStaffMasterData and
        /// UpdateStaffMasterData use it to look up or create tAssignedMedia rows.
        /// </summary>
        private int mediaType;

        #endregion

        #region SQL Statements

        /// <summary>
        /// Builds an adapter over one staff member's bookings that are not yet transferred, oldest
        /// first. The attached SqlCommandBuilder derives an UPDATE from the select, so rows edited
        /// in a filled table, for example IsTransferred, can be sent back with Update.
        /// </summary>
        private SqlDataAdapter CreateAdapterNewBookings()
        {
            SqlCommand cmd = dbConnection.ServerConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT MediaID, MediaType, StaffID, DepartmentID, RebookedDepartmentID, CompanyID, BookingTimestamp, BookingType, DeviceID, IsEdited, IsTransferred FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings " +
                "WHERE (IsTransferred = 0 AND StaffID = @StaffID) ORDER BY BookingTimestamp ASC";

            // The parameter is declared without a value. The caller must set
            // Parameters["@StaffID"].Value before Fill; a parameter left without a value is not
            // sent, and SQL Server then rejects the query.
            cmd.Parameters.Add("@StaffID", SqlDbType.Int);

            SqlDataAdapter a = new SqlDataAdapter(cmd);
            // The builder can produce the UPDATE only when the selected columns include the
            // table's primary key or a unique column; otherwise GetUpdateCommand throws. The
            // column list must therefore keep the key columns of tBookings.
            SqlCommandBuilder builder = new SqlCommandBuilder(a);

            a.UpdateCommand = builder.GetUpdateCommand();

            return a;
        }

        /// <summary>
        /// Returns an adapter that lists each StaffID with at least one untransferred booking
        /// exactly once. For example, DISTINCT collapses five pending bookings of staff 12 into one
        /// row containing 12. No builder is attached, so the adapter only reads.
        /// </summary>
        private SqlDataAdapter CreateAdapterNewBookingsDistinctStaffID()
        {
            SqlCommand cmd = dbConnection.ServerConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT DISTINCT StaffID FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings WHERE (IsTransferred= 0)";

            SqlDataAdapter a = new SqlDataAdapter(cmd);

            return a;
        }

        /// <summary>
        /// Adapter for one staff member's transferred bookings between two timestamps, newest
        /// first. Both bounds are inclusive. No builder is attached, so it only reads.
        /// </summary>
        private SqlDataAdapter CreateAdapterAddOldBookings()
        {
            SqlCommand cmd = dbConnection.ServerConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT MediaID, MediaType, StaffID, DepartmentID, RebookedDepartmentID, CompanyID, BookingTimestamp, BookingType, DeviceID, IsEdited, IsTransferred FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings " +
                "WHERE ( StaffID= @StaffID AND IsTransferred = 1 AND BookingTimestamp >= @FirstStamp AND BookingTimestamp <= @LastStamp) ORDER BY BookingTimestamp DESC";

            // All three parameters are declared with types but no values; the caller fills them
            // before each Fill.
            cmd.Parameters.Add("@StaffID", SqlDbType.Int);
            cmd.Parameters.Add("@FirstStamp", SqlDbType.DateTime);
            cmd.Parameters.Add("@LastStamp", SqlDbType.DateTime);

            SqlDataAdapter a = new SqlDataAdapter(cmd);

            return a;
        }

        /// <summary>
        /// Adapter over every row of tStaffMasterData. The merge methods fill a table from it, edit
        /// rows and call Update, which sends one statement per added, modified or deleted row. The
        /// builder stays attached to the adapter, so Update can still generate a DELETE for rows
        /// marked deleted, which StoreStaffMasterData and DeleteStaffMasterData rely on.
        /// </summary>
        private SqlDataAdapter GetAdapterAllStaffMasterData()
        {
            SqlCommand cmd = dbConnection.ServerConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT StaffID, DisplayName, Balance, SumPresence, VacationEntitlement, RemainingVacationDays, DepartmentID, CompanyID, StaffMessage, PreviousDay1, PreviousDay2, PreviousDay3, PreviousDay4, ShowDailyBalancesPreviousDays" + 
                " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tStaffMasterData";

            SqlDataAdapter a = new SqlDataAdapter(cmd);
            SqlCommandBuilder builder = new SqlCommandBuilder(a);
            a.UpdateCommand = builder.GetUpdateCommand();
            a.InsertCommand = builder.GetInsertCommand();

            return a;
        }

        /// <summary>
        /// Adapter over tStaffInfoData, built the same way. UpdateID is not selected because the
        /// table's insert/update trigger stamps it on every written row, so rows written through
        /// this adapter get their UpdateID from the database.
        /// </summary>
        private SqlDataAdapter GetAdapterAllStaffInfo()
        {
            SqlCommand cmd = dbConnection.ServerConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT StaffID, UrlAnsprGesamt, UrlAnsprNormal, UrlAnsprRestVJ, UrlAnsprZusatz, UrlAusbezahlt, UrlGenommen, UrlGeplant" +
                " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tStaffInfoData";

            SqlDataAdapter a = new SqlDataAdapter(cmd);
            SqlCommandBuilder builder = new SqlCommandBuilder(a);
            a.UpdateCommand = builder.GetUpdateCommand();
            a.InsertCommand = builder.GetInsertCommand();

            return a;
        }

        /// <summary>
        /// Adapter over tAssignedMedia. The merge methods call Rows.Find with a (MediaID,
        /// MediaType) pair, which works only if FillSchema loads exactly those two columns as the
        /// table's primary key.
        /// </summary>
        private SqlDataAdapter GetAdapterAllAssignedMedia()
        {
            SqlCommand cmd = dbConnection.ServerConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT StaffID, MediaID, MediaType, ValidFrom, ValidTo FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAssignedMedia";

            SqlDataAdapter a = new SqlDataAdapter(cmd);
            SqlCommandBuilder builder = new SqlCommandBuilder(a);
            a.UpdateCommand = builder.GetUpdateCommand();
            a.InsertCommand = builder.GetInsertCommand();

            return a;
        }

        /// <summary>
        /// Adapter over tPermissions. The merge methods find rows by StaffID alone, so that column
        /// must be the key FillSchema loads.
        /// </summary>
        private SqlDataAdapter GetAdapterAllPermissions()
        {
            SqlCommand cmd = dbConnection.ServerConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT StaffID, TerminalPermission, RegularTerminal1, RegularTerminal2, RegularTerminal3, OfficialAbsenceAllowed, AttendanceBoardAllowed, " +
                "DoorOpenerAllowed, DoorOpenerPermission, DoorOpenerCode, SwitchBoardDefinitionID FROM " + DatabasePCConnection.ServerSchemaName + "." + "tPermissions";

            SqlDataAdapter a = new SqlDataAdapter(cmd);
            SqlCommandBuilder builder = new SqlCommandBuilder(a);
            a.UpdateCommand = builder.GetUpdateCommand();
            a.InsertCommand = builder.GetInsertCommand();

            return a;
        }

        /// <summary>
        /// Adapter over tAttendanceStatus. The merge methods use it only to add a default status
        /// row for new staff and to delete rows of removed staff.
        /// </summary>
        private SqlDataAdapter GetAdapterAllAttendanceStatus()
        {
            SqlCommand cmd = dbConnection.ServerConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT StaffID, AttendanceStatus FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAttendanceStatus";

            SqlDataAdapter a = new SqlDataAdapter(cmd);
            SqlCommandBuilder builder = new SqlCommandBuilder(a);
            a.UpdateCommand = builder.GetUpdateCommand();
            a.InsertCommand = builder.GetInsertCommand();

            return a;
        }

        /// <summary>
        /// Adapter over tAttendanceBoard whose select command is enlisted in the given transaction.
        /// SqlClient refuses to run a command on a connection with a pending local transaction
        /// unless the command carries that transaction.
        /// </summary>
        private SqlDataAdapter GetAdapterAllAttendanceBoard(SqlTransaction transaction)
        {
            SqlCommand cmd = dbConnection.ServerConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT BoardID, Position, StaffID FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAttendanceBoard";
            cmd.Transaction = transaction;

            SqlDataAdapter a = new SqlDataAdapter(cmd);
            SqlCommandBuilder builder = new SqlCommandBuilder(a);
            a.UpdateCommand = builder.GetUpdateCommand();
            a.InsertCommand = builder.GetInsertCommand();

            return a;
        }

        /// <summary>
        /// Adapter over tAttendanceName. StoreAttendanceBoardNames fills it without FillSchema and
        /// finds rows through Select, so no primary key needs to be loaded into the DataTable.
        /// </summary>
        private SqlDataAdapter GetAdapterAllAttendanceName()
        {
            SqlCommand cmd = dbConnection.ServerConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT BoardID, BoardName, TerminalPermission FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAttendanceName";

            SqlDataAdapter a = new SqlDataAdapter(cmd);
            SqlCommandBuilder builder = new SqlCommandBuilder(a);
            a.UpdateCommand = builder.GetUpdateCommand();
            a.InsertCommand = builder.GetInsertCommand();

            return a;
        }

        /// <summary>
        /// Adapter over tTerminalText. StoreTerminalTextData deletes every loaded row and re-adds
        /// rows, so Update uses the builder's DELETE and INSERT and never its UPDATE.
        /// </summary>
        private SqlDataAdapter GetAdapterAllTerminalTextData()
        {
            SqlCommand cmd = dbConnection.ServerConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT StaffID, Date, Text1, Text2, Text3, Text4, EveryDay FROM " + DatabasePCConnection.ServerSchemaName + "." + "tTerminalText";

            SqlDataAdapter a = new SqlDataAdapter(cmd);
            SqlCommandBuilder builder = new SqlCommandBuilder(a);
            a.UpdateCommand = builder.GetUpdateCommand();
            a.InsertCommand = builder.GetInsertCommand();

            return a;
        }

        #endregion SQL Statements

        #region Properties

        /// <summary>
        /// Passes straight through to the shared connection's flag. Instance methods that work on
        /// the shared connection close it at the end only while this is false. Several merge
        /// methods set it to true and leave it true, so after one of them runs the shared
        /// connection stays open until Dispose.
        /// </summary>
        public bool KeepServerConnectionOpen
        {
            get { return dbConnection.KeepServerConnectionOpen; }
            set { dbConnection.KeepServerConnectionOpen = value; }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Brings the schema up to date before anything else. The three Ensure calls create missing
        /// tables and triggers and widen the settings column; then the cached delete commands and
        /// the three booking adapters are built on the shared connection. The Ensure methods open
        /// that connection and leave it open.
        /// </summary>
        public DatabasePC()
        {
            // tStaffInfoData is created before its tombstone table. Its delete trigger writes into
            // the tombstone table, so deleting staff info works only once both exist, which holds
            // after this call returns.
            EnsureTablesForStaffInfoExist();
            EnsureTableForTerminalTextExists();
            EnsureColumnSizeForSettingsIsBigEnough();

            // Created on the shared connection with no statement text; Dispose releases it.
            updateCmd = dbConnection.ServerConn.CreateCommand();

            deleteBookingsOlderThanCmd = dbConnection.ServerConn.CreateCommand();
            // With @transferred = 1 the OR collapses to IsTransferred = 1, so only sent bookings
            // are deleted. With @transferred = 0 it matches IsTransferred 0 or 1, so every booking
            // older than @timestamp is deleted. Rows whose IsTransferred is NULL match neither
            // case and are never deleted by this command.
            deleteBookingsOlderThanCmd.CommandText = "DELETE FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings WHERE (BookingTimestamp < @timestamp AND (IsTransferred = 1 OR IsTransferred = @transferred));";
            deleteBookingsOlderThanCmd.Parameters.Add("@timestamp", SqlDbType.DateTime);
            deleteBookingsOlderThanCmd.Parameters.Add("@transferred", SqlDbType.Bit);

            deleteBookingCmd = dbConnection.ServerConn.CreateCommand();
            // The IsTransferred = 1 condition leaves an unsent booking with the same four key
            // values in place. DeleteTransferredTimeBooking detects such a booking with a
            // follow-up count.
            deleteBookingCmd.CommandText = "DELETE FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings WHERE (MediaID = @mediaID AND MediaType = @mediaType AND BookingTimestamp = @timestamp AND DeviceID = @deviceID AND IsTransferred = 1);";
            deleteBookingCmd.Parameters.Add("@mediaID", SqlDbType.Int);
            deleteBookingCmd.Parameters.Add("@mediaType", SqlDbType.Int);
            deleteBookingCmd.Parameters.Add("@timestamp", SqlDbType.DateTime);
            deleteBookingCmd.Parameters.Add("@deviceID", SqlDbType.Int);

            // The adapters are kept for the lifetime of the object; Dispose releases them.
            adapterNewBookingsDistinctStaffID = CreateAdapterNewBookingsDistinctStaffID();

            adapterNewBookings = CreateAdapterNewBookings();

            adapterAddOldBookings = CreateAdapterAddOldBookings();
        }

        #endregion Constructor

        /// <summary>
        /// Creates tStaffInfoData with three triggers, and then tStaffInfoData_Tombstone, when they
        /// do not exist. Together the triggers form the change feed that
        /// GetStaffInfoDataFromDBSince reads: every insert or update stamps the row with a fresh
        /// UpdateID, and every delete copies the old row into the tombstone table with a fresh
        /// UpdateID.
        /// </summary>
        private void EnsureTablesForStaffInfoExist()
        {
            string message = string.Empty;

            // Opens the shared connection that the CREATE statements below run on; it is left open
            // for the constructor's later steps.
            dbConnection.OpenServerConnection();

            // Tables are created only when CheckTableExists reports the table missing and leaves
            // message empty. A non-empty message means the check itself failed; then nothing is
            // created, so a failed lookup never leads to CREATE TABLE on a table that may already
            // exist.
            if (!DatabasePCUtils.CheckTableExists("tStaffInfoData", out message) && string.IsNullOrEmpty(message))
            {
                using (SqlCommand cmd = dbConnection.ServerConn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // StaffID is the primary key, so each staff member has at most one info row.
                    // UpdateID is bigint and is written only by the trigger below.
                    cmd.CommandText = "CREATE TABLE " + DatabasePCConnection.ServerSchemaName + ".tStaffInfoData (StaffID int, UrlAnsprNormal float, UrlAnsprZusatz float, UrlAnsprRestVJ float, UrlAnsprGesamt float, UrlAusbezahlt float, UrlGenommen float, UrlGeplant float, UpdateID bigint, " +
                        " PRIMARY KEY (StaffID))";
                    cmd.ExecuteNonQuery();

                    // After an insert, any tombstone for the same StaffID is removed. A staff
                    // member who is deleted and later added again therefore no longer shows up in
                    // the deleted feed.
                    cmd.CommandText = "CREATE TRIGGER " + DatabasePCConnection.ServerSchemaName + ".tStaffInfoData_InsertTrigger ON " + DatabasePCConnection.ServerSchemaName + ".tStaffInfoData " +
                        "AFTER INSERT " +
                        "AS " +
                        "BEGIN " +
                        "  SET NOCOUNT ON; " +

                        "  DELETE FROM " + DatabasePCConnection.ServerSchemaName + ".tStaffInfoData_Tombstone WHERE StaffID IN (SELECT StaffID FROM inserted); " +

                        "  SET NOCOUNT OFF; " +
                        "END";
                    cmd.ExecuteNonQuery();

                    // Reads the counter stored under UpdateKey 1 in tSynchronization, adds one,
                    // writes it back, and stamps all inserted or updated rows with it. Example:
                    // with the counter at 57, an UPDATE touching three staff rows gives all three
                    // rows UpdateID 58 and leaves the counter at 58.
                    cmd.CommandText = "CREATE TRIGGER " + DatabasePCConnection.ServerSchemaName + ".tStaffInfoData_InsertUpdateTrigger ON " + DatabasePCConnection.ServerSchemaName + ".tStaffInfoData " +
                        "AFTER INSERT, UPDATE " +
                        "AS " +
                        "BEGIN " +
                        "  SET NOCOUNT ON; " +

                        "  DECLARE @UpdateID INT; " +
                        "  SET @UpdateID = (SELECT UpdateValue FROM " + DatabasePCConnection.ServerSchemaName + ".tSynchronization WHERE UpdateKey = 1); " +
                        "  SET @UpdateID = @UpdateID + 1; " +
                        "  UPDATE " + DatabasePCConnection.ServerSchemaName + ".tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1; " +

                        "  UPDATE " + DatabasePCConnection.ServerSchemaName + ".tStaffInfoData SET UpdateID = @UpdateID WHERE StaffID IN (SELECT StaffID FROM inserted); " +

                        "  SET NOCOUNT OFF; " +
                        "END";
                    cmd.ExecuteNonQuery();

                    // Advances the same counter, then replaces the tombstone rows of the deleted
                    // StaffIDs with copies of the deleted rows and stamps them with the new value.
                    // Deleting the old tombstones first keeps the tombstone's StaffID key from
                    // colliding when a staff member is deleted a second time.
                    cmd.CommandText = "CREATE TRIGGER " + DatabasePCConnection.ServerSchemaName + ".tStaffInfoData_DeleteTrigger ON " + DatabasePCConnection.ServerSchemaName + ".tStaffInfoData " +
                        "FOR DELETE " +
                        "AS " +
                        "BEGIN " +
                        "  SET NOCOUNT ON; " +

                        "  DECLARE @UpdateID INT; " +
                        "  SET @UpdateID = (SELECT UpdateValue FROM " + DatabasePCConnection.ServerSchemaName + ".tSynchronization WHERE UpdateKey = 1); " +
                        "  SET @UpdateID = @UpdateID + 1; " +
                        "  UPDATE " + DatabasePCConnection.ServerSchemaName + ".tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1; " +

                        "  DELETE FROM tStaffInfoData_Tombstone WHERE StaffID IN (SELECT StaffID FROM deleted); " +
                        "  INSERT INTO tStaffInfoData_Tombstone(StaffID, UrlAnsprNormal, UrlAnsprZusatz, UrlAnsprRestVJ, UrlAnsprGesamt, UrlAusbezahlt, UrlGenommen, UrlGeplant, UpdateID) SELECT StaffID, UrlAnsprNormal, UrlAnsprZusatz, UrlAnsprRestVJ, UrlAnsprGesamt, UrlAusbezahlt, UrlGenommen, UrlGeplant, UpdateID FROM deleted; " +
                        "  UPDATE tStaffInfoData_Tombstone SET UpdateID = @UpdateID WHERE StaffID IN (SELECT StaffID FROM deleted); " +

                        "  SET NOCOUNT OFF; " +
                        "END";
                    cmd.ExecuteNonQuery();
                }
            }

            // The tombstone table has the same columns and StaffID key as tStaffInfoData but no
            // triggers. The delete trigger fills it, and the insert trigger empties it per
            // StaffID.
            if (!DatabasePCUtils.CheckTableExists("tStaffInfoData_Tombstone", out message) && string.IsNullOrEmpty(message))
            {
                using (SqlCommand cmd = dbConnection.ServerConn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "CREATE TABLE " + DatabasePCConnection.ServerSchemaName + ".tStaffInfoData_Tombstone (StaffID int, UrlAnsprNormal float, UrlAnsprZusatz float, UrlAnsprRestVJ float, UrlAnsprGesamt float, UrlAusbezahlt float, UrlGenommen float, UrlGeplant float, UpdateID bigint, " +
                        " PRIMARY KEY (StaffID))";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates tTerminalText and its trigger when the table is missing. Unlike tStaffInfoData
        /// there is no UpdateID column and no tombstone table. The trigger only advances the shared
        /// counter, so any change to terminal texts moves the global update value forward without
        /// marking which rows changed.
        /// </summary>
        private void EnsureTableForTerminalTextExists()
        {
            string message = string.Empty;

            dbConnection.OpenServerConnection();

            if (!DatabasePCUtils.CheckTableExists("tTerminalText", out message) && string.IsNullOrEmpty(message))
            {
                using (SqlCommand cmd = dbConnection.ServerConn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // The key (StaffID, Date) allows one text per staff member per day.
                    // StoreTerminalTextData gives every-day texts the SQL minimum date, so each
                    // staff member can hold at most one such text. Each of the four text lines
                    // holds up to 25 characters.
                    cmd.CommandText = "CREATE TABLE " + DatabasePCConnection.ServerSchemaName + ".tTerminalText (StaffID int, Date date, EveryDay bit, Text1 nvarchar(25), Text2 nvarchar(25), Text3 nvarchar(25), Text4 nvarchar(25), " +
                        " PRIMARY KEY (StaffID, Date))";
                    cmd.ExecuteNonQuery();

                    // A single trigger covers INSERT, UPDATE and DELETE. A statement that touches
                    // many rows still advances the counter by exactly one.
                    cmd.CommandText = "CREATE TRIGGER " + DatabasePCConnection.ServerSchemaName + ".tTerminalText_InsertUpdateDeleteTrigger ON " + DatabasePCConnection.ServerSchemaName + ".tTerminalText " +
                        "AFTER INSERT, UPDATE, DELETE " +
                        "AS " +
                        "BEGIN " +
                        "  SET NOCOUNT ON; " +

                        "  DECLARE @UpdateID INT; " +
                        "  SET @UpdateID = (SELECT UpdateValue FROM " + DatabasePCConnection.ServerSchemaName + ".tSynchronization WHERE UpdateKey = 1); " +
                        "  SET @UpdateID = @UpdateID + 1; " +
                        "  UPDATE " + DatabasePCConnection.ServerSchemaName + ".tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1; " +

                        "  SET NOCOUNT OFF; " +
                        "END";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Widens tSettings.Value to NVARCHAR(1000) when its declared maximum length is smaller, so
        /// longer setting values fit. Unlike the other two Ensure methods, it acts only when the
        /// table already exists and never creates it.
        /// </summary>
        private void EnsureColumnSizeForSettingsIsBigEnough()
        {
            string message = string.Empty;

            dbConnection.OpenServerConnection();

            if (DatabasePCUtils.CheckTableExists("tSettings", out message) && string.IsNullOrEmpty(message))
            {
                using (SqlCommand cmd = dbConnection.ServerConn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // INFORMATION_SCHEMA.COLUMNS reports the declared length in characters for the
                    // Value column of tSettings.
                    cmd.CommandText = "SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE COLUMN_NAME = 'Value' AND TABLE_NAME = 'tSettings'";
                    int max = (int)cmd.ExecuteScalar();
                    // Example: a column declared NVARCHAR(255) returns 255, which is below 1000,
                    // so the ALTER runs and the change is logged. A column of 1000 or more
                    // characters is left alone. The int cast above requires the query to find the
                    // column.
                    if (max < 1000)
                    {
                        IXSALIA.Logging.Logger.AddToLog("Erhöhe maximale Größe für Einstellungen in Settingstabelle");
                        cmd.CommandText = "ALTER TABLE " + DatabasePCConnection.ServerSchemaName + ".tSettings ALTER COLUMN Value NVARCHAR(1000)";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        #region Destructor

        /// <summary>
        /// Finalizer path. Passing false sets only the disposed flag; the connection, commands and
        /// adapters are managed objects and are left to their own finalization.
        /// </summary>
        ~DatabasePC()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the shared connection, the cached commands and the adapters, then suppresses
        /// the finalizer because nothing is left for it to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // The connection is closed first, then the commands and adapters built on it
                    // are disposed; none of them is used again after this point.
                    dbConnection.CloseServerConnection();
                    
                    updateCmd.Dispose();
                    deleteBookingsOlderThanCmd.Dispose();

                    adapterNewBookings.Dispose();
                    adapterNewBookingsDistinctStaffID.Dispose();
                    adapterAddOldBookings.Dispose();
                }

                this.disposed = true;
            }
        }

        #endregion Destructor

        #region CheckFields

        /// <summary>
        /// Answers whether tBookings holds any row older than now minus the given duration, using
        /// its own connection so the shared one is not disturbed. Any failure is logged and
        /// reported as true, so DeleteBookingsOlderThan still attempts the delete instead of
        /// skipping it.
        /// </summary>
        public bool BookingsExistInDatabaseOlderThan(TimeSpan duration)
        {
            bool result;

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT COUNT(*) FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings " +
                            "WHERE (BookingTimestamp < @timestamp)";
                        // The cutoff is now minus the duration in seconds. A duration of 30 days
                        // is 2,592,000 seconds, so with the clock at noon the cutoff is noon 30
                        // days earlier, and a booking one minute before that counts.
                        DateTime deleteBefore = DateTime.Now.AddSeconds(-(duration.TotalSeconds));
                        cmd.Parameters.Add("@timestamp", SqlDbType.DateTime);
                        cmd.Parameters["@timestamp"].Value = deleteBefore;

                        object o = cmd.ExecuteScalar();
                        try
                        {
                            // COUNT(*) arrives as an int, so 0 gives false and any higher count
                            // gives true. If the scalar cannot be cast, the result also defaults
                            // to true.
                            result = (int)o != 0;
                        }
                        catch
                        {
                            result = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                    // Errors in opening the command or running the query also report true,
                    // matching the rule that doubt leads to an attempted delete.
                    result = true;
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up one staff member's attendance status on a private connection. With no row, the
        /// initial Out value is returned; with several rows, the last one read wins. Any error is
        /// logged together with the StaffID, and the value read so far is returned.
        /// </summary>
        public int GetAttendanceStatusForStaffId(int staffID)
        {
            int status = (int)IXSALIA.Industrial.Timemaster.Common.AttendanceBoardStatus.Out;
            
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = string.Format("SELECT AttendanceStatus FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAttendanceStatus WHERE (StaffID = {0})", staffID);
                        SqlDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                status = reader.GetInt32(0);
                            }
                        }
                        finally
                        {
                            // The reader is closed in finally so it is released even when GetInt32
                            // throws on an unexpected column type. The connection is closed
                            // separately in the outer finally.
                            if (reader != null)
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddErrorToLog(string.Format("GetAttendanceStatusForStaffId {0}", staffID));
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    conn.Close();
                }
            }

            return status;
        }

        /// <summary>
        /// Returns the attendance statuses whose UpdateID lies in (minUpdateID, maxUpdateID],
        /// ordered by StaffID. Example: a terminal that last synced at 120, with the current value
        /// at 130, asks for (120, 130] and receives rows stamped 121 through 130 but none stamped
        /// 120. On error the list gathered so far is returned after logging.
        /// </summary>
        public List<IXSALIA.Industrial.Timemaster.Common.AttendanceStatus> GetAttendanceStatusFromDB(long minUpdateID, long maxUpdateID)
        {
            List<IXSALIA.Industrial.Timemaster.Common.AttendanceStatus> result = new List<IXSALIA.Industrial.Timemaster.Common.AttendanceStatus>();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT StaffID, AttendanceStatus FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAttendanceStatus WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY StaffID ASC";
                        // AddWithValue infers BIGINT from the long arguments, matching the bigint
                        // UpdateID column.
                        cmd.Parameters.AddWithValue("@minUpdateID", minUpdateID);
                        cmd.Parameters.AddWithValue("@maxUpdateID", maxUpdateID);

                        SqlDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                IXSALIA.Industrial.Timemaster.Common.AttendanceStatus value = new IXSALIA.Industrial.Timemaster.Common.AttendanceStatus();
                                value.StaffID = reader.GetInt32(0);
                                value.Status = reader.GetInt32(1);
                                result.Add(value);
                            }
                        }
                        finally
                        {
                            if (reader != null)
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }
        
        /// <summary>
        /// Reads every terminal text with no update window, so each caller receives the full table.
        /// The four text columns are read with GetString, which throws on NULL. A row with a NULL
        /// text therefore ends the loop, the error is logged, and the rows read up to that point
        /// are returned.
        /// </summary>
        public List<IXSALIA.Industrial.Timemaster.Common.TerminalText> GetTerminTextDataFromDB()
        {
            List<IXSALIA.Industrial.Timemaster.Common.TerminalText> result = new List<IXSALIA.Industrial.Timemaster.Common.TerminalText>();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT StaffID, Date, Text1, Text2, Text3, Text4, EveryDay FROM " + DatabasePCConnection.ServerSchemaName + "." + "tTerminalText";

                        SqlDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                IXSALIA.Industrial.Timemaster.Common.TerminalText value = new IXSALIA.Industrial.Timemaster.Common.TerminalText();
                                value.StaffId = reader.GetInt32(0);
                                value.Date = reader.GetDateTime(1);
                                value.Text1 = reader.GetString(2);
                                value.Text2 = reader.GetString(3);
                                value.Text3 = reader.GetString(4);
                                value.Text4 = reader.GetString(5);
                                value.AtEveryDay = reader.GetBoolean(6);
                                result.Add(value);
                            }
                        }
                        finally
                        {
                            if (reader != null)
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Gibt für den Bereich von minUpdate bis maxUpdate die Namen aus den Tabelle tStaffMaster(_Tombstone) zurück.
        /// </summary>
        /// <param name="minUpdateID">untere Grenze der UpdateID</param>
        /// <param name="maxUpdateID">obere Grenze der UpdateID</param>
        /// <param name="deleted">Zurückzugebende Tabelle: 'false' für Server, 'true' für Tombstone</param>
        /// <returns></returns>
        public List<IXSALIA.Industrial.Timemaster.Common.StaffMasterData> GetStaffMasterDataFromDBSince(long minUpdateID, long maxUpdateID, bool deleted)
        {
            // Reads either live staff rows or their tombstones within the window (min, max]. Both
            // tables share the column list, so one reader loop maps both. DisplayName and
            // StaffMessage may be NULL and become empty strings; every other column is read with a
            // typed getter and must hold a value.
            List<IXSALIA.Industrial.Timemaster.Common.StaffMasterData> result = new List<IXSALIA.Industrial.Timemaster.Common.StaffMasterData>();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        // The column order here fixes the ordinals 0 to 13 used in the reader loop
                        // below, so adding or moving a column means shifting those indices as
                        // well.
                        cmd.CommandText = "SELECT StaffID, DisplayName, Balance, SumPresence, VacationEntitlement, RemainingVacationDays, DepartmentID, CompanyID, StaffMessage, PreviousDay1, PreviousDay2, PreviousDay3, PreviousDay4, ShowDailyBalancesPreviousDays";
                        if (deleted)
                        {
                            cmd.CommandText += " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tStaffMasterData_Tombstone WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY StaffID ASC";
                        }
                        else
                        {
                            cmd.CommandText += " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tStaffMasterData WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY StaffID ASC";
                        }
                        cmd.Parameters.AddWithValue("@minUpdateID", minUpdateID);
                        cmd.Parameters.AddWithValue("@maxUpdateID", maxUpdateID);

                        SqlDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                IXSALIA.Industrial.Timemaster.Common.StaffMasterData value = new IXSALIA.Industrial.Timemaster.Common.StaffMasterData();
                                value.StaffID = reader.GetInt32(0);
                                // IsDBNull is checked first because GetString throws
                                // SqlNullValueException on a NULL; the two nullable text columns
                                // fall back to an empty string.
                                if (!reader.IsDBNull(1))
                                {
                                    value.DisplayName = reader.GetString(1);
                                }
                                else
                                {
                                    value.DisplayName = string.Empty;
                                }
                                value.Balance = reader.GetDouble(2);
                                value.SumPresence = reader.GetDouble(3);
                                value.VacationEntitlement = reader.GetDouble(4);
                                value.RemainingVacationDays = reader.GetDouble(5);
                                value.DepartmentID = reader.GetInt32(6);
                                value.CompanyID = reader.GetInt32(7);
                                if (!reader.IsDBNull(8))
                                {
                                    value.StaffMessage = reader.GetString(8);
                                }
                                else
                                {
                                    value.StaffMessage = string.Empty;
                                }
                                value.PreviousDay1 = reader.GetDouble(9);
                                value.PreviousDay2 = reader.GetDouble(10);
                                value.PreviousDay3 = reader.GetDouble(11);
                                value.PreviousDay4 = reader.GetDouble(12);
                                value.ShowDailyBalancesPreviousDays = reader.GetBoolean(13);
                                result.Add(value);
                            }
                        }
                        finally
                        {
                            if (reader != null)
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Gibt für den Bereich von minUpdate bis maxUpdate die Namen aus den Tabelle tStaffInfoData(_Tombstone) zurück.
        /// </summary>
        /// <param name="minUpdateID">untere Grenze der UpdateID</param>
        /// <param name="maxUpdateID">obere Grenze der UpdateID</param>
        /// <param name="deleted">Zurückzugebende Tabelle: 'false' für Server, 'true' für Tombstone</param>
        /// <returns></returns>
        public List<IXSALIA.Industrial.Timemaster.Common.StaffInfoData> GetStaffInfoDataFromDBSince(long minUpdateID, long maxUpdateID, bool deleted)
        {
            // Same window logic for tStaffInfoData or its tombstone. The selected order (Gesamt,
            // Normal, RestVJ, Zusatz) differs from the order in CREATE TABLE, and the ordinals 1
            // to 7 in the loop follow this select, not the table.
            List<IXSALIA.Industrial.Timemaster.Common.StaffInfoData> result = new List<IXSALIA.Industrial.Timemaster.Common.StaffInfoData>();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT StaffID, UrlAnsprGesamt, UrlAnsprNormal, UrlAnsprRestVJ, UrlAnsprZusatz, UrlAusbezahlt, UrlGenommen, UrlGeplant";
                        if (deleted)
                        {
                            cmd.CommandText += " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tStaffInfoData_Tombstone WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY StaffID ASC";
                        }
                        else
                        {
                            cmd.CommandText += " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tStaffInfoData WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY StaffID ASC";
                        }
                        cmd.Parameters.AddWithValue("@minUpdateID", minUpdateID);
                        cmd.Parameters.AddWithValue("@maxUpdateID", maxUpdateID);

                        SqlDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                IXSALIA.Industrial.Timemaster.Common.StaffInfoData value = new IXSALIA.Industrial.Timemaster.Common.StaffInfoData();
                                value.StaffID = reader.GetInt32(0);
                                value.UrlaubAnspruchGesamt = reader.GetDouble(1);
                                value.UrlaubAnspruchNormal = reader.GetDouble(2);
                                value.UrlaubAnspruchRestVorjahr = reader.GetDouble(3);
                                value.UrlaubAnspruchZusatz = reader.GetDouble(4);
                                value.UrlaubAusbezahlt = reader.GetDouble(5);
                                value.UrlaubGenommen = reader.GetDouble(6);
                                value.UrlaubGeplant = reader.GetDouble(7);
                                result.Add(value);
                            }
                        }
                        finally
                        {
                            if (reader != null)
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Reads board positions or their tombstones within (min, max], ordered by BoardID. There
        /// is no catch block, so unlike the readers above, any database error reaches the caller
        /// after the connection has been closed.
        /// </summary>
        public List<IXSALIA.Industrial.Timemaster.Common.AttendanceBoard> GetAttendanceBoardsFromDBSince(long minUpdateID, long maxUpdateID, bool deleted)
        {
            List<IXSALIA.Industrial.Timemaster.Common.AttendanceBoard> result = new List<IXSALIA.Industrial.Timemaster.Common.AttendanceBoard>();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT BoardID, Position, StaffID";
                        if (deleted)
                        {
                            cmd.CommandText += " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAttendanceBoard_Tombstone WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY BoardID ASC";
                        }
                        else
                        {
                            cmd.CommandText += " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAttendanceBoard WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY BoardID ASC";
                        }
                        cmd.Parameters.AddWithValue("@minUpdateID", minUpdateID);
                        cmd.Parameters.AddWithValue("@maxUpdateID", maxUpdateID);

                        SqlDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                result.Add(new IXSALIA.Industrial.Timemaster.Common.AttendanceBoard()
                                {
                                    BoardID = reader.GetInt32(0),
                                    Position = reader.GetInt32(1),
                                    StaffID = reader.GetInt32(2)
                                });
                            }
                        }
                        finally
                        {
                            if (reader != null)
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Maps permission rows within the update window. TerminalPermission and
        /// DoorOpenerPermission are binary columns read as byte arrays through GetValue, and
        /// DoorOpenerCode is read as a string, so none of them may be NULL. Errors reach the
        /// caller.
        /// </summary>
        public List<IXSALIA.Industrial.Timemaster.Common.Permissions> GetPermissionsFromDBSince(long minUpdateID, long maxUpdateID, bool deleted)
        {
            List<IXSALIA.Industrial.Timemaster.Common.Permissions> result = new List<IXSALIA.Industrial.Timemaster.Common.Permissions>();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT StaffID, TerminalPermission, RegularTerminal1, RegularTerminal2, RegularTerminal3, OfficialAbsenceAllowed, AttendanceBoardAllowed, DoorOpenerAllowed, DoorOpenerPermission, DoorOpenerCode, SwitchBoardDefinitionID";
                        if (deleted)
                        {
                            cmd.CommandText += " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tPermissions_Tombstone WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY StaffID ASC";
                        }
                        else
                        {
                            cmd.CommandText += " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tPermissions WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY StaffID ASC";
                        }
                        cmd.Parameters.AddWithValue("@minUpdateID", minUpdateID);
                        cmd.Parameters.AddWithValue("@maxUpdateID", maxUpdateID);

                        SqlDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                result.Add(new IXSALIA.Industrial.Timemaster.Common.Permissions()
                                {
                                    StaffID = reader.GetInt32(0),
                                    TerminalPermission = (byte[])reader.GetValue(1),
                                    RegularTerminal1 = reader.GetInt32(2),
                                    RegularTerminal2 = reader.GetInt32(3),
                                    RegularTerminal3 = reader.GetInt32(4),
                                    OfficialAbsenceAllowed = reader.GetBoolean(5),
                                    AttendanceBoardAllowed = reader.GetBoolean(6),
                                    DoorOpenerAllowed = reader.GetBoolean(7),
                                    DoorOpenerPermission = (byte[])reader.GetValue(8),
                                    DoorOpenerCode = reader.GetString(9),
                                    SwitchBoardDefinitionID = reader.GetInt32(10)
                                });
                            }
                        }
                        finally
                        {
                            if (reader != null)
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Reads staff-to-medium assignments within the window, ordered by MediaID. The stored int
        /// MediaType is cast to the enum; an int without a matching enum member is kept as it is.
        /// Errors reach the caller.
        /// </summary>
        public List<IXSALIA.Industrial.Timemaster.Common.AssignedMedia> GetAssignedMediaFromDBSince(long minUpdateID, long maxUpdateID, bool deleted)
        {
            List<IXSALIA.Industrial.Timemaster.Common.AssignedMedia> result = new List<IXSALIA.Industrial.Timemaster.Common.AssignedMedia>();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT StaffID, MediaID, MediaType, ValidFrom, ValidTo";
                        if (deleted)
                        {
                            cmd.CommandText += " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAssignedMedia_Tombstone WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY MediaID ASC";
                        }
                        else
                        {
                            cmd.CommandText += " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAssignedMedia WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY MediaID ASC";
                        }
                        cmd.Parameters.AddWithValue("@minUpdateID", minUpdateID);
                        cmd.Parameters.AddWithValue("@maxUpdateID", maxUpdateID);

                        SqlDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                result.Add(new IXSALIA.Industrial.Timemaster.Common.AssignedMedia()
                                {
                                    StaffID = reader.GetInt32(0),
                                    MediaID = reader.GetInt32(1),
                                    MediaType = (IXSALIA.Industrial.Timemaster.Common.MediaType)reader.GetInt32(2),
                                    ValidFrom = reader.GetDateTime(3),
                                    ValidTo = reader.GetDateTime(4)
                                });
                            }
                        }
                        finally
                        {
                            if (reader != null)
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Reads board names and their terminal bitmasks within the window. BoardName and
        /// TerminalPermission must be non-NULL for the casts to succeed. Errors reach the caller.
        /// </summary>
        public List<IXSALIA.Industrial.Timemaster.Common.AttendanceBoardName> GetAttendanceBoardNamesFromDBSince(long minUpdateID, long maxUpdateID, bool deleted)
        {
            List<IXSALIA.Industrial.Timemaster.Common.AttendanceBoardName> result = new List<IXSALIA.Industrial.Timemaster.Common.AttendanceBoardName>();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT BoardID, BoardName, TerminalPermission";
                        if (deleted)
                        {
                            cmd.CommandText += " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAttendanceName_Tombstone WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY BoardID ASC";
                        }
                        else
                        {
                            cmd.CommandText += " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAttendanceName WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) ORDER BY BoardID ASC";
                        }
                        cmd.Parameters.AddWithValue("@minUpdateID", minUpdateID);
                        cmd.Parameters.AddWithValue("@maxUpdateID", maxUpdateID);

                        SqlDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                result.Add(new IXSALIA.Industrial.Timemaster.Common.AttendanceBoardName()
                                {
                                    BoardID = reader.GetInt32(0),
                                    BoardName = reader.GetString(1),
                                    TerminalPermission = (byte[])reader.GetValue(2)
                                });
                            }
                        }
                        finally
                        {
                            if (reader != null)
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Lists every StaffID in tStaffMasterData in ascending order. The table name has no schema
        /// prefix, so SQL Server resolves it through the login's default schema. Errors reach the
        /// caller.
        /// </summary>
        public List<int> GetStaffIds()
        {
            List<int> staffIDs = new List<int>();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT StaffID FROM tStaffMasterData ORDER BY StaffID ASC";

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                staffIDs.Add(reader.GetInt32(0));
                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }

            return staffIDs;
        }

        /// <summary>
        /// Counts the bookings that match the four identifying columns regardless of IsTransferred,
        /// so it also finds unsent copies. Any count above zero means true. Database errors reach
        /// the caller.
        /// </summary>
        public bool BookingExistsAlreadyInDatabase(IXSALIA.Industrial.Timemaster.Common.TimeBooking booking)
        {
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = string.Format("SELECT COUNT(*) FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings WHERE (MediaID = @mediaID AND MediaType = @mediaType AND BookingTimestamp = @timestamp AND DeviceID = @deviceID)");
                        cmd.Parameters.AddWithValue("@mediaID", booking.MediaID);
                        cmd.Parameters.AddWithValue("@mediaType", booking.MediaType);
                        cmd.Parameters.AddWithValue("@timestamp", booking.BookingTimestamp);
                        cmd.Parameters.AddWithValue("@deviceID", booking.DeviceID);

                        int count = (int)cmd.ExecuteScalar();

                        return (count > 0);
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        #endregion CheckFields


        #region DataBase Functions (Select)

        /// <summary>
        /// Gibt Buchungen des Tages für das Datumsbereich von date bis überall 
        /// </summary>
        /// <param name="staffID">StaffID</param>
        /// <param name="date">Startdatum</param>
        /// <returns>Liste mit Buchungen</returns>
        public List<IXSALIA.Industrial.Timemaster.Common.TimeBooking> GetAllBookingsSince(int staffID, DateTime date)
        {
            // Returns one staff member's bookings whose timestamps are at or after date, oldest
            // first. Only the listed columns are read, so DepartmentID, CompanyID, IsEdited and
            // IsTransferred are not filled from the database. Each cast requires a non-NULL value;
            // a NULL RebookedDepartmentID throws here, unlike in GetAllBookingsNotYetInLDFile.
            List<IXSALIA.Industrial.Timemaster.Common.TimeBooking> allBookings = new List<IXSALIA.Industrial.Timemaster.Common.TimeBooking>();
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = "SELECT MediaID, MediaType, StaffID, RebookedDepartmentID, BookingTimestamp, BookingType, DeviceID " +
                            "FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings WHERE StaffID = @staffID AND BookingTimestamp >= @date ORDER BY BookingTimestamp ASC";
                        // The parameter type is fixed explicitly to DATETIME, the type the
                        // comparison against BookingTimestamp uses.
                        SqlParameter param_date = new SqlParameter("@date", date);
                        param_date.SqlDbType = SqlDbType.DateTime;
                        cmd.Parameters.Add(param_date);
                        cmd.Parameters.Add(new SqlParameter("@staffID", staffID));

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                IXSALIA.Industrial.Timemaster.Common.TimeBooking record = new IXSALIA.Industrial.Timemaster.Common.TimeBooking();
                                record.BookingTimestamp = (DateTime)reader["BookingTimestamp"];
                                record.BookingType = (int)reader["BookingType"];
                                record.DeviceID = (int)reader["DeviceID"];
                                record.MediaID = (int)reader["MediaID"];
                                record.MediaType = (IXSALIA.Industrial.Timemaster.Common.MediaType)reader["MediaType"];
                                record.RebookedDepartment = (int)reader["RebookedDepartmentID"];
                                record.StaffID = (int)reader["StaffID"];
                                allBookings.Add(record);
                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
                return allBookings;
            }    
        }

        /// <summary>
        /// A small row type returned by GetBookingsSince that holds only who booked, when, and of
        /// what type. ToString renders the three fields for logging, for example "StaffID: 7,
        /// Timestamp: …, BookingType: 1".
        /// </summary>
        public struct BookingRecord
        {
            public int StaffID;
            public DateTime BookingTimestamp;
            public int BookingType;

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("StaffID: ").Append(StaffID);
                builder.Append(", Timestamp: ").Append(BookingTimestamp);
                builder.Append(", BookingType: ").Append(BookingType);
                return builder.ToString();
            }
        }

        /// <summary>
        /// Like GetAllBookingsSince, but it reads only timestamp and type. StaffID is copied from
        /// the argument because every selected row carries that ID. The table name has no schema
        /// prefix. Errors reach the caller.
        /// </summary>
        public List<BookingRecord> GetBookingsSince(int staffID, DateTime date)
        {
            List<BookingRecord> result = new List<BookingRecord>();
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT BookingTimestamp, BookingType " +
                            "FROM tBookings WHERE StaffID = @staffID AND BookingTimestamp >= @date ORDER BY BookingTimestamp ASC";
                        SqlParameter param_date = new SqlParameter("@date", date);
                        param_date.SqlDbType = SqlDbType.DateTime;
                        cmd.Parameters.Add(param_date);
                        cmd.Parameters.Add(new SqlParameter("@staffID", staffID));

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                result.Add(new BookingRecord { StaffID = staffID, BookingTimestamp = reader.GetDateTime(0), BookingType = reader.GetInt32(1) });
                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Fragt die letzte Buchungszeitstempel für eine Mitarbieter-ID ab,
        /// je nachdem, ob die Gesamtdatenbank oder nur die bereits übertragenen abgefragt werden soll.
        /// </summary>
        /// <param name="staffID">StaffID</param>
        /// <param name="isTransferredOnly">true: die schon übertragene Buchungsdatenbank wird abgefragt, false: die gesamte Datenbank wird abgefragt</param>
        /// <returns>letzter Buchungszeitstempel</returns>
        public DateTime GetLastTimestampForStaffId(int staffID, bool isTransferredOnly)
        {
            // Returns the newest booking timestamp for a staff member, optionally among
            // transferred bookings only, or DateTime.MinValue when there is none. TOP (1) with
            // descending order yields at most one row, so the loop body runs once or not at all.
            // Errors are logged together with both arguments and then thrown again to the caller.
            DateTime lastTimestamp = DateTime.MinValue;

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                try
                {
                    // The open is inside the outer try, so a connection failure is logged with the
                    // arguments as well.
                    conn.Open();

                    try
                    {
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            if (isTransferredOnly)
                            {
                                cmd.CommandText = string.Format("SELECT TOP (1) BookingTimestamp FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings WHERE (StaffID = {0} AND IsTransferred = 1) ORDER BY BookingTimestamp DESC", staffID);
                            }
                            else
                            {
                                cmd.CommandText = string.Format("SELECT TOP (1) BookingTimestamp FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings WHERE (StaffID = {0}) ORDER BY BookingTimestamp DESC", staffID);
                            }
                            SqlDataReader reader = cmd.ExecuteReader();
                            try
                            {
                                while (reader.Read())
                                {
                                    lastTimestamp = reader.GetDateTime(0);
                                }
                            }
                            finally
                            {
                                if (reader != null)
                                {
                                    reader.Close();
                                    reader.Dispose();
                                }
                            }
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddErrorToLog(string.Format("GetLastTimestampForStaffId: {0}, {1}", staffID, isTransferredOnly));
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                    throw ex;
                }
            }

            return lastTimestamp;
        }

        /// <summary>
        /// Gibt die für ein Terminal freigegebenen StaffIDs zurück.
        /// </summary>
        /// <param name="terminalID">TerminalID</param>
        /// <param name="deleted">Zurückzugebende Tabelle: 'false' für Server, 'true' für Tombstone</param>
        /// <returns></returns>
        public List<int> GetStaffIDsAuthorizedForTerminal(int terminalID, bool deleted)
        {
            // Reads StaffIDs from a table-valued database function, switching to the deleted-staff
            // variant when deleted is true. The terminal ID is joined into the call, so terminal 4
            // produces SELECT StaffID FROM GetStaffIdsForTerminal(4). Errors are logged, and the
            // IDs gathered so far are returned.
            List<int> result = new List<int>();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        if (deleted)
                        {
                            cmd.CommandText = "SELECT StaffID FROM GetDeletedStaffIdsForTerminal(" + terminalID + ")";
                        }
                        else
                        {
                            cmd.CommandText = "SELECT StaffID FROM GetStaffIdsForTerminal(" + terminalID + ")";
                        }

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                result.Add(reader.GetInt32(0));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }


        /// <summary>
        /// Gibt die für ein Terminal freigegebenen BoardIDs zurück.
        /// </summary>
        /// <param name="terminalID">TerminalID</param>
        /// <param name="deleted">Zurückzugebende Tabelle: 'false' für Server, 'true' für Tombstone</param>
        /// <returns></returns>
        public List<int> GetBoardIDsAuthorizedForTerminal(int terminalID, bool deleted)
        {
            // BoardID counterpart of GetStaffIDsAuthorizedForTerminal: same function-call shape,
            // same error handling, with the deleted variant chosen by the flag.
            List<int> result = new List<int>();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        if (deleted)
                        {
                            cmd.CommandText = "SELECT BoardID FROM GetDeletedBoardIdsForTerminal(" + terminalID + ")";
                        }
                        else
                        {
                            cmd.CommandText = "SELECT BoardID FROM GetBoardIdsForTerminal(" + terminalID + ")";
                        }

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                result.Add(reader.GetInt32(0));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the call with string.Format. Terminal 3 gives SELECT StaffID FROM
        /// GetAuthorizedOrDisplayedStaffIDs(3), and the database function decides which staff
        /// qualify. Errors are logged, and the partial list is returned.
        /// </summary>
        public List<int> GetAuthorizedOrDisplayedStaffIDs(int terminalID)
        {
            List<int> staffIDs = new List<int>();

            string sqlString = string.Format("SELECT {0} FROM {1}({2})", "StaffID", "GetAuthorizedOrDisplayedStaffIDs", terminalID);

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sqlString;

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                staffIDs.Add(reader.GetInt32(0));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    conn.Close();
                }
            }

            return staffIDs;
        }

        /// <summary>
        /// Same as GetAuthorizedOrDisplayedStaffIDs, but it calls the deleted-staff function, so a
        /// terminal can learn which previously shown staff to drop.
        /// </summary>
        public List<int> GetDeletedAuthorizedOrDisplayedStaffIDs(int terminalID)
        {
            List<int> staffIDs = new List<int>();

            string sqlString = string.Format("SELECT {0} FROM {1}({2})", "StaffID", "GetDeletedAuthorizedOrDisplayedStaffIDs", terminalID);

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sqlString;

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                staffIDs.Add(reader.GetInt32(0));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    conn.Close();
                }
            }

            return staffIDs;
        }

        #endregion DataBase Functions (Select)


        #region DataBase Functions (Set)

        /// <summary>
        /// Liest des StaffID für eine MediumID und MediaType aus der Datenbank.
        /// </summary>
        /// <param name="mediaID">MediaID</param>
        /// <param name="mediaType">MediaType</param>
        /// <returns>StaffID</returns>
        public int GetStaffIdForMedia(int mediaID, int mediaType)
        {
            // Returns the StaffID assigned to a medium of the given type. The result is 0 when no
            // assignment row exists or when an error occurs; with several rows, the last one read
            // wins.
            int staffID = 0;
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = string.Format("SELECT StaffID FROM " + DatabasePCConnection.ServerSchemaName + "." + "tAssignedMedia WHERE (MediaID = {0} AND MediaType = {1})", mediaID, mediaType);
                        SqlDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                staffID = reader.GetInt32(0);
                            }
                            // Closing here and again in finally is harmless, because Close on an
                            // already closed reader does nothing.
                            reader.Close();
                        }
                        finally
                        {
                            if (reader != null)
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    conn.Close();
                }
            }
            return staffID;
        }

        /// <summary>
        /// Overwrites one staff member's attendance status. It returns true once the UPDATE has
        /// executed, whether or not a row matched, so a staff member without a tAttendanceStatus
        /// row gets no status and no signal. Errors are logged and give false.
        /// </summary>
        public bool SetAttendanceStatusForStaffId(int staffID, int status)
        {
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        try
                        {
                            cmd.CommandText = string.Format("UPDATE " + DatabasePCConnection.ServerSchemaName + "." + "tAttendanceStatus SET AttendanceStatus = {1} WHERE (StaffID = {0})", staffID, status);
                            cmd.ExecuteNonQuery();
                            
                            return true;
                        }
                        catch (Exception ex)
                        {
                            IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                            
                            return false;
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Setzt die aktuelle Update ID für die Tabelle tTerminal für die angegebene Terminal-ID.
        /// </summary>
        /// <param name="terminalID">TerminalID</param>
        /// <param name="updateID">neue UpdateID</param>
        /// <returns>Erfolg</returns>
        public bool SetUpdateIDForTerminal(int terminalID, long updateID)
        {
            // Stores the last UpdateID a terminal has received. It returns true only when exactly
            // one tTerminal row changed, so an unknown terminal ID yields false. Errors are logged
            // and also give false.
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "UPDATE " + DatabasePCConnection.ServerSchemaName + "." + "tTerminal SET UpdateID = @updateID WHERE TerminalID = @terminalID";
                        cmd.Parameters.Add(new SqlParameter("@updateID", updateID));
                        cmd.Parameters.Add(new SqlParameter("@terminalID", terminalID));

                        return (cmd.ExecuteNonQuery() == 1);
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                    
                    return false;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Forwards the booking's four identifying values, with the enum MediaType converted to
        /// int.
        /// </summary>
        public void SetTransferredFlagForBooking(IXSALIA.Industrial.Timemaster.Common.TimeBooking booking)
        {
            this.SetTransferredFlagForBooking(booking.MediaID, (int)booking.MediaType, booking.BookingTimestamp, booking.DeviceID);
        }

        /// <summary>
        /// Marks the booking identified by medium, type, timestamp and device as transferred.
        /// Failures are logged and not reported, so the caller cannot tell whether a row changed.
        /// </summary>
        public void SetTransferredFlagForBooking(int mediaID, int mediaType, DateTime timestamp, int deviceID)
        {
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = string.Format("UPDATE " + DatabasePCConnection.ServerSchemaName + "." + "tBookings SET IsTransferred = 1 WHERE (MediaID = @mediaID AND MediaType = @mediaType AND BookingTimestamp = @timestamp AND DeviceID = @deviceID)");
                        cmd.Parameters.Add(new SqlParameter("@mediaID", mediaID));
                        cmd.Parameters.Add(new SqlParameter("@mediaType", mediaType));
                        SqlParameter param_timestamp = new SqlParameter("@timestamp", timestamp);
                        param_timestamp.SqlDbType = SqlDbType.DateTime;
                        cmd.Parameters.Add(param_timestamp);
                        cmd.Parameters.Add(new SqlParameter("@deviceID", deviceID));
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Marks bookings by StaffID, timestamp and device. It returns true when at least one row
        /// changed; this can be more than one row when several of the staff member's media share
        /// the timestamp and device.
        /// </summary>
        public bool SetTransferredFlagForBooking(int staffId, DateTime timestamp, int deviceID)
        {
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = string.Format("UPDATE " + DatabasePCConnection.ServerSchemaName + "." + "tBookings SET IsTransferred = 1 WHERE (StaffID = @staffID AND BookingTimestamp = @timestamp AND DeviceID = @deviceID)");
                        cmd.Parameters.Add(new SqlParameter("@staffID", staffId));
                        SqlParameter param_timestamp = new SqlParameter("@timestamp", timestamp);
                        param_timestamp.SqlDbType = SqlDbType.DateTime;
                        cmd.Parameters.Add(param_timestamp);
                        cmd.Parameters.Add(new SqlParameter("@deviceID", deviceID));

                        return (cmd.ExecuteNonQuery() > 0);
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                    
                    return false;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Deletes bookings older than now minus dauer, using the shared connection and the cached
        /// command. It first asks BookingsExistInDatabaseOlderThan, so the common case with no old
        /// rows returns 0 without running the delete. alsoNotTransferred decides whether unsent
        /// bookings are deleted too, as described where the command is built.
        /// </summary>
        public int DeleteBookingsOlderThan(TimeSpan dauer, bool alsoNotTransferred)
        {
            if (BookingsExistInDatabaseOlderThan(dauer))
            {
                int recordsAffected = 0;

                dbConnection.OpenServerConnection();
                try
                {
                    // The cutoff is recomputed here rather than taken from the existence check, so
                    // the two instants differ by the time the check took; a booking that crosses
                    // the line in between is handled on a later call.
                    DateTime deleteBefore = DateTime.Now.AddSeconds(-(dauer.TotalSeconds));
                    deleteBookingsOlderThanCmd.Parameters["@timestamp"].Value = deleteBefore;
                    if (alsoNotTransferred)
                    {
                        deleteBookingsOlderThanCmd.Parameters["@transferred"].Value = 0;
                    }
                    else
                    {
                        deleteBookingsOlderThanCmd.Parameters["@transferred"].Value = 1;
                    }
                    recordsAffected = deleteBookingsOlderThanCmd.ExecuteNonQuery();

                    // Only a non-zero deletion count is written to the log.
                    if (recordsAffected > 0)
                    {
                        IXSALIA.Logging.Logger.AddToLog(string.Format("{0} Zeitbuchungen gelöscht", recordsAffected));
                    }

                    return recordsAffected;
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);

                    // Reached only when setting the parameters or executing the delete threw, so
                    // recordsAffected is still 0 here.
                    return recordsAffected;
                }
                finally
                {
                    // The shared connection is closed only when no caller has asked to keep it
                    // open.
                    if (!dbConnection.KeepServerConnectionOpen)
                    {
                        dbConnection.CloseServerConnection();
                    }
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Deletes a transferred booking with the cached command, then checks with a fresh query
        /// whether any row with the same four key values remains. It returns true only when none is
        /// left; an unsent copy, which the delete skips, makes it return false. Errors are logged
        /// and thrown again.
        /// </summary>
        public bool DeleteTransferredTimeBooking(IXSALIA.Industrial.Timemaster.Common.TimeBooking timeBooking)
        {
            dbConnection.OpenServerConnection();
            try
            {
                deleteBookingCmd.Parameters["@timestamp"].Value = timeBooking.BookingTimestamp;
                deleteBookingCmd.Parameters["@mediaID"].Value = timeBooking.MediaID;
                deleteBookingCmd.Parameters["@deviceID"].Value = timeBooking.DeviceID;
                deleteBookingCmd.Parameters["@mediaType"].Value = timeBooking.MediaType;
                deleteBookingCmd.ExecuteNonQuery();
                // BookingExistsAlreadyInDatabase opens its own connection, so this check does not
                // depend on the shared connection still being open.
                if (BookingExistsAlreadyInDatabase(timeBooking))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                IXSALIA.Logging.Logger.AddExceptionToLog(ex);

                throw;
            }
            finally
            {
                if (!dbConnection.KeepServerConnectionOpen)
                {
                    dbConnection.CloseServerConnection();
                }
            }
        }

        /// <summary>
        /// Replaces a booking by deleting it and then inserting the new one. It returns false when
        /// the old booking is absent or was not removed; otherwise it returns whether the new
        /// booking was inserted. The insert uses the static method, which opens its own connection
        /// and writes the new booking's Transferred flag as given.
        /// </summary>
        public bool UpdateTransferredTimeBooking(IXSALIA.Industrial.Timemaster.Common.TimeBooking timeBookingOld, IXSALIA.Industrial.Timemaster.Common.TimeBooking timeBookingNew)
        {
            if (!BookingExistsAlreadyInDatabase(timeBookingOld))
            {
                return false;
            }
            else
            {
                bool done = DeleteTransferredTimeBooking(timeBookingOld);
                if (!done)
                {
                    return false;
                }
                else
                {
                    return InsertBookingIntoDatabase(timeBookingNew);
                }
            }
        }

        /// <summary>
        /// Loads all staff master rows. If the first row's flag differs from the requested value,
        /// it writes the requested value into every row and returns true. The first row stands for
        /// the whole table, so when it already matches, no row is changed even if others differ. An
        /// empty table returns false.
        /// </summary>
        public bool UpdateStaffShowDailyBalancePreviousDays(bool showDailyBalancePreviousDays)
        {
            bool result = false;

            DataSet dataset = new DataSet("ServerDataSet");

            SqlDataAdapter adapterStaffMasterData = GetAdapterAllStaffMasterData();
            DataTable table = dataset.Tables.Add("tStaffMasterData");
            adapterStaffMasterData.FillSchema(table, SchemaType.Source);
            adapterStaffMasterData.Fill(table);

            int columnIndexShowDailyBalancesPreviousDays = table.Columns.IndexOf("ShowDailyBalancesPreviousDays");

            table = dataset.Tables[0];

            if ((table.Rows != null) && (table.Rows.Count > 0))
            {
                // The cast to bool throws when the first row's flag is NULL.
                bool first = (bool)table.Rows[0][columnIndexShowDailyBalancesPreviousDays];
                if (first != showDailyBalancePreviousDays)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        row[columnIndexShowDailyBalancesPreviousDays] = showDailyBalancePreviousDays;
                    }

                    result = true;
                }

                if (result)
                {
                    // One UPDATE is sent per modified row through the builder's command.
                    adapterStaffMasterData.Update(dataset.Tables[0]);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the customer ID setting directly rather than through GetSettingFromDB. It returns
        /// an empty string when the key is absent or its value is NULL. Cast and database errors
        /// reach the caller.
        /// </summary>
        public string GetCustomerIDFromDatabase()
        {
            string customerID = string.Empty;

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();

                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT Value FROM " + DatabasePCConnection.ServerSchemaName + ".tSettings WHERE ValueKey = " + DatabaseConstants.ValueKeyCustomerId;
                        object result = cmd.ExecuteScalar();

                        if ((result != null) && (result != DBNull.Value))
                        {
                            customerID = (string)result;
                        }
                        else
                        {
                            customerID = string.Empty;
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }

            return customerID;
        }

        /// <summary>
        /// Master password read through GetSettingFromDB; an unset key yields an empty string.
        /// </summary>
        public string GetMasterPWFromDatabase()
        {
            return GetSettingFromDB(DatabaseConstants.ValueKeyPasswordMaster);
        }

        /// <summary>
        /// Reads a string column and turns a database NULL into an empty string instead of the
        /// SqlNullValueException that GetString throws.
        /// </summary>
        private string GetString(SqlDataReader reader, int i)
        {
            try
            {
                return reader.GetString(i);
            }
            catch (System.Data.SqlTypes.SqlNullValueException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Assembles the four passwords with four separate queries, each on its own connection; any
        /// database error reaches the caller.
        /// </summary>
        public IXSALIA.Industrial.Timemaster.Common.Passwords GetPasswordsFromDB()
        {
            return new IXSALIA.Industrial.Timemaster.Common.Passwords
            {
                Master = GetMasterPWFromDatabase(),
                Settings = GetSettingFromDB(DatabaseConstants.ValueKeyPasswordSettings),
                Super = GetSettingFromDB(DatabaseConstants.ValueKeyPasswordSuper),
                Tableau = GetSettingFromDB(DatabaseConstants.ValueKeyPasswordTableau)
            };
        }

        /// <summary>
        /// Reset-at-midnight flag. An absent or empty setting counts as true; otherwise the stored
        /// text is parsed with bool.Parse, which accepts only True or False in any letter case. The
        /// parse runs outside the try, so any other stored text throws FormatException to the
        /// caller.
        /// </summary>
        public bool GetAttendanceStatusResetParamFromDB()
        {
            string attendanceStatusReset = string.Empty;

            try
            {
                attendanceStatusReset = GetSettingFromDB(DatabaseConstants.ValueKeyAttendanceStatusResetMidnight);
            }
            catch (Exception ex)
            {
                IXSALIA.Logging.Logger.AddExceptionToLog(ex);
            }

            return (string.IsNullOrEmpty(attendanceStatusReset) || bool.Parse(attendanceStatusReset));
        }

        /// <summary>
        /// Same default-true rule for showing the attendance status: unset means shown, and
        /// non-boolean text throws at the parse.
        /// </summary>
        public bool GetShowAttendanceStatusParamFromDB()
        {
            string showAttendanceStatus = string.Empty;

            try
            {
                showAttendanceStatus = GetSettingFromDB(DatabaseConstants.ValueKeyShowAttendanceStatus);
            }
            catch (Exception ex)
            {
                IXSALIA.Logging.Logger.AddExceptionToLog(ex);
            }

            return (string.IsNullOrEmpty(showAttendanceStatus) || bool.Parse(showAttendanceStatus));
        }

        /// <summary>
        /// Default-false rule: an absent setting leaves the info button enabled, and only a stored
        /// True disables it. Text that is not a boolean throws at the parse.
        /// </summary>
        public bool GetDisableStaffInfoButtonParamFromDB()
        {
            string disableStaffInfoButton = string.Empty;

            try
            {
                disableStaffInfoButton = GetSettingFromDB(DatabaseConstants.ValueKeyDisableStaffInfoButton);
            }
            catch (Exception ex)
            {
                IXSALIA.Logging.Logger.AddExceptionToLog(ex);
            }

            return (!string.IsNullOrEmpty(disableStaffInfoButton) && bool.Parse(disableStaffInfoButton));
        }

        /// <summary>
        /// Default-false rule for the detailed holiday page: it is enabled only when the setting
        /// holds True.
        /// </summary>
        public bool GetEnableHolidayPageParamFromDB()
        {
            string enableDetailedHolidayPage = string.Empty;

            try
            {
                enableDetailedHolidayPage = GetSettingFromDB(DatabaseConstants.ValueKeyEnableDetailedHolidayPage);
            }
            catch (Exception ex)
            {
                IXSALIA.Logging.Logger.AddExceptionToLog(ex);
            }

            return (!string.IsNullOrEmpty(enableDetailedHolidayPage) && bool.Parse(enableDetailedHolidayPage));
        }

        /// <summary>
        /// Returns when the attendance statuses were last reset, or DateTime.MinValue when nothing
        /// is stored. StoreLastAttendanceStatusResetInDb writes the text in de-DE form. Parsing
        /// tries the machine's current culture first, then de-DE explicitly, then en-US, and
        /// returns today's date when all three fail.
        /// </summary>
        public DateTime GetLastAttendanceStatusResetFromDB()
        {
            string lastAttendanceStatusReset = string.Empty;

            try
            {
                lastAttendanceStatusReset = GetSettingFromDB(DatabaseConstants.ValueKeyLastAttendanceStatusReset);
            }
            catch (Exception ex)
            {
                IXSALIA.Logging.Logger.AddExceptionToLog(ex);
            }

            if (string.IsNullOrEmpty(lastAttendanceStatusReset))
            {
                return DateTime.MinValue;
            }

            DateTime result;

            // Only a failed parse moves on to the explicit attempts below; text that the current
            // culture reads successfully is returned exactly as that culture read it.
            if (DateTime.TryParse(lastAttendanceStatusReset, out result))
            {
                // Konvertierung in der Standardweise (= de-DE auf diesem Rechner)
                return result;
            }
            else
            {
                IXSALIA.Logging.Logger.AddErrorToLog("LastAttendanceStatusReset konnte nicht default konvertiert werden: " + lastAttendanceStatusReset);

                // Konvertierung mit verändertem Datumsseperator in de-DE
                System.Globalization.DateTimeFormatInfo dateTimeFormatDE;
                try
                {
                    // The false argument ignores user overrides of the culture, so the de-DE rules
                    // apply the same way on every machine.
                    dateTimeFormatDE = new System.Globalization.CultureInfo("de-DE", false).DateTimeFormat;
                    return DateTime.Parse(lastAttendanceStatusReset, dateTimeFormatDE);
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddErrorToLog("LastAttendanceStatusReset konnte nicht nach de-DE konvertiert werden: " + lastAttendanceStatusReset + ". Exception: " + ex.Message);
                }

                // Konvertierung in der amerikanischen Weise
                System.Globalization.DateTimeFormatInfo dateTimeFormatUS;
                try
                {

                    // en-US is the last attempt; after it fails the method returns DateTime.Today.
                    dateTimeFormatUS = new System.Globalization.CultureInfo("en-US", false).DateTimeFormat;
                    return DateTime.Parse(lastAttendanceStatusReset, dateTimeFormatUS);
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddErrorToLog("LastAttendanceStatusReset konnte nicht nach en-US konvertiert werden: " + lastAttendanceStatusReset + ". Exception: " + ex.Message);
                }

                // Konvertierung gescheitert
                return DateTime.Today;
            }
        }

        /// <summary>
        /// Reads one tSettings value by its int key on a new connection. It returns an empty string
        /// for a missing row, a NULL value, or a value that is not a string. The key is
        /// concatenated into the SQL text. Database errors reach the caller.
        /// </summary>
        private string GetSettingFromDB(int settingKey)
        {
            string setting = string.Empty;

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();

                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT Value FROM " + DatabasePCConnection.ServerSchemaName + ".tSettings WHERE ValueKey = " + settingKey;
                        object result = cmd.ExecuteScalar();

                        if ((result != null) && (result != DBNull.Value))
                        {
                            try
                            {
                                setting = (string)result;
                            }
                            catch
                            {
                                setting = string.Empty;
                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }

            return setting;
        }

        /// <summary>
        /// Writes the master password through the same insert-or-update path as every other
        /// setting.
        /// </summary>
        public void UpdateMasterPassword(string pwMaster)
        {
            StoreSettingInDB(pwMaster, DatabaseConstants.ValueKeyPasswordMaster);
        }

        /// <summary>
        /// Each password is its own insert-or-update through StoreSettingInDB, so a failure
        /// part-way leaves the earlier passwords already stored.
        /// </summary>
        public void StorePasswordsInDB(string pwSuper, string pwTableau, string pwSettings)
        {
            StoreSettingInDB(pwSettings, DatabaseConstants.ValueKeyPasswordSettings);
            StoreSettingInDB(pwSuper, DatabaseConstants.ValueKeyPasswordSuper);
            StoreSettingInDB(pwTableau, DatabaseConstants.ValueKeyPasswordTableau);
        }

        public void StoreCustomerIDInDB(string customerID)
        {
            StoreSettingInDB(customerID, DatabaseConstants.ValueKeyCustomerId);
        }

        /// <summary>
        /// The StoreSettingsInDB overloads form a chain: each longer overload calls the previous
        /// one and adds one more setting, so the seven-argument form writes all seven values.
        /// Booleans are stored as bool.ToString(), that is True or False, which the
        /// Get...ParamFromDB readers parse back.
        /// </summary>
        public void StoreSettingsInDB(string pwSuper, string pwTableau, string pwSettings, bool attendanceStatusResetMidnight)
        {
            StorePasswordsInDB(pwSuper, pwTableau, pwSettings);
            StoreSettingInDB(attendanceStatusResetMidnight.ToString(), DatabaseConstants.ValueKeyAttendanceStatusResetMidnight);
        }

        public void StoreSettingsInDB(string pwSuper, string pwTableau, string pwSettings, bool attendanceStatusResetMidnight, bool showAttendanceStatus)
        {
            StoreSettingsInDB(pwSuper, pwTableau, pwSettings, attendanceStatusResetMidnight);
            StoreSettingInDB(showAttendanceStatus.ToString(), DatabaseConstants.ValueKeyShowAttendanceStatus);
        }

        public void StoreSettingsInDB(string pwSuper, string pwTableau, string pwSettings, bool attendanceStatusResetMidnight, bool showAttendanceStatus, bool disableStaffInfoButton)
        {
            StoreSettingsInDB(pwSuper, pwTableau, pwSettings, attendanceStatusResetMidnight, showAttendanceStatus);
            StoreSettingInDB(disableStaffInfoButton.ToString(), DatabaseConstants.ValueKeyDisableStaffInfoButton);
        }

        public void StoreSettingsInDB(string pwSuper, string pwTableau, string pwSettings, bool attendanceStatusResetMidnight, bool showAttendanceStatus, bool disableStaffInfoButton, bool enableDetailedHolidayPage)
        {
            StoreSettingsInDB(pwSuper, pwTableau, pwSettings, attendanceStatusResetMidnight, showAttendanceStatus, disableStaffInfoButton);
            StoreSettingInDB(enableDetailedHolidayPage.ToString(), DatabaseConstants.ValueKeyEnableDetailedHolidayPage);
        }

        /// <summary>
        /// Writes the timestamp in de-DE form with user overrides ignored, so the stored text looks
        /// the same on every machine; GetLastAttendanceStatusResetFromDB tries de-DE explicitly as
        /// its second attempt.
        /// </summary>
        public void StoreLastAttendanceStatusResetInDb(DateTime timeStamp)
        {
            // Wandlung ohne Shortdate-Einstellungen in üblicher Form
            System.Globalization.DateTimeFormatInfo dateTimeFormatDE = new System.Globalization.CultureInfo("de-DE", false).DateTimeFormat;
            StoreSettingInDB(timeStamp.ToString(dateTimeFormatDE), DatabaseConstants.ValueKeyLastAttendanceStatusReset);
        }

        /// <summary>
        /// Both options are stored as text. The interval is written with int.ToString and read back
        /// with int.Parse in GetWebSynchronizationOptions.
        /// </summary>
        public void StoreWebSynchronizationOptionsInDb(IXSALIA.Industrial.Timemaster.Common.WebSynchronizationOptions webSynchronizationOptions)
        {
            StoreSettingInDB(webSynchronizationOptions.ServerUrl, DatabaseConstants.ValueKeyWebSyncServerUrl);
            StoreSettingInDB(webSynchronizationOptions.IntervallDatabaseAccessInSeconds.ToString(), DatabaseConstants.ValueKeyWebSyncIntervallDatabaseAccessInSeconds);
        }

        public void StoreWebSyncEnabledSettingInDb(bool enabled)
        {
            StoreSettingInDB(enabled.ToString(), DatabaseConstants.ValueKeyWebSyncEnabled);
        }

        /// <summary>
        /// Absent means disabled; text that is not True or False throws at bool.Parse, and nothing
        /// here catches it.
        /// </summary>
        public bool IsWebSyncEnabledInDb()
        {
            string enableWebSynchronization = GetSettingFromDB(DatabaseConstants.ValueKeyWebSyncEnabled);
            return (!string.IsNullOrEmpty(enableWebSynchronization) && bool.Parse(enableWebSynchronization));
        }

        /// <summary>
        /// Starts from the defaults of a new options object and overrides only the settings that
        /// are present. If int.Parse rejects the stored interval, the error is logged and the URL
        /// is never read, so the URL keeps its default as well.
        /// </summary>
        public IXSALIA.Industrial.Timemaster.Common.WebSynchronizationOptions GetWebSynchronizationOptions()
        {
            IXSALIA.Industrial.Timemaster.Common.WebSynchronizationOptions webSyncOptions = new IXSALIA.Industrial.Timemaster.Common.WebSynchronizationOptions();

            try
            {
                string interval = GetSettingFromDB(DatabaseConstants.ValueKeyWebSyncIntervallDatabaseAccessInSeconds);
                if (!string.IsNullOrEmpty(interval))
                {
                    webSyncOptions.IntervallDatabaseAccessInSeconds = int.Parse(interval);
                }

                string url = GetSettingFromDB(DatabaseConstants.ValueKeyWebSyncServerUrl);
                if (!string.IsNullOrEmpty(url))
                {
                    webSyncOptions.ServerUrl = url;
                }
            }
            catch (Exception ex)
            {
                IXSALIA.Logging.Logger.AddExceptionToLog(ex);
            }

            return webSyncOptions;
        }

        /// <summary>
        /// Insert-or-update: it counts the rows with the key, then runs either an UPDATE or an
        /// INSERT inside its own transaction, which is rolled back and the error thrown again when
        /// the write fails. The parameter names mention passwords, but every kind of setting goes
        /// through here.
        /// </summary>
        private void StoreSettingInDB(string settingValue, int settingValueKey)
        {
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();

                bool doUpdate = false;
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT (*) FROM " + DatabasePCConnection.ServerSchemaName + ".tSettings WHERE ValueKey = @passwordValueKey";
                    cmd.Parameters.Add(new SqlParameter("@passwordValueKey", settingValueKey));
                    // The count and the write below are separate statements; only the write runs
                    // inside a transaction.
                    doUpdate = (((int)cmd.ExecuteScalar()) > 0);
                }

                if (doUpdate)
                {
                    using (SqlTransaction transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SqlCommand cmd = conn.CreateCommand())
                            {
                                cmd.Transaction = transaction;
                                cmd.CommandText = "UPDATE " + DatabasePCConnection.ServerSchemaName + ".tSettings SET Value = @password WHERE ValueKey = @passwordValueKey";
                                cmd.Parameters.Add(new SqlParameter("@password", settingValue));
                                cmd.Parameters.Add(new SqlParameter("@passwordValueKey", settingValueKey));
                                cmd.ExecuteNonQuery();
                            }
                            transaction.Commit();
                        }
                        catch
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
                else
                {
                    using (SqlTransaction transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SqlCommand cmd = conn.CreateCommand())
                            {
                                cmd.Transaction = transaction;
                                // The INSERT names no columns, so it depends on tSettings having
                                // exactly two columns in the order key, value.
                                cmd.CommandText = "INSERT INTO " + DatabasePCConnection.ServerSchemaName + ".tSettings VALUES(@passwordValueKey, @password)";
                                cmd.Parameters.Add(new SqlParameter("@password", settingValue));
                                cmd.Parameters.Add(new SqlParameter("@passwordValueKey", settingValueKey));
                                cmd.ExecuteNonQuery();
                            }
                            transaction.Commit();
                        }
                        catch
                        {
                            transaction.Rollback();
                            throw;
                        }
                        finally
                        {
                            conn.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks for deletion the rows of staff who no longer appear in listStaff, and returns
        /// whether any row was marked. Tables with a MediaID column are matched by medium, all
        /// others by StaffID. A listed staff entry with MediaID -1 counts as absent, so its rows
        /// are removed as well. Rows already deleted are skipped, because reading a deleted row's
        /// values throws DeletedRowInaccessibleException.
        /// </summary>
        private static bool RemoveDeletedStaff(DataTable table, List<TPersonalDaten> listStaff)
        {
            bool bChange = false;
            foreach (DataRow row in table.Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    bool bRemove = true;
                    int uMediaID;
                    uint uStaffID;

                    if (table.Columns.IndexOf("MediaID") > -1)
                    {
                        // The value is read through ToString and parsed, so a NULL MediaID yields
                        // an empty string and int.Parse throws.
                        uMediaID = int.Parse(row["MediaID"].ToString());
                        foreach (TPersonalDaten mitarb in listStaff)
                        {
                            if (mitarb.MediaID == uMediaID)
                            {
                                bRemove = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        uStaffID = uint.Parse(row["StaffID"].ToString());
                        foreach (TPersonalDaten mitarb in listStaff)
                        {
                            if (mitarb.StaffID == uStaffID)
                            {
                                // Example: staff 15 listed with MediaID 300 keeps its rows; listed
                                // with MediaID -1, its rows are deleted; not listed at all, its
                                // rows are deleted too.
                                if (mitarb.MediaID == -1)
                                {   // neu importierter Mitarbeiter
                                    bRemove = true;
                                    break;
                                }
                                else
                                {
                                    bRemove = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (bRemove)
                    {
                        row.Delete();
                        bChange = true;
                    }
                }
            }

            return bChange;
        }

        /// <summary>
        /// Marks the first live row that belongs to the given staff member and stops there,
        /// returning whether one was found. Tables with MediaID are matched by medium and all
        /// others by StaffID, so in tAssignedMedia only the row of the staff member's current
        /// medium goes; a second matching row in the same table stays.
        /// </summary>
        private static bool RemoveStaffFromTables(DataTable table, TPersonalDaten staff)
        {
            bool bFound;
            foreach (DataRow row in table.Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    bFound = false;
                    int uMediaID;
                    uint uStaffID;

                    if (table.Columns.IndexOf("MediaID") > -1)
                    {
                        uMediaID = int.Parse(row["MediaID"].ToString());
                        if (staff.MediaID == uMediaID)
                        {
                            bFound = true;
                        }
                    }
                    else
                    {
                        uStaffID = uint.Parse(row["StaffID"].ToString());
                        if (staff.StaffID == uStaffID)
                        {
                            bFound = true;
                        }
                    }

                    if (bFound)
                    {
                        row.Delete();
                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// Merges the full staff list into five tables in one pass. It loads all rows, deletes rows
        /// of staff who have left, then for each staff member creates or updates master data,
        /// medium assignment and permissions and adds a default attendance status, and finally
        /// writes every table back if anything changed. It returns false for a null list, and
        /// otherwise whether any row was added, changed or deleted. Fields not set here, such as
        /// DisplayName, keep what the database holds.
        /// </summary>
        public bool StoreStaffMasterData(List<TPersonalDaten> listStaff, bool showDailyBalancePreviousDays)
        {
            if (listStaff != null)
            {
                bool bReturn = false;
                // connection offen halten, damit die Locks für die in der Transaction verwendeten Tabellen alle vom selben Owner gehalten werden. sonst Deadlock
                KeepServerConnectionOpen = true;
                dbConnection.OpenServerConnection();

                DataSet data = new DataSet("ServerDataSet");
                using (SqlDataAdapter adapterStaffMasterData = GetAdapterAllStaffMasterData())
                {
                    DataTable table = data.Tables.Add("tStaffMasterData");
                    // FillSchema loads the primary key that Rows.Find below needs; without it Find
                    // throws MissingPrimaryKeyException.
                    adapterStaffMasterData.FillSchema(table, System.Data.SchemaType.Source);
                    adapterStaffMasterData.Fill(table);
                    using (SqlDataAdapter adapterAssignedMedia = GetAdapterAllAssignedMedia())
                    {
                        table = data.Tables.Add("tAssignedMedia");
                        adapterAssignedMedia.FillSchema(table, System.Data.SchemaType.Source);
                        adapterAssignedMedia.Fill(table);
                        
                        using (SqlDataAdapter adapterPermissions = GetAdapterAllPermissions())
                        {
                            table = data.Tables.Add("tPermissions");
                            adapterPermissions.FillSchema(table, System.Data.SchemaType.Source);
                            adapterPermissions.Fill(table);
                            
                            using (SqlDataAdapter adapterAttendanceStatus = GetAdapterAllAttendanceStatus())
                            {
                                table = data.Tables.Add("tAttendanceStatus");
                                adapterAttendanceStatus.FillSchema(table, System.Data.SchemaType.Source);
                                adapterAttendanceStatus.Fill(table);

                                using (SqlDataAdapter adapterStaffInfoData = GetAdapterAllStaffInfo())
                                {
                                    table = data.Tables.Add("tStaffInfoData");
                                    adapterStaffInfoData.FillSchema(table, System.Data.SchemaType.Source);
                                    adapterStaffInfoData.Fill(table);

                                    // Runs RemoveDeletedStaff over all five tables: tAssignedMedia
                                    // is matched by MediaID and the other four by StaffID.
                                    foreach (DataTable removeTable in data.Tables)
                                    {
                                        if (RemoveDeletedStaff(removeTable, listStaff))
                                        {
                                            bReturn = true;
                                        }
                                    }

                                    DataRow row;
                                    foreach (TPersonalDaten mitarb in listStaff)
                                    {
                                        #region STAFF_MASTER

                                        table = data.Tables["tStaffMasterData"];
                                        // Find takes the StaffID as the key value. A missing row
                                        // is created with zeros, an empty message and the flag
                                        // off, and then filled from the staff entry below.
                                        row = table.Rows.Find(mitarb.StaffID);
                                        if (row == null)
                                        {
                                            row = table.NewRow();

                                            row["StaffID"] = mitarb.StaffID;
                                            row["DepartmentID"] = 0;
                                            row["CompanyID"] = 0;
                                            row["StaffMessage"] = string.Empty;
                                            row["PreviousDay1"] = 0;
                                            row["PreviousDay2"] = 0;
                                            row["PreviousDay3"] = 0;
                                            row["PreviousDay4"] = 0;
                                            row["ShowDailyBalancesPreviousDays"] = false;

                                            table.Rows.Add(row);
                                        }

                                        // VacationEntitlement
                                        if (row.IsNull("VacationEntitlement") || ((double)row["VacationEntitlement"] != mitarb.UrlAnspr))
                                        {
                                            // Each field is compared before it is written, so a
                                            // row whose values already match keeps RowState
                                            // Unchanged and is not sent back. Only NULL or
                                            // differing values are assigned.
                                            row["VacationEntitlement"] = mitarb.UrlAnspr;
                                        }

                                        // RemainingVacationDays
                                        if (row.IsNull("RemainingVacationDays") || ((double)row["RemainingVacationDays"] != mitarb.UrlRest))
                                        {
                                            row["RemainingVacationDays"] = mitarb.UrlRest;
                                        }

                                        // Balance
                                        if (row.IsNull("Balance") || ((double)row["Balance"] != mitarb.Saldo.TotalHours))
                                        {
                                            // Balance and SumPresence hold hours as a double taken
                                            // from TimeSpan.TotalHours. A Saldo of 7 hours 30
                                            // minutes becomes 7.5, and a Saldo of minus 1 hour 15
                                            // minutes becomes -1.25.
                                            row["Balance"] = mitarb.Saldo.TotalHours;
                                        }

                                        // SumPresence
                                        if (row.IsNull("SumPresence") || ((double)row["SumPresence"] != mitarb.IstZeit.TotalHours))
                                        {
                                            row["SumPresence"] = mitarb.IstZeit.TotalHours;
                                        }

                                        // ShowDailyBalancesPreviousDays
                                        if (row.IsNull("ShowDailyBalancesPreviousDays") || ((bool)row["ShowDailyBalancesPreviousDays"] != showDailyBalancePreviousDays))
                                        {
                                            row["ShowDailyBalancesPreviousDays"] = showDailyBalancePreviousDays;
                                        }

                                        // A new row has state Added and a changed one Modified;
                                        // either one makes the method's result true.
                                        if (row.RowState != DataRowState.Unchanged)
                                        {
                                            bReturn = true;
                                        }

                                        #endregion STAFF_MASTER

                                        #region ASSIGNED_MEDIA

                                        table = data.Tables["tAssignedMedia"];

                                        // More than one assignment row for the same staff member
                                        // is treated as inconsistent, and all of them are marked
                                        // deleted. The staff member's current medium is then
                                        // looked up or recreated below. With exactly one row, that
                                        // row is kept and matched as usual.
                                        DataRow[] wrongRows = table.Select("StaffID = " + mitarb.StaffID.ToString());
                                        if ((wrongRows != null) && (wrongRows.Length > 1))
                                        {
                                            foreach (DataRow wrongRow in wrongRows)
                                            {
                                                wrongRow.Delete();
                                            }
                                            wrongRows = null;
                                        }

                                        // The key pair is the staff member's MediaID and the
                                        // mediaType field. When no row has that pair, a new one is
                                        // created and its StaffID set below, so a changed medium
                                        // produces a new row. The old medium's row goes only
                                        // through RemoveDeletedStaff, once no listed staff member
                                        // has that MediaID.
                                        object[] primaryKeyValues = { mitarb.MediaID, mediaType };
                                        row = table.Rows.Find(primaryKeyValues);
                                        if (row == null)
                                        {
                                            row = table.NewRow();
                                            // New assignments get the same fixed early timestamp
                                            // for both ValidFrom and ValidTo.
                                            DateTime vonbis = new DateTime(1900, 1, 1, 0, 0, 0);
                                            row["ValidFrom"] = vonbis;
                                            row["ValidTo"] = vonbis;
                                            row["MediaID"] = mitarb.MediaID;
                                            row["MediaType"] = mediaType;
                                            table.Rows.Add(row);
                                        }
                                        else
                                        {
                                            row = table.Rows[table.Rows.IndexOf(row)];
                                        }

                                        // If the medium was assigned to someone else, it is
                                        // reassigned to this staff member and the row becomes
                                        // Modified.
                                        if (row.IsNull("StaffID") || ((int)row["StaffID"] != mitarb.StaffID))
                                        {
                                            row["StaffID"] = mitarb.StaffID;
                                        }

                                        if (row.RowState != DataRowState.Unchanged)
                                        {
                                            bReturn = true;
                                        }

                                        #endregion ASSIGNED_MEDIA

                                        #region PERMISSIONS

                                        table = data.Tables["tPermissions"];
                                        row = table.Rows.Find(mitarb.StaffID);

                                        if (row == null)
                                        {
                                            row = table.NewRow();
                                            // New permission rows start with regular terminals 0
                                            // and switchboard definition 0; the flag and binary
                                            // columns are set below.
                                            row["StaffID"] = mitarb.StaffID;
                                            row["RegularTerminal1"] = 0;
                                            row["RegularTerminal2"] = 0;
                                            row["RegularTerminal3"] = 0;
                                            row["SwitchBoardDefinitionID"] = 0;
                                            table.Rows.Add(row);
                                        }

                                        // Info is a bit field: 0x01 gives OfficialAbsenceAllowed,
                                        // 0x02 DoorOpenerAllowed and 0x40 AttendanceBoardAllowed.
                                        // For example, Info 0x43 sets all three, and 0x02 sets
                                        // only the door opener.
                                        bool bInfoChange = (mitarb.Info & 0x01) == 0x01;
                                        if (row.IsNull("OfficialAbsenceAllowed") || ((bool)row["OfficialAbsenceAllowed"] != bInfoChange))
                                        {
                                            row["OfficialAbsenceAllowed"] = bInfoChange;
                                        }

                                        bInfoChange = (mitarb.Info & 0x02) == 0x02;
                                        if (row.IsNull("DoorOpenerAllowed") || ((bool)row["DoorOpenerAllowed"] != bInfoChange))
                                        {
                                            row["DoorOpenerAllowed"] = bInfoChange;
                                        }

                                        bInfoChange = (mitarb.Info & 0x40) == 0x40;
                                        if (row.IsNull("AttendanceBoardAllowed") || ((bool)row["AttendanceBoardAllowed"] != bInfoChange))
                                        {
                                            row["AttendanceBoardAllowed"] = bInfoChange;
                                        }

                                        // The door code is stored as the text form of TuerCode and
                                        // compared in that form.
                                        if (row.IsNull("DoorOpenerCode") || ((string)row["DoorOpenerCode"] != mitarb.TuerCode.ToString()))
                                        {
                                            row["DoorOpenerCode"] = mitarb.TuerCode.ToString();
                                        }

                                        {
                                            byte[] oldValue;
                                            if (row.IsNull("DoorOpenerPermission"))
                                            {
                                                oldValue = null;
                                            }
                                            else
                                            {
                                                oldValue = (byte[])row["DoorOpenerPermission"];
                                            }

                                            // The column is overwritten only when
                                            // DatabasePCUtils.IsPermission reports that the stored
                                            // bytes differ from the staff member's door
                                            // permission; a NULL column is passed as null.
                                            if (!DatabasePCUtils.IsPermission(oldValue, mitarb.TuerBerech))
                                            {
                                                row["DoorOpenerPermission"] = mitarb.TuerBerech;
                                            }
                                        }

                                        {
                                            byte[] oldValue;
                                            if (row.IsNull("TerminalPermission"))
                                            {
                                                oldValue = null;
                                            }
                                            else
                                            {
                                                oldValue = (byte[])row["TerminalPermission"];
                                            }

                                            // TerminalPermission is rebuilt as a 256-byte mask.
                                            // The leading bytes come from TermBerech when
                                            // IsPermission reports a difference; otherwise the
                                            // first four stored bytes are kept. Bytes 4 to 255
                                            // become 255 only when the column was NULL or its byte
                                            // 4 is 0, and otherwise stay 0 in this array. The
                                            // array is written only when bChange ends up true.
                                            byte[] value = new byte[256];

                                            bool bChange = false;
                                            if (!DatabasePCUtils.IsPermission(oldValue, mitarb.TermBerech))
                                            {
                                                bChange = true;
                                                // BitConverter.GetBytes yields TermBerech in the
                                                // machine's byte order; for a 32-bit value of 5 on
                                                // little-endian hardware that is 05 00 00 00, copied
                                                // into bytes 0 to 3.
                                                byte[] valueBerech = BitConverter.GetBytes(mitarb.TermBerech);
                                                for (int i = 0; i < valueBerech.Length; i++)
                                                {
                                                    value[i] = valueBerech[i];
                                                }
                                            }
                                            else
                                            {
                                                for (int i = 0; i < 4; i++)
                                                {
                                                    value[i] = oldValue[i];
                                                }
                                            }

                                            // Example: a new permissions row has oldValue null, so
                                            // bytes 4 to 255 are filled with 255 and the row is
                                            // written. A stored mask whose byte 4 is 0 is refilled
                                            // the same way, while a stored byte 4 of 255 skips the
                                            // fill.
                                            if ((oldValue == null) || ((oldValue.Length > 4) && (oldValue[4] == 0)))
                                            {
                                                for (int i = 4; i < value.Length; i++)
                                                {
                                                    bChange = true;
                                                    value[i] = 255;
                                                }
                                            }

                                            if (bChange)
                                            {
                                                row["TerminalPermission"] = value;
                                                bReturn = true;
                                            }

                                            if (row.RowState != DataRowState.Unchanged)
                                            {
                                                bReturn = true;
                                            }

                                            #endregion PERMISSIONS

                                            #region ATTENDANCE_STATUS

                                            // Every staff member needs an attendance status row. A
                                            // missing one is created as Out and always counts as a
                                            // change; existing statuses are never overwritten
                                            // here.
                                            table = data.Tables["tAttendanceStatus"];
                                            row = table.Rows.Find(mitarb.StaffID);
                                            if (row == null)
                                            {
                                                row = table.NewRow();
                                                row["StaffID"] = mitarb.StaffID;
                                                int status = (int)IXSALIA.Industrial.Timemaster.Common.AttendanceBoardStatus.Out;
                                                row["AttendanceStatus"] = status;
                                                table.Rows.Add(row);
                                                bReturn = true;
                                            }

                                            #endregion ATTENDANCE_STATUS
                                        }
                                    }

                                    // Writes back in a fixed order, master data first. Each Update
                                    // sends one INSERT, UPDATE or DELETE per changed row on the
                                    // shared connection, and tStaffInfoData carries only the
                                    // deletions made by the removal step.
                                    if (bReturn)
                                    {
                                        adapterStaffMasterData.Update(data.Tables["tStaffMasterData"]);
                                        adapterAssignedMedia.Update(data.Tables["tAssignedMedia"]);
                                        adapterPermissions.Update(data.Tables["tPermissions"]);
                                        adapterAttendanceStatus.Update(data.Tables["tAttendanceStatus"]);
                                        adapterStaffInfoData.Update(data.Tables["tStaffInfoData"]);
                                    }
                                }
                            }
                        }
                    }
                }
                if (!dbConnection.KeepServerConnectionOpen)
                {
                    dbConnection.CloseServerConnection();
                }
                return bReturn;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Single-staff version of StoreStaffMasterData. It applies the same create-or-update of
        /// master data, assignment, permissions and status for one staff member but removes
        /// nothing. tStaffInfoData is loaded and written back without changes.
        /// </summary>
        public bool UpdateStaffMasterData(TPersonalDaten staff, bool showDailyBalancePreviousDays)
        {
            bool bReturn = false;
            // connection offen halten, damit die Locks für die in der Transaction verwendeten Tabellen alle vom selben Owner gehalten werden. sonst Deadlock
            KeepServerConnectionOpen = true;
            dbConnection.OpenServerConnection();

            DataSet data = new DataSet("ServerDataSet");
            using (SqlDataAdapter adapterStaffMasterData = GetAdapterAllStaffMasterData())
            {
                DataTable table = data.Tables.Add("tStaffMasterData");
                adapterStaffMasterData.FillSchema(table, System.Data.SchemaType.Source);
                adapterStaffMasterData.Fill(table);
                using (SqlDataAdapter adapterAssignedMedia = GetAdapterAllAssignedMedia())
                {
                    table = data.Tables.Add("tAssignedMedia");
                    adapterAssignedMedia.FillSchema(table, System.Data.SchemaType.Source);
                    adapterAssignedMedia.Fill(table);
                    using (SqlDataAdapter adapterPermissions = GetAdapterAllPermissions())
                    {
                        table = data.Tables.Add("tPermissions");
                        adapterPermissions.FillSchema(table, System.Data.SchemaType.Source);
                        adapterPermissions.Fill(table);
                        using (SqlDataAdapter adapterAttendanceStatus = GetAdapterAllAttendanceStatus())
                        {
                            table = data.Tables.Add("tAttendanceStatus");
                            adapterAttendanceStatus.FillSchema(table, System.Data.SchemaType.Source);
                            adapterAttendanceStatus.Fill(table);
                            using (SqlDataAdapter adapterStaffInfoData = GetAdapterAllStaffInfo())
                            {
                                table = data.Tables.Add("tStaffInfoData");
                                adapterStaffInfoData.FillSchema(table, System.Data.SchemaType.Source);
                                adapterStaffInfoData.Fill(table);

                                table = data.Tables["tStaffMasterData"];
                                // Same default values for a new master row as in
                                // StoreStaffMasterData; the field comparisons below then fill it
                                // from the staff entry.
                                DataRow row = table.Rows.Find(staff.StaffID);
                                if (row == null)
                                {
                                    row = table.NewRow();

                                    row["StaffID"] = staff.StaffID;
                                    row["DepartmentID"] = 0;
                                    row["CompanyID"] = 0;
                                    row["StaffMessage"] = string.Empty;
                                    row["PreviousDay1"] = 0;
                                    row["PreviousDay2"] = 0;
                                    row["PreviousDay3"] = 0;
                                    row["PreviousDay4"] = 0;
                                    row["ShowDailyBalancesPreviousDays"] = false;

                                    table.Rows.Add(row);
                                }

                                // VacationEntitlement
                                if (row.IsNull("VacationEntitlement") || ((double)row["VacationEntitlement"] != staff.UrlAnspr))
                                {
                                    row["VacationEntitlement"] = staff.UrlAnspr;
                                }

                                // RemainingVacationDays
                                if (row.IsNull("RemainingVacationDays") || ((double)row["RemainingVacationDays"] != staff.UrlRest))
                                {
                                    row["RemainingVacationDays"] = staff.UrlRest;
                                }

                                // Balance
                                if (row.IsNull("Balance") || ((double)row["Balance"] != staff.Saldo.TotalHours))
                                {
                                    row["Balance"] = staff.Saldo.TotalHours;
                                }

                                // SumPresence
                                if (row.IsNull("SumPresence") || ((double)row["SumPresence"] != staff.IstZeit.TotalHours))
                                {
                                    row["SumPresence"] = staff.IstZeit.TotalHours;
                                }

                                // ShowDailyBalancesPreviousDays
                                if (row.IsNull("ShowDailyBalancesPreviousDays") || ((bool)row["ShowDailyBalancesPreviousDays"] != showDailyBalancePreviousDays))
                                {
                                    row["ShowDailyBalancesPreviousDays"] = showDailyBalancePreviousDays;
                                }

                                if (row.RowState != DataRowState.Unchanged)
                                {
                                    bReturn = true;
                                }

                                #region ASSIGNED_MEDIA

                                table = data.Tables["tAssignedMedia"];

                                // Several assignment rows for this staff member are all marked
                                // deleted, as in the list version, before the current medium is
                                // matched.
                                DataRow[] wrongRows = table.Select("StaffID = " + staff.StaffID.ToString());
                                if ((wrongRows != null) && (wrongRows.Length > 1))
                                {
                                    foreach (DataRow wrongRow in wrongRows)
                                    {
                                        wrongRow.Delete();
                                    }
                                    wrongRows = null;
                                }

                                // The key pair is the staff member's MediaID and the mediaType
                                // field; a missing pair creates a row with the same fixed early
                                // validity bounds.
                                object[] primaryKeyValues = { staff.MediaID, mediaType };
                                row = table.Rows.Find(primaryKeyValues);
                                if (row == null)
                                {
                                    row = table.NewRow();
                                    DateTime vonbis = new DateTime(1900, 1, 1, 0, 0, 0);
                                    row["ValidFrom"] = vonbis;
                                    row["ValidTo"] = vonbis;
                                    row["MediaID"] = staff.MediaID;
                                    row["MediaType"] = mediaType;
                                    table.Rows.Add(row);
                                }
                                else
                                {
                                    row = table.Rows[table.Rows.IndexOf(row)];
                                }

                                if (row.IsNull("StaffID") || ((int)row["StaffID"] != staff.StaffID))
                                {
                                    row["StaffID"] = staff.StaffID;
                                }

                                if (row.RowState != DataRowState.Unchanged)
                                {
                                    bReturn = true;
                                }

                                #endregion ASSIGNED_MEDIA

                                #region PERMISSIONS

                                table = data.Tables["tPermissions"];
                                row = table.Rows.Find(staff.StaffID);

                                if (row == null)
                                {
                                    row = table.NewRow();
                                    row["StaffID"] = staff.StaffID;
                                    row["RegularTerminal1"] = 0;
                                    row["RegularTerminal2"] = 0;
                                    row["RegularTerminal3"] = 0;
                                    row["SwitchBoardDefinitionID"] = 0;
                                    table.Rows.Add(row);
                                }

                                // Same Info bit mapping as in StoreStaffMasterData: 0x01 official
                                // absence, 0x02 door opener, 0x40 attendance board.
                                bool bInfoChange = (staff.Info & 0x01) == 0x01;
                                if (row.IsNull("OfficialAbsenceAllowed") || ((bool)row["OfficialAbsenceAllowed"] != bInfoChange))
                                {
                                    row["OfficialAbsenceAllowed"] = bInfoChange;
                                }

                                bInfoChange = (staff.Info & 0x02) == 0x02;
                                if (row.IsNull("DoorOpenerAllowed") || ((bool)row["DoorOpenerAllowed"] != bInfoChange))
                                {
                                    row["DoorOpenerAllowed"] = bInfoChange;
                                }

                                bInfoChange = (staff.Info & 0x40) == 0x40;
                                if (row.IsNull("AttendanceBoardAllowed") || ((bool)row["AttendanceBoardAllowed"] != bInfoChange))
                                {
                                    row["AttendanceBoardAllowed"] = bInfoChange;
                                }

                                if (row.IsNull("DoorOpenerCode") || ((string)row["DoorOpenerCode"] != staff.TuerCode.ToString()))
                                {
                                    row["DoorOpenerCode"] = staff.TuerCode.ToString();
                                }

                                {
                                    byte[] oldValue;
                                    if (row.IsNull("DoorOpenerPermission"))
                                    {
                                        oldValue = null;
                                    }
                                    else
                                    {
                                        oldValue = (byte[])row["DoorOpenerPermission"];
                                    }

                                    if (!DatabasePCUtils.IsPermission(oldValue, staff.TuerBerech))
                                    {
                                        row["DoorOpenerPermission"] = staff.TuerBerech;
                                    }
                                }

                                {
                                    byte[] oldValue;
                                    if (row.IsNull("TerminalPermission"))
                                    {
                                        oldValue = null;
                                    }
                                    else
                                    {
                                        oldValue = (byte[])row["TerminalPermission"];
                                    }

                                    // Same 256-byte mask rule as in StoreStaffMasterData: the
                                    // first bytes follow TermBerech or the stored value, and bytes
                                    // 4 to 255 are filled with 255 when the stored mask is NULL or
                                    // its byte 4 is 0.
                                    byte[] value = new byte[256];

                                    bool bChange = false;
                                    if (!DatabasePCUtils.IsPermission(oldValue, staff.TermBerech))
                                    {
                                        bChange = true;
                                        byte[] valueBerech = BitConverter.GetBytes(staff.TermBerech);
                                        for (int i = 0; i < valueBerech.Length; i++)
                                        {
                                            value[i] = valueBerech[i];
                                        }
                                    }
                                    else
                                    {
                                        for (int i = 0; i < 4; i++)
                                        {
                                            value[i] = oldValue[i];
                                        }
                                    }

                                    if ((oldValue == null) || ((oldValue.Length > 4) && (oldValue[4] == 0)))
                                    {
                                        for (int i = 4; i < value.Length; i++)
                                        {
                                            bChange = true;
                                            value[i] = 255;
                                        }
                                    }

                                    if (bChange)
                                    {
                                        row["TerminalPermission"] = value;
                                        bReturn = true;
                                    }

                                    if (row.RowState != DataRowState.Unchanged)
                                    {
                                        bReturn = true;
                                    }

                                    #endregion PERMISSIONS

                                    #region ATTENDANCE_STATUS

                                    table = data.Tables["tAttendanceStatus"];
                                    row = table.Rows.Find(staff.StaffID);
                                    if (row == null)
                                    {
                                        row = table.NewRow();
                                        row["StaffID"] = staff.StaffID;
                                        int status = (int)IXSALIA.Industrial.Timemaster.Common.AttendanceBoardStatus.Out;
                                        row["AttendanceStatus"] = status;
                                        table.Rows.Add(row);
                                        bReturn = true;
                                    }

                                    #endregion ATTENDANCE_STATUS

                                    // The tables are written only when at least one of the four
                                    // steps changed or added a row.
                                    if (bReturn)
                                    {
                                        adapterStaffMasterData.Update(data.Tables["tStaffMasterData"]);
                                        adapterAssignedMedia.Update(data.Tables["tAssignedMedia"]);
                                        adapterPermissions.Update(data.Tables["tPermissions"]);
                                        adapterAttendanceStatus.Update(data.Tables["tAttendanceStatus"]);
                                        adapterStaffInfoData.Update(data.Tables["tStaffInfoData"]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (!dbConnection.KeepServerConnectionOpen)
            {
                dbConnection.CloseServerConnection();
            }
            return bReturn;
        }

        /// <summary>
        /// Updates only the vacation entitlement and remaining days of an existing staff row. It
        /// returns false when the StaffID is not present or nothing differs. The float arguments
        /// are widened to double for the comparison, so a stored value equals them only when it was
        /// written from the same float.
        /// </summary>
        public bool UpdateUrlaubInfoInStaffMasterData(uint staffID, float urlaubsanspruch, float urlaubsrest)
        {
            bool bReturn = false;
            // connection offen halten, damit die Locks für die in der Transaction verwendeten Tabellen alle vom selben Owner gehalten werden. sonst Deadlock
            KeepServerConnectionOpen = true;

            dbConnection.OpenServerConnection();

            DataSet data = new DataSet("ServerDataSet");
            using (SqlDataAdapter adapterStaffMasterData = GetAdapterAllStaffMasterData())
            {
                DataTable table = data.Tables.Add("tStaffMasterData");
                adapterStaffMasterData.FillSchema(table, System.Data.SchemaType.Source);
                adapterStaffMasterData.Fill(table);

                table = data.Tables["tStaffMasterData"];
                // Find is given the uint argument, and the table's key column type decides whether
                // a match is found.
                DataRow row = table.Rows.Find(staffID);
                if (row == null)
                {
                    // This early return comes after the keep-open flag was set to true, so the
                    // connection is left open here just as it is at the end.
                    return false;
                }

                // VacationEntitlement
                if (row.IsNull("VacationEntitlement") || ((double)row["VacationEntitlement"] != urlaubsanspruch))
                {
                    row["VacationEntitlement"] = urlaubsanspruch;
                }

                // RemainingVacationDays
                if (row.IsNull("RemainingVacationDays") || ((double)row["RemainingVacationDays"] != urlaubsrest))
                {
                    row["RemainingVacationDays"] = urlaubsrest;
                }

                // Wenn ein RowState nicht unchanged ist, wurde etwas verändert
                if (row.RowState != DataRowState.Unchanged)
                {
                    bReturn = true;
                }

                if (bReturn)
                {
                    adapterStaffMasterData.Update(data.Tables["tStaffMasterData"]);
                }
            }

            if (!dbConnection.KeepServerConnectionOpen)
            {
                dbConnection.CloseServerConnection();
            }

            return bReturn;
        }

        /// <summary>
        /// Removes one staff member's row from each of the five tables, the assignment row by
        /// MediaID and the others by StaffID, and writes all tables back if any row was marked. The
        /// showDailyBalancePreviousDays argument is not read.
        /// </summary>
        public bool DeleteStaffMasterData(TPersonalDaten staff, bool showDailyBalancePreviousDays)
        {
            bool bReturn = false;
            // connection offen halten, damit die Locks für die in der Transaction verwendeten Tabellen alle vom selben Owner gehalten werden. sonst Deadlock
            KeepServerConnectionOpen = true;
            dbConnection.OpenServerConnection();

            DataSet data = new DataSet("ServerDataSet");
            using (SqlDataAdapter adapterStaffMasterData = GetAdapterAllStaffMasterData())
            {
                DataTable table = data.Tables.Add("tStaffMasterData");
                adapterStaffMasterData.FillSchema(table, System.Data.SchemaType.Source);
                adapterStaffMasterData.Fill(table);
                using (SqlDataAdapter adapterAssignedMedia = GetAdapterAllAssignedMedia())
                {
                    table = data.Tables.Add("tAssignedMedia");
                    adapterAssignedMedia.FillSchema(table, System.Data.SchemaType.Source);
                    adapterAssignedMedia.Fill(table);
                    using (SqlDataAdapter adapterPermissions = GetAdapterAllPermissions())
                    {
                        table = data.Tables.Add("tPermissions");
                        adapterPermissions.FillSchema(table, System.Data.SchemaType.Source);
                        adapterPermissions.Fill(table);
                        using (SqlDataAdapter adapterAttendanceStatus = GetAdapterAllAttendanceStatus())
                        {
                            table = data.Tables.Add("tAttendanceStatus");
                            adapterAttendanceStatus.FillSchema(table, System.Data.SchemaType.Source);
                            adapterAttendanceStatus.Fill(table);

                            using (SqlDataAdapter adapterStaffInfoData = GetAdapterAllStaffInfo())
                            {
                                table = data.Tables.Add("tStaffInfoData");
                                adapterStaffInfoData.FillSchema(table, System.Data.SchemaType.Source);
                                adapterStaffInfoData.Fill(table);

                                foreach (DataTable removeTable in data.Tables)
                                {
                                    // RemoveStaffFromTables marks at most one row per table, so
                                    // the result is true when any of the five tables had a
                                    // matching row.
                                    if (RemoveStaffFromTables(removeTable, staff))
                                    {
                                        bReturn = true;
                                    }
                                }

                                if (bReturn)
                                {
                                    adapterStaffMasterData.Update(data.Tables["tStaffMasterData"]);
                                    adapterAssignedMedia.Update(data.Tables["tAssignedMedia"]);
                                    adapterPermissions.Update(data.Tables["tPermissions"]);
                                    adapterAttendanceStatus.Update(data.Tables["tAttendanceStatus"]);
                                    adapterStaffInfoData.Update(data.Tables["tStaffInfoData"]);
                                }
                            }
                        }
                    }
                }
            }

            if (!dbConnection.KeepServerConnectionOpen)
            {
                dbConnection.CloseServerConnection();
            }

            return bReturn;
        }

        /// <summary>
        /// Creates or updates vacation details per staff member in tStaffInfoData. Staff missing
        /// from the list are left in place, unlike in StoreStaffMasterData. It returns false for a
        /// null list, and otherwise whether any row was added or changed.
        /// </summary>
        public bool StoreStaffInfoData(List<TPersonalInfoDaten> listStaffInfo)
        {
            if (listStaffInfo != null)
            {
                bool bReturn = false;
                // connection offen halten, damit die Locks für die in der Transaction verwendeten Tabellen alle vom selben Owner gehalten werden. sonst Deadlock
                KeepServerConnectionOpen = true;

                dbConnection.OpenServerConnection();

                DataSet data = new DataSet("ServerDataSet");
                using (SqlDataAdapter adapterStaffInfo = GetAdapterAllStaffInfo())
                {
                    DataTable table = data.Tables.Add("tStaffInfoData");
                    adapterStaffInfo.FillSchema(table, System.Data.SchemaType.Source);
                    adapterStaffInfo.Fill(table);

                    DataRow row;
                    foreach (TPersonalInfoDaten i in listStaffInfo)
                    {
                        table = data.Tables["tStaffInfoData"];
                        row = table.Rows.Find(i.StaffID);
                        if (row == null)
                        {
                            // New rows start every amount at 0 so the double casts in the
                            // comparisons below work; the real values are then copied in wherever
                            // they differ from 0.
                            row = table.NewRow();
                            row["StaffID"] = i.StaffID;
                            row["UrlAnsprGesamt"] = 0;
                            row["UrlAnsprNormal"] = 0;
                            row["UrlAnsprRestVJ"] = 0;
                            row["UrlAnsprZusatz"] = 0;
                            row["UrlAusbezahlt"] = 0;
                            row["UrlGenommen"] = 0;
                            row["UrlGeplant"] = 0;
                            table.Rows.Add(row);
                        }

                        // UrlAnsprGesamt
                        if (row.IsNull("UrlAnsprGesamt") || ((double)row["UrlAnsprGesamt"] != i.UrlAnsprGesamt))
                        {
                            row["UrlAnsprGesamt"] = i.UrlAnsprGesamt;
                        }

                        // UrlAnsprNormal
                        if (row.IsNull("UrlAnsprNormal") || ((double)row["UrlAnsprNormal"] != i.UrlAnsprNormal))
                        {
                            row["UrlAnsprNormal"] = i.UrlAnsprNormal;
                        }

                        // UrlAnsprRestVJ
                        if (row.IsNull("UrlAnsprRestVJ") || ((double)row["UrlAnsprRestVJ"] != i.UrlAnsprRestVorjahr))
                        {
                            row["UrlAnsprRestVJ"] = i.UrlAnsprRestVorjahr;
                        }

                        // UrlAnsprZusatz
                        if (row.IsNull("UrlAnsprZusatz") || ((double)row["UrlAnsprZusatz"] != i.UrlAnsprZusatz))
                        {
                            row["UrlAnsprZusatz"] = i.UrlAnsprZusatz;
                        }

                        // UrlAusbezahlt
                        if (row.IsNull("UrlAusbezahlt") || ((double)row["UrlAusbezahlt"] != i.UrlAusbezahlt))
                        {
                            row["UrlAusbezahlt"] = i.UrlAusbezahlt;
                        }

                        // UrlGenommen
                        if (row.IsNull("UrlGenommen") || ((double)row["UrlGenommen"] != i.UrlGenommen))
                        {
                            row["UrlGenommen"] = i.UrlGenommen;
                        }

                        // UrlGeplant
                        if (row.IsNull("UrlGeplant") || ((double)row["UrlGeplant"] != i.UrlGeplant))
                        {
                            row["UrlGeplant"] = i.UrlGeplant;
                        }

                        // Wenn ein RowState nicht unchanged ist, wurde etwas verändert
                        if (row.RowState != DataRowState.Unchanged)
                        {
                            IXSALIA.Logging.Logger.AddToLog("Zeile verändert: " + row.ToString());
                            bReturn = true;
                        }
                    }

                    if (bReturn)
                    {
                        adapterStaffInfo.Update(data.Tables["tStaffInfoData"]);
                    }
                }

                if (!dbConnection.KeepServerConnectionOpen)
                {
                    dbConnection.CloseServerConnection();
                }

                return bReturn;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes previous-day hours, balance and presence for staff that already exist. Unknown
        /// StaffIDs are logged and skipped rather than created. It returns whether any row changed.
        /// The adapter opens and closes the shared connection itself, because this method does not
        /// set the keep-open flag.
        /// </summary>
        public bool UpdateActualHoursAndTimeAccount(List<StaffActualHoursAndTimeAccount> actualHours)
        {
            bool update = false;

            if (actualHours == null)
            {
                return update;
            }

            DataSet data = new DataSet("ServerDataSet");
            using (SqlDataAdapter adapterStaffMasterData = GetAdapterAllStaffMasterData())
            {
                using (DataTable table = data.Tables.Add("tStaffMasterData"))
                {
                    adapterStaffMasterData.FillSchema(table, SchemaType.Source);
                    adapterStaffMasterData.Fill(table);

                    DataRow[] rows;
                    DataRow row;

                    foreach (StaffActualHoursAndTimeAccount hours in actualHours)
                    {
                        // Select with a filter string returns the live rows for that StaffID; the
                        // filter is built from the integer, for example "StaffID = 42".
                        rows = table.Select("StaffID = " + hours.StaffID.ToString());
                        if ((rows == null) || rows.Length == 0)
                        {
                            IXSALIA.Logging.Logger.AddErrorToLog("UpdateActualHoursAndTimeAccount: StaffID not found: " + hours.StaffID);
                            continue;
                        }
                        else
                        {
                            row = rows[0];
                        }

                        // A NULL is first replaced with 0 so that the double cast in the next
                        // comparison succeeds. For example, NULL becomes 0, which differs from 3.5
                        // hours, so 3.5 is then written.
                        if (row.IsNull("PreviousDay1"))
                        {
                            row["PreviousDay1"] = 0;
                        }

                        if ((double)row["PreviousDay1"] != hours.ActualHours1.TotalHours)
                        {
                            row["PreviousDay1"] = hours.ActualHours1.TotalHours;
                        }

                        if (row.IsNull("PreviousDay2"))
                        {
                            row["PreviousDay2"] = 0;
                        }

                        if ((double)row["PreviousDay2"] != hours.ActualHours2.TotalHours)
                        {
                            row["PreviousDay2"] = hours.ActualHours2.TotalHours;
                        }

                        if (row.IsNull("PreviousDay3"))
                        {
                            row["PreviousDay3"] = 0;
                        }

                        if ((double)row["PreviousDay3"] != hours.ActualHours3.TotalHours)
                        {
                            row["PreviousDay3"] = hours.ActualHours3.TotalHours;
                        }

                        if (row.IsNull("PreviousDay4"))
                        {
                            row["PreviousDay4"] = 0;
                        }

                        if ((double)row["PreviousDay4"] != hours.ActualHours4.TotalHours)
                        {
                            row["PreviousDay4"] = hours.ActualHours4.TotalHours;
                        }

                        if (row.IsNull("PreviousDay4"))
                        {
                            row["PreviousDay4"] = 0;
                        }

                        if ((double)row["PreviousDay4"] != hours.ActualHours4.TotalHours)
                        {
                            row["PreviousDay4"] = hours.ActualHours4.TotalHours;
                        }

                        // Balance
                        if (row.IsNull("Balance") || ((double)row["Balance"] != hours.TimeAccount.TotalHours))
                        {
                            // Balance comes from the time account and SumPresence from the actual
                            // hours, both converted to hours as doubles.
                            row["Balance"] = hours.TimeAccount.TotalHours;
                        }

                        // SumPresence
                        if (row.IsNull("SumPresence") || ((double)row["SumPresence"] != hours.ActualHours.TotalHours))
                        {
                            row["SumPresence"] = hours.ActualHours.TotalHours;
                        }

                        if (row.RowState != DataRowState.Unchanged)
                        {
                            update = true;
                        }
                    }

                    if (update)
                    {
                        adapterStaffMasterData.Update(data.Tables[0]);
                    }
                }
            }

            return update;
        }

        // Methoden für Leserdaten-Import

        /// <summary>
        /// aktualisiert die Stundenlisten in der Datenbank
        /// </summary>
        /// <param name="listHours">aktualisierte Stundenliste von der Terminalsoftware LD</param>
        /// <param name="listStaff">Personalliste von der Terminalsoftware LD</param>
        /// <returns>bei erfolgreicher Aktualisierung der Datenbank True</returns>
        public bool UpdateListHours(List<StaffActualHours> listHours, List<TPersonalDaten> listStaff)
        {
            // Writes the four previous-day hour values per staff member. A StaffID not yet in the
            // table gets a new row only when listStaff also contains it, and that row has only
            // StaffID and the hour columns set. A null listStaff throws as soon as such a new
            // StaffID appears.
            bool update = false;

            if (listHours == null)
            {
                return update;
            }

            DataSet data = new DataSet("ServerDataSet");
            using (SqlDataAdapter adapterStaffMasterData = GetAdapterAllStaffMasterData())
            {
                using (DataTable table = data.Tables.Add("tStaffMasterData"))
                {
                    adapterStaffMasterData.FillSchema(table, SchemaType.Source);
                    adapterStaffMasterData.Fill(table);

                    DataRow[] rows;
                    DataRow row;

                    foreach (StaffActualHours record in listHours)
                    {
                        rows = table.Select("StaffID = " + record.StaffID.ToString());
                        if ((rows == null) || rows.Length == 0)
                        {
                            // Gibt es den Mitarbeiter mit der StaffID auf dem LD?
                            if (!listStaff.Exists(item => item.StaffID == record.StaffID))
                            {
                                continue;
                            }

                            row = table.NewRow();

                            row["StaffID"] = record.StaffID;

                            table.Rows.Add(row);
                        }
                        else
                        {
                            row = rows[0];
                        }

                        if (row.IsNull("PreviousDay1"))
                        {
                            row["PreviousDay1"] = 0;
                        }

                        if ((double)row["PreviousDay1"] != record.ActualHours1.TotalHours)
                        {
                            row["PreviousDay1"] = record.ActualHours1.TotalHours;
                        }

                        if (row.IsNull("PreviousDay2"))
                        {
                            row["PreviousDay2"] = 0;
                        }

                        if ((double)row["PreviousDay2"] != record.ActualHours2.TotalHours)
                        {
                            row["PreviousDay2"] = record.ActualHours2.TotalHours;
                        }

                        if (row.IsNull("PreviousDay3"))
                        {
                            row["PreviousDay3"] = 0;
                        }

                        if ((double)row["PreviousDay3"] != record.ActualHours3.TotalHours)
                        {
                            row["PreviousDay3"] = record.ActualHours3.TotalHours;
                        }

                        if (row.IsNull("PreviousDay4"))
                        {
                            row["PreviousDay4"] = 0;
                        }

                        if ((double)row["PreviousDay4"] != record.ActualHours4.TotalHours)
                        {
                            row["PreviousDay4"] = record.ActualHours4.TotalHours;
                        }

                        if (row.RowState != DataRowState.Unchanged)
                        {
                            update = true;
                        }
                    }

                    if (update)
                    {
                        adapterStaffMasterData.Update(data.Tables[0]);
                    }
                }
            }

            return update;
        }

        /// <summary>
        /// aktualisiert die Namenliste in der Datenbank
        /// </summary>
        /// <param name="listNames">aktualisierte Namensliste von der Terminalsoftware LD</param>
        /// <returns>bei erfolgreicher Aktualisierung der Datenbank True</returns>
        public bool UpdateListNames(List<TPersonalNamen> listNames)
        {
            // Creates or updates display names. New rows get StaffID, the name and the flag set to
            // true; all other columns stay NULL.
            bool update = false;

            if (listNames == null)
            {
                return update;
            }

            DataSet data = new DataSet("ServerDataSet");
            using (SqlDataAdapter adapterStaffMasterData = GetAdapterAllStaffMasterData())
            {
                using (DataTable table = data.Tables.Add("tStaffMasterData"))
                {
                    adapterStaffMasterData.FillSchema(table, SchemaType.Source);
                    adapterStaffMasterData.Fill(table);

                    DataRow[] rows;
                    DataRow row;
                    foreach (TPersonalNamen item in listNames)
                    {
                        rows = table.Select("StaffID = " + item.StaffID.ToString());
                        if ((rows == null) || rows.Length == 0)
                        {
                            row = table.NewRow();
                            row["StaffID"] = item.StaffID;
                            row["ShowDailyBalancesPreviousDays"] = true; // hält den default Wert
                            table.Rows.Add(row);
                        }
                        else
                        {
                            row = rows[0];
                        }

                        if (row.IsNull("DisplayName") || ((string)row["DisplayName"] != item.Name))
                        {
                            row["DisplayName"] = item.Name;
                        }

                        if (row.RowState != DataRowState.Unchanged)
                        {
                            update = true;
                        }
                    }

                    if (update)
                    {
                        adapterStaffMasterData.Update(data.Tables[0]);
                    }
                }
            }

            return update;
        }

        /// <summary>
        /// Marks board positions whose (BoardID, Position) pair no longer appears in listTableau.
        /// It is called on a freshly filled table, where no row is deleted yet, so it does not need
        /// the row-state check that RemoveDeletedStaff uses.
        /// </summary>
        private static bool RemoveDeletedAttendanceBoardData(DataTable table, List<TTableauDaten> listTableau)
        {
            bool bChange = false;
            foreach (DataRow row in table.Rows)
            {
                bool bRemove = true;

                int boardID = int.Parse(row["BoardID"].ToString());
                int position = int.Parse(row["Position"].ToString());

                foreach (TTableauDaten tableauItem in listTableau)
                {
                    if ((tableauItem.BoardID == boardID) && (tableauItem.Position == position))
                    {
                        bRemove = false;
                        break;
                    }
                }

                if (bRemove)
                {
                    row.Delete();
                    bChange = true;
                }
            }
            return bChange;
        }

        /// <summary>
        /// Synchronizes tAttendanceBoard with listTableau inside one transaction on the shared
        /// connection. It removes vanished positions and rows of staff no longer listed, updates
        /// the StaffID of existing positions, and inserts new positions for known staff. It then
        /// commits and returns whether Update touched any row; on error it rolls back and throws
        /// again.
        /// </summary>
        public bool StoreAttendanceBoardData(List<TTableauDaten> listTableau, List<TPersonalDaten> listStaff)
        {
            if (listTableau == null)
            {
                return false;
            }

            // The shared connection must be open before BeginTransaction, and the adapter must use
            // the same connection for its commands to take part in the transaction.
            if (dbConnection.ServerConn.State != ConnectionState.Open)
            {
                dbConnection.ServerConn.Open();
            }
            using (SqlTransaction trans = dbConnection.ServerConn.BeginTransaction())
            {
                try
                {
                    int updateRows = 0;
                    using (DataSet data = new DataSet("ServerDataSet"))
                    {
                        using (SqlDataAdapter adapterAttendanceBoard = GetAdapterAllAttendanceBoard(trans))
                        {
                            using (DataTable table = data.Tables.Add("tAttendanceBoard"))
                            {
                                adapterAttendanceBoard.FillSchema(table, SchemaType.Source);
                                adapterAttendanceBoard.Fill(table);

                                // Order matters. Vanished positions are removed first;
                                // RemoveDeletedStaff then skips those deleted rows and removes
                                // rows of departed staff. table.Select below sees only live rows,
                                // so a position whose row was deleted here is treated as missing.
                                RemoveDeletedAttendanceBoardData(table, listTableau);

                                RemoveDeletedStaff(table, listStaff);

                                DataRow[] rows;
                                DataRow row;
                                foreach (TTableauDaten item in listTableau)
                                {
                                    rows = table.Select(string.Format("({0} = {1}) AND ({2} = {3})", "BoardID", item.BoardID, "Position", item.Position));
                                    if ((rows == null) || rows.Length == 0)
                                    {
                                        // Gibt es den Mitarbeiter mit der StaffID auf dem LD?
                                        if (!listStaff.Exists(item2 => item2.StaffID == item.StaffID))
                                        {
                                            // A missing position is added only for a staff member
                                            // present in listStaff.
                                            continue;
                                        }

                                        row = table.NewRow();

                                        row["BoardID"] = item.BoardID;
                                        row["Position"] = item.Position;
                                        row["StaffID"] = item.StaffID;

                                        table.Rows.Add(row);
                                    }
                                    else
                                    {
                                        // An existing position simply takes the new StaffID, even
                                        // when that staff member is not in listStaff.
                                        rows[0]["StaffID"] = item.StaffID;
                                    }
                                }

                                updateRows = adapterAttendanceBoard.Update(data.Tables[0]);
                            }
                        }
                    }

                    trans.Commit();

                    return (updateRows > 0);
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates or updates board names and rebuilds each board's 256-byte terminal mask from its
        /// terminal IDs. The mask is written only when the column is NULL or IsPermission reports a
        /// difference. It returns false for a null list, and otherwise whether any row changed.
        /// </summary>
        public bool StoreAttendanceBoardNames(List<TTableauNamen> listTableauNames)
        {
            bool update = false;

            if (listTableauNames == null)
            {
                return update;
            }

            DataSet data = new DataSet("ServerDataSet");
            using (SqlDataAdapter adapterAttendanceName = GetAdapterAllAttendanceName())
            {
                using (DataTable table = data.Tables.Add("tAttendanceName"))
                {
                    // Fill alone is enough here, because rows are located with Select rather than
                    // Rows.Find.
                    adapterAttendanceName.Fill(table);

                    DataRow[] rows;
                    DataRow row;
                    byte[] value;
                    int nr, i, h, j;
                    foreach (TTableauNamen item in listTableauNames)
                    {
                        rows = table.Select("BoardID = " + item.BoardID.ToString());
                        if ((rows == null) || rows.Length == 0)
                        {
                            row = table.NewRow();

                            row["BoardID"] = item.BoardID;

                            table.Rows.Add(row);
                        }
                        else
                        {
                            row = rows[0];
                        }

                        if (row.IsNull("BoardName") || ((string)row["BoardName"] != item.BoardName))
                        {
                            row["BoardName"] = item.BoardName;
                        }

                        value = new byte[256];
                        foreach (int terminalID in item.TerminalIDs)
                        {
                            // Terminal IDs are 1-based: terminal n sets bit (n-1) % 8 of byte
                            // (n-1) / 8. Terminal 10 gives nr 9, byte 1, bit 1, so value[1] |=
                            // 0x02. Terminal 0 or a negative ID is treated as terminal 1, and an
                            // ID above 2048 indexes past the array and throws
                            // IndexOutOfRangeException.
                            nr = terminalID;
                            if (nr > 0)
                            {
                                --nr;
                            }
                            else
                            {
                                nr = 0;
                            }

                            i = nr / 8;
                            h = nr % 8;
                            j = 1 << h;
                            value[i] = (byte)(value[i] | j);
                        }

                        if (row.IsNull("TerminalPermission") || !DatabasePCUtils.IsPermission((byte[])row["TerminalPermission"], value))
                        {
                            row["TerminalPermission"] = value;
                        }

                        if (row.RowState != DataRowState.Unchanged)
                        {
                            update = true;
                        }
                    }

                    if (update)
                    {
                        adapterAttendanceName.Update(data.Tables[0]);
                    }
                }
            }
            return update;
        }

        /// <summary>
        /// Replaces the whole tTerminalText table. Every loaded row is marked deleted, each text
        /// from the list is added, and one Update sends the deletes and inserts. It returns true
        /// when Update affected any row, which includes clearing a non-empty table with an empty or
        /// null list.
        /// </summary>
        public bool StoreTerminalTextData(List<TTerminalText> listTerminalTexts, bool onlyRelevant)
        {
            int result = 0;
            KeepServerConnectionOpen = true;
            dbConnection.OpenServerConnection();

            DataSet data = new DataSet("ServerDataSet");
            using (SqlDataAdapter adapterTerminalTextData = GetAdapterAllTerminalTextData())
            {
                DataTable table = data.Tables.Add("tTerminalText");
                adapterTerminalTextData.FillSchema(table, System.Data.SchemaType.Source);
                result = adapterTerminalTextData.Fill(table);

                foreach (DataRow row in table.Rows)
                {
                    row.Delete();
                }

                if (listTerminalTexts != null)
                {
                    foreach (TTerminalText terminalText in listTerminalTexts)
                    {
                        bool everyday = false;

                        // Texts without a day, or with an invalid date, are stored with EveryDay
                        // true and the SQL Server minimum DATETIME as their date.
                        DateTime date = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                        if (terminalText.Tag != 0)
                        {
                            try
                            {
                                // Example: Tag 31 with Monat 2 makes the DateTime constructor
                                // throw ArgumentOutOfRangeException, which is logged and turns the
                                // text into an every-day text.
                                date = new DateTime((int)terminalText.Jahr, (int)terminalText.Monat, (int)terminalText.Tag);
                            }
                            catch (Exception ex)
                            {
                                IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                                everyday = true;
                            }
                        }
                        else
                        {
                            everyday = true;
                        }

                        if (onlyRelevant && !everyday)
                        {
                            // A dated text is skipped once the day after its date has begun. For a
                            // text dated yesterday, that date plus one day is today's midnight,
                            // which is earlier than now, so the text is dropped; a text dated
                            // today is kept until midnight.
                            if (date.Date.AddDays(1) < DateTime.Now)
                            {
                                continue;
                            }
                        }

                        DataRow row = table.NewRow();
                        row["StaffID"] = terminalText.StaffID;
                        row["Date"] = date;
                        row["EveryDay"] = everyday;
                        row["Text1"] = terminalText.Text1;
                        row["Text2"] = terminalText.Text2;
                        row["Text3"] = terminalText.Text3;
                        row["Text4"] = terminalText.Text4;
                        table.Rows.Add(row);
                    }
                }

                // The result is the number of rows inserted plus deleted, and it replaces the fill
                // count assigned above.
                result = adapterTerminalTextData.Update(data.Tables["tTerminalText"]);
            }

            if (!dbConnection.KeepServerConnectionOpen)
            {
                dbConnection.CloseServerConnection();
            }

            return (result != 0);
        }

        /// <summary>
        /// Liest alle Buchungen aus der Datenbank.
        /// </summary>
        /// <returns></returns>
        public DataSet GetAllBookings()
        {
            // Returns a DataSet with one table, "AllBookings", holding every booking oldest first.
            // The adapter finds the connection already open and leaves it open. Errors reach the
            // caller.
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    DataSet data = new DataSet("AllBookings");

                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = "SELECT MediaID, MediaType, StaffID, DepartmentID, RebookedDepartmentID, CompanyID, BookingTimestamp, BookingType, DeviceID, IsEdited, IsTransferred " +
                            "FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings ORDER BY BookingTimestamp ASC";

                        SqlDataAdapter a = new SqlDataAdapter(cmd);
                        a.Fill(data, "AllBookings");
                    }

                    return data;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Liest die noch nicht in eine .LD-Datei exportierten Buchungen aus Datenbank.
        /// </summary>
        /// <returns>List\TimeBooking\</returns>
        public List<IXSALIA.Industrial.Timemaster.Common.TimeBooking> GetAllBookingsNotYetInLDFile()
        {
            // Returns bookings whose IsTransferred is NULL or 0, grouped by staff and oldest first
            // within each staff member.
            List<IXSALIA.Industrial.Timemaster.Common.TimeBooking> allBookings = new List<IXSALIA.Industrial.Timemaster.Common.TimeBooking>();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = "SELECT MediaID, MediaType, StaffID, RebookedDepartmentID, BookingTimestamp, BookingType, DeviceID " +
                            "FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings WHERE ((IsTransferred IS NULL) OR (IsTransferred = 0)) ORDER BY StaffID ASC, BookingTimestamp ASC";

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                IXSALIA.Industrial.Timemaster.Common.TimeBooking timeBooking = new IXSALIA.Industrial.Timemaster.Common.TimeBooking();
                                timeBooking.BookingTimestamp = (DateTime)reader["BookingTimestamp"];
                                timeBooking.BookingType = (int)reader["BookingType"];
                                timeBooking.DeviceID = (int)reader["DeviceID"];
                                timeBooking.MediaID = (int)reader["MediaID"];
                                timeBooking.MediaType = (IXSALIA.Industrial.Timemaster.Common.MediaType)reader["MediaType"];
                                // A NULL RebookedDepartmentID arrives as DBNull, and its cast to
                                // int throws InvalidCastException; that case becomes department 0,
                                // while the other casts still require non-NULL values.
                                try
                                {
                                    timeBooking.RebookedDepartment = (int)reader["RebookedDepartmentID"];
                                }
                                catch (InvalidCastException)
                                {
                                    // falls kein Wert eingetragen wurde: auf jeden Fall weitermachen 
                                    timeBooking.RebookedDepartment = 0;
                                }
                                timeBooking.StaffID = (int)reader["StaffID"];
                                allBookings.Add(timeBooking);
                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
                return allBookings;
            }
        }

        /// <summary>
        /// Gibt für den Bereich von minUpdate bis maxUpdate die letzten Buchungen je StaffID aus tBookings zurück.
        /// </summary>
        /// <param name="minUpdateID">untere Grenze der UpdateID</param>
        /// <param name="maxUpdateID">obere Grenze der UpdateID</param>
        /// <returns></returns>
        public DataSet GetLastBookingsPerStaffSince(long minUpdateID, long maxUpdateID, int countPerStaff)
        {
            // For each staff member, keeps the newest countPerStaff bookings among those stamped
            // within the window, then sorts the result oldest first. rank() gives equal timestamps
            // the same rank, so with countPerStaff 2 and three bookings at the same newest moment,
            // all three are returned.
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    DataSet data = new DataSet("LastBookingsPerStaffSince");

                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = "SELECT Bookings.* FROM (SELECT MediaID, MediaType, StaffID, DepartmentID, RebookedDepartmentID, CompanyID, BookingTimestamp, BookingType, DeviceID, IsEdited, IsTransferred, rank() over (partition by StaffID order by BookingTimestamp desc) as Timestamp_Rank " +
                            " FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID)) Bookings WHERE Bookings.Timestamp_Rank <= @countPerStaff ORDER BY Bookings.BookingTimestamp ASC";
                        cmd.Parameters.AddWithValue("@minUpdateID", minUpdateID);
                        cmd.Parameters.AddWithValue("@maxUpdateID", maxUpdateID);
                        cmd.Parameters.AddWithValue("@countPerStaff", countPerStaff);

                        SqlDataAdapter a = new SqlDataAdapter(cmd);
                        a.Fill(data, "LastBookingsPerStaffSince");
                    }

                    return data;
                }
                finally
                {
                    conn.Close();
                }
            }          
        }

        /// <summary>
        /// Gibt für den Bereich von minUpdate bis maxUpdate die Buchungen aus tBookings zurück.
        /// </summary>
        /// <param name="minUpdateID">untere Grenze der UpdateID</param>
        /// <param name="maxUpdateID">obere Grenze der UpdateID</param>
        /// <param name="onlyBookingsOfLastMonth">falls 'true', werden nur mindestens auf den letzten Monat begrenzte Buchungen zurückgegeben</param>
        /// <returns></returns>
        public DataSet GetAllBookingsSince(long minUpdateID, long maxUpdateID, bool onlyBookingsOfLastMonth)
        {
            // Returns bookings stamped within (min, max] as a DataSet table, optionally limited to
            // those with a timestamp no earlier than one calendar month before the client's
            // current time.
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    DataSet data = new DataSet("AllBookingsSinceUpdateID");

                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        StringBuilder sb = new StringBuilder();
                        sb.Append("SELECT MediaID, MediaType, StaffID, DepartmentID, RebookedDepartmentID, CompanyID, BookingTimestamp, BookingType, DeviceID, IsEdited, IsTransferred " +
                            "FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings");
                        if (onlyBookingsOfLastMonth)
                        {
                            sb.Append(" WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) AND (BookingTimestamp >= @date)");
                        }
                        else
                        {
                            sb.Append(" WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID)");
                        }
                        sb.Append(" ORDER BY BookingTimestamp ASC");
                        cmd.CommandText = sb.ToString();

                        cmd.Parameters.AddWithValue("@minUpdateID", minUpdateID);
                        cmd.Parameters.AddWithValue("@maxUpdateID", maxUpdateID);
                        // The @date parameter is added only when the WHERE clause above references
                        // it.
                        if (onlyBookingsOfLastMonth)
                        {
                            SqlParameter param_date = new SqlParameter("@date", DateTime.Now.AddMonths(-1));
                            param_date.SqlDbType = SqlDbType.DateTime;
                            cmd.Parameters.Add(param_date);
                        }

                        SqlDataAdapter a = new SqlDataAdapter(cmd);
                        a.Fill(data, "AllBookingsSinceUpdateID");
                    }

                    return data;
                }
                finally
                {
                    conn.Close();
                }
            }          
        }

        /// <summary>
        /// Tombstone counterpart: same window and one-month option, read from tBookings_Tombstone
        /// so a terminal can learn which bookings were removed.
        /// </summary>
        public DataSet GetAllDeletedBookingsSince(long minUpdateID, long maxUpdateID, bool onlyBookingsOfLastMonth)
        {
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    DataSet data = new DataSet("AllDeletedBookingsSinceUpdateID");

                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        StringBuilder sb = new StringBuilder();
                        sb.Append("SELECT MediaID, MediaType, StaffID, DepartmentID, RebookedDepartmentID, CompanyID, BookingTimestamp, BookingType, DeviceID, IsEdited, IsTransferred " +
                            "FROM " + DatabasePCConnection.ServerSchemaName + "." + "tBookings_Tombstone");
                        if (onlyBookingsOfLastMonth)
                        {
                            sb.Append(" WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID) AND (BookingTimestamp >= @date)");
                        }
                        else
                        {
                            sb.Append(" WHERE (UpdateID > @minUpdateID) AND (UpdateID <= @maxUpdateID)");
                        }
                        sb.Append(" ORDER BY BookingTimestamp ASC");
                        cmd.CommandText = sb.ToString();

                        cmd.Parameters.AddWithValue("@minUpdateID", minUpdateID);
                        cmd.Parameters.AddWithValue("@maxUpdateID", maxUpdateID);
                        if (onlyBookingsOfLastMonth)
                        {
                            SqlParameter param_date = new SqlParameter("@date", DateTime.Now.AddMonths(-1));
                            param_date.SqlDbType = SqlDbType.DateTime;
                            cmd.Parameters.Add(param_date);
                        }

                        SqlDataAdapter a = new SqlDataAdapter(cmd);
                        a.Fill(data, "AllDeletedBookingsSinceUpdateID");
                    }

                    return data;
                }
                finally
                {
                    conn.Close();
                }
            }          
        }

        /// <summary>
        /// Fragt die gespeicherte letzte Update ID für ein Terminal in der Tabelle tTerminal ab.
        /// </summary>
        /// <param name="terminalID">TerminalID</param>
        /// <returns>UpdateID</returns>
        public long GetLastUpdateIDForTerminal(int terminalID)
        {
            // Returns the stored UpdateID of a terminal, or 0 when the terminal has no row,
            // because ExecuteScalar then returns null. A NULL UpdateID arrives as DBNull and fails
            // the cast, which is logged and also yields 0. The cast to long requires a bigint
            // column.
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = "SELECT UpdateID FROM " + DatabasePCConnection.ServerSchemaName + "." + "tTerminal WHERE (TerminalID = @terminalID)";
                        cmd.Parameters.AddWithValue("@terminalID", terminalID);
                        try
                        {
                            object o = cmd.ExecuteScalar();

                            if (o != null)
                            {
                                return (long)o;
                            }

                            return 0;
                        }
                        catch (Exception ex)
                        {
                            IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                            return 0;
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Fragt die gespeicherten Terminal-IDs und die Kundennummer aus der Datenbank ab.
        /// </summary>
        /// <returns></returns>
        public IXSALIA.Industrial.Timemaster.Common.DeviceTerminalIDClass GetAuthorizedTerminalsAndCustomerIdFromDB()
        {
            // Reads every tTerminal row into an item holding the terminal ID, the device ID as
            // text and the enable string, then adds the customer ID from settings.
            // GetCustomerIDFromDatabase opens a second connection while this reader is still open.
            List<IXSALIA.Industrial.Timemaster.Common.DeviceTerminalIDItem> terminalIDs = new List<IXSALIA.Industrial.Timemaster.Common.DeviceTerminalIDItem>();

            IXSALIA.Industrial.Timemaster.Common.DeviceTerminalIDClass result = new IXSALIA.Industrial.Timemaster.Common.DeviceTerminalIDClass();

            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();

                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = "SELECT * FROM " + DatabasePCConnection.ServerSchemaName + ".tTerminal";

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int terminalID = (int)reader["TerminalID"];

                                int uniqueDeviceID = (int)reader["uniqueDeviceID"];

                                string terminalEnableString = string.Empty;
                                object o = reader["TerminalEnableString"];
                                // A NULL enable string, or a value that is not a string, leaves an
                                // empty string in the item.
                                if (o != DBNull.Value)
                                {
                                    try
                                    {
                                        terminalEnableString = (string)o;
                                    }
                                    catch
                                    {
                                        terminalEnableString = string.Empty;
                                    }
                                }

                                IXSALIA.Industrial.Timemaster.Common.DeviceTerminalIDItem item = new IXSALIA.Industrial.Timemaster.Common.DeviceTerminalIDItem();
                                item.TerminalEnableString = terminalEnableString;
                                item.TerminalID = terminalID;
                                item.UniqueDeviceId = uniqueDeviceID.ToString();
                                terminalIDs.Add(item);
                            }

                            result.AssignedIds = terminalIDs.ToArray();
                            result.CustomerID = this.GetCustomerIDFromDatabase();
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Fragt die aktuelle Update ID aus der Tabelle tSynchronization ab.
        /// </summary>
        /// <returns>Update ID</returns>
        public long GetUpdateID()
        {
            // Returns the current global update value stored under
            // DatabaseConstants.UpdateIDManualKey. A missing row or a value that is not a bigint
            // is logged and yields 0, in which case a window (min, 0] with min at 0 or above
            // selects nothing.
            using (SqlConnection conn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                conn.Open();
                try
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = "SELECT UpdateValue FROM " + DatabasePCConnection.ServerSchemaName + "." + "tSynchronization WHERE (UpdateKey = @UpdateIDManualKey)";
                        cmd.Parameters.AddWithValue("@UpdateIDManualKey", DatabaseConstants.UpdateIDManualKey);
                        object o = null;
                        try
                        {
                            o = cmd.ExecuteScalar();
                            return (long)o;
                        }
                        catch (InvalidCastException ex)
                        {
                            IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                            if (o != null)
                            {
                                IXSALIA.Logging.Logger.AddErrorToLog("Nicht gecastet werden konnte: " + o.ToString());
                            }
                            return 0;
                        }
                        catch (Exception ex)
                        {
                            IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                            return 0;
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Liest den Inhalt der Tabelle aus der Datenbank aus.
        /// </summary>
        /// <param name="selectString">SQL-Abfrage, deren Ergebnis exportiert werden soll</param>
        /// <param name="filename">Name der Datei, die ausgelesen wird</param>
        /// <param name="tableName">Name unter welchem in der Datei die Daten liegen</param>
        /// <returns>DataTable</returns>
        private static DataTable GetDataTableForExport(DatabasePCConnection dbConnection, string selectString, string filename, string tableName)
        {
            // Runs a select on the caller's connection and returns the rows in a DataTable named
            // tableName; AddToSyncObjectFromDataTable uses that name to choose the target list. On
            // error an empty table with the same name is returned. The filename parameter is not
            // read.
            try
            {
                dbConnection.OpenServerConnection();

                using (SqlDataAdapter adapter = new SqlDataAdapter())
                {
                    using (SqlCommand sc = dbConnection.ServerConn.CreateCommand())
                    {
                        sc.CommandText = selectString;
                        adapter.SelectCommand = sc;
                        DataTable data = new DataTable(tableName);
                        adapter.Fill(data);

                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                return new DataTable(tableName);
            }
        }

        /// <summary>
        /// Exports the named tables to sync.data in destinationPath. Each table is selected, mapped
        /// into the sync object and logged by count, and the object is then written through a
        /// BinaryWriter into a Deflate stream. It returns the file path, or an empty string after
        /// logging any error. The caller's connection is kept open throughout, and its flag is
        /// reset to false afterwards whatever it was before.
        /// </summary>
        public static string ExportTables(DatabasePCConnection dbConnection, string[] tableNames, int terminalID, string destinationPath)
        {
            dbConnection.KeepServerConnectionOpen = true;
            try
            {
                string filename = System.IO.Path.Combine(destinationPath, "sync.data");

                IXSALIA.Industrial.Timemaster.Common.SynchronisationObjects syncObject = new IXSALIA.Industrial.Timemaster.Common.SynchronisationObjects();
                foreach (string tableName in tableNames)
                {
                    string sqlString;
                    // A terminal ID of -1 exports every row. Board tables are limited to boards
                    // granted to the terminal, tBookings is limited by staff and by DeviceID equal
                    // to the terminal, and all other tables keep the rows of staff granted to the
                    // terminal. Example: terminal 5 and tPermissions yield ... WHERE
                    // tPermissions.StaffID IN (SELECT StaffID FROM
                    // schema.GetStaffIdsForTerminal(5)).
                    if (terminalID == -1)
                    {
                        // Alles exportieren
                        sqlString = "SELECT * FROM " + DatabasePCConnection.ServerSchemaName + "." + tableName;
                    }
                    else if ("tAttendanceName".Equals(tableName) || "tAttendanceBoard".Equals(tableName))
                    {
                        // Tableaus
                        sqlString = "SELECT * FROM " + DatabasePCConnection.ServerSchemaName + "." + tableName + " WHERE " + tableName + ".BoardID IN (SELECT BoardID FROM " + DatabasePCConnection.ServerSchemaName + ".GetBoardIdsForTerminal(" + terminalID + "))";
                    }
                    else if ("tBookings".Equals(tableName))
                    {
                        // Buchungen
                        sqlString = "SELECT * FROM " + DatabasePCConnection.ServerSchemaName + "." + tableName + " WHERE (" + tableName + ".StaffID IN (SELECT StaffID FROM " + DatabasePCConnection.ServerSchemaName + ".GetBoardIdsForTerminal(" + terminalID + "))) AND (" + tableName + ".DeviceID = " + terminalID + ")";
                    }
                    else
                    {
                        // StaffMasterData usw.
                        sqlString = "SELECT * FROM " + DatabasePCConnection.ServerSchemaName + "." + tableName + " WHERE " + tableName + ".StaffID IN (SELECT StaffID FROM " + DatabasePCConnection.ServerSchemaName + ".GetStaffIdsForTerminal(" + terminalID + "))";
                    }

                    DataTable table = GetDataTableForExport(dbConnection, sqlString, filename, tableName);

                    // A table whose select failed arrives empty and replaces the matching list
                    // with an empty one.
                    AddToSyncObjectFromDataTable(syncObject, table);
                }

                IXSALIA.Logging.Logger.AddToLog("Export für Terminal: " + terminalID);
                IXSALIA.Logging.Logger.AddToLog("AssignedMedia: " + syncObject.AssignedMediaList.Count);
                IXSALIA.Logging.Logger.AddToLog("AttendanceBoard: " + syncObject.AttendanceBoardList.Count);
                IXSALIA.Logging.Logger.AddToLog("AttendanceBoardName: " + syncObject.AttendanceBoardNameList.Count);
                IXSALIA.Logging.Logger.AddToLog("AttendanceStatus: " + syncObject.AttendanceStatusList.Count);
                IXSALIA.Logging.Logger.AddToLog("Permissions: " + syncObject.PermissionsList.Count);
                IXSALIA.Logging.Logger.AddToLog("Staff: " + syncObject.StaffMasterDataList.Count);
                IXSALIA.Logging.Logger.AddToLog("StaffInfo: " + syncObject.StaffInfoDataList.Count);
                IXSALIA.Logging.Logger.AddToLog("Booking: " + syncObject.BookingsList.Count);

                // FileMode.Create overwrites an existing sync.data. Disposing the writer, then the
                // Deflate stream, then the file flushes the compressed data in that order, so the
                // file is complete only after all three using blocks end.
                using (System.IO.FileStream outFileStream = new System.IO.FileStream(filename, System.IO.FileMode.Create))
                {
                    using (System.IO.Compression.DeflateStream compressionStream = new System.IO.Compression.DeflateStream(outFileStream, System.IO.Compression.CompressionMode.Compress))
                    {
                        using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(compressionStream))
                        {
                            syncObject.Store(writer);
                        }
                    }
                }
                return filename;
            }
            catch (Exception ex)
            {
                IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                return string.Empty;
            }
            finally
            {
                dbConnection.KeepServerConnectionOpen = false;
            }
        }

        /// <summary>
        /// Dispatches on the table name set in GetDataTableForExport. A name outside the eight
        /// handled ones is ignored, and a handled table replaces the matching list on the sync
        /// object. Every cast requires a non-NULL value, so a NULL in any mapped column throws into
        /// ExportTables' catch and ends the export without a file.
        /// </summary>
        private static void AddToSyncObjectFromDataTable(IXSALIA.Industrial.Timemaster.Common.SynchronisationObjects syncObject, System.Data.DataTable table)
        {
            if (table.TableName.Equals("tAssignedMedia"))
            {
                List<IXSALIA.Industrial.Timemaster.Common.AssignedMedia> values = new List<IXSALIA.Industrial.Timemaster.Common.AssignedMedia>();
                foreach (DataRow row in table.Rows)
                {
                    values.Add(new IXSALIA.Industrial.Timemaster.Common.AssignedMedia
                    {
                        MediaID = (int)row["MediaID"],
                        MediaType = (IXSALIA.Industrial.Timemaster.Common.MediaType)row["MediaType"],
                        StaffID = (int)row["StaffID"],
                        ValidFrom = (DateTime)row["ValidFrom"],
                        ValidTo = (DateTime)row["ValidTo"],
                    });
                }
                syncObject.AssignedMediaList = values;
            }
            else if (table.TableName.Equals("tAttendanceBoard"))
            {
                List<IXSALIA.Industrial.Timemaster.Common.AttendanceBoard> values = new List<IXSALIA.Industrial.Timemaster.Common.AttendanceBoard>();
                foreach (DataRow row in table.Rows)
                {
                    values.Add(new IXSALIA.Industrial.Timemaster.Common.AttendanceBoard
                    {
                        BoardID = (int)row["BoardID"],
                        Position = (int)row["Position"],
                        StaffID = (int)row["StaffID"],
                    });
                }
                syncObject.AttendanceBoardList = values;
            }
            else if (table.TableName.Equals("tAttendanceName"))
            {
                List<IXSALIA.Industrial.Timemaster.Common.AttendanceBoardName> values = new List<IXSALIA.Industrial.Timemaster.Common.AttendanceBoardName>();
                foreach (DataRow row in table.Rows)
                {
                    values.Add(new IXSALIA.Industrial.Timemaster.Common.AttendanceBoardName
                    {
                        BoardID = (int)row["BoardID"],
                        BoardName = (string)row["BoardName"],
                        TerminalPermission = (byte[])row["TerminalPermission"],
                    });
                }
                syncObject.AttendanceBoardNameList = values;
            }
            else if (table.TableName.Equals("tAttendanceStatus"))
            {
                List<IXSALIA.Industrial.Timemaster.Common.AttendanceStatus> values = new List<IXSALIA.Industrial.Timemaster.Common.AttendanceStatus>();
                foreach (DataRow row in table.Rows)
                {
                    values.Add(new IXSALIA.Industrial.Timemaster.Common.AttendanceStatus
                    {
                        StaffID = (int)row["StaffID"],
                        Status = (int)row["AttendanceStatus"],
                    });
                }
                syncObject.AttendanceStatusList = values;
            }
            else if (table.TableName.Equals("tBookings"))
            {
                List<IXSALIA.Industrial.Timemaster.Common.TimeBooking> values = new List<IXSALIA.Industrial.Timemaster.Common.TimeBooking>();
                foreach (DataRow row in table.Rows)
                {
                    values.Add(new IXSALIA.Industrial.Timemaster.Common.TimeBooking
                    {
                        BookingTimestamp = (DateTime)row["BookingTimestamp"],
                        BookingType = (int)row["BookingType"],
                        DeviceID = (int)row["DeviceID"],
                        MediaID = (int)row["MediaID"],
                        MediaType = (IXSALIA.Industrial.Timemaster.Common.MediaType)row["MediaType"],
                        RebookedDepartment = (int)row["RebookedDepartmentID"],
                        StaffID = (int)row["StaffID"],
                    });
                }
                syncObject.BookingsList = values;
            }
            else if (table.TableName.Equals("tPermissions"))
            {
                List<IXSALIA.Industrial.Timemaster.Common.Permissions> values = new List<IXSALIA.Industrial.Timemaster.Common.Permissions>();
                foreach (DataRow row in table.Rows)
                {
                    values.Add(new IXSALIA.Industrial.Timemaster.Common.Permissions
                    {
                        AttendanceBoardAllowed = (bool)row["AttendanceBoardAllowed"],
                        DoorOpenerAllowed = (bool)row["DoorOpenerAllowed"],
                        DoorOpenerCode = (string)row["DoorOpenerCode"],
                        DoorOpenerPermission = (byte[])row["DoorOpenerPermission"],
                        OfficialAbsenceAllowed = (bool)row["OfficialAbsenceAllowed"],
                        RegularTerminal1 = (int)row["RegularTerminal1"],
                        RegularTerminal2 = (int)row["RegularTerminal2"],
                        RegularTerminal3 = (int)row["RegularTerminal3"],
                        StaffID = (int)row["StaffID"],
                        SwitchBoardDefinitionID = (int)row["SwitchBoardDefinitionID"],
                        TerminalPermission = (byte[])row["TerminalPermission"],
                    });
                }
                syncObject.PermissionsList = values;
            }
            else if (table.TableName.Equals("tStaffMasterData"))
            {
                List<IXSALIA.Industrial.Timemaster.Common.StaffMasterData> values = new List<IXSALIA.Industrial.Timemaster.Common.StaffMasterData>();
                foreach (DataRow row in table.Rows)
                {
                    values.Add(new IXSALIA.Industrial.Timemaster.Common.StaffMasterData
                    {
                        Balance = (double)row["Balance"],
                        CompanyID = (int)row["CompanyID"],
                        DepartmentID = (int)row["DepartmentID"],
                        DisplayName = (string)row["DisplayName"],
                        PreviousDay1 = (double)row["PreviousDay1"],
                        PreviousDay2 = (double)row["PreviousDay2"],
                        PreviousDay3 = (double)row["PreviousDay3"],
                        PreviousDay4 = (double)row["PreviousDay4"],
                        RemainingVacationDays = (double)row["RemainingVacationDays"],
                        ShowDailyBalancesPreviousDays = (bool)row["ShowDailyBalancesPreviousDays"],
                        StaffID = (int)row["StaffID"],
                        StaffMessage = (string)row["StaffMessage"],
                        SumPresence = (double)row["SumPresence"],
                        VacationEntitlement = (double)row["VacationEntitlement"],
                    });
                }
                syncObject.StaffMasterDataList = values;
            }
            else if (table.TableName.Equals("tStaffInfoData"))
            {
                List<IXSALIA.Industrial.Timemaster.Common.StaffInfoData> values = new List<IXSALIA.Industrial.Timemaster.Common.StaffInfoData>();
                foreach (DataRow row in table.Rows)
                {
                    values.Add(new IXSALIA.Industrial.Timemaster.Common.StaffInfoData
                    {
                        StaffID = (int)row["StaffID"],
                        UrlaubAnspruchGesamt = (double)row["UrlAnsprGesamt"],
                        UrlaubAnspruchNormal = (double)row["UrlAnsprNormal"],
                        UrlaubAnspruchRestVorjahr = (double)row["UrlAnsprRestVJ"],
                        UrlaubAnspruchZusatz = (double)row["UrlAnsprZusatz"],
                        UrlaubAusbezahlt = (double)row["UrlAusbezahlt"],
                        UrlaubGenommen = (double)row["UrlGenommen"],
                        UrlaubGeplant = (double)row["UrlGeplant"],
                    });
                }
                syncObject.StaffInfoDataList = values;
            }
        }

        /// <summary>
        /// Holt die Passwörter aus der Datenbank.
        /// </summary>
        /// <returns>Passwords</returns>
        public static IXSALIA.Industrial.Timemaster.Common.Passwords GetPasswordsFromDatabase(DatabasePCConnection dbConnection)
        {
            // Static counterpart of GetPasswordsFromDB that reads the four passwords through
            // GetSettingFromDatabase on the caller's connection.
            return new IXSALIA.Industrial.Timemaster.Common.Passwords
            {
                Master = GetSettingFromDatabase(DatabaseConstants.ValueKeyPasswordMaster, dbConnection),
                Settings = GetSettingFromDatabase(DatabaseConstants.ValueKeyPasswordSettings, dbConnection),
                Super = GetSettingFromDatabase(DatabaseConstants.ValueKeyPasswordSuper, dbConnection),
                Tableau = GetSettingFromDatabase(DatabaseConstants.ValueKeyPasswordTableau, dbConnection),
            };
        }

        /// <summary>
        /// Reads one setting on the caller's connection, holding it open only for this call: the
        /// keep-open flag is set before opening and reset to false afterwards. A missing key makes
        /// ExecuteScalar return null, which passes the DBNull check and casts to a null string, so
        /// this method can return null where GetSettingFromDB returns an empty string.
        /// </summary>
        public static string GetSettingFromDatabase(int settingValueKey, DatabasePCConnection dbConnection)
        {
            string setting = string.Empty;

            dbConnection.KeepServerConnectionOpen = true;

            try
            {
                dbConnection.OpenServerConnection();

                using (SqlCommand cmd = dbConnection.ServerConn.CreateCommand())
                {
                    cmd.CommandText = "SELECT Value FROM " + DatabasePCConnection.ServerSchemaName + ".tSettings WHERE ValueKey = " + settingValueKey;
                    object result = cmd.ExecuteScalar();

                    if (result != DBNull.Value)
                    {
                        try
                        {
                            setting = (string)result;
                        }
                        catch
                        {
                            setting = string.Empty;
                        }
                    }
                }
            }
            finally
            {
                dbConnection.KeepServerConnectionOpen = false;
            }

            return setting;
        }

        /// <summary>
        /// Loads all of tBookings with its schema into a DataSet. A fill error is logged, and the
        /// DataSet is returned with whatever FillSchema and Fill managed to add.
        /// </summary>
        private static DataSet GetBookingsFromDatabase(DatabasePCConnection dbConnection)
        {
            dbConnection.KeepServerConnectionOpen = true;
            try
            {
                dbConnection.OpenServerConnection();

                using (SqlCommand cmd = dbConnection.ServerConn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM " + DatabasePCConnection.ServerSchemaName + ".tBookings";
                    SqlDataAdapter a = new SqlDataAdapter(cmd);
                    DataSet oldData = new DataSet("Bookings");
                    
                    try
                    {
                        a.FillSchema(oldData, SchemaType.Source);
                        a.Fill(oldData);
                    }
                    catch (Exception ex)
                    {
                        IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                    }

                    return oldData;
                }
            }
            finally
            {
                dbConnection.KeepServerConnectionOpen = false;
            }
        }

        /// <summary>
        /// Inserts the bookings from a file that are not already present. All stored bookings are
        /// loaded and compared with List.Contains, which relies on TimeBooking's Equals. New
        /// bookings are inserted one by one as untransferred through a prepared command; the first
        /// failing insert is logged and ends the method with false, leaving earlier inserts in
        /// place. It returns true when everything was inserted or nothing was new.
        /// </summary>
        public static bool InsertBookingsIntoDatabase(List<IXSALIA.Industrial.Timemaster.Common.TimeBooking> bookingsFromFile, DatabasePCConnection dbConnection)
        {
            DataSet oldData = GetBookingsFromDatabase(dbConnection);
            List<IXSALIA.Industrial.Timemaster.Common.TimeBooking> oldBookings = new List<IXSALIA.Industrial.Timemaster.Common.TimeBooking>();

            foreach (DataRow row in oldData.Tables[0].Rows)
            {
                oldBookings.Add(new IXSALIA.Industrial.Timemaster.Common.TimeBooking
                    {
                        BookingTimestamp = (DateTime)row["BookingTimestamp"],
                        BookingType = (int)row["BookingType"],
                        DeviceID = (int)row["DeviceID"],
                        MediaID = (int)row["MediaID"],
                        MediaType = (IXSALIA.Industrial.Timemaster.Common.MediaType)row["MediaType"],
                        RebookedDepartment = (int)row["RebookedDepartmentID"],
                        StaffID = (int)row["StaffID"]
                    });
            }

            if (bookingsFromFile.Count > 0)
            {
                IXSALIA.Logging.Logger.AddToLog(string.Format("Von diesem Terminal sind {0} Buchungen vorhanden", bookingsFromFile.Count));
                List<IXSALIA.Industrial.Timemaster.Common.TimeBooking> newBookings = new List<IXSALIA.Industrial.Timemaster.Common.TimeBooking>();

                foreach (IXSALIA.Industrial.Timemaster.Common.TimeBooking timeBooking in bookingsFromFile)
                {
                    // Contains is a linear scan, so n file bookings checked against m stored ones
                    // cost up to n×m comparisons.
                    if (!oldBookings.Contains(timeBooking))
                    {
                        newBookings.Add(timeBooking);
                    }
                }

                if (newBookings.Count > 0)
                {
                    IXSALIA.Logging.Logger.AddToLog(string.Format("Von diesem Terminal sind {0} Buchungen noch nicht auf dem Server vorhanden", newBookings.Count));

                    dbConnection.KeepServerConnectionOpen = true;
                    try
                    {
                        dbConnection.OpenServerConnection();
                        using (SqlCommand cmd = dbConnection.ServerConn.CreateCommand())
                        {
                            cmd.CommandText = "INSERT INTO " + DatabasePCConnection.ServerSchemaName + ".tBookings"
                                + "(MediaID, "
                                + "MediaType, "
                                + "StaffID, "
                                + "RebookedDepartmentID, "
                                + "BookingTimestamp, "
                                + "BookingType, "
                                + "DeviceID, "
                                + "IsTransferred) "
                                + "VALUES (@mediaID, @mediaType, @staffID, @rebookedDepartment, @timestamp, @bookingType, @deviceID, @isTransferred)";

                            cmd.Parameters.Add(new SqlParameter("mediaID", SqlDbType.Int, 0));
                            cmd.Parameters.Add(new SqlParameter("mediaType", SqlDbType.Int, 0));
                            cmd.Parameters.Add(new SqlParameter("staffID", SqlDbType.Int, 0));
                            cmd.Parameters.Add(new SqlParameter("rebookedDepartment", SqlDbType.Int, 0));
                            cmd.Parameters.Add(new SqlParameter("timestamp", SqlDbType.DateTime));
                            cmd.Parameters.Add(new SqlParameter("bookingType", SqlDbType.Int, 0));
                            cmd.Parameters.Add(new SqlParameter("deviceID", SqlDbType.Int, 0));
                            cmd.Parameters.Add(new SqlParameter("isTransferred", SqlDbType.Bit, 0));

                            // Declaring types and sizes before Prepare lets the server compile the
                            // statement once; the loop then changes only the parameter values.
                            cmd.Prepare();

                            foreach (IXSALIA.Industrial.Timemaster.Common.TimeBooking timeBooking in newBookings)
                            {
                                cmd.Parameters["mediaID"].Value = timeBooking.MediaID;
                                cmd.Parameters["mediaType"].Value = (int)timeBooking.MediaType;
                                cmd.Parameters["staffID"].Value = timeBooking.StaffID;
                                cmd.Parameters["rebookedDepartment"].Value = timeBooking.RebookedDepartment;
                                cmd.Parameters["timestamp"].Value = timeBooking.BookingTimestamp;
                                cmd.Parameters["bookingType"].Value = timeBooking.BookingType;
                                cmd.Parameters["deviceID"].Value = timeBooking.DeviceID;
                                // Every booking from the file is inserted as not yet transferred,
                                // whatever flag it carried.
                                cmd.Parameters["isTransferred"].Value = 0; // false

                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                                    return false;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The flag is reset in finally even when an insert failed and the method
                        // returned false.
                        dbConnection.KeepServerConnectionOpen = false;
                    }
                }
                else
                {
                    IXSALIA.Logging.Logger.AddToLog(string.Format("Alle Buchungen von diesem Terminal sind bereits auf dem Server vorhanden."));
                }

                return true;
            }
            else
            {
                IXSALIA.Logging.Logger.AddToLog("Keine Buchungen von diesem Terminal vorhanden");
                return true;
            }
        }

        /// <summary>
        /// Forwards all booking fields, including its Transferred flag, to the parameter overload.
        /// </summary>
        public static bool InsertBookingIntoDatabase(IXSALIA.Industrial.Timemaster.Common.TimeBooking booking)
        {
            return InsertBookingIntoDatabase(booking.DeviceID, booking.MediaID, (int)booking.MediaType, booking.StaffID, booking.BookingTimestamp, booking.BookingType, booking.RebookedDepartment, booking.Transferred);
        }

        /// <summary>
        /// Inserts a single booking on a new DatabasePCConnection of its own, so it can be called
        /// without an instance. It returns true when exactly one row was inserted; a failure is
        /// logged with StaffID, timestamp and terminal and returns false.
        /// </summary>
        public static bool InsertBookingIntoDatabase(int terminalID, int mediaID, int mediaType, int staffID, DateTime timestamp, int bookingType, int rebookedDepartment, bool transferred)
        {
            DatabasePCConnection dbConnection = new DatabasePCConnection();
            dbConnection.KeepServerConnectionOpen = true;
            try
            {
                dbConnection.OpenServerConnection();
                using (SqlCommand cmd = dbConnection.ServerConn.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO " + DatabasePCConnection.ServerSchemaName + ".tBookings"
                        + " ( MediaID, "
                        + "MediaType, "
                        + "StaffID, "
                        + "RebookedDepartmentID, "
                        + "BookingTimestamp, "
                        + "BookingType, "
                        + "DeviceID, "
                        + "IsTransferred)"
                        + "VALUES (@mediaID, @mediaType, @staffID, @rebookedDepartment, @timestamp, @bookingType, @deviceID, @transferred)";

                    cmd.Parameters.Add(new SqlParameter("@mediaID", mediaID));
                    cmd.Parameters.Add(new SqlParameter("@mediaType", mediaType));
                    cmd.Parameters.Add(new SqlParameter("@staffID", staffID));
                    cmd.Parameters.Add(new SqlParameter("@rebookedDepartment", rebookedDepartment));
                    SqlParameter param_timestamp = new SqlParameter("@timestamp", timestamp);
                    param_timestamp.SqlDbType = SqlDbType.DateTime;
                    cmd.Parameters.Add(param_timestamp);
                    cmd.Parameters.Add(new SqlParameter("@bookingType", bookingType));
                    cmd.Parameters.Add(new SqlParameter("@deviceID", terminalID));
                    cmd.Parameters.Add(new SqlParameter("@transferred", transferred));

                    try
                    {
                        int rowsAffected = cmd.ExecuteNonQuery();
                        return (rowsAffected == 1);
                    }
                    catch (Exception ex)
                    {
                        IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                        IXSALIA.Logging.Logger.AddErrorToLog(string.Format("Fehler bei Buchung: staffId: {0}, timestamp: {1}, terminal: {2}", staffID, timestamp, terminalID));
                        return false;
                    }
                }
            }
            finally
            {
                dbConnection.KeepServerConnectionOpen = false;
            }
        }

        /// <summary>
        /// True when tStaffMasterData has no rows, and also when the count throws before its query
        /// runs, for example while opening the connection. A failure inside the query makes
        /// SelectCountFromTable return -1, which counts as not empty.
        /// </summary>
        public static bool DatabaseEmpty
        {
            get
            {
                DatabasePCConnection dbConnection = new DatabasePCConnection();

                try
                {
                    if (0 == SelectCountFromTable(dbConnection, DatabasePCConnection.ServerSchemaName + '.' + "tStaffMasterData"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return true;
                }
                finally
                {
                    dbConnection.CloseServerConnection();
                }
            }
        }

        /// <summary>
        /// Counts the rows of the given table, which the caller passes schema-qualified, on the
        /// caller's connection, and returns -1 when the query fails. The connection is opened
        /// outside the try, so a connection error reaches the caller.
        /// </summary>
        public static int SelectCountFromTable(DatabasePCConnection dbConnection, string tableName)
        {
            int count = -1;
            using (SqlCommand cmd = dbConnection.ServerConn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "SELECT COUNT (*) FROM " + tableName;
                dbConnection.OpenServerConnection();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            count = reader.GetInt32(0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    if (!dbConnection.KeepServerConnectionOpen)
                    {
                        dbConnection.CloseServerConnection();
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts untransferred bookings. Rows whose IsTransferred is NULL are not counted, and the
        /// table name has no schema prefix.
        /// </summary>
        public static int SelectCountBookingsNotTransferred(DatabasePCConnection dbConnection)
        {
            int count = -1;
            using (SqlCommand cmd = dbConnection.ServerConn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "SELECT COUNT (*) FROM tBookings WHERE IsTransferred = 0";
                dbConnection.OpenServerConnection();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            count = reader.GetInt32(0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    if (!dbConnection.KeepServerConnectionOpen)
                    {
                        dbConnection.CloseServerConnection();
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts table-valued functions: in sys.objects the type TF marks a SQL table-valued
        /// function, such as the terminal lookup functions the readers above call.
        /// </summary>
        public static int CountDatabaseFunctions(DatabasePCConnection dbConnection)
        {
            int count = -1;
            using (SqlCommand cmd = dbConnection.ServerConn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "SELECT COUNT (*) FROM sys.objects where type = 'TF'";
                dbConnection.OpenServerConnection();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            count = reader.GetInt32(0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    if (!dbConnection.KeepServerConnectionOpen)
                    {
                        dbConnection.CloseServerConnection();
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts every user table in the database across all schemas; -1 means the query failed.
        /// </summary>
        public static int CountDatabaseTables(DatabasePCConnection dbConnection)
        {
            int count = -1;

            using (SqlCommand cmd = dbConnection.ServerConn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "SELECT COUNT (*) FROM sys.tables";
                dbConnection.OpenServerConnection();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            count = reader.GetInt32(0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    IXSALIA.Logging.Logger.AddExceptionToLog(ex);
                }
                finally
                {
                    if (!dbConnection.KeepServerConnectionOpen)
                    {
                        dbConnection.CloseServerConnection();
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Pairs a StaffID with a status for log output; ToString gives, for example, "StaffID: 7,
        /// Status: 1".
        /// </summary>
        public struct AttendanceStatusRecord
        {
            public int StaffID;
            public int Status;

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("StaffID: ").Append(StaffID);
                builder.Append(", Status: ").Append(Status);
                return builder.ToString();
            }
        }

        #endregion //DatabasePC_BuchungsServer
    }
}
