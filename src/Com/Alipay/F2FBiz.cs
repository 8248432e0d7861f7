/*
 * Hands out one shared Alipay client, built once from Config values during static initialization,
 * through GetAopClient.
 */
using Aop.Api;
using Newtonsoft.Json;
using System.Web;

namespace Com.Alipay
{
    public class F2FBiz
    {

        public static readonly IAopClient client = new DefaultAopClient(Config.serverUrl, Config.appId, Config.merchant_private_key, "", Config.version, Config.sign_type, Config.alipay_public_key, Config.charset);

        /// <summary>
        /// Private, so the class is only used through its static members.
        /// </summary>
        private F2FBiz() { }
        public static IAopClient GetAopClient()
        {

            return client;
        }
        
    }

}
