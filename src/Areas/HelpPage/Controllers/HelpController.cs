// Stands in for the HelpController of the Web API help page package (Microsoft.AspNet.WebApi.HelpPage),
// which no registry here serves. It lives beside the area's own ApiDescriptionExtensions, whose
// GetFriendlyId it calls, rather than in stubs/, which the web project references.
using System;
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;

namespace CommunityBackend.Areas.HelpPage.Controllers
{
    /// <summary>
    /// The help pages: every API that Web API's ApiExplorer finds, and one API with its samples.
    /// </summary>
    public class HelpController : Controller
    {
        private static System.Collections.ObjectModel.Collection<System.Web.Http.Description.ApiDescription> Apis
        {
            get { return GlobalConfiguration.Configuration.Services.GetApiExplorer().ApiDescriptions; }
        }

        /// <summary>
        /// The APIs grouped by controller.
        /// </summary>
        public ActionResult Index()
        {
            return View(Apis.OrderBy(api => api.RelativePath).ToLookup(api => api.ActionDescriptor.ControllerDescriptor.ControllerName));
        }

        /// <summary>
        /// The API whose friendly id is apiId, with the samples kept for the media types of its
        /// formatters; no model when there is no such API.
        /// </summary>
        public ActionResult Api(string apiId)
        {
            var api = Apis.FirstOrDefault(a => string.Equals(a.GetFriendlyId(), apiId, StringComparison.OrdinalIgnoreCase));
            if (api != null)
            {
                ViewBag.Samples = api.SupportedRequestBodyFormatters.Concat(api.SupportedResponseFormatters)
                    .SelectMany(f => f.SupportedMediaTypes).Select(m => m.ToString()).Distinct()
                    .ToDictionary(m => m, m => GlobalConfiguration.Configuration.Properties.ContainsKey("HelpPage.SampleForMediaType:" + m)
                        ? GlobalConfiguration.Configuration.Properties["HelpPage.SampleForMediaType:" + m] : null);
            }
            return View(api);
        }
    }
}
