/*
 * Signs merchants in and out of the merchant back office with an OWIN cookie. The POST Login finds
 * the merchant by phone number and verifies the typed password against the stored hash with
 * PasswordTool.Check. On success it signs in a claims identity whose UserType claim is what
 * HomeController.Index checks before showing the dashboard. LogOff ends that sign-in. The database
 * context belongs to the controller instance and is released in Dispose.
 */
using CommunityBackend.Areas.merchant.Models;
using CommunityBackend.Models;
using CommunityBackend.Tool;
using Microsoft.Owin.Security;
using System;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace CommunityBackend.Areas.merchant.Controllers
{
    public class AccountController : Controller
    {
        CommunityEntities db = new CommunityEntities();

        //
        // GET: /Account/Login

        public ActionResult Login()
        {
            return View();
        }

        //
        // POST: /Account/Login

        [HttpPost]
        public ActionResult Login(LoginViewModel model)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            if (ModelState.IsValid)
            {
                // FirstOrDefault gives null when no merchant has this phone number, and the next
                // branch reports that as a missing account rather than a wrong password.
                Merchant merchant = db.Merchants.Where(m => m.phonenumber == model.phonenumber).FirstOrDefault();
                if (merchant == null)
                {
                    ModelState.AddModelError("UserName", "商家账号不存在");
                }
                else if (PasswordTool.Check(merchant.password, model.Password))
                {
                    // The identity carries two NameIdentifier claims, the merchant ID first and
                    // then the phone number, and the Name and MobilePhone claims both hold the
                    // phone number.
                    var claims = new ClaimsIdentity("ApplicationCookie");
                    claims.AddClaim(new Claim("UserType", "Merchant"));
                    claims.AddClaim(new Claim(ClaimTypes.MobilePhone, model.phonenumber));
                    claims.AddClaim(new Claim(ClaimTypes.Name, model.phonenumber));
                    claims.AddClaim(new Claim(ClaimTypes.GivenName, merchant.nickname));
                    claims.AddClaim(new Claim(ClaimTypes.NameIdentifier, merchant.MerchantID.ToString()));
                    claims.AddClaim(new Claim("http://schemas.microsoft.com/accesscontrolservice/2010/07/claims/identityprovider", model.phonenumber));
                    claims.AddClaim(new Claim(ClaimTypes.NameIdentifier, model.phonenumber));
                    // RememberMe sets IsPersistent, so an unticked box gives a session cookie that
                    // ends with the browser session.
                    AuthenticationManager.SignIn(new AuthenticationProperties() { IsPersistent = model.RememberMe }, claims);
                    return RedirectToAction("Index", "Home");
                }
                else
                    ModelState.AddModelError("Password", "密码错误");
            }
            return View();
        }

        //
        // POST: /Account/LogOff
        [HttpPost]
        public ActionResult LogOff()
        {
            AuthenticationManager.SignOut();
            return RedirectToAction("Index", "Home");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        private Microsoft.Owin.Security.IAuthenticationManager AuthenticationManager
        {
            get
            {
                return HttpContext.GetOwinContext().Authentication;
            }
        }
    }
}
