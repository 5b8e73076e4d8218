/*
 * Gathers the names of database columns, tables and stored procedures, plus integer keys for the
 * settings table, so other code can refer to them by constant. Two arrays group table names.
 * ImportExportTableNames drives the mapping between import or export file names and tables.
 * PCTableNames also lists tombstone, settings, synchronization and terminal tables.
 * TablenameToExportFilename drops the leading "t" and adds ".data", and
 * TablenameFromImportFilename reverses that but accepts only names in the import/export list.
 */
using System;

namespace TMDatabasePCLib
{
    public class DatabaseConstants
    {
        //      Spaltennamen:
        public const string FldAttendanceBoardAllowed = "AttendanceBoardAllowed";
        public const string FldAttendanceStatus = "AttendanceStatus";
        public const string FldBalance = "Balance";
        public const string FldBalancePreviousDay = "PreviousDay";
        public const string FldBalancePreviousDay1 = "PreviousDay1";
        public const string FldBalancePreviousDay2 = "PreviousDay2";
        public const string FldBalancePreviousDay3 = "PreviousDay3";
        public const string FldBalancePreviousDay4 = "PreviousDay4";
        public const string FldBoardId = "BoardID";
        public const string FldBoardName = "BoardName";
        public const string FldBookingTimestamp = "BookingTimestamp";
        public const string FldBookingType = "BookingType";
        public const string FldCompanyId = "CompanyID";
        public const string FldDate = "Date";
        public const string FldDepartmentId = "DepartmentID";
        public const string FldDeviceId = "DeviceID";
        public const string FldDisplayName = "DisplayName";
        public const string FldDoorOpenerAllowed = "DoorOpenerAllowed";
        public const string FldDoorOpenerCode = "DoorOpenerCode";
        public const string FldDoorOpenerPermission = "DoorOpenerPermission";
        public const string FldIsEdited = "IsEdited";
        public const string FldIsTransferred = "IsTransferred";
        public const string FldEveryDay = "EveryDay";
        public const string FldMediaId = "MediaID";
        public const string FldMediaType = "MediaType";
        public const string FldOfficialAbsenceAllowed = "OfficialAbsenceAllowed";
        public const string FldPasswordSettings = "PasswordSettings";
        public const string FldPasswordSuper = "PasswordSuper";
        public const string FldPasswordTableau = "PasswordTableau";
        public const string FldPasswordMaster = "PasswordMaster";
        public const string FldPosition = "Position";
        public const string FldPreviousDay1 = "PreviousDay1";
        public const string FldPreviousDay2 = "PreviousDay2";
        public const string FldPreviousDay3 = "PreviousDay3";
        public const string FldPreviousDay4 = "PreviousDay4";
        public const string FldRebookedDepartmentId = "RebookedDepartmentID";
        public const string FldRegularTerminal1 = "RegularTerminal1";
        public const string FldRegularTerminal2 = "RegularTerminal2";
        public const string FldRegularTerminal3 = "RegularTerminal3";
        public const string FldRemainingVacationDays = "RemainingVacationDays";
        public const string FldShowDailyBalancesPreviousDays = "ShowDailyBalancesPreviousDays";
        public const string FldStaffId = "StaffID";
        public const string FldStaffMessage = "StaffMessage";
        public const string FldSumPresence = "SumPresence";
        public const string FldSwitchBoardDefinitionId = "SwitchBoardDefinitionID";
        public const string FldTerminalPermission = "TerminalPermission";
        /// <summary>
        /// FldTerminalID, FldTerminalEnableString and FldUniqueDeviceID hold the same column names
        /// that DeviceTerminalIDClass.SaveToDb selects from tTerminal, including the lowercase u of
        /// uniqueDeviceID.
        /// </summary>
        public const string FldTerminalID = "TerminalID";
        public const string FldTerminalEnableString = "TerminalEnableString";
        public const string FldText1 = "Text1";
        public const string FldText2 = "Text2";
        public const string FldText3 = "Text3";
        public const string FldText4 = "Text4";
        public const string FldUniqueDeviceID = "uniqueDeviceID";
        public const string FldUrlaubAnspruchNormal = "UrlAnsprNormal";
        public const string FldUrlaubAnspruchZusatz = "UrlAnsprZusatz";
        public const string FldUrlaubAnspruchRestVorjahr = "UrlAnsprRestVJ";
        public const string FldUrlaubAnspruchGesamt = "UrlAnsprGesamt";
        public const string FldUrlaubAusbezahlt = "UrlAusbezahlt";
        public const string FldUrlaubGenommen = "UrlGenommen";
        public const string FldUrlaubGeplant = "UrlGeplant";
        public const string FldVacationEntitlement = "VacationEntitlement";
        public const string FldValidFrom = "ValidFrom";
        public const string FldValidTo = "ValidTo";
        public const string FldValueKey = "ValueKey";
        public const string FldValue = "Value";

        // from table settings, ValueKey-values
        public const int ValueKeyCustomerId = 1;
        public const int ValueKeyPasswordSettings = 2;
        public const int ValueKeyPasswordSuper = 3;
        public const int ValueKeyPasswordTableau = 4;
        public const int ValueKeyPasswordMaster = 5;
        public const int ValueKeyAttendanceStatusResetMidnight = 6;
        public const int ValueKeyLastAttendanceStatusReset = 7;
        public const int ValueKeyShowAttendanceStatus = 8;
        public const int ValueKeyDisableStaffInfoButton = 9;
        public const int ValueKeyWebSyncServerUrl = 10;
        public const int ValueKeyWebSyncIntervallDatabaseAccessInSeconds = 11;

        public const int ValueKeyEnableDetailedHolidayPage = 12;
        public const int ValueKeyWebSyncEnabled = 13;

        /// <summary>
        /// FldUpdateId is "UpdateId" with a lowercase d, while FldUpdateIDManual and the entry in
        /// SyncColumnNames are "UpdateID". Ordinal string comparisons treat these as different
        /// names.
        /// </summary>
        public const string FldInsertId = "InsertId";
        public const string FldInsertTimestamp = "InsertTimestamp";
        public const string FldUpdateId = "UpdateId";
        public const string FldUpdateTimestamp = "UpdateTimestamp";

        // from table tupdateIDManual
        public const string FldUpdateIDManual = "UpdateID";
        public const string FldUpdateIDManualKey = "UpdateKey";
        public const string FldUpdateIDManualValue = "UpdateValue";
        public const int UpdateIDManualKey = 1;


        /// <summary>
        /// Holds one column name, "UpdateID", the same string as FldUpdateIDManual. Because it is a
        /// static array rather than a const, it is built when the class is first used.
        /// </summary>
        public static string[] SyncColumnNames = new string[] { "UpdateID" };


        // Tabellennamen:
        public const string TableNameAssignedMediaTerminalOld = "tAssignedMedia";
        public const string TableNameAssignedMediaTerminalNew = "tAssignedMediaNew";
        public const string TableNameAssignedMedia = "tAssignedMedia";
        public const string TableNameAssignedMediaTombstone = "tAssignedMedia_Tombstone";
        public const string TableNameAttendanceBoard = "tAttendanceBoard";
        public const string TableNameAttendanceBoardTombstone = "tAttendanceBoard_Tombstone";
        public const string TableNameAttendanceName = "tAttendanceName";
        public const string TableNameAttendanceNameTombstone = "tAttendanceName_Tombstone";
        public const string TableNameAttendanceStatus = "tAttendanceStatus";
        public const string TableNameBookings = "tBookings";
        public const string TableNameBookingsTombstone = "tBookings_Tombstone";
        public const string TableNamePermissions = "tPermissions";
        public const string TableNamePermissionsTombstone = "tPermissions_Tombstone";
        public const string TableNameSettings = "tSettings";
        public const string TableNameStaffMaster = "tStaffMasterData";
        public const string TableNameStaffMasterTombstone = "tStaffMasterData_Tombstone";
        public const string TableNameStaffInfo = "tStaffInfoData";
        public const string TableNameStaffInfoTombstone = "tStaffInfoData_Tombstone";
        public const string TableNameSynchronization = "tSynchronization";
        public const string TableNameTerminal = "tTerminal";
        public const string TableNameTerminalText = "tTerminalText";

        #region Procedure-Bezeichner

        /// <summary>
        /// Liefert die IDs der Mitarbeiter, die einem zu übertragendem Mobilteil oder Tableau zugeordnet sind
        /// </summary>
        public const string GetStaffIdsForTerminal                  = "GetStaffIdsForTerminal";

        /// <summary>
        /// Liefert die IDs der Tableaus, die einem zu übertragendem Mobilteil oder Tableau zugeordnet sind
        /// </summary>
        public const string GetBoardIdsForTerminal                  = "GetBoardIdsForTerminal";

        /// <summary>
        /// Liefert die IDs der Mitarbeiter, die von einem zu übertragendem Mobilteil oder Tableau entfernt werden müssen
        /// </summary>
        public const string GetDeletedStaffIdsForTerminal           = "GetDeletedStaffIdsForTerminal";

        /// <summary>
        /// Liefert die IDs der Tableaus, die von einem zu übertragendem Mobilteil oder Tableau entfernt werden müssen
        /// </summary>
        public const string GetDeletedBoardIdsForTerminal           = "GetDeletedBoardIdsForTerminal";

        /// <summary>
        /// Liefert die IDs der MAs, die auf einer Abteilung zeitanzeigeberechtigt oder im Tableau angezeigt werden
        /// </summary>
        public const string GetAuthorizedOrDisplayedStaffIDs        = "GetAuthorizedOrDisplayedStaffIDs";

        /// <summary>
        /// Liefert die IDs der MAs, die auf einer Abteilung zeitanzeigeberechtigt oder im Tableau angezeigt werden
        /// </summary>
        public const string GetDeletedAuthorizedOrDisplayedStaffIDs = "GetDeletedAuthorizedOrDisplayedStaffIDs";

        #endregion // Procedure-Bezeichner

        #region array ImportExportTableNames

        /// <summary>
        /// Only these eight tables take part in file import and export. Tombstone, settings,
        /// synchronization and terminal tables are left out, so file names built from them map to
        /// null in TablenameFromImportFilename.
        /// </summary>
        public static string[] ImportExportTableNames = new string[] 
        {
            DatabaseConstants.TableNameAssignedMedia,
            DatabaseConstants.TableNameAttendanceBoard,
            DatabaseConstants.TableNameAttendanceName,
            DatabaseConstants.TableNameAttendanceStatus,
            DatabaseConstants.TableNameBookings,
            DatabaseConstants.TableNamePermissions,
            DatabaseConstants.TableNameStaffMaster,
            DatabaseConstants.TableNameStaffInfo
        };
        
        #endregion array ImportExportTableNames

        #region 	static public TablenameFromImportFilename( filename )

        static public string TablenameFromImportFilename( string filename )
        {
            // Strips the directory and the extension and puts "t" in front; for example, a path
            // ending in Bookings.data becomes "tBookings". The extension itself is never checked,
            // so Bookings.txt maps to the same table.
            filename = "t" + System.IO.Path.GetFileNameWithoutExtension( filename );

            foreach ( string tableName in ImportExportTableNames )
            {
                // String.Equals is ordinal and case-sensitive, so "bookings.data" gives
                // "tbookings" and the method returns null.
                if ( tableName.Equals( filename ) )
                {
                    return tableName;
                }
            }

            // Null marks a file name that matches none of the import/export tables.
            return null;
        }

        #endregion 	static public TablenameFromImportFilename( filename )
        #region	static public TablenameToExportFilename( tablename )

        static public string TablenameToExportFilename(string tablename)
        {
            // Only names that start with "t" convert. "tBookings" gives "Bookings.data", which
            // TablenameFromImportFilename maps back. "tBookings_Tombstone" converts as well, but
            // its file name is then rejected on import. A null argument throws
            // NullReferenceException.
            if ( ! tablename.StartsWith( "t" ) )
            {
                return null;
            }
            return tablename.Substring( 1 ) + ".data";
        }

        #endregion	static public TablenameToExportFilename( tablename )

        /// <summary>
        /// Lists the tables beyond the import/export set, including every tombstone table plus
        /// settings, synchronization, terminal and terminal text. The tAssignedMedia string appears
        /// once and also covers TableNameAssignedMediaTerminalOld.
        /// </summary>
        public static string[] PCTableNames = new string[] {
            DatabaseConstants.TableNameAssignedMedia, 
            DatabaseConstants.TableNameAssignedMediaTombstone, 
            DatabaseConstants.TableNameAttendanceBoard, 
            DatabaseConstants.TableNameAttendanceBoardTombstone, 
            DatabaseConstants.TableNameAttendanceName, 
            DatabaseConstants.TableNameAttendanceNameTombstone, 
            DatabaseConstants.TableNameAttendanceStatus, 
            DatabaseConstants.TableNameBookings, 
            DatabaseConstants.TableNameBookingsTombstone, 
            DatabaseConstants.TableNamePermissions, 
            DatabaseConstants.TableNamePermissionsTombstone, 
            DatabaseConstants.TableNameSettings, 
            DatabaseConstants.TableNameStaffMaster, 
            DatabaseConstants.TableNameStaffMasterTombstone, 
            DatabaseConstants.TableNameStaffInfo, 
            DatabaseConstants.TableNameStaffInfoTombstone, 
            DatabaseConstants.TableNameSynchronization, 
            DatabaseConstants.TableNameTerminal, 
            DatabaseConstants.TableNameTerminalText 
        };
        
    }
}
