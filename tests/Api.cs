using System.Collections.Specialized;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// Sends requests through the program's own Web API routes, with no web server. Posted forms
    /// reach the actions through Request.Properties["MS_HttpContext"], as under the web host.
    /// </summary>
    static class Api
    {
        public static JObject Get(string path)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, "http://localhost/" + path));
        }

        public static JObject Post(string path, NameValueCollection form)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "http://localhost/" + path);
            request.Properties["MS_HttpContext"] = new FormContext(form);
            return Send(request);
        }

        static JObject Send(HttpRequestMessage request)
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            using (var server = new HttpServer(config))
            using (var client = new HttpClient(server))
            {
                var response = client.SendAsync(request).Result;
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }

        class FormContext : HttpContextBase
        {
            readonly FormRequest request;
            public FormContext(NameValueCollection form) { request = new FormRequest(form); }
            public override HttpRequestBase Request { get { return request; } }
        }

        class FormRequest : HttpRequestBase
        {
            readonly NameValueCollection form;
            public FormRequest(NameValueCollection form) { this.form = form; }
            public override NameValueCollection Form { get { return form; } }
        }
    }
}
