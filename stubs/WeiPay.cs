// Stands in for the WeChat pay demo classes (namespace WeiPay), which no registry here serves.
// Billing answers "unpaid": the unified order asks no server and gives no prepay id, and no
// notification's sign is accepted unless a test sets ResponseHandler.TestSignResult. Signing, nonce,
// timestamp and the log do their real work.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;

namespace WeiPay
{
    /// <summary>
    /// Builds and signs a pay request.
    /// </summary>
    public class RequestHandler
    {
        /// <summary>
        /// Timestamp of the current pay request, seconds since 1970 (UTC).
        /// </summary>
        public static string TimeStamp;

        /// <summary>
        /// Random string of the current pay request.
        /// </summary>
        public static string NonceStr;

        private readonly SortedDictionary<string, string> parameters =
            new SortedDictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// context is the request being answered; nothing is read from it.
        /// </summary>
        public RequestHandler(HttpContextBase context)
        {
        }

        public void setParameter(string key, string value)
        {
            parameters[key] = value;
        }

        /// <summary>
        /// MD5 sign of the parameters set so far, with key=value appended (see TenpayUtil.MakeSign).
        /// </summary>
        public string CreateMd5Sign(string key, string value)
        {
            return TenpayUtil.MakeSign(parameters, key, value);
        }

        /// <summary>
        /// Places the unified order. No WeChat server is asked, so there is no prepay id: the
        /// answer is always the empty string.
        /// </summary>
        public string Dounifiedorder()
        {
            return string.Empty;
        }

        /// <summary>
        /// Sign the app needs to open the payment of prepayId: over appid, noncestr,
        /// package=Sign=WXPay, partnerid, prepayid and timestamp, with PayConfig.AppKey.
        /// </summary>
        public string CreatePaysign(string prepayId)
        {
            var appParameters = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "appid", PayConfig.AppId },
                { "noncestr", NonceStr },
                { "package", "Sign=WXPay" },
                { "partnerid", PayConfig.MchId },
                { "prepayid", prepayId },
                { "timestamp", TimeStamp }
            };
            return TenpayUtil.MakeSign(appParameters, "key", PayConfig.AppKey);
        }
    }

    /// <summary>
    /// Reads and checks a pay notification.
    /// </summary>
    public class ResponseHandler
    {
        /// <summary>
        /// What isWXsign answers; false unless a test sets it.
        /// </summary>
        public static bool TestSignResult;

        private readonly SortedDictionary<string, string> parameters =
            new SortedDictionary<string, string>(StringComparer.Ordinal);

        private string key;

        /// <summary>
        /// Takes the notification's parameters from the query string, the form and an XML body
        /// &lt;xml&gt;&lt;name&gt;value&lt;/name&gt;...&lt;/xml&gt;, later ones replacing earlier.
        /// </summary>
        public ResponseHandler(HttpContextBase context)
        {
            HttpRequestBase request = context.Request;
            foreach (NameValueCollection values in new[] { request.QueryString, request.Form })
            {
                foreach (string name in values.AllKeys.Where(n => n != null))
                {
                    parameters[name] = values[name];
                }
            }
            Stream input = request.InputStream;
            if (input.CanSeek)
            {
                input.Position = 0;
            }
            string body = new StreamReader(input, Encoding.UTF8).ReadToEnd().Trim();
            if (body.StartsWith("<"))
            {
                foreach (XElement element in XElement.Parse(body).Elements())
                {
                    parameters[element.Name.LocalName] = element.Value;
                }
            }
        }

        /// <summary>
        /// Sets the key the sign is made with.
        /// </summary>
        public void setKey(string key)
        {
            this.key = key;
        }

        /// <summary>
        /// The parameter's value; the empty string when it was not sent.
        /// </summary>
        public string getParameter(string name)
        {
            string value;
            return parameters.TryGetValue(name, out value) ? value : string.Empty;
        }

        /// <summary>
        /// Whether the notification's sign is genuine: TestSignResult. sign is the sign made here
        /// from the received parameters and the key.
        /// </summary>
        public bool isWXsign(out string sign)
        {
            sign = TenpayUtil.MakeSign(parameters, "key", key);
            return TestSignResult;
        }
    }

    public class TenpayUtil
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static string getTimestamp()
        {
            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return ((long)sinceEpoch.TotalSeconds).ToString();
        }

        /// <summary>
        /// 32 random hexadecimal digits.
        /// </summary>
        public static string getNoncestr()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Upper-case hex MD5 (UTF-8) of "k1=v1&amp;k2=v2&amp;...&amp;key=value" over the parameters in
        /// ordinal key order, leaving out empty values and the parameter "sign".
        /// </summary>
        internal static string MakeSign(SortedDictionary<string, string> parameters, string key, string value)
        {
            var pairs = parameters
                .Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value))
                .Select(p => p.Key + "=" + p.Value)
                .Concat(new[] { key + "=" + value });
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("&", pairs)));
                return string.Concat(hash.Select(b => b.ToString("X2")));
            }
        }
    }

    public class LogUtil
    {
        private static readonly object sync = new object();

        /// <summary>
        /// Appends a line with the time and msg to App_Data/weipay.log of the web application, or to
        /// weipay.log in the base directory when not hosted.
        /// </summary>
        public static void WriteLog(string msg)
        {
            string path = HostingEnvironment.IsHosted
                ? HostingEnvironment.MapPath("~/App_Data/weipay.log")
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "weipay.log");
            lock (sync)
            {
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
            }
        }
    }

    /// <summary>
    /// The pay account in use: the user app's or the craftman app's (placeholder values).
    /// </summary>
    public class PayConfig
    {
        /// <summary>
        /// Base of the notify addresses; the action name is appended.
        /// </summary>
        public const string NotifyBaseUrl = "http://127.0.0.1:8080/api/Pay/";

        static PayConfig()
        {
            ChangeToUserConfig();
        }

        public static string AppId { get; private set; }

        public static string MchId { get; private set; }

        public static string AppKey { get; private set; }

        public static void ChangeToUserConfig()
        {
            AppId = "YOUR_USER_WX_APP_ID";
            MchId = "YOUR_USER_WX_MCH_ID";
            AppKey = "YOUR_USER_WX_APP_KEY";
        }

        public static void ChangeToCraftmanConfig()
        {
            AppId = "YOUR_CRAFTMAN_WX_APP_ID";
            MchId = "YOUR_CRAFTMAN_WX_MCH_ID";
            AppKey = "YOUR_CRAFTMAN_WX_APP_KEY";
        }
    }

    public class HttpUtil
    {
        /// <summary>
        /// Address of the client of the current request; 127.0.0.1 when there is none.
        /// </summary>
        public static string GetIP()
        {
            HttpContext context = HttpContext.Current;
            if (context == null || string.IsNullOrEmpty(context.Request.UserHostAddress))
            {
                return "127.0.0.1";
            }
            return context.Request.UserHostAddress;
        }
    }
}
