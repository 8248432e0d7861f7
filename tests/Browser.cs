using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// A visitor of the back-office pages: keeps its cookies and posts forms with the antiforgery
    /// token of the page they came from.
    /// </summary>
    class Browser
    {
        readonly Dictionary<string, string> cookies = new Dictionary<string, string>();

        public Reply Get(string path)
        {
            return Keep(WebHost.Send("GET", path, null, Cookies));
        }

        /// <summary>
        /// Opens the form's page, then posts the fields with the page's token.
        /// </summary>
        public Reply Submit(string formPage, string action, NameValueCollection fields)
        {
            AddToken(formPage, fields);
            return Keep(WebHost.Send("POST", action, fields, Cookies));
        }

        /// <summary>
        /// As Submit, with files: input name to file name and bytes.
        /// </summary>
        public Reply Submit(string formPage, string action, NameValueCollection fields, IDictionary<string, KeyValuePair<string, byte[]>> files)
        {
            AddToken(formPage, fields);
            return Keep(WebHost.SendMultipart(action, fields, files, Cookies));
        }

        void AddToken(string formPage, NameValueCollection fields)
        {
            string page = Get(formPage).Body;
            fields["__RequestVerificationToken"] = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        string Cookies
        {
            get { return string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value)); }
        }

        Reply Keep(Reply reply)
        {
            foreach (var cookie in reply.SetCookies)
            {
                var pair = cookie.Split(';')[0].Split(new[] { '=' }, 2);
                if (pair[1] == "") cookies.Remove(pair[0]);
                else cookies[pair[0]] = pair[1];
            }
            return reply;
        }
    }
}
