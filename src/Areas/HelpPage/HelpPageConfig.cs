/*
 * Makes help pages show a fixed text sample for "application/bson" bodies on the given Web API
 * configuration.
 */
using System.Net.Http.Headers;
using System.Web.Http;

namespace CommunityBackend.Areas.HelpPage
{
    public static class HelpPageConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.SetSampleForMediaType(
                new TextSample("Binary JSON content. See http://bsonspec.org for details."),
                new MediaTypeHeaderValue("application/bson"));
        }
    }
}
