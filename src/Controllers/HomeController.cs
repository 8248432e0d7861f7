using CommunityBackend.Models;
using System;
using System.Web;
using System.Web.Mvc;

namespace CommunityBackend.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            // The UserType claim checks come before the authentication check, so estate and
            // merchant accounts are redirected and never reach the staff home view: merchants to
            // their own back office, estate accounts (which have none here) to the staff login.
            if (HttpContext.GetOwinContext().Authentication.User.HasClaim("UserType", "Estate"))
            {
                return RedirectToAction("Login", "Account");
            }
            else if (HttpContext.GetOwinContext().Authentication.User.HasClaim("UserType", "Merchant"))
            {
                return RedirectToAction("Index", "Home", new { area = "merchant" });
            }
            ViewBag.Title = "运营主页";
            // Signed-in users who are neither estate nor merchant get the staff home page; anyone
            // not signed in is sent to the login page.
            if (Request.IsAuthenticated)
            {
                return View();
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
        }

        public ActionResult Test()
        {
            ViewBag.Title = "测试页";
            return View();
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
