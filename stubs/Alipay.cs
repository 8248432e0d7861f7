// Stands in for the Alipay open-API SDK (namespace Aop.Api) and the Alipay demo classes Config and
// Notify (namespace Com.Alipay), which no registry here serves. Billing answers "unpaid": no
// notification verifies unless a test sets Notify.TestVerifyResult, and nothing here calls Alipay.
using System.Collections.Generic;

namespace Com.Alipay
{
    /// <summary>
    /// Settings of the Alipay client; the gateway points at this machine and the keys are empty.
    /// </summary>
    public class Config
    {
        public static string serverUrl = "http://127.0.0.1/alipay/gateway.do";
        public static string appId = "YOUR_ALIPAY_APP_ID";
        public static string merchant_private_key = "";
        public static string alipay_public_key = "";
        public static string version = "1.0";
        public static string sign_type = "RSA2";
        public static string charset = "utf-8";
    }

    /// <summary>
    /// Checks Alipay's payment notifications.
    /// </summary>
    public class Notify
    {
        /// <summary>
        /// What Verify answers; false unless a test sets it.
        /// </summary>
        public static bool TestVerifyResult;

        /// <summary>
        /// Whether the notification with these posted fields is genuine: TestVerifyResult, as no
        /// Alipay key is at hand to check the sign.
        /// </summary>
        public bool Verify(SortedDictionary<string, string> inputPara, string notify_id, string sign)
        {
            return TestVerifyResult;
        }
    }
}

namespace Aop.Api
{
    /// <summary>
    /// A client of the Alipay open API.
    /// </summary>
    public interface IAopClient
    {
    }

    /// <summary>
    /// Keeps the settings it is made with; it sends no request.
    /// </summary>
    public class DefaultAopClient : IAopClient
    {
        private readonly string[] settings;

        public DefaultAopClient(string serverUrl, string appId, string privateKeyPem, string format,
            string version, string signType, string alipayPublicKey, string charset)
        {
            settings = new[] { serverUrl, appId, privateKeyPem, format, version, signType, alipayPublicKey, charset };
        }
    }
}
