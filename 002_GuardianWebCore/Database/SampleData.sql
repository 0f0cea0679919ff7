-- Rows for a fresh database made from Schema.sql, so that the web site starts and a user can log in:
-- one site profile, the four absence colours and the user "admin" with the password "guardian".
INSERT INTO Table_DatabaseInformation (EncryptLogins, EncryptionSalt) VALUES (0, '')
GO

INSERT INTO PAP_Settings (LanguageID, DisplayName, SchoolName, HostHeaderName, ShowFormsLogin, TimeIntervalForCalculation)
VALUES (1, 'Guardian', 'Skolen', 'localhost', 1, 1)
GO

INSERT INTO Absence_Colors_Allowed (htmlcolour) VALUES ('#4caf50')
INSERT INTO Absence_Colors_Allowed (htmlcolour) VALUES ('#ffc107')
INSERT INTO Absence_Colors_Allowed (htmlcolour) VALUES ('#2196f3')
INSERT INTO Absence_Colors_Allowed (htmlcolour) VALUES ('#f44336')
INSERT INTO Absence_Color_settings (Type, Absence_Colors_Allowed_ID) VALUES (0, 1)
INSERT INTO Absence_Color_settings (Type, Absence_Colors_Allowed_ID) VALUES (1, 2)
INSERT INTO Absence_Color_settings (Type, Absence_Colors_Allowed_ID) VALUES (2, 3)
INSERT INTO Absence_Color_settings (Type, Absence_Colors_Allowed_ID) VALUES (3, 4)
GO

INSERT INTO PAP_Users (UserName, GivenName, SurName, IsAdmin, rfKey, rfSalt)
VALUES ('admin', 'Ada', 'Admin', 1, 0x03CEA6F01F6B34642544598AECF5C6E8E2618110, 0x5021B159128D7CE0A872779B83EFB1DEF6D4E6A0)
GO

-- SMS through the in-house SMS server and mail over SMTP, both at their stand-ins on this machine
-- (README: stubs/SmsGateway on port 5091, stubs/Smtp on port 2525).
INSERT INTO SMSServerSettings (SMSGatewayDNS, SMSGatewayUserName, SMSGatewayPassword, GatewaySolution, ModemType, ApiToken, BlackListet, KeyWord)
VALUES ('http://127.0.0.1:5091', 'guardian', 'guardian', 0, 0, '', '', '')
INSERT INTO MailAccounts (Description, MailAccountUserName, MailAccountPassword, MailAccountMailServer, MailAccountFrom, MailAccountTo, PortNumber)
VALUES ('Skolen', 'guardian', 'guardian', '127.0.0.1', 'guardian@school.example', 'it@school.example', 2525)
UPDATE PAP_Settings SET Mail_ID = 1
GO
