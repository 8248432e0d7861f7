/*
 * Builds a readable ID for a Web API action from its HTTP method, path and query keys. For
 * example, GET "api/Values/{id}?x.y=1&z=2" becomes "GET-api-Values-id_x-y_z".
 */
using System;
using System.Text;
using System.Web;
using System.Web.Http.Description;

namespace CommunityBackend.Areas.HelpPage
{
    public static class ApiDescriptionExtensions
    {
        public static string GetFriendlyId(this ApiDescription description)
        {
            // Anything after the first '?' is the query template; only its key names go into the
            // ID, not its values.
            string[] parts = description.RelativePath.Split('?');
            string relativePath = parts[0];
            string parameterPart = null;

            if (parts.Length > 1)
            {
                string[] queryKeys = HttpUtility.ParseQueryString(parts[1]).AllKeys;
                parameterPart = String.Join("_", queryKeys);
            }

            StringBuilder friendlyPath = new StringBuilder();
            friendlyPath.AppendFormat("{0}-{1}",
                description.HttpMethod.Method,
                relativePath.Replace("/", "-")
                            .Replace("{", String.Empty)
                            .Replace("}", String.Empty));
            if (parameterPart != null)
            {
                // Dots are replaced only in the query-key part; dots in the path part are kept.
                friendlyPath.AppendFormat("_{0}", parameterPart.Replace('.', '-'));
            }

            return friendlyPath.ToString();
        }
      }
}
