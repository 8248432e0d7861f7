using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using CommunityBackend.Models;
using Newtonsoft.Json.Linq;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// Runs the program itself, as ASP.NET hosts it, in this process: a copy of src/ (its
    /// Web.config, Global.asax, views and content, with this build's DLLs as bin/) in a fresh
    /// folder, so the tests have their own App_Data/community.db. The tests' own database reads go
    /// to the same file. The folder is tests/bin/site.
    /// </summary>
    static class WebHost
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../site"));

        public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

        static readonly Proxy host = Start();

        static Proxy Start()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string src = Path.Combine(Repo, "src");
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            Copy(bin, Path.Combine(Root, "bin"));
            foreach (var dir in new[] { "Views", "Content", "Areas" }.Where(d => Directory.Exists(Path.Combine(src, d))))
                Copy(Path.Combine(src, dir), Path.Combine(Root, dir));
            File.Copy(Path.Combine(src, "Global.asax"), Path.Combine(Root, "Global.asax"));
            // The tests' SMS gateway listens on 8091, beside a started program's on 8090.
            File.WriteAllText(Path.Combine(Root, "Web.config"), File.ReadAllText(Path.Combine(src, "Web.config")).Replace("127.0.0.1:8090", "127.0.0.1:8091"));
            Directory.CreateDirectory(Path.Combine(Root, "App_Data"));
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Root, "App_Data"));
            // EF reads the tests' App.config now: once ASP.NET runs in this process, Mono reads
            // configuration the web's way.
            using (var db = Db())
            {
                db.Database.Connection.Close();
            }
            var proxy = (Proxy)ApplicationHost.CreateApplicationHost(typeof(Proxy), "/", Root);
            // The first request starts the program, which creates and seeds the database.
            proxy.Process("GET", "/api/StaticData/Version", null, null);
            return proxy;
        }

        /// <summary>
        /// A context on the program's database, for what a test sets up or checks.
        /// </summary>
        public static CommunityEntities Db()
        {
            return new CommunityEntities();
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        public static JObject Get(string path)
        {
            return JObject.Parse(host.Process("GET", "/" + path, null, null));
        }

        public static JObject Post(string path, NameValueCollection form)
        {
            string body = string.Join("&", form.AllKeys.Select(k => k + "=" + HttpUtility.UrlEncode(form[k])));
            return JObject.Parse(host.Process("POST", "/" + path, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body)));
        }
    }

    public class Proxy : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        public string Process(string verb, string path, string contentType, byte[] body)
        {
            var writer = new StringWriter();
            var request = new Request(verb, path, contentType, body, writer);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne(30000);
            return writer.ToString();
        }

        class Request : SimpleWorkerRequest
        {
            readonly string verb, contentType;
            readonly byte[] body;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);

            public Request(string verb, string path, string contentType, byte[] body, TextWriter output)
                : base(path.Split('?')[0].TrimStart('/'), path.Contains("?") ? path.Split('?')[1] : "", output)
            {
                this.verb = verb; this.contentType = contentType; this.body = body;
            }

            public override string GetHttpVerbName() { return verb; }
            public override string GetKnownRequestHeader(int index)
            {
                if (body == null) return base.GetKnownRequestHeader(index);
                if (index == HeaderContentType) return contentType;
                if (index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override void EndOfRequest() { base.EndOfRequest(); Done.Set(); }
        }
    }
}
