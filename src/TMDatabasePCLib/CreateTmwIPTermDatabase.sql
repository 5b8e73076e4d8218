-- Creates the database TmwIPTerm, its schema TimeMaster, the login and user timemaster (db_owner),
-- the tables and their triggers. Run by DatabasePCUtils.CreateDatabase() as the server's administrator;
-- split into batches on the lines that hold only the batch separator.
CREATE DATABASE TmwIPTerm
GO
USE TmwIPTerm
GO
CREATE SCHEMA TimeMaster
GO
IF NOT EXISTS (SELECT name FROM sys.server_principals WHERE name = 'timemaster')
    CREATE LOGIN timemaster WITH PASSWORD = '<TIMEMASTER_PASSWORD>', DEFAULT_DATABASE = TmwIPTerm, CHECK_POLICY = OFF
GO
CREATE USER timemaster FOR LOGIN timemaster WITH DEFAULT_SCHEMA = TimeMaster
GO
EXEC sp_addrolemember 'db_owner', 'timemaster'
GO
CREATE TABLE TimeMaster.tAssignedMedia (
    StaffID int,
    MediaID int NOT NULL,
    MediaType int NOT NULL,
    ValidFrom datetime,
    ValidTo datetime,
    UpdateID bigint,
    PRIMARY KEY (MediaID, MediaType)
)
GO
CREATE TABLE TimeMaster.tAssignedMedia_Tombstone (
    StaffID int,
    MediaID int NOT NULL,
    MediaType int NOT NULL,
    ValidFrom datetime,
    ValidTo datetime,
    UpdateID bigint,
    PRIMARY KEY (MediaID, MediaType)
)
GO
CREATE TABLE TimeMaster.tAttendanceBoard (
    BoardID int NOT NULL,
    Position int NOT NULL,
    StaffID int,
    UpdateID bigint,
    PRIMARY KEY (BoardID, Position)
)
GO
CREATE TABLE TimeMaster.tAttendanceBoard_Tombstone (
    BoardID int NOT NULL,
    Position int NOT NULL,
    StaffID int,
    UpdateID bigint,
    PRIMARY KEY (BoardID, Position)
)
GO
CREATE TABLE TimeMaster.tAttendanceName (
    BoardID int NOT NULL,
    BoardName nvarchar(50),
    TerminalPermission varbinary(256),
    UpdateID bigint,
    PRIMARY KEY (BoardID)
)
GO
CREATE TABLE TimeMaster.tAttendanceName_Tombstone (
    BoardID int NOT NULL,
    BoardName nvarchar(50),
    TerminalPermission varbinary(256),
    UpdateID bigint,
    PRIMARY KEY (BoardID)
)
GO
CREATE TABLE TimeMaster.tAttendanceStatus (
    StaffID int NOT NULL,
    AttendanceStatus int,
    UpdateID bigint,
    PRIMARY KEY (StaffID)
)
GO
CREATE TABLE TimeMaster.tBookings (
    MediaID int NOT NULL,
    MediaType int NOT NULL,
    StaffID int,
    DepartmentID int,
    RebookedDepartmentID int,
    CompanyID int,
    BookingTimestamp datetime NOT NULL,
    BookingType int,
    DeviceID int NOT NULL,
    IsEdited bit,
    IsTransferred bit,
    UpdateID bigint,
    PRIMARY KEY (MediaID, MediaType, BookingTimestamp, DeviceID)
)
GO
CREATE TABLE TimeMaster.tBookings_Tombstone (
    MediaID int NOT NULL,
    MediaType int NOT NULL,
    StaffID int,
    DepartmentID int,
    RebookedDepartmentID int,
    CompanyID int,
    BookingTimestamp datetime NOT NULL,
    BookingType int,
    DeviceID int NOT NULL,
    IsEdited bit,
    IsTransferred bit,
    UpdateID bigint,
    PRIMARY KEY (MediaID, MediaType, BookingTimestamp, DeviceID)
)
GO
CREATE TABLE TimeMaster.tPermissions (
    StaffID int NOT NULL,
    TerminalPermission varbinary(256),
    RegularTerminal1 int,
    RegularTerminal2 int,
    RegularTerminal3 int,
    OfficialAbsenceAllowed bit,
    AttendanceBoardAllowed bit,
    DoorOpenerAllowed bit,
    DoorOpenerPermission varbinary(256),
    DoorOpenerCode nvarchar(20),
    SwitchBoardDefinitionID int,
    UpdateID bigint,
    PRIMARY KEY (StaffID)
)
GO
CREATE TABLE TimeMaster.tPermissions_Tombstone (
    StaffID int NOT NULL,
    TerminalPermission varbinary(256),
    RegularTerminal1 int,
    RegularTerminal2 int,
    RegularTerminal3 int,
    OfficialAbsenceAllowed bit,
    AttendanceBoardAllowed bit,
    DoorOpenerAllowed bit,
    DoorOpenerPermission varbinary(256),
    DoorOpenerCode nvarchar(20),
    SwitchBoardDefinitionID int,
    UpdateID bigint,
    PRIMARY KEY (StaffID)
)
GO
CREATE TABLE TimeMaster.tSettings (
    ValueKey int NOT NULL,
    Value nvarchar(1000),
    PRIMARY KEY (ValueKey)
)
GO
CREATE TABLE TimeMaster.tStaffMasterData (
    StaffID int NOT NULL,
    DisplayName nvarchar(50),
    Balance float,
    SumPresence float,
    VacationEntitlement float,
    RemainingVacationDays float,
    DepartmentID int,
    CompanyID int,
    StaffMessage nvarchar(255),
    PreviousDay1 float,
    PreviousDay2 float,
    PreviousDay3 float,
    PreviousDay4 float,
    ShowDailyBalancesPreviousDays bit,
    UpdateID bigint,
    PRIMARY KEY (StaffID)
)
GO
CREATE TABLE TimeMaster.tStaffMasterData_Tombstone (
    StaffID int NOT NULL,
    DisplayName nvarchar(50),
    Balance float,
    SumPresence float,
    VacationEntitlement float,
    RemainingVacationDays float,
    DepartmentID int,
    CompanyID int,
    StaffMessage nvarchar(255),
    PreviousDay1 float,
    PreviousDay2 float,
    PreviousDay3 float,
    PreviousDay4 float,
    ShowDailyBalancesPreviousDays bit,
    UpdateID bigint,
    PRIMARY KEY (StaffID)
)
GO
CREATE TABLE TimeMaster.tStaffInfoData (
    StaffID int NOT NULL,
    UrlAnsprNormal float,
    UrlAnsprZusatz float,
    UrlAnsprRestVJ float,
    UrlAnsprGesamt float,
    UrlAusbezahlt float,
    UrlGenommen float,
    UrlGeplant float,
    UpdateID bigint,
    PRIMARY KEY (StaffID)
)
GO
CREATE TABLE TimeMaster.tStaffInfoData_Tombstone (
    StaffID int NOT NULL,
    UrlAnsprNormal float,
    UrlAnsprZusatz float,
    UrlAnsprRestVJ float,
    UrlAnsprGesamt float,
    UrlAusbezahlt float,
    UrlGenommen float,
    UrlGeplant float,
    UpdateID bigint,
    PRIMARY KEY (StaffID)
)
GO
CREATE TABLE TimeMaster.tSynchronization (
    UpdateKey int NOT NULL,
    UpdateValue bigint,
    PRIMARY KEY (UpdateKey)
)
GO
CREATE TABLE TimeMaster.tTerminal (
    uniqueDeviceID int NOT NULL,
    TerminalID int,
    TerminalEnableString nvarchar(50),
    UpdateID bigint,
    PRIMARY KEY (uniqueDeviceID)
)
GO
CREATE TABLE TimeMaster.tTerminalText (
    StaffID int NOT NULL,
    Date date NOT NULL,
    EveryDay bit,
    Text1 nvarchar(25),
    Text2 nvarchar(25),
    Text3 nvarchar(25),
    Text4 nvarchar(25),
    PRIMARY KEY (StaffID, Date)
)
GO
CREATE TRIGGER TimeMaster.tAssignedMedia_InsertTrigger ON TimeMaster.tAssignedMedia
AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM TimeMaster.tAssignedMedia_Tombstone WHERE EXISTS (SELECT * FROM inserted WHERE inserted.MediaID = tAssignedMedia_Tombstone.MediaID AND inserted.MediaType = tAssignedMedia_Tombstone.MediaType);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tAssignedMedia_InsertUpdateTrigger ON TimeMaster.tAssignedMedia
AFTER INSERT, UPDATE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    UPDATE TimeMaster.tAssignedMedia SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM inserted WHERE inserted.MediaID = tAssignedMedia.MediaID AND inserted.MediaType = tAssignedMedia.MediaType);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tAssignedMedia_DeleteTrigger ON TimeMaster.tAssignedMedia
FOR DELETE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    DELETE FROM TimeMaster.tAssignedMedia_Tombstone WHERE EXISTS (SELECT * FROM deleted WHERE deleted.MediaID = tAssignedMedia_Tombstone.MediaID AND deleted.MediaType = tAssignedMedia_Tombstone.MediaType);
    INSERT INTO TimeMaster.tAssignedMedia_Tombstone (StaffID, MediaID, MediaType, ValidFrom, ValidTo, UpdateID) SELECT StaffID, MediaID, MediaType, ValidFrom, ValidTo, UpdateID FROM deleted;
    UPDATE TimeMaster.tAssignedMedia_Tombstone SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM deleted WHERE deleted.MediaID = tAssignedMedia_Tombstone.MediaID AND deleted.MediaType = tAssignedMedia_Tombstone.MediaType);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tAttendanceBoard_InsertTrigger ON TimeMaster.tAttendanceBoard
AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM TimeMaster.tAttendanceBoard_Tombstone WHERE EXISTS (SELECT * FROM inserted WHERE inserted.BoardID = tAttendanceBoard_Tombstone.BoardID AND inserted.Position = tAttendanceBoard_Tombstone.Position);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tAttendanceBoard_InsertUpdateTrigger ON TimeMaster.tAttendanceBoard
AFTER INSERT, UPDATE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    UPDATE TimeMaster.tAttendanceBoard SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM inserted WHERE inserted.BoardID = tAttendanceBoard.BoardID AND inserted.Position = tAttendanceBoard.Position);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tAttendanceBoard_DeleteTrigger ON TimeMaster.tAttendanceBoard
FOR DELETE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    DELETE FROM TimeMaster.tAttendanceBoard_Tombstone WHERE EXISTS (SELECT * FROM deleted WHERE deleted.BoardID = tAttendanceBoard_Tombstone.BoardID AND deleted.Position = tAttendanceBoard_Tombstone.Position);
    INSERT INTO TimeMaster.tAttendanceBoard_Tombstone (BoardID, Position, StaffID, UpdateID) SELECT BoardID, Position, StaffID, UpdateID FROM deleted;
    UPDATE TimeMaster.tAttendanceBoard_Tombstone SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM deleted WHERE deleted.BoardID = tAttendanceBoard_Tombstone.BoardID AND deleted.Position = tAttendanceBoard_Tombstone.Position);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tAttendanceName_InsertTrigger ON TimeMaster.tAttendanceName
AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM TimeMaster.tAttendanceName_Tombstone WHERE EXISTS (SELECT * FROM inserted WHERE inserted.BoardID = tAttendanceName_Tombstone.BoardID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tAttendanceName_InsertUpdateTrigger ON TimeMaster.tAttendanceName
AFTER INSERT, UPDATE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    UPDATE TimeMaster.tAttendanceName SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM inserted WHERE inserted.BoardID = tAttendanceName.BoardID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tAttendanceName_DeleteTrigger ON TimeMaster.tAttendanceName
FOR DELETE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    DELETE FROM TimeMaster.tAttendanceName_Tombstone WHERE EXISTS (SELECT * FROM deleted WHERE deleted.BoardID = tAttendanceName_Tombstone.BoardID);
    INSERT INTO TimeMaster.tAttendanceName_Tombstone (BoardID, BoardName, TerminalPermission, UpdateID) SELECT BoardID, BoardName, TerminalPermission, UpdateID FROM deleted;
    UPDATE TimeMaster.tAttendanceName_Tombstone SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM deleted WHERE deleted.BoardID = tAttendanceName_Tombstone.BoardID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tAttendanceStatus_InsertUpdateTrigger ON TimeMaster.tAttendanceStatus
AFTER INSERT, UPDATE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    UPDATE TimeMaster.tAttendanceStatus SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM inserted WHERE inserted.StaffID = tAttendanceStatus.StaffID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tBookings_InsertTrigger ON TimeMaster.tBookings
AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM TimeMaster.tBookings_Tombstone WHERE EXISTS (SELECT * FROM inserted WHERE inserted.MediaID = tBookings_Tombstone.MediaID AND inserted.MediaType = tBookings_Tombstone.MediaType AND inserted.BookingTimestamp = tBookings_Tombstone.BookingTimestamp AND inserted.DeviceID = tBookings_Tombstone.DeviceID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tBookings_InsertUpdateTrigger ON TimeMaster.tBookings
AFTER INSERT, UPDATE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    UPDATE TimeMaster.tBookings SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM inserted WHERE inserted.MediaID = tBookings.MediaID AND inserted.MediaType = tBookings.MediaType AND inserted.BookingTimestamp = tBookings.BookingTimestamp AND inserted.DeviceID = tBookings.DeviceID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tBookings_DeleteTrigger ON TimeMaster.tBookings
FOR DELETE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    DELETE FROM TimeMaster.tBookings_Tombstone WHERE EXISTS (SELECT * FROM deleted WHERE deleted.MediaID = tBookings_Tombstone.MediaID AND deleted.MediaType = tBookings_Tombstone.MediaType AND deleted.BookingTimestamp = tBookings_Tombstone.BookingTimestamp AND deleted.DeviceID = tBookings_Tombstone.DeviceID);
    INSERT INTO TimeMaster.tBookings_Tombstone (MediaID, MediaType, StaffID, DepartmentID, RebookedDepartmentID, CompanyID, BookingTimestamp, BookingType, DeviceID, IsEdited, IsTransferred, UpdateID) SELECT MediaID, MediaType, StaffID, DepartmentID, RebookedDepartmentID, CompanyID, BookingTimestamp, BookingType, DeviceID, IsEdited, IsTransferred, UpdateID FROM deleted;
    UPDATE TimeMaster.tBookings_Tombstone SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM deleted WHERE deleted.MediaID = tBookings_Tombstone.MediaID AND deleted.MediaType = tBookings_Tombstone.MediaType AND deleted.BookingTimestamp = tBookings_Tombstone.BookingTimestamp AND deleted.DeviceID = tBookings_Tombstone.DeviceID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tPermissions_InsertTrigger ON TimeMaster.tPermissions
AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM TimeMaster.tPermissions_Tombstone WHERE EXISTS (SELECT * FROM inserted WHERE inserted.StaffID = tPermissions_Tombstone.StaffID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tPermissions_InsertUpdateTrigger ON TimeMaster.tPermissions
AFTER INSERT, UPDATE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    UPDATE TimeMaster.tPermissions SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM inserted WHERE inserted.StaffID = tPermissions.StaffID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tPermissions_DeleteTrigger ON TimeMaster.tPermissions
FOR DELETE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    DELETE FROM TimeMaster.tPermissions_Tombstone WHERE EXISTS (SELECT * FROM deleted WHERE deleted.StaffID = tPermissions_Tombstone.StaffID);
    INSERT INTO TimeMaster.tPermissions_Tombstone (StaffID, TerminalPermission, RegularTerminal1, RegularTerminal2, RegularTerminal3, OfficialAbsenceAllowed, AttendanceBoardAllowed, DoorOpenerAllowed, DoorOpenerPermission, DoorOpenerCode, SwitchBoardDefinitionID, UpdateID) SELECT StaffID, TerminalPermission, RegularTerminal1, RegularTerminal2, RegularTerminal3, OfficialAbsenceAllowed, AttendanceBoardAllowed, DoorOpenerAllowed, DoorOpenerPermission, DoorOpenerCode, SwitchBoardDefinitionID, UpdateID FROM deleted;
    UPDATE TimeMaster.tPermissions_Tombstone SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM deleted WHERE deleted.StaffID = tPermissions_Tombstone.StaffID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tStaffMasterData_InsertTrigger ON TimeMaster.tStaffMasterData
AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM TimeMaster.tStaffMasterData_Tombstone WHERE EXISTS (SELECT * FROM inserted WHERE inserted.StaffID = tStaffMasterData_Tombstone.StaffID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tStaffMasterData_InsertUpdateTrigger ON TimeMaster.tStaffMasterData
AFTER INSERT, UPDATE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    UPDATE TimeMaster.tStaffMasterData SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM inserted WHERE inserted.StaffID = tStaffMasterData.StaffID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tStaffMasterData_DeleteTrigger ON TimeMaster.tStaffMasterData
FOR DELETE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    DELETE FROM TimeMaster.tStaffMasterData_Tombstone WHERE EXISTS (SELECT * FROM deleted WHERE deleted.StaffID = tStaffMasterData_Tombstone.StaffID);
    INSERT INTO TimeMaster.tStaffMasterData_Tombstone (StaffID, DisplayName, Balance, SumPresence, VacationEntitlement, RemainingVacationDays, DepartmentID, CompanyID, StaffMessage, PreviousDay1, PreviousDay2, PreviousDay3, PreviousDay4, ShowDailyBalancesPreviousDays, UpdateID) SELECT StaffID, DisplayName, Balance, SumPresence, VacationEntitlement, RemainingVacationDays, DepartmentID, CompanyID, StaffMessage, PreviousDay1, PreviousDay2, PreviousDay3, PreviousDay4, ShowDailyBalancesPreviousDays, UpdateID FROM deleted;
    UPDATE TimeMaster.tStaffMasterData_Tombstone SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM deleted WHERE deleted.StaffID = tStaffMasterData_Tombstone.StaffID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tStaffInfoData_InsertTrigger ON TimeMaster.tStaffInfoData
AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM TimeMaster.tStaffInfoData_Tombstone WHERE EXISTS (SELECT * FROM inserted WHERE inserted.StaffID = tStaffInfoData_Tombstone.StaffID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tStaffInfoData_InsertUpdateTrigger ON TimeMaster.tStaffInfoData
AFTER INSERT, UPDATE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    UPDATE TimeMaster.tStaffInfoData SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM inserted WHERE inserted.StaffID = tStaffInfoData.StaffID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tStaffInfoData_DeleteTrigger ON TimeMaster.tStaffInfoData
FOR DELETE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    DELETE FROM TimeMaster.tStaffInfoData_Tombstone WHERE EXISTS (SELECT * FROM deleted WHERE deleted.StaffID = tStaffInfoData_Tombstone.StaffID);
    INSERT INTO TimeMaster.tStaffInfoData_Tombstone (StaffID, UrlAnsprNormal, UrlAnsprZusatz, UrlAnsprRestVJ, UrlAnsprGesamt, UrlAusbezahlt, UrlGenommen, UrlGeplant, UpdateID) SELECT StaffID, UrlAnsprNormal, UrlAnsprZusatz, UrlAnsprRestVJ, UrlAnsprGesamt, UrlAusbezahlt, UrlGenommen, UrlGeplant, UpdateID FROM deleted;
    UPDATE TimeMaster.tStaffInfoData_Tombstone SET UpdateID = @UpdateID WHERE EXISTS (SELECT * FROM deleted WHERE deleted.StaffID = tStaffInfoData_Tombstone.StaffID);
    SET NOCOUNT OFF;
END
GO
CREATE TRIGGER TimeMaster.tTerminalText_InsertUpdateDeleteTrigger ON TimeMaster.tTerminalText
AFTER INSERT, UPDATE, DELETE
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UpdateID BIGINT;
    SET @UpdateID = (SELECT UpdateValue FROM TimeMaster.tSynchronization WHERE UpdateKey = 1);
    SET @UpdateID = @UpdateID + 1;
    UPDATE TimeMaster.tSynchronization SET UpdateValue = @UpdateID WHERE UpdateKey = 1;
    SET NOCOUNT OFF;
END
GO
