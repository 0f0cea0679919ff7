using System.Security.Claims;
using GuardianWebCore.Models;
using GuardianWebCore.Providers;
using GuardianWebCore.Providers.Scrive;
using GuardianWebCore.Scrive;
using GuardianWebCore.Scrive.Models;
using GuardianWebCore.Utils;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using UMS;
using UMS.Common;

namespace GuardianWebCore.Controllers;

/// <summary>
/// Sign-in with user name and password (PAP_Users.rfKey/rfSalt) or with MitID through Scrive eID (PAP_Users_LoginOptions),
/// a PIN sent to a new or forgetful user, and sign-out.
/// </summary>
public class AccountController : Controller
{
    [HttpGet]
    public IActionResult Login(string returnUrl = null)
    {
        ViewBag.ReturnUrl = returnUrl;
        return View();
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Login(string username, string password, string returnUrl = null)
    {
        ViewBag.ReturnUrl = returnUrl;
        if (!Settings.WebSettings[0].ShowFormsLogin)
        {
            return View();
        }
        string userName = await CheckPassword(username, password);
        if (userName == null)
        {
            ViewBag.Error = "Forkert brugernavn eller kodeord.";
            return View();
        }

        return await SignIn(userName, returnUrl);
    }

    /// <summary>
    /// Starts a Scrive transaction for MitID (or MitID Erhverv, employeeLogin) when the site allows it, and sends the
    /// user to Scrive's sign-in page; Scrive sends the user back to <see cref="ScriveLogin"/>.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> MitIDLogin(bool employeeLogin = false)
    {
        var webSettings = Settings.WebSettings[0];
        if (!(employeeLogin ? webSettings.Scrive_dkMitIDErhverv : webSettings.Scrive_dkMitID))
        {
            return RedirectToAction("Login");
        }
        try
        {
            var transaction = await webSettings.scriveService.StartMitIDTransaction(UMSPrograms.UMS,
                GlobalUMSVariables.Convert_LanguageTypes_To_LanguageCodes(webSettings.LanguageID), employeeLogin, HttpContext);
            TempData["ScriveTransaction"] = transaction.Id;
            return Redirect(transaction.AccessUrl);
        }
        catch (UMSException ex)
        {
            ViewBag.Error = ex.Message;
            return View("Login");
        }
    }

    /// <summary>
    /// The return address of the Scrive transaction started by <see cref="MitIDLogin"/>: reads the transaction and signs in
    /// the user whose login option holds the MitID identity, or shows why not.
    /// </summary>
    public async Task<IActionResult> ScriveLogin()
    {
        if (TempData["ScriveTransaction"] is not Guid transactionId)
        {
            return RedirectToAction("Login");
        }
        try
        {
            var request = await Settings.ScriveTransactionsService_RequestList.GetRequest(transactionId);
            await Settings.ScriveTransactionsService_RequestList.DeleteRequest(transactionId);
            var transaction = await Settings.WebSettings[0].scriveService.GetTransaction(transactionId);
            var mitID = ScriveService.GetMitIDFromTransaction(transaction);
            var errorData = transaction.ProviderInfo?.DkMitID?.errorData;
            if (transaction.Status != Status.Complete || mitID == null)
            {
                ViewBag.Error = "MitID-login blev ikke gennemført" + (errorData == null ? "." : ": " + EnumHelper.GetEnumDescription(errorData.Value));
                return View("Login");
            }
            string userName = await ScriveProvider.MitIDGetUserNameFromDB(mitID.UserId, request.EmployeeLogin ? LoginType.MitIDErhverv : LoginType.MitID);
            if (userName != null)
            {
                return await SignIn(userName, null);
            }
            ViewBag.Error = "Der er ingen bruger knyttet til dette MitID.";
        }
        catch (UMSException ex)
        {
            ViewBag.Error = ex.Message;
        }
        return View("Login");
    }

    /// <summary>
    /// Sends a PIN code to the phone number or mail address: a new user is created for a student's contact,
    /// a known user gets a new PIN.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SendPin(string input)
    {
        if (Settings.WebSettings[0].ShowFormsLogin && !string.IsNullOrWhiteSpace(input))
        {
            try
            {
                await UserManager.CreateUser(await UserManager.FindUser(input), input);
                ViewBag.Message = "Din pinkode er sendt til " + input;
            }
            catch (UMSException ex) when (ex.ExceptionCode == UMSExceptionCode.FindUserFound_InvalidParameter)
            {
                await UserManager.ResetPassword(input);
                ViewBag.Message = "Din pinkode er sendt til " + input;
            }
            catch (UMSException ex)
            {
                ViewBag.Error = ex.Message;
            }
        }
        return View("Login");
    }

    public async Task<IActionResult> Logout()
    {
        await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
        Response.Cookies.Delete("userCookie");
        return RedirectToAction("Login");
    }

    /// <summary>Signs the user in with the login cookie and the user cookie; goes on to returnUrl when it is local, else home.</summary>
    private async Task<IActionResult> SignIn(string userName, string returnUrl)
    {
        var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, userName)], CookieAuthenticationDefaults.AuthenticationScheme);
        await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity));
        await this.SerializeUserCookie(userName);
        return Url.IsLocalUrl(returnUrl) ? Redirect(returnUrl) : RedirectToAction("Index", "Home");
    }

    /// <summary>Returns the user's name when the password fits the key and salt stored for the user, else null.</summary>
    private static async Task<string> CheckPassword(string username, string password)
    {
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrEmpty(password))
        {
            return null;
        }
        await using var sqlc = await SQLFunctions.Connect();
        var cmd = new Microsoft.Data.SqlClient.SqlCommand("Select UserName, rfKey, rfSalt From PAP_Users Where UserName = @username", sqlc);
        cmd.Parameters.AddWithValue("@username", username);
        await using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            if (reader["rfKey"] is byte[] key && reader["rfSalt"] is byte[] salt
                && (PasswordUtil.IsPasswordValid(password, key, salt) || OldPasswordUtil.IsPasswordValid(password, key, salt)))
            {
                return reader["UserName"].ToString();
            }
        }
        return null;
    }
}
