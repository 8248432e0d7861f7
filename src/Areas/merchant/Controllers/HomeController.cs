/*
 * Serves the merchant back-office pages. Index shows the dashboard only to a user whose cookie
 * carries the UserType=Merchant claim set at merchant login and sends anyone else to the merchant
 * area's login page, while the other actions return their views without that check.
 */
using System;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;

namespace CommunityBackend.Areas.merchant.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            ClaimsPrincipal principal = HttpContext.GetOwinContext().Authentication.User;
            ViewBag.Title = "店铺管理后台";
            if(principal.HasClaim("UserType", "Merchant"))
                return View();
            else
                return RedirectToAction("Login", "Account", new { area = "merchant" });
        }

        public ActionResult NavBar()
        {
            return View();
        }

        public ActionResult Menu()
        {
            return View();
        }

        public ActionResult RunInfo()
        {
            return View();
        }
    }
}
