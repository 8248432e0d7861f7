/*
 * Registers the "HelpPage" MVC area's route and applies the help-page sample settings to the
 * global Web API configuration when the area is registered.
 */
using System.Web.Http;
using System.Web.Mvc;

namespace CommunityBackend.Areas.HelpPage
{
    public class HelpPageAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "HelpPage";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // "Help" alone goes to Help/Index; "Help/Api/GET-api-Values" passes the last segment
            // as apiId.
            context.MapRoute(
                "HelpPage_Default",
                "Help/{action}/{apiId}",
                new { controller = "Help", action = "Index", apiId = UrlParameter.Optional });

            HelpPageConfig.Register(GlobalConfiguration.Configuration);
        }
    }
}
