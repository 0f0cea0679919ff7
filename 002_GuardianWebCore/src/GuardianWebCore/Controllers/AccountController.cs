using System.Security.Claims;
using GuardianWebCore.Providers;
using GuardianWebCore.Utils;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using UMS;

namespace GuardianWebCore.Controllers;

/// <summary>
/// Sign-in with user name and password (PAP_Users.rfKey/rfSalt), a PIN sent to a new or forgetful user, and sign-out.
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

        var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, userName)], CookieAuthenticationDefaults.AuthenticationScheme);
        await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity));
        await this.SerializeUserCookie(userName);
        return Url.IsLocalUrl(returnUrl) ? Redirect(returnUrl) : RedirectToAction("Index", "Home");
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
