CREATE TABLE Users
(
    Username varchar(50) NOT NULL PRIMARY KEY,
    Password varchar(50) COLLATE Latin1_General_CS_AS NOT NULL
);
GO

CREATE PROCEDURE RegisterUser @Username varchar(50), @Password varchar(50)
AS
IF EXISTS (SELECT 1 FROM Users WHERE Username = @Username)
    SELECT 1;
ELSE
BEGIN
    INSERT INTO Users (Username, Password) VALUES (@Username, @Password);
    SELECT 0;
END
GO

CREATE PROCEDURE LoginUser @Username varchar(50), @Password varchar(50)
AS
IF EXISTS (SELECT 1 FROM Users WHERE Username = @Username AND Password = @Password)
    SELECT 0;
ELSE
    SELECT 1;
GO
