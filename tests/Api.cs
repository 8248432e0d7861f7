using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// Sends requests through the program's own Web API routes, with no web server.
    /// </summary>
    static class Api
    {
        public static JObject Get(string path)
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            using (var server = new HttpServer(config))
            using (var client = new HttpClient(server))
            {
                var response = client.GetAsync("http://localhost/" + path).Result;
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
