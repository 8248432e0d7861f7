// Stands in for the UMeng push client (namespaces NSTool.UMengPush and NSTool.UMengPush.Core), which
// no registry here serves. The push service would command other machines, so nothing is sent: each
// message is written as one JSON line to a log file and reported as sent.
using System;
using System.IO;
using System.Web.Hosting;
using Newtonsoft.Json;
using NSTool.UMengPush.Core;

namespace NSTool.UMengPush
{
    /// <summary>
    /// Pushes messages to the phones of one app.
    /// </summary>
    public class UMengMessagePush
    {
        private static readonly object sync = new object();

        private readonly string appKey;

        /// <summary>
        /// appMasterSecret is not used: nothing is sent.
        /// </summary>
        public UMengMessagePush(string appKey, string appMasterSecret)
        {
            this.appKey = appKey;
        }

        /// <summary>
        /// Appends {"time","appkey","post"} as one JSON line to App_Data/umeng-push.log of the web
        /// application (umeng-push.log in the base directory when not hosted), then calls callback
        /// with ret "SUCCESS".
        /// </summary>
        public void AsynSendMessage(PostUMengJson post, Action<ReturnJsonClass> callback)
        {
            string path = HostingEnvironment.IsHosted
                ? HostingEnvironment.MapPath("~/App_Data/umeng-push.log")
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "umeng-push.log");
            string line = JsonConvert.SerializeObject(new { time = DateTime.Now, appkey = appKey, post = post });
            lock (sync)
            {
                File.AppendAllText(path, line + Environment.NewLine);
            }
            callback(new ReturnJsonClass { ret = "SUCCESS" });
        }
    }
}

namespace NSTool.UMengPush.Core
{
    /// <summary>
    /// One push message.
    /// </summary>
    public class PostUMengJson
    {
        /// <summary>
        /// How the receivers are chosen, e.g. "customizedcast" (by alias).
        /// </summary>
        public string type { get; set; }

        public string alias_type { get; set; }

        public string alias { get; set; }

        /// <summary>
        /// A PayloadForAndroid or a PayloadForiOS.
        /// </summary>
        public object payload { get; set; }

        public string thirdparty_id { get; set; }

        public string description { get; set; }

        /// <summary>
        /// "true" for the production service, "false" for the test one.
        /// </summary>
        public string production_mode { get; set; }
    }

    public class PayloadForAndroid
    {
        /// <summary>
        /// "notification" or "message".
        /// </summary>
        public string display_type { get; set; }

        public ContentBody body { get; set; }
    }

    /// <summary>
    /// What an Android notification shows and does when opened.
    /// </summary>
    public class ContentBody
    {
        public string ticker { get; set; }

        public string title { get; set; }

        public string text { get; set; }

        /// <summary>
        /// "go_app", "go_activity", ...
        /// </summary>
        public string after_open { get; set; }

        /// <summary>
        /// Activity opened when after_open is "go_activity".
        /// </summary>
        public string activity { get; set; }
    }

    public class PayloadForiOS
    {
        public ApsContent aps { get; set; }
    }

    public class ApsContent
    {
        public string alert { get; set; }
    }

    /// <summary>
    /// Outcome of a push.
    /// </summary>
    public class ReturnJsonClass
    {
        /// <summary>
        /// "SUCCESS" or "FAIL".
        /// </summary>
        public string ret { get; set; }
    }
}
