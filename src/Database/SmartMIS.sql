-- SmartMIS database: the tables, procedures and function that the Web API and BALWeb use.

CREATE TABLE Location (
    LocId int NOT NULL PRIMARY KEY,
    Location varchar(100) NOT NULL,
    WeeklyOff varchar(10) NULL
)
GO
CREATE TABLE Employee (
    Empid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EmpCode varchar(20) NOT NULL,
    Prefix varchar(10) NULL,
    [Name] varchar(100) NOT NULL,
    EMail varchar(100) NULL,
    LocId int NULL,
    CatID int NULL,
    ReptTo int NULL,
    HODId int NULL,
    LeftDate datetime NULL,
    EnableGeoFence bit NOT NULL DEFAULT 0,
    EnableGeoTag bit NOT NULL DEFAULT 0
)
GO
CREATE TABLE UserManagement (
    UserId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    LoginId varchar(20) NOT NULL,
    PWord varchar(50) NOT NULL,
    UserType varchar(20) NOT NULL,
    Active bit NOT NULL DEFAULT 1
)
GO
CREATE TABLE SubUserManagement (
    UserId int NOT NULL,
    LocId int NOT NULL
)
GO
CREATE TABLE MenuMaster (
    MenuId int NOT NULL PRIMARY KEY,
    MenuName varchar(50) NOT NULL,
    RouteURLDesc varchar(100) NULL
)
GO
CREATE TABLE UserDetails (
    UserId int NOT NULL,
    MenuId int NOT NULL,
    [Add] bit NOT NULL DEFAULT 1,
    Edit bit NOT NULL DEFAULT 1,
    [Delete] bit NOT NULL DEFAULT 1
)
GO
CREATE TABLE Holiday (
    HolidayId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    HDate datetime NOT NULL,
    Holiday varchar(100) NOT NULL,
    Optional bit NOT NULL DEFAULT 0,
    LocId int NULL
)
GO
CREATE TABLE HolidayCategory (
    HolidayId int NOT NULL,
    CatID int NOT NULL
)
GO
CREATE TABLE Leave (
    Leaveid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    LeaveCode varchar(10) NOT NULL,
    Balance bit NOT NULL DEFAULT 0
)
GO
CREATE TABLE LeaveBalance (
    EmpId int NOT NULL,
    Fyear int NOT NULL,
    LeaveId int NOT NULL,
    Opening decimal(5,1) NOT NULL DEFAULT 0
)
GO
CREATE TABLE LeaveReason (
    ReasonId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Reason varchar(100) NOT NULL
)
GO
CREATE TABLE LeaveEntry (
    LeaveEntryId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EmpId int NOT NULL,
    Fyear varchar(10) NULL,
    LeaveId int NOT NULL,
    AppDate datetime NOT NULL,
    FromDate datetime NOT NULL,
    ToDate datetime NOT NULL,
    [Days] decimal(5,1) NOT NULL,
    HalfDay1 int NOT NULL DEFAULT 0,
    HalfDay2 int NOT NULL DEFAULT 0,
    Reason varchar(200) NULL,
    InTime varchar(5) NULL,
    OutTime varchar(5) NULL,
    [Status] char(1) NOT NULL DEFAULT 'P',
    Recommend bit NOT NULL DEFAULT 0,
    ApprovalByRecommend int NULL,
    RejRecommend bit NOT NULL DEFAULT 0,
    RejRecommendReason varchar(200) NULL,
    HOD bit NOT NULL DEFAULT 0,
    RejHOD bit NOT NULL DEFAULT 0,
    RejHODReason varchar(200) NULL,
    SanctionBy int NULL,
    SanctionLevel varchar(5) NULL,
    SanctionDate datetime NULL,
    CancelRequest bit NOT NULL DEFAULT 0,
    CancelRequestBy int NULL,
    CancelRequestDate datetime NULL,
    EntryBy varchar(20) NULL
)
GO
CREATE TABLE LeaveFlow (
    LocId int NOT NULL,
    LeaveFlowDesc varchar(20) NOT NULL,
    Forward bit NOT NULL DEFAULT 0,
    Sanction bit NOT NULL DEFAULT 0,
    Mail bit NOT NULL DEFAULT 0
)
GO
CREATE TABLE CompOff (
    CoffId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EmpId int NOT NULL,
    CoDate datetime NOT NULL,
    [Days] decimal(5,1) NOT NULL DEFAULT 1,
    Availed bit NOT NULL DEFAULT 0,
    AvailFromDate datetime NULL,
    AvailToDate datetime NULL
)
GO
CREATE TABLE Shift (
    ShiftId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ShiftCode varchar(10) NOT NULL,
    LocId int NOT NULL,
    InTime varchar(5) NOT NULL,
    OutTime varchar(5) NOT NULL
)
GO
CREATE TABLE ManualSanctionEntry (
    ManualSanctionId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EmpId int NOT NULL,
    FromDate datetime NOT NULL,
    ToDate datetime NOT NULL,
    Operation varchar(20) NULL,
    Reason varchar(200) NULL,
    InTime varchar(5) NULL,
    OutTime varchar(5) NULL,
    ShiftId int NULL,
    [Status] char(1) NOT NULL DEFAULT 'P',
    EntryBy int NULL,
    EntryDate datetime NULL
)
GO
CREATE TABLE Param (
    [Month] varchar(20) NULL,
    HolidayNote varchar(2000) NULL
)
GO
CREATE TABLE SMTPSettings (
    smtpserver varchar(100) NOT NULL,
    fromemail varchar(100) NOT NULL,
    username varchar(100) NULL,
    [password] varchar(100) NULL
)
GO
CREATE TABLE ErrorLog (
    ErrorLogId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ErrorNo varchar(50) NULL,
    ErrorMessage varchar(2000) NULL,
    SessionId varchar(100) NULL,
    ModuleName varchar(100) NULL,
    Page varchar(100) NULL,
    MethodName varchar(100) NULL,
    ErrorDate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- The attendance (muster) of a year, one table a year, named by the year.
CREATE TABLE [2026] (
    [Date] datetime NOT NULL,
    EmpID int NOT NULL,
    Locid int NULL,
    Shiftcode varchar(10) NULL,
    Intime varchar(5) NULL,
    Late varchar(5) NULL,
    Outtime varchar(5) NULL,
    Early varchar(5) NULL,
    WorkHrs varchar(5) NULL,
    CoreHrs varchar(5) NULL,
    AttStatus varchar(5) NULL,
    OTStatus varchar(5) NULL,
    [Status] varchar(5) NULL
)
GO
CREATE TABLE [2027] (
    [Date] datetime NOT NULL,
    EmpID int NOT NULL,
    Locid int NULL,
    Shiftcode varchar(10) NULL,
    Intime varchar(5) NULL,
    Late varchar(5) NULL,
    Outtime varchar(5) NULL,
    Early varchar(5) NULL,
    WorkHrs varchar(5) NULL,
    CoreHrs varchar(5) NULL,
    AttStatus varchar(5) NULL,
    OTStatus varchar(5) NULL,
    [Status] varchar(5) NULL
)
GO
-- 'HH:MM' as minutes.
CREATE FUNCTION dbo.MINS(@Time varchar(5)) RETURNS int
AS
BEGIN
    RETURN CAST(LEFT(@Time, CHARINDEX(':', @Time) - 1) AS int) * 60 + CAST(SUBSTRING(@Time, CHARINDEX(':', @Time) + 1, 2) AS int)
END
GO
-- The menus that the login's user may open, comma-separated.
CREATE PROCEDURE GetMenuString @LoginId varchar(20)
AS
BEGIN
    DECLARE @Menus varchar(2000), @Menu varchar(50)
    SET @Menus = ''
    SELECT @Menu = MIN(MM.MenuName) FROM UserManagement UM INNER JOIN UserDetails UD ON UD.UserId = UM.UserId
        INNER JOIN MenuMaster MM ON MM.MenuId = UD.MenuId WHERE UM.LoginId = @LoginId
    WHILE @Menu IS NOT NULL
    BEGIN
        SET @Menus = @Menus + CASE WHEN @Menus = '' THEN '' ELSE ',' END + @Menu
        SELECT @Menu = MIN(MM.MenuName) FROM UserManagement UM INNER JOIN UserDetails UD ON UD.UserId = UM.UserId
            INNER JOIN MenuMaster MM ON MM.MenuId = UD.MenuId WHERE UM.LoginId = @LoginId AND MM.MenuName > @Menu
    END
    SELECT @Menus AS MenuString
END
GO
-- The employee's attendance between the dates, from the muster table of the year.
CREATE PROCEDURE GetTimeCard @EmpId int, @FromDate datetime, @ToDate datetime
AS
BEGIN
    DECLARE @Sql varchar(2000)
    SET @Sql = 'SELECT [Date], EmpID, Locid, CONVERT(varchar(10), [Date], 103) AS TDate, Shiftcode, Intime, Late, Outtime, Early, WorkHrs, CoreHrs, AttStatus, OTStatus, [Status] FROM ['
        + CAST(YEAR(@FromDate) AS varchar(4)) + '] WHERE EmpID = ' + CAST(@EmpId AS varchar(10))
        + ' AND [Date] BETWEEN ''' + CONVERT(varchar(10), @FromDate, 120) + ''' AND ''' + CONVERT(varchar(10), @ToDate, 120) + ''' ORDER BY [Date]'
    EXEC (@Sql)
END
GO
-- The employees of the user's locations.
CREATE PROCEDURE GetEmployee @UserId int
AS
BEGIN
    SELECT E.Empid, E.EmpCode, E.[Name] FROM Employee E
    WHERE E.LocId IN (SELECT LocId FROM SubUserManagement WHERE UserId = @UserId)
    ORDER BY E.EmpCode
END
GO
CREATE PROCEDURE GetLeaveReason
AS
BEGIN
    SELECT ReasonId, Reason FROM LeaveReason ORDER BY Reason
END
GO
-- The leaves the employee may apply for, then the comp-offs earned and not availed, named CO:date.
CREATE PROCEDURE BindLeaveCode @UserId int, @EmpId int
AS
BEGIN
    SELECT L.LeaveCode AS [name], L.Leaveid FROM Leave L
    WHERE L.Balance = 0 OR EXISTS (SELECT 1 FROM LeaveBalance B WHERE B.EmpId = @EmpId AND B.LeaveId = L.Leaveid AND B.Fyear = YEAR(GETDATE()))
    UNION ALL
    SELECT 'CO:' + CONVERT(varchar(11), C.CoDate, 106), L.Leaveid FROM CompOff C, Leave L
    WHERE C.EmpId = @EmpId AND C.Availed = 0 AND L.LeaveCode = 'CO'
END
GO
-- The shifts of the user's locations, for regularization.
CREATE PROCEDURE GetShiftReg @UserId int
AS
BEGIN
    SELECT S.ShiftId, S.ShiftCode, S.InTime, S.OutTime FROM Shift S
    WHERE S.LocId IN (SELECT LocId FROM SubUserManagement WHERE UserId = @UserId)
    ORDER BY S.ShiftCode
END
GO
-- The employee's balance of each leave for the year.
CREATE PROCEDURE GetEmpYearLeaveList @EmpId int, @Year int
AS
BEGIN
    SELECT L.LeaveCode, B.Opening,
        ISNULL((SELECT SUM(LE.[Days]) FROM LeaveEntry LE WHERE LE.EmpId = @EmpId AND LE.LeaveId = B.LeaveId
            AND YEAR(LE.FromDate) = @Year AND LE.[Status] IN ('P', 'S')), 0) AS Availed,
        B.Opening - ISNULL((SELECT SUM(LE.[Days]) FROM LeaveEntry LE WHERE LE.EmpId = @EmpId AND LE.LeaveId = B.LeaveId
            AND YEAR(LE.FromDate) = @Year AND LE.[Status] IN ('P', 'S')), 0) AS Balance
    FROM LeaveBalance B INNER JOIN Leave L ON L.Leaveid = B.LeaveId
    WHERE B.EmpId = @EmpId AND B.Fyear = @Year
    ORDER BY L.LeaveCode
END
GO
-- The comp-off days earned and not yet availed.
CREATE PROCEDURE GetCoffList @EmpId int
AS
BEGIN
    SELECT CoffId, CoDate, [Days] FROM CompOff WHERE EmpId = @EmpId AND Availed = 0 ORDER BY CoDate
END
GO
-- The employee's leave entries of the year.
CREATE PROCEDURE GetLeaveEntry @EmpId int, @Fyear int
AS
BEGIN
    SELECT LE.LeaveEntryId, L.LeaveCode, LE.AppDate, LE.FromDate, LE.ToDate, LE.[Days], LE.Reason,
        CASE LE.[Status] WHEN 'S' THEN 'Sanctioned' WHEN 'R' THEN 'Rejected' ELSE 'Pending' END AS [Status]
    FROM LeaveEntry LE INNER JOIN Leave L ON L.Leaveid = LE.LeaveId
    WHERE LE.EmpId = @EmpId AND YEAR(LE.FromDate) = @Fyear
    ORDER BY LE.FromDate DESC
END
GO
-- The employee's weekly offs (the location's) and holidays (the employee's category's) in the range.
CREATE PROCEDURE WOHL_Count @EmpId int, @FromDate datetime, @ToDate datetime, @LeaveCode varchar(10), @TotalWOHL int OUTPUT
AS
BEGIN
    DECLARE @Day datetime, @WeeklyOff varchar(10)
    SELECT @WeeklyOff = L.WeeklyOff FROM Employee E INNER JOIN Location L ON L.LocId = E.LocId WHERE E.Empid = @EmpId
    SET @TotalWOHL = 0
    SET @Day = @FromDate
    WHILE @Day <= @ToDate
    BEGIN
        IF UPPER(DATENAME(dw, @Day)) = UPPER(@WeeklyOff)
            OR EXISTS (SELECT 1 FROM Holiday H INNER JOIN HolidayCategory HC ON HC.HolidayId = H.HolidayId
                INNER JOIN Employee E ON E.CatID = HC.CatID WHERE E.Empid = @EmpId AND H.HDate = @Day AND H.Optional = 0)
            SET @TotalWOHL = @TotalWOHL + 1
        SET @Day = @Day + 1
    END
END
GO
-- Refuses a range that ends before it starts, that overlaps a leave that isn't rejected, or that exceeds the balance.
CREATE PROCEDURE LeaveRulesCheck @EmpId int, @Year varchar(10), @LeaveId int, @FromDate datetime, @ToDate datetime, @Days decimal(5,1),
    @HalfDay1 int, @HalfDay2 int, @UserId varchar(20), @AppliedDate datetime, @ProceedFlag bit OUTPUT, @Message varchar(200) OUTPUT
AS
BEGIN
    DECLARE @Available decimal(5,1)
    SET @ProceedFlag = 0
    IF @ToDate < @FromDate
    BEGIN
        SET @Message = 'To Date should not be before From Date'
        RETURN
    END
    IF EXISTS (SELECT 1 FROM LeaveEntry WHERE EmpId = @EmpId AND [Status] <> 'R' AND FromDate <= @ToDate AND ToDate >= @FromDate)
    BEGIN
        SET @Message = 'Leave already applied for these dates'
        RETURN
    END
    IF EXISTS (SELECT 1 FROM Leave WHERE Leaveid = @LeaveId AND Balance = 1)
    BEGIN
        SELECT @Available = ISNULL(SUM(Opening), 0) FROM LeaveBalance WHERE EmpId = @EmpId AND LeaveId = @LeaveId AND Fyear = @Year
        SELECT @Available = @Available - ISNULL(SUM([Days]), 0) FROM LeaveEntry
        WHERE EmpId = @EmpId AND LeaveId = @LeaveId AND YEAR(FromDate) = @Year AND [Status] IN ('P', 'S')
        IF @Days > @Available
        BEGIN
            SET @Message = 'Insufficient leave balance: ' + CAST(@Available AS varchar(10)) + ' day(s) available'
            RETURN
        END
    END
    SET @ProceedFlag = 1
    SET @Message = 'Proceed'
END
GO
-- Records availing the comp-off earned on @CoDate for the leave from @FromDate to @ToDate.
CREATE PROCEDURE LeaveEntry_COFFAvail @EmpId int, @LeaveId int, @FromDate datetime, @ToDate datetime, @CoDate datetime, @Days decimal(5,1),
    @UserId varchar(20), @ProceedFlag bit OUTPUT, @Message varchar(200) OUTPUT
AS
BEGIN
    IF NOT EXISTS (SELECT 1 FROM CompOff WHERE EmpId = @EmpId AND CoDate = @CoDate AND Availed = 0)
    BEGIN
        SET @ProceedFlag = 0
        SET @Message = 'No comp-off earned on that date is left to avail'
        RETURN
    END
    UPDATE CompOff SET Availed = 1, AvailFromDate = @FromDate, AvailToDate = @ToDate
    WHERE EmpId = @EmpId AND CoDate = @CoDate AND Availed = 0
    SET @ProceedFlag = 1
    SET @Message = 'Comp-off availed'
END
GO
-- Records the application as pending and answers whom to mail next: RECOMMEND, HOD or ADMIN.
CREATE PROCEDURE IULeaveEntry @EmpId int, @Fyear varchar(10), @LeaveId int, @FromDate datetime, @ToDate datetime, @Days decimal(5,1),
    @HalfDay1 int, @HalfDay2 int, @AppDate datetime, @LoginId varchar(20), @Reason varchar(200), @InTime varchar(5), @OutTime varchar(5),
    @IsUpdate bit, @ProceedFlag bit OUTPUT, @MailTo varchar(20) OUTPUT
AS
BEGIN
    DECLARE @LocId int, @ReptTo int, @HODId int
    SELECT @LocId = LocId, @ReptTo = ReptTo, @HODId = HODId FROM Employee WHERE Empid = @EmpId
    INSERT INTO LeaveEntry (EmpId, Fyear, LeaveId, AppDate, FromDate, ToDate, [Days], HalfDay1, HalfDay2, Reason, InTime, OutTime, [Status], EntryBy)
    VALUES (@EmpId, @Fyear, @LeaveId, @AppDate, @FromDate, @ToDate, @Days, @HalfDay1, @HalfDay2, @Reason, @InTime, @OutTime, 'P', @LoginId)
    IF @ReptTo IS NOT NULL AND EXISTS (SELECT 1 FROM LeaveFlow WHERE LocId = @LocId AND LeaveFlowDesc = 'Recommend' AND (Forward = 1 OR Sanction = 1))
        SET @MailTo = 'RECOMMEND'
    ELSE IF @HODId IS NOT NULL AND EXISTS (SELECT 1 FROM LeaveFlow WHERE LocId = @LocId AND LeaveFlowDesc = 'HOD' AND (Forward = 1 OR Sanction = 1))
        SET @MailTo = 'HOD'
    ELSE
        SET @MailTo = 'ADMIN'
    SET @ProceedFlag = 1
END
GO
-- Sanctions a pending entry at a level: RA1 the recommender, RA2 the HOD.
CREATE PROCEDURE LeaveSanction @LeaveEntryId int, @UserId int, @Level varchar(5), @ProceedFlag bit OUTPUT, @Message varchar(200) OUTPUT
AS
BEGIN
    IF NOT EXISTS (SELECT 1 FROM LeaveEntry WHERE LeaveEntryId = @LeaveEntryId AND [Status] = 'P')
    BEGIN
        SET @ProceedFlag = 0
        SET @Message = 'Leave Application is not pending'
        RETURN
    END
    UPDATE LeaveEntry SET [Status] = 'S', SanctionBy = @UserId, SanctionLevel = @Level, SanctionDate = GETDATE()
    WHERE LeaveEntryId = @LeaveEntryId
    SET @ProceedFlag = 1
    SET @Message = 'Leave Application Sanctioned'
END
GO
-- Records the request to cancel a sanctioned leave.
CREATE PROCEDURE CancelLeaveRequest @LeaveEntryId int, @UserId int, @Message varchar(200) OUTPUT
AS
BEGIN
    UPDATE LeaveEntry SET CancelRequest = 1, CancelRequestBy = @UserId, CancelRequestDate = GETDATE()
    WHERE LeaveEntryId = @LeaveEntryId AND [Status] = 'S'
    SET @Message = 'Cancel Request Recorded'
END
GO
-- Undoes the comp-off availing of the entry.
CREATE PROCEDURE Delete_CoAvailEntry @LeaveEntryId int, @ProceedFlag bit OUTPUT, @Message varchar(200) OUTPUT
AS
BEGIN
    UPDATE C SET Availed = 0, AvailFromDate = NULL, AvailToDate = NULL
    FROM CompOff C, LeaveEntry LE
    WHERE LE.LeaveEntryId = @LeaveEntryId AND C.EmpId = LE.EmpId AND C.AvailFromDate = LE.FromDate AND C.Availed = 1
    SET @ProceedFlag = 1
    SET @Message = 'Comp-off Released'
END
GO
-- The leave entries, from the date, of the employees under the HOD or recommender.
CREATE PROCEDURE ConsolidatedLeaveView @EmpId int, @FromDate datetime
AS
BEGIN
    SELECT E.EmpCode, E.[Name], L.LeaveCode, LE.FromDate, LE.ToDate, LE.[Days],
        CASE LE.[Status] WHEN 'S' THEN 'Sanctioned' WHEN 'R' THEN 'Rejected' ELSE 'Pending' END AS [Status]
    FROM LeaveEntry LE INNER JOIN Employee E ON E.Empid = LE.EmpId INNER JOIN Leave L ON L.Leaveid = LE.LeaveId
    WHERE (E.HODId = @EmpId OR E.ReptTo = @EmpId) AND LE.FromDate >= @FromDate
    ORDER BY LE.FromDate, E.EmpCode
END
GO
-- Records a regularization request as pending (or changes the one given).
CREATE PROCEDURE IUManualSanction @EmpId int, @FromDate datetime, @ToDate datetime, @Operation varchar(20), @Reason varchar(200),
    @InTime varchar(5), @OutTime varchar(5), @ShiftId int, @ManualSanctionId int, @UserId int, @ProceedFlag bit OUTPUT, @Message varchar(200) OUTPUT
AS
BEGIN
    IF @ManualSanctionId IS NULL
        INSERT INTO ManualSanctionEntry (EmpId, FromDate, ToDate, Operation, Reason, InTime, OutTime, ShiftId, [Status], EntryBy, EntryDate)
        VALUES (@EmpId, @FromDate, @ToDate, @Operation, @Reason, @InTime, @OutTime, @ShiftId, 'P', @UserId, GETDATE())
    ELSE
        UPDATE ManualSanctionEntry SET FromDate = @FromDate, ToDate = @ToDate, Operation = @Operation, Reason = @Reason,
            InTime = @InTime, OutTime = @OutTime, ShiftId = @ShiftId, EntryBy = @UserId, EntryDate = GETDATE()
        WHERE ManualSanctionId = @ManualSanctionId AND [Status] = 'P'
    SET @ProceedFlag = 1
    SET @Message = 'Regularization Request Saved'
END
GO
CREATE PROCEDURE InsertErrorLog @ErrorNo varchar(50), @ErrorMessage varchar(2000), @SessionId varchar(100), @ModuleName varchar(100),
    @Page varchar(100), @MethodName varchar(100)
AS
BEGIN
    INSERT INTO ErrorLog (ErrorNo, ErrorMessage, SessionId, ModuleName, Page, MethodName)
    VALUES (@ErrorNo, @ErrorMessage, @SessionId, @ModuleName, @Page, @MethodName)
END
GO
