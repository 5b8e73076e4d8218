-- Creates the table-valued functions of DatabaseConstants in the schema TimeMaster. Run by
-- DatabasePCUtils.CreateDatabase() as the user timemaster, after CreateTmwIPTermDatabase.sql.
-- A terminal T is allowed where bit T-1 of a TerminalPermission is set: byte (T-1)/8, bit (T-1)%8.
CREATE FUNCTION TimeMaster.GetStaffIdsForTerminal (@TerminalID int)
RETURNS @result TABLE (StaffID int)
AS
BEGIN
    INSERT INTO @result
    SELECT StaffID FROM TimeMaster.tPermissions
     WHERE (CAST(SUBSTRING(TerminalPermission, (@TerminalID - 1) / 8 + 1, 1) AS int) & CAST(POWER(2, (@TerminalID - 1) % 8) AS int)) <> 0;
    RETURN;
END
GO
CREATE FUNCTION TimeMaster.GetBoardIdsForTerminal (@TerminalID int)
RETURNS @result TABLE (BoardID int)
AS
BEGIN
    INSERT INTO @result
    SELECT BoardID FROM TimeMaster.tAttendanceName
     WHERE (CAST(SUBSTRING(TerminalPermission, (@TerminalID - 1) / 8 + 1, 1) AS int) & CAST(POWER(2, (@TerminalID - 1) % 8) AS int)) <> 0;
    RETURN;
END
GO
CREATE FUNCTION TimeMaster.GetDeletedStaffIdsForTerminal (@TerminalID int)
RETURNS @result TABLE (StaffID int)
AS
BEGIN
    INSERT INTO @result
    SELECT StaffID FROM TimeMaster.tPermissions_Tombstone
     WHERE (CAST(SUBSTRING(TerminalPermission, (@TerminalID - 1) / 8 + 1, 1) AS int) & CAST(POWER(2, (@TerminalID - 1) % 8) AS int)) <> 0;
    RETURN;
END
GO
CREATE FUNCTION TimeMaster.GetDeletedBoardIdsForTerminal (@TerminalID int)
RETURNS @result TABLE (BoardID int)
AS
BEGIN
    INSERT INTO @result
    SELECT BoardID FROM TimeMaster.tAttendanceName_Tombstone
     WHERE (CAST(SUBSTRING(TerminalPermission, (@TerminalID - 1) / 8 + 1, 1) AS int) & CAST(POWER(2, (@TerminalID - 1) % 8) AS int)) <> 0;
    RETURN;
END
GO
CREATE FUNCTION TimeMaster.GetAuthorizedOrDisplayedStaffIDs (@TerminalID int)
RETURNS @result TABLE (StaffID int)
AS
BEGIN
    INSERT INTO @result
    SELECT StaffID FROM TimeMaster.tPermissions
     WHERE (CAST(SUBSTRING(TerminalPermission, (@TerminalID - 1) / 8 + 1, 1) AS int) & CAST(POWER(2, (@TerminalID - 1) % 8) AS int)) <> 0
    UNION
    SELECT StaffID FROM TimeMaster.tAttendanceBoard
     WHERE BoardID IN (SELECT BoardID FROM TimeMaster.tAttendanceName
                        WHERE (CAST(SUBSTRING(TerminalPermission, (@TerminalID - 1) / 8 + 1, 1) AS int) & CAST(POWER(2, (@TerminalID - 1) % 8) AS int)) <> 0);
    RETURN;
END
GO
CREATE FUNCTION TimeMaster.GetDeletedAuthorizedOrDisplayedStaffIDs (@TerminalID int)
RETURNS @result TABLE (StaffID int)
AS
BEGIN
    INSERT INTO @result
    SELECT StaffID FROM TimeMaster.tPermissions_Tombstone
     WHERE (CAST(SUBSTRING(TerminalPermission, (@TerminalID - 1) / 8 + 1, 1) AS int) & CAST(POWER(2, (@TerminalID - 1) % 8) AS int)) <> 0
    UNION
    SELECT StaffID FROM TimeMaster.tAttendanceBoard_Tombstone
     WHERE BoardID IN (SELECT BoardID FROM TimeMaster.tAttendanceName
                        WHERE (CAST(SUBSTRING(TerminalPermission, (@TerminalID - 1) / 8 + 1, 1) AS int) & CAST(POWER(2, (@TerminalID - 1) % 8) AS int)) <> 0
                       UNION
                       SELECT BoardID FROM TimeMaster.tAttendanceName_Tombstone
                        WHERE (CAST(SUBSTRING(TerminalPermission, (@TerminalID - 1) / 8 + 1, 1) AS int) & CAST(POWER(2, (@TerminalID - 1) % 8) AS int)) <> 0);
    RETURN;
END
GO
