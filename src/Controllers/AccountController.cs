using CommunityBackend.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.Owin.Security;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace CommunityBackend.Controllers
{
    /// <summary>
    /// Staff accounts of the back office (ApplicationUser in ApplicationDbContext).
    /// </summary>
    public class AccountController : Controller
    {
        /// <summary>
        /// One UserManager per controller instance. MVC creates a controller per request, so the
        /// store's context lasts for that request.
        /// </summary>
        private UserManager<ApplicationUser> UserManager =
            new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new ApplicationDbContext()));

        //
        // GET: /Account/Login
        public ActionResult Login()
        {
            return View();
        }

        //
        // POST: /Account/Login
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Login(StaffLoginViewModel model)
        {
            if (ModelState.IsValid)
            {
                // FindAsync gives null both for an unknown name and for a wrong password, so the
                // message below does not say which one failed.
                var user = await UserManager.FindAsync(model.UserName, model.Password);
                if (user != null)
                {
                    // RememberMe decides whether the sign-in cookie outlives the browser session.
                    await SignInAsync(user, model.RememberMe);
                    return RedirectToAction("Index", "Home");
                }
                // The error belongs to the form as a whole rather than to one field.
                ModelState.AddModelError("", "用户名或密码错误。");
            }
            // Returning the model shows the form again with the entered user name kept.
            return View(model);
        }

        //
        // GET: /Account/Register
        public ActionResult Register()
        {
            return View();
        }

        //
        // POST: /Account/Register
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Register(StaffRegisterViewModel model)
        {
            if (ModelState.IsValid)
            {
                var user = new ApplicationUser() { UserName = model.UserName };
                // On failure nothing is stored, and Errors lists the reasons (name taken, password
                // rules).
                var result = await UserManager.CreateAsync(user, model.Password);
                if (result.Succeeded)
                {
                    // A new staff account is signed in at once, with a session-only cookie.
                    await SignInAsync(user, false);
                    return RedirectToAction("Index", "Home");
                }
                foreach (var error in result.Errors)
                {
                    ModelState.AddModelError("", error);
                }
            }
            return View(model);
        }

        //
        // POST: /Account/LogOff
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LogOff()
        {
            // Removes the sign-in cookie. Requiring a POST with an anti-forgery token stops a
            // plain link from signing someone out.
            AuthenticationManager.SignOut();
            return RedirectToAction("Login");
        }

        private async Task SignInAsync(ApplicationUser user, bool isPersistent)
        {
            // The claims identity is built from the user with this same UserManager, and SignIn
            // issues the cookie from it.
            var identity = await user.GenerateUserIdentityAsync(UserManager);
            AuthenticationManager.SignIn(new AuthenticationProperties() { IsPersistent = isPersistent }, identity);
        }

        private IAuthenticationManager AuthenticationManager
        {
            get
            {
                // This is the OWIN manager of the current request, so it is usable only while
                // handling a request.
                return HttpContext.GetOwinContext().Authentication;
            }
        }
    }
}
