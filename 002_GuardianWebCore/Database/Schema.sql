-- Database schema of the guardian web site: the tables, the table type and the procedure that the
-- site's start and jobs read and write. Plain T-SQL, batches separated by GO lines.

CREATE TABLE LicenseKeys (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	CompanyName nvarchar(200) NOT NULL DEFAULT (''),
	LicenseKey nvarchar(max) NULL
)
GO

CREATE TABLE AdminServers (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Description nvarchar(200) NULL,
	Enviroment int NOT NULL DEFAULT (0),
	Password nvarchar(max) NULL
)
GO

CREATE TABLE ScriveSettings (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AdminServers_ID int NOT NULL,
	dkMitID bit NOT NULL DEFAULT (0),
	dkMitIDErhverv bit NOT NULL DEFAULT (0)
)
GO

CREATE TABLE PAP_Settings (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	LicenseKeys_ID int NULL,
	LanguageID int NOT NULL DEFAULT (0),
	DefaultDomain nvarchar(200) NOT NULL DEFAULT (''),
	HostHeaderName nvarchar(200) NOT NULL DEFAULT (''),
	USMHomePageTitleDK nvarchar(200) NOT NULL DEFAULT (''),
	USMHomePageTitleUS nvarchar(200) NOT NULL DEFAULT (''),
	HeadLineDK nvarchar(400) NOT NULL DEFAULT (''),
	HeadLineUS nvarchar(400) NOT NULL DEFAULT (''),
	SchoolName nvarchar(400) NOT NULL DEFAULT (''),
	DisplayName nvarchar(200) NOT NULL DEFAULT (''),
	Address nvarchar(400) NOT NULL DEFAULT (''),
	SupportMail nvarchar(200) NOT NULL DEFAULT (''),
	PhoneNumber nvarchar(50) NOT NULL DEFAULT (''),
	ViewAllUsersDBField nvarchar(200) NULL,
	LegalNotice nvarchar(max) NOT NULL DEFAULT (''),
	SQLSentence nvarchar(max) NULL,
	ShowStudentsAsPupil bit NOT NULL DEFAULT (0),
	Absence_ShowIllegal bit NOT NULL DEFAULT (1),
	Absence_ShowLate bit NOT NULL DEFAULT (1),
	Absence_ShowLegal bit NOT NULL DEFAULT (1),
	AllowCPR bit NOT NULL DEFAULT (1),
	ShowImages bit NOT NULL DEFAULT (1),
	LanguageCenter bit NOT NULL DEFAULT (0),
	ScriveSettings_ID int NULL,
	ShowFormsLogin bit NOT NULL DEFAULT (1),
	TimeIntervalForCalculation int NOT NULL DEFAULT (0),
	Mail_ID int NULL,
	LogoFileName nvarchar(200) NULL
)
GO

CREATE TABLE AbsenceSettings (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	DaysBack int NULL,
	UseCards bit NOT NULL DEFAULT (0)
)
GO

CREATE TABLE ConfigurationTable (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Template nvarchar(100) NOT NULL,
	Absence_ID int NULL
)
GO

CREATE TABLE Absence_Colors_Allowed (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	htmlcolour nvarchar(50) NOT NULL DEFAULT (''),
	register_multidiv_cssclass nvarchar(100) NOT NULL DEFAULT (''),
	register_PersonCard_cssclass nvarchar(100) NOT NULL DEFAULT (''),
	register_PersonCard_NoPict_cssclass nvarchar(100) NOT NULL DEFAULT (''),
	StudentStat_Color_BigNumber nvarchar(100) NOT NULL DEFAULT (''),
	StudentStat_cssClass_AbsenceList nvarchar(100) NOT NULL DEFAULT (''),
	StudentStat_infoImage nvarchar(200) NOT NULL DEFAULT ('')
)
GO

CREATE TABLE Absence_Color_settings (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Type int NOT NULL,
	Absence_Colors_Allowed_ID int NOT NULL
)
GO

CREATE TABLE SLI (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	GivenName nvarchar(200) NULL,
	SurName nvarchar(200) NULL,
	SLI_ID_Student int NULL,
	CPR nvarchar(20) NULL
)
GO

CREATE TABLE Students (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SLI_ID int NOT NULL,
	UserTypes_ID int NOT NULL DEFAULT (1),
	Template nvarchar(100) NULL,
	TemplateNumber int NULL,
	PrimaryTemplateNumber int NULL,
	StudieNr nvarchar(50) NULL,
	IDFromAdministrativeSystem nvarchar(100) NULL,
	Adresse nvarchar(400) NULL,
	City nvarchar(200) NULL,
	PostNummer nvarchar(20) NULL,
	MobilePhone nvarchar(50) NULL,
	PhoneNumber nvarchar(50) NULL,
	PrivateMail nvarchar(200) NULL,
	ActivityType nvarchar(100) NULL,
	Internship_CategoryCode nvarchar(100) NULL,
	Internship_ContactName nvarchar(200) NULL,
	Internship_ContactSurName nvarchar(200) NULL,
	Internship_MunicipalCode nvarchar(100) NULL
)
GO

CREATE TABLE PAP_Users (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	UserName nvarchar(200) NOT NULL,
	Password nvarchar(200) NOT NULL DEFAULT (''),
	PasswordExpires datetime NULL,
	MobilePhone nvarchar(50) NULL,
	OldMobilePhone nvarchar(50) NULL,
	Email nvarchar(200) NULL,
	OldEmail nvarchar(200) NULL,
	LanguageID int NOT NULL DEFAULT (0),
	GivenName nvarchar(200) NULL,
	SurName nvarchar(200) NULL,
	IsAdmin bit NOT NULL DEFAULT (0),
	Comment nvarchar(max) NULL,
	rfKey varbinary(max) NULL,
	rfSalt varbinary(max) NULL,
	MitID uniqueidentifier NULL,
	CivilRegistrationNumber nvarchar(20) NULL
)
GO

CREATE UNIQUE INDEX IX_PAP_Users_UserName ON PAP_Users (UserName)
GO

CREATE TABLE PAP_Users_LoginOptions (
	PAP_Users_ID int NOT NULL,
	LoginOption int NOT NULL,
	ExternalId uniqueidentifier NULL,
	PRIMARY KEY (PAP_Users_ID, LoginOption)
)
GO

CREATE TABLE PAP_GroupingCodes (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Code nvarchar(100) NOT NULL
)
GO

CREATE TABLE PAP_Users_Xref_PAP_GroupingCodes (
	PAP_Users_ID int NOT NULL,
	PAP_GroupingCodes_ID int NOT NULL,
	Automatic bit NOT NULL DEFAULT (0)
)
GO

CREATE TABLE PAP_Users_Xref_SLI (
	PAP_Users_ID int NOT NULL,
	SLI_ID int NOT NULL,
	PAP_GroupingCodes_ID int NULL,
	CategoryCode nvarchar(100) NULL,
	LastSeen datetime NULL,
	AutomaticLastUpdated datetimeoffset NULL
)
GO

CREATE TABLE PAP_Connections (
	SLI_ID int NOT NULL,
	CategoryCode nvarchar(100) NULL
)
GO

CREATE TABLE PAP_Connections_log (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SLI_ID int NOT NULL,
	PAP_Users_ID int NOT NULL,
	GivenName nvarchar(200) NULL,
	SurName nvarchar(200) NULL,
	CategoryCode nvarchar(100) NULL,
	eMail nvarchar(200) NULL,
	MobilePhone nvarchar(50) NULL,
	EndDate datetime NULL,
	LastUpdated datetime NULL
)
GO

CREATE TABLE Absence_Notes (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	createtime datetime NOT NULL,
	owner nvarchar(200) NULL,
	ownerdomain nvarchar(200) NULL,
	SLI_ID int NOT NULL,
	note nvarchar(max) NULL,
	notedate datetime NULL,
	notetype int NOT NULL,
	SkemaBegivenhed_ID int NULL,
	SkemaBrikkerAdminServers_ID int NULL,
	Pap_Users_ID int NULL
)
GO

CREATE TABLE Absence_Reports_WarningsLog (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SLI_ID int NOT NULL,
	EntryID int NOT NULL,
	SentDate datetimeoffset NOT NULL
)
GO

CREATE TABLE LanguageWebPageObjects (
	objectid int NOT NULL PRIMARY KEY,
	Danish nvarchar(max) NULL,
	English nvarchar(max) NULL
)
GO

CREATE TYPE dbo.UMSIntID AS TABLE (
	ID int NOT NULL
)
GO

-- Connects a guardian user to the students of the grouping codes the user holds.
CREATE PROCEDURE SP_Populate_PAP_Users_Xref_SLI
	@PAP_Users_ID int
AS
BEGIN
	INSERT INTO PAP_Users_Xref_SLI (PAP_Users_ID, SLI_ID, PAP_GroupingCodes_ID, CategoryCode, AutomaticLastUpdated)
	SELECT DISTINCT x.PAP_Users_ID, c.SLI_ID, x.PAP_GroupingCodes_ID, c.CategoryCode, SYSDATETIMEOFFSET()
	FROM PAP_Users_Xref_PAP_GroupingCodes x
	JOIN PAP_GroupingCodes g ON g.ID = x.PAP_GroupingCodes_ID
	JOIN PAP_Connections c ON c.CategoryCode = g.Code
	WHERE x.PAP_Users_ID = @PAP_Users_ID
	AND NOT EXISTS (SELECT 1 FROM PAP_Users_Xref_SLI s WHERE s.PAP_Users_ID = x.PAP_Users_ID AND s.SLI_ID = c.SLI_ID)
END
GO

-- Settings that the user management library reads at its start.
CREATE TABLE Table_DatabaseInformation (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	EncryptLogins bit NOT NULL DEFAULT (0),
	EncryptionSalt nvarchar(200) NOT NULL DEFAULT ('')
)
GO

CREATE TABLE MailAccounts (
	Mail_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Description nvarchar(200) NOT NULL DEFAULT (''),
	MailAccountUserName nvarchar(200) NULL,
	MailAccountPassword nvarchar(max) NULL,
	MailAccountMailServer nvarchar(200) NULL,
	MailAccountFrom nvarchar(200) NULL,
	MailAccountTo nvarchar(200) NULL,
	PortNumber int NOT NULL DEFAULT (25),
	UseSSL bit NOT NULL DEFAULT (0),
	MailProvider int NOT NULL DEFAULT (0),
	UseGraph bit NOT NULL DEFAULT (0)
)
GO

CREATE TABLE DomainAccounts (
	DomainAccounts_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Description nvarchar(200) NOT NULL DEFAULT (''),
	Domain nvarchar(200) NOT NULL DEFAULT (''),
	DomainUser nvarchar(200) NULL,
	DomainPassword nvarchar(max) NULL,
	DisplayNameOnWeb nvarchar(200) NULL,
	ShowOnWeb bit NOT NULL DEFAULT (0),
	MailAccount_ID int NULL
)
GO

CREATE TABLE SMSServerSettings (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SMSGatewayDNS nvarchar(200) NULL,
	SMSGatewayUserName nvarchar(200) NULL,
	SMSGatewayPassword nvarchar(max) NULL,
	GatewaySolution int NOT NULL DEFAULT (0),
	ModemType int NOT NULL DEFAULT (0),
	SMSMaxReplyTime int NOT NULL DEFAULT (0),
	ApiToken nvarchar(max) NULL,
	BlackListet nvarchar(max) NULL,
	CountryCode nvarchar(10) NOT NULL DEFAULT ('45'),
	Days2KeepLogEntries int NOT NULL DEFAULT (30),
	KeyWord nvarchar(100) NULL,
	LocalNumberLength int NOT NULL DEFAULT (8),
	Region int NOT NULL DEFAULT (0),
	SendRetries int NOT NULL DEFAULT (3),
	SendEndTime datetime NOT NULL DEFAULT ('1900-01-01 22:00:00'),
	SendStartTime datetime NOT NULL DEFAULT ('1900-01-01 07:00:00'),
	AllowUCS2 bit NOT NULL DEFAULT (0)
)
GO
