/*
 * Renders the error view, optionally handing an error message to it through TempData.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace GuardianWebCore.Controllers
{
    public class ErrorController : Controller
    {

        public ActionResult Index(string ErrorMessage)
        {

            // A null message leaves TempData untouched.
            if (ErrorMessage != null)
            {
                // Show the error message in the ErrorView
                TempData["ErrorMessage"] = ErrorMessage;
            }
            return View();
        }

    }
}
