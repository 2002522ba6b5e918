CREATE TABLE [Users] (
	[user_id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[User] nvarchar(50) NOT NULL
);
CREATE TABLE [category] (
	[category_id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[category_name] nvarchar(50) NOT NULL
);
CREATE TABLE [domain] (
	[domain_id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[category_id] bigint NOT NULL,
	[domain] nvarchar(50) NOT NULL
);
CREATE TABLE [user_domain] (
	[user_domain_id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[day] tinyint NOT NULL,
	[month] tinyint NOT NULL,
	[year] smallint NOT NULL,
	[user_id] bigint NULL,
	[domain_id] bigint NOT NULL,
	[totalBandwidth] real NULL,
	[count] int NULL,
	[totalTime] int NULL,
	[userDailyTotalTime] int NULL,
	[siteDailyTotalTime] int NULL
);
CREATE TABLE [restricted_access] (
	[restricted_access_id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[domain_id] bigint NOT NULL,
	[user_id] bigint NOT NULL,
	[day] tinyint NOT NULL,
	[month] tinyint NOT NULL,
	[year] smallint NOT NULL,
	[URL] nvarchar(50) NULL,
	[Description] nvarchar(500) NULL,
	[Virus_name] nvarchar(50) NULL,
	[mimeType] nvarchar(50) NULL,
	[realType] tinyint NULL,
	[action] tinyint NULL,
	[Norman] tinyint NULL,
	[BitDefender] tinyint NULL,
	[Kaspersky] tinyint NULL,
	[downloadControl] tinyint NULL,
	[webgrade] tinyint NULL,
	[phisingBlock] tinyint NULL,
	[ip] nvarchar(50) NULL
);
