-- AccountList schema for SQL Server
CREATE TABLE AccountList (
    Id int IDENTITY(1,1) PRIMARY KEY,
    UserId int NULL,
    Account varchar(200) NULL,
    Name varchar(200) NULL,
    IDNumber varchar(50) NULL,
    AccountType int NULL,
    Position varchar(200) NULL,
    Address varchar(600) NULL,
    AddUser varchar(50) NULL,
    Addtime varchar(50) NULL,
    AddCompany varchar(50) NULL,
    AddType int NULL,
    Remark varchar(200) NULL,
    Spare1 varchar(200) NULL,
    Spare2 varchar(200) NULL,
    Spare3 varchar(200) NULL
)
GO
-- Counts the positions at which both accounts have the same character.
-- The SQL Server stand-in (stubs/SqlServerStandIn) registers the same rule in C#.
CREATE FUNCTION dbo.FN_Resemble_order(@a varchar(200), @b varchar(200))
RETURNS int
AS
BEGIN
    DECLARE @i int = 1, @n int = 0
    DECLARE @len int = CASE WHEN LEN(@a) < LEN(@b) THEN LEN(@a) ELSE LEN(@b) END
    WHILE @i <= @len
    BEGIN
        IF SUBSTRING(@a, @i, 1) = SUBSTRING(@b, @i, 1) SET @n = @n + 1
        SET @i = @i + 1
    END
    RETURN @n
END
GO
