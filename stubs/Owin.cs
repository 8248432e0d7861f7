// Stands in for the OWIN host and cookie sign-in packages (Microsoft.Owin, Microsoft.Owin.Security
// and the GetOwinContext() extension of System.Web), which no registry here serves. The sign-in is
// handed on to System.Web's forms authentication: the signed-in identity lives in an encrypted
// forms-authentication cookie, its claims kept in the ticket's UserData.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Security;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Newtonsoft.Json;

namespace Microsoft.Owin.Security
{
    /// <summary>
    /// Options of one sign-in.
    /// </summary>
    public class AuthenticationProperties
    {
        /// <summary>
        /// True keeps the cookie after the browser closes.
        /// </summary>
        public bool IsPersistent { get; set; }
    }

    /// <summary>
    /// Signs users in and out of the current request's application.
    /// </summary>
    public interface IAuthenticationManager
    {
        /// <summary>
        /// The signed-in user; an unauthenticated principal with one empty identity when nobody is.
        /// </summary>
        ClaimsPrincipal User { get; }

        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);

        void SignOut(params string[] authenticationTypes);
    }

    /// <summary>
    /// Keeps the signed-in identity in the forms-authentication cookie.
    /// </summary>
    internal class FormsCookieAuthenticationManager : IAuthenticationManager
    {
        private readonly HttpContextBase context;

        public FormsCookieAuthenticationManager(HttpContextBase context)
        {
            this.context = context;
        }

        /// <summary>
        /// Read from the request's cookie, so a sign-in or sign-out of this request shows from the
        /// next request on.
        /// </summary>
        public ClaimsPrincipal User
        {
            get
            {
                HttpCookie cookie = context.Request.Cookies[FormsAuthentication.FormsCookieName];
                FormsAuthenticationTicket ticket = null;
                if (cookie != null && !string.IsNullOrEmpty(cookie.Value))
                {
                    ticket = FormsAuthentication.Decrypt(cookie.Value);
                }
                if (ticket == null || ticket.Expired)
                {
                    return new ClaimsPrincipal(new ClaimsIdentity());
                }
                TicketData data = JsonConvert.DeserializeObject<TicketData>(ticket.UserData);
                var claims = data.Claims.Select(c => new Claim(c[0], c[1]));
                return new ClaimsPrincipal(new ClaimsIdentity(claims, data.AuthenticationType));
            }
        }

        /// <summary>
        /// Writes the cookie for the first identity (callers pass one): its authentication type and
        /// claims go into the ticket's UserData as JSON.
        /// </summary>
        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            ClaimsIdentity identity = identities[0];
            TicketData data = new TicketData
            {
                AuthenticationType = identity.AuthenticationType,
                Claims = identity.Claims.Select(c => new[] { c.Type, c.Value }).ToList()
            };
            // Mono's Timeout does not read the configuration by itself.
            FormsAuthentication.Initialize();
            DateTime now = DateTime.Now;
            var ticket = new FormsAuthenticationTicket(1, identity.Name ?? string.Empty, now,
                now.Add(FormsAuthentication.Timeout), properties.IsPersistent,
                JsonConvert.SerializeObject(data), FormsAuthentication.FormsCookiePath);
            HttpCookie cookie = MakeCookie(FormsAuthentication.Encrypt(ticket));
            if (ticket.IsPersistent)
            {
                cookie.Expires = ticket.Expiration;
            }
            context.Response.Cookies.Add(cookie);
        }

        /// <summary>
        /// Replaces the cookie with an empty one that has already expired; the types are ignored.
        /// </summary>
        public void SignOut(params string[] authenticationTypes)
        {
            HttpCookie cookie = MakeCookie(string.Empty);
            cookie.Expires = new DateTime(1999, 10, 12);
            context.Response.Cookies.Add(cookie);
        }

        private static HttpCookie MakeCookie(string value)
        {
            HttpCookie cookie = new HttpCookie(FormsAuthentication.FormsCookieName, value);
            cookie.HttpOnly = true;
            cookie.Path = FormsAuthentication.FormsCookiePath;
            cookie.Secure = FormsAuthentication.RequireSSL;
            return cookie;
        }

        /// <summary>
        /// What the ticket's UserData holds: the identity's type and its claims as type/value pairs.
        /// </summary>
        private class TicketData
        {
            public string AuthenticationType { get; set; }

            public List<string[]> Claims { get; set; }
        }
    }
}

namespace Microsoft.Owin
{
    /// <summary>
    /// The OWIN view of one request: here only its authentication.
    /// </summary>
    public class OwinContext
    {
        internal OwinContext(HttpContextBase context)
        {
            Authentication = new FormsCookieAuthenticationManager(context);
        }

        public IAuthenticationManager Authentication { get; private set; }
    }
}

namespace System.Web
{
    public static class OwinHttpContextExtensions
    {
        /// <summary>
        /// The OWIN context of the request held by context.
        /// </summary>
        public static OwinContext GetOwinContext(this HttpContextBase context)
        {
            return new OwinContext(context);
        }
    }
}
