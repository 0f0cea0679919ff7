/*
 * Loads SMS gateway settings once and sends text messages through a shared SMSFunctionsNew
 * instance, logging each attempt with a status. Init must finish before SendSMS, which reads the
 * settings it stores. Sending fills an SMS record, passes it to the gateway, then writes it to the
 * log; the exception type and code decide the logged status and whether the error reaches the
 * caller.
 */
using UMS.Common.SMS;
using SMSFunctions;

namespace GuardianWebCore.Providers;

public static class SMSProvider
{
    /// <summary>
    /// Set by Init, and swapped for a default SMSSettings when required gateway fields are blank.
    /// </summary>
    public static SMSSettings SMSSettings;

    /// <summary>
    /// Built from the SQLFunctions fields as they stand when this type initialises; later changes
    /// to those fields do not reach this instance unless the property is reassigned.
    /// </summary>
    public static SMSFunctionsNew SMS { get; set; } = new SMSFunctionsNew(SQLFunctions.SQLServer, SQLFunctions.SQLServerDataBaseName, SQLFunctions.SQLServerUser, SQLFunctions.SQLServerPassword, SQLFunctions.SQLConnectionEncryption, false, SQLFunctions.SQLConnectionTrustServerCertificate);

    public static async Task Init()
    {
        SMSSettings = await SMS.GetSMSServerSettings();
        // Non-Batchsms gateways need DNS, user name and password; Batchsms needs DNS, user name
        // and ApiToken in place of the password.
        if (SMSSettings.GateWaySolution != SMSGateWaySolution.Batchsms)
        {
            if (String.IsNullOrWhiteSpace(SMSSettings.SMSGatewayDNS) || String.IsNullOrWhiteSpace(SMSSettings.SMSGatewayUserName) || String.IsNullOrWhiteSpace(SMSSettings.SMSGatewayPassword))
            {
                SMSSettings = new SMSSettings();
                return;
            }
        }

        if (SMSSettings.GateWaySolution == SMSGateWaySolution.Batchsms)
        {
            if (String.IsNullOrWhiteSpace(SMSSettings.SMSGatewayDNS) || String.IsNullOrWhiteSpace(SMSSettings.SMSGatewayUserName) || String.IsNullOrWhiteSpace(SMSSettings.ApiToken))
            {
                SMSSettings = new SMSSettings();
            }
        }
    }

    public static async Task SendSMS(string userName, string domain, string phoneNumber, string message, string system)
    {
        SMS sms = new SMS();
        sms.SendToPhone = phoneNumber;
        sms.Message = message;
        // Read outside the try block, so a null SMSSettings fails here before anything is logged.
        sms.ModemType = SMSSettings.ModemType;
        sms.SendToUserName = userName;
        sms.SendToDomain = domain;
        sms.SendFromUserName = system;
        sms.SendFromDomain = "SMS Server";
        sms.WhenSubmitted = DateTime.Now;
        sms.AllowAnswerBack = false;
        sms.Confidential = false;
        sms.EntryType = EntryTypes.Normal;
        try
        {
            string SMSID = await SMS.SendSMS2User(SMSSettings, sms);
            sms.SMS_ID = SMSID;
            sms.Status = SMSStatus.SentToGateway;
            sms.WhenSent = DateTime.Now;
            await SMS.WriteSMS2Log(SMSSettings, sms);
        }

        catch (Microsoft.Data.SqlClient.SqlException)
        {
            // Database errors propagate unchanged, with no log write attempted.
            throw;
        }
        catch (UMS.UMSException umse)
        {
            // DailyLimit is logged as Stopped, lost gateway communication is rethrown unlogged,
            // and any other UMS code is logged as SentToGateway.
            if (umse.ExceptionCode == UMS.UMSExceptionCode.DailyLimit)
            {
                sms.Status = SMSStatus.Stopped;
                await SMS.WriteSMS2Log(SMSSettings, sms);
            }
            else if (umse.ExceptionCode != UMS.UMSExceptionCode.SMSGatewayComLost)
            {
                sms.Status = SMSStatus.SentToGateway;
                await SMS.WriteSMS2Log(SMSSettings, sms);
            }
            else
            {
                throw;
            }
        }
        catch (Exception)
        {
            // Any other exception is logged as InputError and swallowed, so the caller sees the
            // send complete normally.
            sms.Status = SMSStatus.InputError;
            await SMS.WriteSMS2Log(SMSSettings, sms);
        }

    }

}
