CREATE PROCEDURE [dbo].[INSERTUSER]
	@Username nvarchar(50),
	@userid bigint OUTPUT
AS
BEGIN
	SET NOCOUNT ON;
	SET @userid = NULL;
	SELECT @userid = [user_id] FROM [Users] WHERE [User] = @Username;
	IF @userid IS NULL
	BEGIN
		INSERT INTO [Users] ([User]) VALUES (@Username);
		SET @userid = SCOPE_IDENTITY();
	END
END
~
CREATE PROCEDURE [dbo].[INSERTCATEGORY]
	@categoryname nvarchar(50),
	@catid bigint OUTPUT
AS
BEGIN
	SET NOCOUNT ON;
	SET @catid = NULL;
	SELECT @catid = [category_id] FROM [category] WHERE [category_name] = @categoryname;
	IF @catid IS NULL
	BEGIN
		INSERT INTO [category] ([category_name]) VALUES (@categoryname);
		SET @catid = SCOPE_IDENTITY();
	END
END
~
CREATE PROCEDURE [dbo].[INSERTDOMAIN]
	@domainname varchar(50),
	@catid bigint,
	@domainid bigint OUTPUT
AS
BEGIN
	SET NOCOUNT ON;
	SET @domainid = NULL;
	SELECT @domainid = [domain_id] FROM [domain] WHERE [domain] = @domainname AND [category_id] = @catid;
	IF @domainid IS NULL
	BEGIN
		INSERT INTO [domain] ([category_id], [domain]) VALUES (@catid, @domainname);
		SET @domainid = SCOPE_IDENTITY();
	END
END
~
CREATE PROCEDURE [dbo].[INSERTUSERDOMAIN]
	@day tinyint,
	@month tinyint,
	@year smallint,
	@userid bigint,
	@domainid bigint,
	@totalbw real,
	@count int,
	@totaltime int,
	@userdailytime int,
	@sitedailytotaltime int
AS
BEGIN
	SET NOCOUNT ON;
	INSERT INTO [user_domain] ([day], [month], [year], [user_id], [domain_id], [totalBandwidth], [count], [totalTime], [userDailyTotalTime], [siteDailyTotalTime])
	VALUES (@day, @month, @year, @userid, @domainid, @totalbw, @count, @totaltime, @userdailytime, @sitedailytotaltime);
END
~
CREATE PROCEDURE [dbo].[INSERTRESTRICTEDACCESS]
	@domainid bigint,
	@userid bigint,
	@day tinyint,
	@month tinyint,
	@year smallint,
	@url nvarchar(50),
	@description nvarchar(500),
	@virusname nvarchar(50),
	@mimetype nvarchar(50),
	@realtype tinyint,
	@action tinyint,
	@norman tinyint,
	@kaspersky tinyint,
	@bitdefender tinyint,
	@downloadcontrol tinyint,
	@webgrade tinyint,
	@phishingblock tinyint,
	@ip varchar(50)
AS
BEGIN
	SET NOCOUNT ON;
	INSERT INTO [restricted_access] ([domain_id], [user_id], [day], [month], [year], [URL], [Description], [Virus_name], [mimeType], [realType], [action], [Norman], [BitDefender], [Kaspersky], [downloadControl], [webgrade], [phisingBlock], [ip])
	VALUES (@domainid, @userid, @day, @month, @year, @url, @description, @virusname, @mimetype, @realtype, @action, @norman, @bitdefender, @kaspersky, @downloadcontrol, @webgrade, @phishingblock, @ip);
END
