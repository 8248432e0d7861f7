/*
 * Registers the merchant area's single route, so merchant/Account/Login reaches
 * AccountController.Login and a bare merchant/ falls back to HomeController.Index.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;


namespace CommunityBackend.Areas.merchant
{
    public class merchantAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "merchant";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            // The id segment is optional, so both merchant/Home/Index and merchant/Home/Index/5
            // match this route.
            context.MapRoute(
                "merchant_default",
                "merchant/{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
