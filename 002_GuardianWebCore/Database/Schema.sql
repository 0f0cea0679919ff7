-- Database schema of the guardian web site: the tables, the table type and the procedure that the
-- site's start and jobs read and write. Plain T-SQL, batches separated by GO lines.

CREATE TABLE LicenseKeys (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	CompanyName nvarchar(200) NOT NULL DEFAULT (''),
	LicenseKey nvarchar(max) NULL,
	CustomerID int NOT NULL DEFAULT (0)
)
GO

CREATE TABLE AdminServers (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Description nvarchar(200) NULL,
	Enviroment int NOT NULL DEFAULT (0),
	Password nvarchar(max) NULL,
	AdminSystems_ID int NULL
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
	Absence_ID int NULL,
	Number int NULL,
	FQDNAddUser nvarchar(200) NULL,
	DisableUsersNumericUpDown int NULL,
	GetUsers_ID int NULL,
	UNICAccountSettings_ID int NULL,
	LastModified datetime NULL,
	PasswordSettings_ID int NULL,
	ActivitySettings_ID int NULL,
	AddFirstChar2Path bit NOT NULL DEFAULT (0),
	AddLastChar2Path bit NOT NULL DEFAULT (0),
	ADAttributes_ID int NULL,
	Mail_ID int NULL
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
	SLI_ID_Student nvarchar(50) NULL,
	CPR nvarchar(20) NULL,
	SLI_ID_Employee nvarchar(50) NULL,
	Primary_Template_Employees nvarchar(100) NULL,
	SLI_Employee_Active bit NOT NULL DEFAULT (0)
)
GO

CREATE TABLE Students (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SLI_ID int NULL,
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
	Internship_MunicipalCode nvarchar(100) NULL,
	PrimaryTemplate nvarchar(100) NULL,
	GetUsers_ID int NULL,
	AdminServers_ID int NULL,
	AdminSystems_ID int NULL,
	Action nvarchar(20) NULL,
	Fornavne nvarchar(200) NULL,
	Efternavn nvarchar(200) NULL,
	FullName nvarchar(400) NULL,
	PreferedName nvarchar(200) NULL,
	CPR nvarchar(20) NULL,
	SSNSerial nvarchar(10) NULL,
	AktivitetsID nvarchar(100) NULL,
	Aktivitet nvarchar(200) NULL,
	Kort_Betegnelse nvarchar(100) NULL,
	StartDato nvarchar(10) NULL,
	SlutDato nvarchar(10) NULL,
	Aktiviteter_StartDato nvarchar(10) NULL,
	Aktiviteter_SlutDato nvarchar(10) NULL,
	AfgangsDato nvarchar(10) NULL,
	InitialPassword nvarchar(200) NULL,
	AdminSystem nvarchar(100) NULL,
	UserType nvarchar(100) NULL,
	RecordType nvarchar(100) NULL,
	UMS_IDFromAdministrativeSystem nvarchar(100) NULL,
	CompanyName nvarchar(200) NULL,
	WorkPhoneNumber nvarchar(50) NULL,
	InternalPhone nvarchar(50) NULL,
	LocationPhoneNumber nvarchar(50) NULL,
	Guardian1Name nvarchar(200) NULL,
	Remarks nvarchar(max) NULL,
	UserDomain nvarchar(200) NULL,
	AfdelingsNavn nvarchar(200) NULL,
	Employee_Description nvarchar(200) NULL,
	EnableMail bit NULL,
	AddToDistributionGroup bit NULL,
	AddToSecurityGroup bit NULL,
	SecondaryDepartmentCode nvarchar(200) NULL,
	SMSPasscode nvarchar(50) NULL,
	Manager nvarchar(50) NULL,
	Sted nvarchar(200) NULL,
	AlternateEmail nvarchar(200) NULL,
	WorkMail nvarchar(200) NULL,
	BirthDay nvarchar(10) NULL,
	NeverReceiveSMS bit NOT NULL DEFAULT (0),
	ActivityDescription nvarchar(400) NULL,
	SecretAddress bit NULL,
	Lokation nvarchar(200) NULL,
	UniLogin nvarchar(50) NULL,
	Guardian1MobilePhoneNumber nvarchar(50) NULL,
	Guardian2MobilePhoneNumber nvarchar(50) NULL,
	Guardian1Mail nvarchar(200) NULL,
	Guardian2Mail nvarchar(200) NULL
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
	StartDate datetime NOT NULL DEFAULT (GetDate()),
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

-- Rebuilds a guardian user's automatic connections: the students whose municipal code (Students.Internship_MunicipalCode,
-- as the reports read it) is one of the user's grouping codes are connected, stamped, and the others dropped.
-- Connections made by hand (no grouping code) stay.
CREATE PROCEDURE SP_Populate_PAP_Users_Xref_SLI
	@PAP_Users_ID int
AS
BEGIN
	DELETE FROM PAP_Users_Xref_SLI
	WHERE PAP_Users_ID = @PAP_Users_ID AND PAP_GroupingCodes_ID IS NOT NULL
	AND NOT EXISTS (SELECT 1 FROM PAP_Users_Xref_PAP_GroupingCodes x
		JOIN PAP_GroupingCodes g ON g.ID = x.PAP_GroupingCodes_ID
		JOIN Students st ON st.Internship_MunicipalCode = g.Code AND st.UserTypes_ID = 1
		WHERE x.PAP_Users_ID = @PAP_Users_ID AND x.PAP_GroupingCodes_ID = PAP_Users_Xref_SLI.PAP_GroupingCodes_ID AND st.SLI_ID = PAP_Users_Xref_SLI.SLI_ID)

	UPDATE PAP_Users_Xref_SLI SET AutomaticLastUpdated = SYSDATETIMEOFFSET()
	WHERE PAP_Users_ID = @PAP_Users_ID AND PAP_GroupingCodes_ID IS NOT NULL

	INSERT INTO PAP_Users_Xref_SLI (PAP_Users_ID, SLI_ID, PAP_GroupingCodes_ID, CategoryCode, AutomaticLastUpdated)
	SELECT @PAP_Users_ID, st.SLI_ID, MIN(x.PAP_GroupingCodes_ID), (SELECT TOP 1 CategoryCode FROM PAP_Connections c WHERE c.SLI_ID = st.SLI_ID), SYSDATETIMEOFFSET()
	FROM PAP_Users_Xref_PAP_GroupingCodes x
	JOIN PAP_GroupingCodes g ON g.ID = x.PAP_GroupingCodes_ID
	JOIN Students st ON st.Internship_MunicipalCode = g.Code AND st.UserTypes_ID = 1
	WHERE x.PAP_Users_ID = @PAP_Users_ID
	AND NOT EXISTS (SELECT 1 FROM PAP_Users_Xref_SLI s WHERE s.PAP_Users_ID = @PAP_Users_ID AND s.SLI_ID = st.SLI_ID)
	GROUP BY st.SLI_ID
END
GO

-- Settings that the user management library reads at its start.
CREATE TABLE Table_DatabaseInformation (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	EncryptLogins bit NOT NULL DEFAULT (0),
	EncryptionSalt nvarchar(200) NOT NULL DEFAULT (''),
	DatabaseVersion nvarchar(50) NULL,
	UseSLI nvarchar(10) NULL,
	SLI_Employee_And_Student_Account nvarchar(10) NULL,
	GlobalMailAddress int NULL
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

-- Timetable (read by 001 TimeTableDLL and the absence generators). One event of an admin server is
-- SkemaBrikkerAdminServers_ID + SkemaBegivenhed_ID; SkemaBrikkerNewEntries holds one row per event and
-- teacher (CPR, Fornavne, Efternavn, Initialer), SkemaBrikker_Students one row per event and student.
CREATE TABLE TimeTableContentAndFormatSettings (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	LanguageID int NOT NULL DEFAULT (0),
	Color nvarchar(50) NULL,
	SetCategory bit NOT NULL DEFAULT (0),
	WhenUpdatedNotifyInterval int NOT NULL DEFAULT (0),
	EmployeeSubject nvarchar(400) NULL,
	EmployeeLocation nvarchar(400) NULL,
	EmployeeTeacher nvarchar(400) NULL,
	StudentSubject nvarchar(400) NULL,
	StudentLocation nvarchar(400) NULL,
	StudentTeacher nvarchar(400) NULL,
	RoomSubject nvarchar(400) NULL,
	RoomLocation nvarchar(400) NULL,
	RoomTeacher nvarchar(400) NULL,
	ActivitySubject nvarchar(400) NULL,
	ActivityLocation nvarchar(400) NULL,
	ActivityTeacher nvarchar(400) NULL,
	ShowActivity bit NOT NULL DEFAULT (1),
	ShowActivityDescription bit NOT NULL DEFAULT (1),
	ShowActivityShortDescription bit NOT NULL DEFAULT (0),
	ShowCourse bit NOT NULL DEFAULT (1),
	ShowCourseDescription bit NOT NULL DEFAULT (0),
	ShowTeachers bit NOT NULL DEFAULT (1),
	ShowLessonNumber bit NOT NULL DEFAULT (0),
	ShowComments bit NOT NULL DEFAULT (0),
	ShowCourseLevel bit NOT NULL DEFAULT (0),
	ShowHomework bit NOT NULL DEFAULT (0),
	ShowLabel bit NOT NULL DEFAULT (0),
	ShowBlockType bit NOT NULL DEFAULT (0),
	ShowRoom bit NOT NULL DEFAULT (1)
)
GO

-- DefaultAbsenceCode: the status (UMS.Common.AbsenceCodes) of a lesson that has no registration.
CREATE TABLE SkemaBrikkerAdminServers (
	SkemaBrikkerAdminServers_ID int NOT NULL PRIMARY KEY,
	TimeTableContentAndFormatSettings_ID int NOT NULL,
	DefaultAbsenceCode int NOT NULL DEFAULT (0)
)
GO

CREATE TABLE SkemaBrikkerNewEntries (
	SkemaBrikkerAdminServers_ID int NOT NULL,
	SkemaBegivenhed_ID int NOT NULL,
	Homework nvarchar(max) NULL,
	Comments nvarchar(max) NULL,
	Label nvarchar(200) NULL,
	BlockType nvarchar(100) NULL,
	LEKTIONSNR nvarchar(20) NULL,
	Dato datetime NULL,
	EndDate datetime NULL,
	RoomID nvarchar(50) NULL,
	RoomNumber nvarchar(50) NULL,
	RoomName nvarchar(200) NULL,
	CPR nvarchar(20) NULL,
	Fornavne nvarchar(200) NULL,
	Efternavn nvarchar(200) NULL,
	Initialer nvarchar(20) NULL,
	Activity nvarchar(200) NULL,
	ActivityDescription nvarchar(400) NULL,
	ActivityShortDescription nvarchar(200) NULL,
	ActivityDisplayName nvarchar(400) NULL,
	ActivityDepartment nvarchar(200) NULL,
	ActivityType nvarchar(100) NULL,
	Description nvarchar(400) NULL,
	DescriptionShort nvarchar(200) NULL,
	CourseLevel nvarchar(50) NULL,
	RealStartDate datetime NOT NULL,
	RealEndDate datetime NOT NULL,
	RealStartDateTime datetime NOT NULL,
	RealEndDateTime datetime NOT NULL,
	NumberOfParticipants int NOT NULL DEFAULT (0),
	NumberOfTeachers int NOT NULL DEFAULT (0),
	NumberOfRooms int NOT NULL DEFAULT (0),
	NumberOfActivities int NOT NULL DEFAULT (0),
	NumberOfCourses int NOT NULL DEFAULT (0),
	WhenUpdated datetime NULL,
	AllowAbsence bit NOT NULL DEFAULT (1),
	AllDayEvent bit NOT NULL DEFAULT (0),
	OtherActivity bit NOT NULL DEFAULT (0),
	ExamEvent bit NOT NULL DEFAULT (0),
	Censor bit NOT NULL DEFAULT (0),
	IsPrivate bit NOT NULL DEFAULT (0),
	Excluded bit NOT NULL DEFAULT (0)
)
GO

-- StartTime/EndTime: the student's own times in the event, when they differ from the event's.
CREATE TABLE SkemaBrikker_Students (
	SkemaBrikkerAdminServers_ID int NOT NULL,
	SkemaBegivenhed_ID int NOT NULL,
	SLI_ID int NOT NULL,
	StartTime datetime NULL,
	EndTime datetime NULL,
	Excluded bit NOT NULL DEFAULT (0)
)
GO

-- The events of an employee, a room, an activity and a subject (ObjectTypes Employee, Room, Activity, Subject):
-- 001 joins them to SkemaBrikkerNewEntries on the event's two keys.
CREATE TABLE SkemaBrikker_Teachers (
	SkemaBrikkerAdminServers_ID int NOT NULL,
	SkemaBegivenhed_ID int NOT NULL
)
GO

CREATE TABLE SkemaBrikker_Rooms (
	SkemaBrikkerAdminServers_ID int NOT NULL,
	SkemaBegivenhed_ID int NOT NULL
)
GO

CREATE TABLE SkemaBrikker_Activities (
	SkemaBrikkerAdminServers_ID int NOT NULL,
	SkemaBegivenhed_ID int NOT NULL
)
GO

CREATE TABLE SkemaBrikker_Skolefag (
	SkemaBrikkerAdminServers_ID int NOT NULL,
	SkemaBegivenhed_ID int NOT NULL
)
GO

CREATE TABLE TimeTableBlocks_AddonInfo (
	SkemaBrikkerAdminServers_ID int NOT NULL,
	SkemaBegivenhed_ID int NOT NULL,
	HomeWork nvarchar(max) NULL,
	Comments nvarchar(max) NULL
)
GO

-- A student's attendance in one event (status: UMS.Common.AbsenceCodes); autoregister: set by a card
-- or the system, not by a teacher. Absence_Stat_Register keeps the registrations of older periods.
CREATE TABLE Absence_Register (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SkemaBrikkerAdminServers_ID int NOT NULL,
	SkemaBegivenhed_ID int NOT NULL,
	SLI_ID int NOT NULL,
	autoregister bit NOT NULL DEFAULT (0),
	status int NULL
)
GO

CREATE TABLE Absence_Stat_Register (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SkemaBrikkerAdminServers_ID int NOT NULL,
	SkemaBegivenhed_ID int NOT NULL,
	SLI_ID int NOT NULL,
	autoregister bit NOT NULL DEFAULT (0),
	status int NULL
)
GO

-- The office's notice of a student's absence for some days; it overrides the registrations of those
-- days' lessons that are manual (OverwriteManual) or automatic (OverwriteAutomatic).
CREATE TABLE Absence_AdminAbsentNotices (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SLI_ID int NOT NULL,
	StartDate datetime NOT NULL,
	EndDate datetime NOT NULL,
	OverwriteManual bit NOT NULL DEFAULT (0),
	OverwriteAutomatic bit NOT NULL DEFAULT (0),
	AbsenceStatus int NULL
)
GO

-- A student's grades (the student page's "Karakterer").
CREATE TABLE Grades (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SLI_ID int NOT NULL,
	GradeDate datetime NOT NULL,
	Subject nvarchar(200) NOT NULL DEFAULT (''),
	GradeType nvarchar(100) NOT NULL DEFAULT (''),
	Grade nvarchar(20) NOT NULL DEFAULT ('')
)
GO

-- Report periods kept in the database (PeriodType: ReportIntervalEnum 8 education period of a learning
-- group, 9 school period, 11 semester); PAP_GroupingCodes_ID NULL: the whole school's period.
CREATE TABLE ReportPeriods (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	PeriodType int NOT NULL,
	PAP_GroupingCodes_ID int NULL,
	StartDate datetime NOT NULL,
	EndDate datetime NOT NULL
)
GO

-- A municipality's extended access to a student (what it sees beside the absence).
CREATE TABLE Absence_ExtendedMunicipalityAccess (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SLI_ID int NOT NULL,
	MunicipalCode nvarchar(100) NOT NULL DEFAULT (''),
	StartDate datetime NOT NULL,
	EndDate datetime NULL
)
GO

-- Import staging of the user management library: guest and multiple users, the staging copy of
-- Students, activities, hospital (SLI/Sygehus) employees, export of contact data and custom SQL.
CREATE TABLE GuestUsers (
	GuestUsers_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ConfigurationTable_ID int NOT NULL,
	UserName nvarchar(100) NOT NULL DEFAULT (''),
	FirstName nvarchar(200) NOT NULL DEFAULT (''),
	LastName nvarchar(200) NOT NULL DEFAULT (''),
	StartDato datetime NULL,
	EndDato datetime NULL,
	InitialPassword nvarchar(200) NULL,
	CompanyName nvarchar(200) NULL,
	MailAddress nvarchar(200) NULL,
	ContactPerson nvarchar(200) NULL,
	Remarks nvarchar(max) NULL
)
GO

CREATE TABLE MultipleUsers (
	MultipleUsers_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ConfigurationTable_ID int NOT NULL,
	UserName nvarchar(100) NOT NULL DEFAULT (''),
	GroupName nvarchar(200) NOT NULL DEFAULT (''),
	StartDato datetime NULL,
	EndDato datetime NULL,
	InitialPassword nvarchar(200) NULL
)
GO

CREATE TABLE ImportFromDB (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Template nvarchar(100) NULL,
	PrimaryTemplate nvarchar(100) NULL,
	TemplateNumber int NULL,
	PrimaryTemplateNumber int NULL,
	UserTypes_ID int NULL,
	GetUsers_ID int NULL,
	AdminServers_ID int NULL,
	AdminSystems_ID int NULL,
	Action nvarchar(20) NULL,
	StudieNr nvarchar(50) NULL,
	Fornavne nvarchar(200) NULL,
	Efternavn nvarchar(200) NULL,
	FullName nvarchar(400) NULL,
	PreferedName nvarchar(200) NULL,
	CPR nvarchar(20) NULL,
	SSNSerial nvarchar(10) NULL,
	AktivitetsID nvarchar(100) NULL,
	Aktivitet nvarchar(200) NULL,
	Kort_Betegnelse nvarchar(100) NULL,
	StartDato nvarchar(10) NULL,
	SlutDato nvarchar(10) NULL,
	Aktiviteter_StartDato nvarchar(10) NULL,
	Aktiviteter_SlutDato nvarchar(10) NULL,
	AfgangsDato nvarchar(10) NULL,
	InitialPassword nvarchar(200) NULL,
	AdminSystem nvarchar(100) NULL,
	UserType nvarchar(100) NULL,
	RecordType nvarchar(100) NULL,
	IDFromAdministrativeSystem nvarchar(100) NULL,
	UMS_IDFromAdministrativeSystem nvarchar(100) NULL,
	CompanyName nvarchar(200) NULL,
	PrivateMail nvarchar(200) NULL,
	PhoneNumber nvarchar(50) NULL,
	MobilePhone nvarchar(50) NULL,
	WorkPhoneNumber nvarchar(50) NULL,
	InternalPhone nvarchar(50) NULL,
	LocationPhoneNumber nvarchar(50) NULL,
	Guardian1Name nvarchar(200) NULL,
	Remarks nvarchar(max) NULL,
	UserDomain nvarchar(200) NULL,
	AfdelingsNavn nvarchar(200) NULL,
	Employee_Description nvarchar(200) NULL,
	EnableMail bit NULL,
	AddToDistributionGroup bit NULL,
	AddToSecurityGroup bit NULL,
	SecondaryDepartmentCode nvarchar(200) NULL,
	Adresse nvarchar(400) NULL,
	PostNummer nvarchar(20) NULL,
	City nvarchar(200) NULL,
	SMSPasscode nvarchar(50) NULL,
	SLI_ID int NULL,
	Manager nvarchar(50) NULL
)
GO

CREATE TABLE Table_Aktivitet (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ActivityID nvarchar(100) NULL,
	AKTIVITET nvarchar(200) NULL,
	Kort_Betegnelse nvarchar(100) NULL,
	Semester nvarchar(50) NULL,
	Betegnelse nvarchar(200) NULL,
	Template nvarchar(100) NULL,
	ActivityDomain nvarchar(200) NULL,
	ADRunTemplate nvarchar(100) NULL
)
GO

CREATE TABLE ImportFromDB_Aktivitet (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ActivityID nvarchar(100) NULL,
	AKTIVITET nvarchar(200) NULL,
	Kort_Betegnelse nvarchar(100) NULL,
	Semester nvarchar(50) NULL,
	Betegnelse nvarchar(200) NULL,
	Template nvarchar(100) NULL,
	ActivityDomain nvarchar(200) NULL,
	ADRunTemplate nvarchar(100) NULL
)
GO

CREATE TABLE Table_Aktivitet_Web (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ActivityID nvarchar(100) NULL,
	AKTIVITET nvarchar(200) NULL,
	AccessGroup nvarchar(200) NULL
)
GO

CREATE TABLE ImportFromDB_Aktivitet_Web (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ActivityID nvarchar(100) NULL,
	AKTIVITET nvarchar(200) NULL,
	AccessGroup nvarchar(200) NULL
)
GO

CREATE TABLE GetUsers (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AdminServers_ID int NOT NULL,
	ExportUserInfoToAdminSystems bit NOT NULL DEFAULT (0),
	URL nvarchar(400) NULL,
	WebserviceUserName nvarchar(200) NULL,
	WebservicePassword nvarchar(max) NULL,
	UserName nvarchar(200) NULL,
	CertificateFile nvarchar(400) NULL,
	CertificatePassword nvarchar(max) NULL,
	InstitutionNumbers nvarchar(200) NULL
)
GO

CREATE TABLE ExportUserInfoToAdminSystems (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	DateTimeStamp datetime NULL,
	UserName nvarchar(100) NOT NULL,
	AdminSystems_ID int NULL,
	UserType nvarchar(100) NULL,
	WorkPhoneNumber nvarchar(50) NULL,
	PrivateMobilePhone nvarchar(50) NULL,
	PhoneNumber nvarchar(50) NULL,
	PrivateMail nvarchar(200) NULL,
	WorkMobilePhone nvarchar(50) NULL,
	WorkMail nvarchar(200) NULL,
	OtherInfo nvarchar(max) NULL,
	ExtraField1 nvarchar(max) NULL
)
GO

CREATE TABLE CustomSQLCommands (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ProgramName nvarchar(100) NOT NULL,
	Description nvarchar(200) NOT NULL DEFAULT (''),
	SQLCommand nvarchar(max) NULL,
	CustomProgramStuff nvarchar(max) NULL,
	RunAfterAddonFile bit NOT NULL DEFAULT (0),
	Priority int NOT NULL DEFAULT (0)
)
GO

CREATE TABLE Sygehus_Ekstra_Bruger_Attributer (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SLI_ID int NOT NULL,
	AfdelingsID int NULL,
	Fornavne nvarchar(200) NULL,
	Efternavn nvarchar(200) NULL,
	PreferredName nvarchar(200) NULL,
	AnsaettelsesDato datetime NULL,
	FratraedelsesDato datetime NULL,
	EksternTelefon nvarchar(50) NULL,
	MobilTelefon nvarchar(50) NULL,
	InternTelefon nvarchar(50) NULL,
	EnableMail bit NOT NULL DEFAULT (0),
	AddToDistributionGroup bit NOT NULL DEFAULT (0),
	AddToSecurityGroup bit NOT NULL DEFAULT (0),
	Manager_SLI_ID int NULL
)
GO

CREATE TABLE Sygehus_Xref_Afdelinger_SLI_Table (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SLI_ID int NOT NULL,
	AfdelingsID int NOT NULL,
	AddToDistributionGroup bit NOT NULL DEFAULT (0),
	AddToSecurityGroup bit NOT NULL DEFAULT (0)
)
GO

CREATE TABLE Sygehus_Stillingsbetegnelser (
	StillingsbetegnelseID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	StillingsbetegnelseNavn nvarchar(200) NOT NULL
)
GO

CREATE TABLE Sygehus_Xref_Stillingsbetegnelser_SLI_Table (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SLI_ID int NOT NULL,
	StillingsbetegnelseID int NOT NULL
)
GO

CREATE TABLE Sygehus_Lokation (
	LokationsID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	CompanyName nvarchar(200) NULL,
	Address nvarchar(400) NULL,
	PostalCode nvarchar(20) NULL,
	City nvarchar(200) NULL,
	PhoneNumber nvarchar(50) NULL,
	SMSPasscode nvarchar(50) NULL
)
GO

CREATE TABLE Business_OverallDepartments (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Name nvarchar(200) NOT NULL
)
GO

CREATE TABLE Sygehus_Afdelinger (
	AfdelingsID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AfdelingsNavn nvarchar(200) NOT NULL,
	ConfigurationTableID int NOT NULL,
	LokationsID int NOT NULL,
	OverallDepartmentsID int NULL
)
GO

CREATE TABLE Sygehus_SystemType (
	SystemTypeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SystemTypeName nvarchar(100) NOT NULL
)
GO

CREATE TABLE Sygehus_Systemer (
	SystemerID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SystemTypeID int NOT NULL,
	SystemNavn nvarchar(200) NOT NULL,
	Automatic bit NOT NULL DEFAULT (0),
	DaysToKeepAlive int NOT NULL DEFAULT (0)
)
GO

CREATE TABLE Sygehus_Xref_Systemer_SLI_Table (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SLI_ID int NOT NULL,
	SystemerID int NOT NULL,
	Aktiv bit NOT NULL DEFAULT (1),
	Oprettet bit NOT NULL DEFAULT (0),
	Nedlaeg bit NOT NULL DEFAULT (0)
)
GO

CREATE TABLE Business_PatientTransport (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SystemTypeID int NOT NULL
)
GO

CREATE TABLE Business_Systems_ADGroups (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SystemTypeID int NOT NULL
)
GO

CREATE TABLE ActivitiesSMSPhoneNumbers (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	UserName nvarchar(100) NOT NULL,
	PhoneNumber nvarchar(50) NOT NULL,
	Email nvarchar(200) NOT NULL DEFAULT (''),
	NeverReceiveSMS bit NOT NULL DEFAULT (0)
)
GO

-- User management library (006): run logs, run control and look-ups.
CREATE TABLE JobLogs (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ProgramName nvarchar(200) NOT NULL,
	RunDate datetime NOT NULL,
	RunStart datetime NOT NULL,
	RunEnd datetime NOT NULL,
	ElapsedSeconds int NOT NULL,
	Log nvarchar(max) NULL,
	HasErrors bit NOT NULL DEFAULT (0),
	OccuredErrors nvarchar(max) NULL
)
GO

-- GetStudentsAllow2Run: 0 within time limits, 1 another run hangs, 2 the other run has finished.
CREATE TABLE Failsafe (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	GetStudentsAllow2Run int NOT NULL DEFAULT (0)
)
GO

CREATE TABLE FailSafe_Log (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	LogDate datetime NOT NULL DEFAULT (GetDate()),
	UMSProgram nvarchar(100) NOT NULL,
	ErrorText nvarchar(max) NULL
)
GO

CREATE TABLE TasksLastRun (
	TaskName nvarchar(200) NOT NULL PRIMARY KEY,
	LastRun datetimeoffset NULL
)
GO

CREATE TABLE PIDs (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	PID int NOT NULL,
	UMSProgram int NOT NULL,
	ExternalProgram int NOT NULL
)
GO

-- RunOnServer: the servers a service may run on, separated by ";".
CREATE TABLE Services (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Name nvarchar(200) NOT NULL,
	RunOnServer nvarchar(max) NULL
)
GO

CREATE TABLE Students_Before_Criteria (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	StudieNr nvarchar(50) NULL,
	CPR nvarchar(20) NULL,
	UserTypes_ID int NOT NULL DEFAULT (1),
	Template nvarchar(100) NULL,
	Fornavne nvarchar(200) NULL,
	Efternavn nvarchar(200) NULL
)
GO

-- What each program removed, kept 180 days (CleanUpRemoveLog).
CREATE TABLE GoogleApps_DriveRemoveLog (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(400) NULL, WhenRemoved datetime NOT NULL DEFAULT (GetDate()))
GO
CREATE TABLE GoogleApps_SitesRemoveLog (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(400) NULL, WhenRemoved datetime NOT NULL DEFAULT (GetDate()))
GO
CREATE TABLE GoogleApps_ClassroomRemoveLog (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(400) NULL, WhenRemoved datetime NOT NULL DEFAULT (GetDate()))
GO
CREATE TABLE Moodle_RemoveLog (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(400) NULL, WhenRemoved datetime NOT NULL DEFAULT (GetDate()))
GO
CREATE TABLE Moodle_CohortsRemoveLog (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(400) NULL, WhenRemoved datetime NOT NULL DEFAULT (GetDate()))
GO
CREATE TABLE Canvas_RemoveLog (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(400) NULL, WhenRemoved datetime NOT NULL DEFAULT (GetDate()))
GO
CREATE TABLE Office365SharePoint_RemoveLog (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(400) NULL, WhenRemoved datetime NOT NULL DEFAULT (GetDate()))
GO
CREATE TABLE Office365OneNoteClassNotebook_RemoveLog (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(400) NULL, WhenRemoved datetime NOT NULL DEFAULT (GetDate()))
GO
CREATE TABLE itslearning_RemoveLog (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(400) NULL, WhenRemoved datetime NOT NULL DEFAULT (GetDate()))
GO
CREATE TABLE Office365Teams_RemoveLog (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(400) NULL, WhenRemoved datetime NOT NULL DEFAULT (GetDate()))
GO

-- Metadata of a program's settings: KeyName in the other system takes the user's Students column DBField.
CREATE TABLE MetadataSettings (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	MetadataProgram int NOT NULL,
	SettingsID int NOT NULL,
	KeyName nvarchar(200) NOT NULL,
	ObjectName nvarchar(200) NULL,
	DBField nvarchar(200) NOT NULL,
	Required bit NOT NULL DEFAULT (0),
	Upload bit NOT NULL DEFAULT (0),
	StaticTextPre nvarchar(200) NOT NULL DEFAULT (''),
	StaticTextPost nvarchar(200) NOT NULL DEFAULT ('')
)
GO

-- The user's value of each metadata key: from the primary template's row, or, with @JoinValues 'True', all the
-- user's rows joined by @Separator; @SQLSentence narrows the user's rows further. @UseActivityID is not used here.
CREATE PROCEDURE SP_Get_MetaDataNew
	@MetadataProgram int, @Username nvarchar(200), @JoinValues nvarchar(10), @Separator nvarchar(10), @SQLSentence nvarchar(max), @SettingsID int, @UseActivityID nvarchar(10)
AS
BEGIN
	IF OBJECT_ID('tempdb..#Metadata') IS NOT NULL DROP TABLE #Metadata
	CREATE TABLE #Metadata (ID int, DBField nvarchar(200), KeyName nvarchar(200), ObjectName nvarchar(200), Required bit, Upload bit,
		StaticTextPre nvarchar(200), StaticTextPost nvarchar(200), Value nvarchar(max), FoundInTable bit, Template nvarchar(100), TemplateNumber int)
	INSERT INTO #Metadata (ID, DBField, KeyName, ObjectName, Required, Upload, StaticTextPre, StaticTextPost, FoundInTable)
	SELECT ID, DBField, KeyName, ObjectName, Required, Upload, StaticTextPre, StaticTextPost, 0 FROM MetadataSettings WHERE MetadataProgram = @MetadataProgram AND SettingsID = @SettingsID
	UPDATE #Metadata SET Template = (SELECT TOP 1 Template FROM Students WHERE StudieNr = @Username AND TemplateNumber = PrimaryTemplateNumber),
		TemplateNumber = (SELECT TOP 1 TemplateNumber FROM Students WHERE StudieNr = @Username AND TemplateNumber = PrimaryTemplateNumber)
	DECLARE @ID int = (SELECT Min(ID) FROM #Metadata)
	DECLARE @DBField nvarchar(200), @Sql nvarchar(max)
	DECLARE @Where nvarchar(max) = '(StudieNr = ''' + Replace(@Username, '''', '''''') + ''')' + (CASE WHEN IsNull(@SQLSentence, '') = '' THEN '' ELSE ' And (' + @SQLSentence + ')' END)
	WHILE @ID Is Not Null
	BEGIN
		SET @DBField = (SELECT '[' + Replace(DBField, ']', ']]') + ']' FROM #Metadata WHERE ID = @ID)
		SET @Sql = 'Update #Metadata Set Value = ' + (CASE WHEN Left(IsNull(@JoinValues, ''), 1) IN ('T', 't', '1')
			THEN '(Select String_Agg(' + @DBField + ', ''' + Replace(IsNull(@Separator, ''), '''', '''''') + ''') From Students Where ' + @Where + ' And (IsNull(' + @DBField + ', '''') <> ''''))'
			ELSE '(Select Top 1 ' + @DBField + ' From Students Where ' + @Where + ' And (TemplateNumber = PrimaryTemplateNumber))' END)
			+ ' Where ID = ' + Convert(nvarchar(20), @ID)
		EXEC (@Sql)
		SET @ID = (SELECT Min(ID) FROM #Metadata WHERE ID > @ID)
	END
	UPDATE #Metadata SET FoundInTable = 1 WHERE IsNull(Value, '') <> ''
	SELECT DBField, FoundInTable, KeyName, ObjectName, Required, Upload, StaticTextPost, StaticTextPre, Value, Template, TemplateNumber FROM #Metadata ORDER BY ID
	DROP TABLE #Metadata
END
GO

-- Passwords of the user management library (006). PasswordSettings: a template's password rule
-- (ConfigurationTable.PasswordSettings_ID). PasswordComboBox '' gives PasswordPreTextBox + PasswordPostTextBox,
-- 'Password generator' a random password by the counts and characters below, any other value the user's
-- Students column of that name between the two texts.
CREATE TABLE PasswordSettings (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Description nvarchar(200) NOT NULL DEFAULT (''),
	PasswordPreTextBox nvarchar(100) NULL,
	PasswordComboBox nvarchar(100) NULL,
	PasswordPostTextBox nvarchar(100) NULL,
	MinimumLength int NULL,
	MaximumLength int NULL,
	NewPasswordEverytime bit NULL,
	RequireUppercaseCount int NULL,
	UppercaseChars nvarchar(100) NULL,
	RequireLowercaseCount int NULL,
	LowercaseChars nvarchar(100) NULL,
	RequireDigitCount int NULL,
	DigitChars nvarchar(100) NULL,
	RequireNonAlphanumericCount int NULL,
	NonAlphanumericChars nvarchar(100) NULL
)
GO

CREATE TABLE ActivitySettings (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ActivitiesCreateBeforeStart int NOT NULL DEFAULT (0),
	ActivitiesKeepAliveAfterEnd int NOT NULL DEFAULT (0)
)
GO

-- A user's initial password (also kept in Students.InitialPassword).
CREATE TABLE UserInitialPasswords (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	UserName nvarchar(100) NOT NULL,
	Password nvarchar(200) NULL
)
GO

-- A user's current password as SPSavePasswordChange stores it: the text the caller gives, which
-- GetDeCryptedPassword reads back with DeCryptPasswordFromDBString. IgnoreSystemName: the system the change
-- came from, which a password sync leaves out.
CREATE TABLE Passwords (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	UserName nvarchar(100) NOT NULL,
	Password nvarchar(400) NULL,
	ChangedDateTime datetime NULL,
	IgnoreSystemName nvarchar(100) NULL
)
GO

CREATE PROCEDURE SPSavePasswordChange
	@UserName nvarchar(50),
	@Password nvarchar(100),
	@ChangedDateTime datetime,
	@IgnoreSystemName nvarchar(100)
AS
BEGIN
	IF EXISTS (SELECT 1 FROM Passwords WHERE UserName = @UserName AND Password = @Password)
	BEGIN
		RAISERROR('The new password was the same as the current password.', 16, 1)
		RETURN
	END
	UPDATE Passwords SET Password = @Password, ChangedDateTime = @ChangedDateTime, IgnoreSystemName = @IgnoreSystemName WHERE UserName = @UserName
	IF @@ROWCOUNT = 0
		INSERT INTO Passwords (UserName, Password, ChangedDateTime, IgnoreSystemName) VALUES (@UserName, @Password, @ChangedDateTime, @IgnoreSystemName)
END
GO

-- Merge letters (welcome letters): HTML templates with <Tag>s. HTMLCode English, HTMLCodeDK Danish;
-- CanBeUsedOnUserType 0 all users, 1 employees, 2 students.
CREATE TABLE ActivitiesWebMergeLists (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Description nvarchar(200) NOT NULL DEFAULT (''),
	CanBeUsedOnUserType int NOT NULL DEFAULT (0),
	HTMLCode nvarchar(max) NULL,
	HTMLCodeDK nvarchar(max) NULL
)
GO

-- AD attributes a template sets from the user's Students columns (ConfigurationTable.ADAttributes_ID): DBField
-- between PreDBField and PostDBField, cut to ADAttributeLength (0: no limit); HowToUpdateName is
-- 'First found occurrence' or 'Concatenate all occurrences'.
CREATE TABLE ADAttributeTypes (
	ADAttributeType_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ADAttributeTypeName nvarchar(100) NOT NULL
)
GO

CREATE TABLE ADAttributes (
	ADAttribute_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ADAttributeName nvarchar(200) NOT NULL,
	ADAttributeLength int NOT NULL DEFAULT (0),
	ADAttributeType_ID int NOT NULL
)
GO

CREATE TABLE HowToUpdate (
	HowToUpdate_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	HowToUpdateName nvarchar(100) NOT NULL
)
GO

CREATE TABLE ADAttributesConfigurationTable (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Description nvarchar(200) NOT NULL DEFAULT ('')
)
GO

CREATE TABLE ADAttributes_HowToUpdate_ConfigurationTable (
	ADAttributes_HowToUpdate_ConfigurationTable_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ADAttributes_ID int NOT NULL,
	ADAttribute_ID int NOT NULL,
	HowToUpdate_ID int NOT NULL,
	PreDBField nvarchar(200) NOT NULL DEFAULT (''),
	DBField nvarchar(200) NOT NULL,
	PostDBField nvarchar(200) NOT NULL DEFAULT (''),
	Append bit NOT NULL DEFAULT (0),
	UpdateUserADAttribute bit NOT NULL DEFAULT (1),
	UpdateGroupADAttribute bit NOT NULL DEFAULT (0)
)
GO

-- SMS log of 005 SMSFunctions: one row per SMS sent (SMS_ID is the gateway's id), and the SMS received.
CREATE TABLE SMSLog (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ModemType int NOT NULL DEFAULT (0),
	SendToUserName nvarchar(200) NULL,
	SendToDomain nvarchar(200) NULL,
	SendToPhone nvarchar(50) NULL,
	SendFromUserName nvarchar(200) NULL,
	SendFromDomain nvarchar(200) NULL,
	Message nvarchar(max) NULL,
	WhenSubmitted datetime NULL,
	SendStartTime datetime NULL,
	SendEndTime datetime NULL,
	WhenSent datetime NULL,
	Status int NOT NULL DEFAULT (0),
	AutoGenerated bit NOT NULL DEFAULT (0),
	AllowAnswerBack bit NOT NULL DEFAULT (0),
	Confidential bit NOT NULL DEFAULT (0),
	EntryType int NOT NULL DEFAULT (0),
	UMSWebGeneralSettings_ID int NULL,
	SMS_ID nvarchar(100) NULL,
	WhenSentFromGateway datetime NULL,
	SendRetries int NOT NULL DEFAULT (0)
)
GO

CREATE TABLE SMSReceiveLog (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ModemType int NOT NULL DEFAULT (0),
	PhoneNumber nvarchar(50) NULL,
	Message nvarchar(max) NULL,
	Status nvarchar(100) NULL,
	ReceivedFromGateway datetime NULL,
	WhenWritten2DB datetime NULL,
	UserName nvarchar(50) NULL,
	SLI_ID int NULL
)
GO
