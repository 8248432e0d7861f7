/*
 * Starts the web program once inside the test process and relays requests to it. The static
 * initializer of WebHost builds a site folder from the repository's src and this build's output,
 * and points the database at that folder's App_Data. It then creates an ASP.NET application domain
 * holding a Proxy, and every request helper goes through that one Proxy. Get, Post, Send and
 * SendMultipart turn a path, form or files into bytes and a content type, and Proxy.Process wraps
 * them in a worker request that HttpRuntime runs. The answer comes back as a Reply with the
 * status, the redirect target, the Set-Cookie values and the body text, which callers such as
 * Browser turn into cookie state.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Two levels above the test build's output folder; Start deletes and rebuilds it on each
        /// run, so nothing from an earlier run survives.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../site"));

        /// <summary>
        /// Four levels above the output folder: the checkout holding src and stubs.
        /// </summary>
        public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

        /// <summary>
        /// Built once, when WebHost is first used; the Proxy it holds lives in the application's
        /// own AppDomain.
        /// </summary>
        static readonly Proxy host = Start();

        static Proxy Start()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string src = Path.Combine(Repo, "src");
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            // CreateApplicationHost loads the Proxy type from the application's bin folder, so the
            // build output must be copied there first.
            Copy(bin, Path.Combine(Root, "bin"));
            // Only folders that exist in src are copied, so a missing Areas folder is skipped.
            foreach (var dir in new[] { "Views", "Content", "Areas" }.Where(d => Directory.Exists(Path.Combine(src, d))))
                Copy(Path.Combine(src, dir), Path.Combine(Root, dir));
            File.Copy(Path.Combine(src, "Global.asax"), Path.Combine(Root, "Global.asax"));
            // The tests' SMS gateway listens on 8091, beside a started program's on 8090.
            File.WriteAllText(Path.Combine(Root, "Web.config"), File.ReadAllText(Path.Combine(src, "Web.config")).Replace("127.0.0.1:8090", "127.0.0.1:8091"));
            Directory.CreateDirectory(Path.Combine(Root, "App_Data"));
            // Connection strings that use |DataDirectory| resolve through this AppDomain setting,
            // so the tests' own contexts open files in this folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Root, "App_Data"));
            // EF reads the tests' App.config now: once ASP.NET runs in this process, Mono reads
            // configuration the web's way.
            using (var db = Db())
            {
                db.Database.Connection.Close();
            }
            // Makes a separate AppDomain with Root as its physical folder and "/" as its virtual
            // path, and returns a remoting proxy to the Proxy created there.
            var proxy = (Proxy)ApplicationHost.CreateApplicationHost(typeof(Proxy), "/", Root);
            // The first request starts the program, which creates and seeds the database.
            proxy.Process("GET", "/api/StaticData/Version", null, null, null);
            return proxy;
        }

        /// <summary>
        /// A context on the program's database, for what a test sets up or checks.
        /// </summary>
        public static CommunityEntities Db()
        {
            // A new context on each call, so entities tracked by one check do not carry over into
            // the next.
            return new CommunityEntities();
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            // File.Copy without overwrite throws on an existing file, so the target must be empty,
            // as Start makes Root.
            foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        public static JObject Get(string path)
        {
            // Sends no body or cookies and parses the answer as a JSON object, so a page that
            // answers with HTML throws here.
            return JObject.Parse(host.Process("GET", "/" + path, null, null, null).Body);
        }

        public static JObject Post(string path, NameValueCollection form)
        {
            return JObject.Parse(Send("POST", path, form, null).Body);
        }

        /// <summary>
        /// One request with the cookies given; a form goes as application/x-www-form-urlencoded.
        /// </summary>
        public static Reply Send(string verb, string path, NameValueCollection form, string cookies)
        {
            // Only values are URL-encoded and keys go as written: a field q with value "a b&c"
            // becomes q=a+b%26c.
            byte[] body = form == null ? null : Encoding.UTF8.GetBytes(string.Join("&", form.AllKeys.Select(k => k + "=" + HttpUtility.UrlEncode(form[k]))));
            return host.Process(verb, "/" + path, body == null ? null : "application/x-www-form-urlencoded", body, cookies);
        }

        /// <summary>
        /// A POST of the fields and files (name to file name and bytes) as multipart/form-data.
        /// </summary>
        public static Reply SendMultipart(string path, NameValueCollection form, IDictionary<string, KeyValuePair<string, byte[]>> files, string cookies)
        {
            // Each part starts with two dashes and the boundary, and the body ends with the
            // boundary plus two more dashes; the Content-Type header names the boundary without
            // the leading dashes.
            const string boundary = "----community-test-boundary";
            var body = new MemoryStream();
            Action<string> write = text => { var bytes = Encoding.UTF8.GetBytes(text); body.Write(bytes, 0, bytes.Length); };
            // Iterating a NameValueCollection yields its keys; form[key] joins several values of
            // one key with commas.
            foreach (string key in form)
            {
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + key + "\"\r\n\r\n" + form[key] + "\r\n");
            }
            foreach (var file in files)
            {
                // The file's bytes are written raw between the part's text headers and the CRLF
                // that ends the part.
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Key + "\"; filename=\"" + file.Value.Key + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                body.Write(file.Value.Value, 0, file.Value.Value.Length);
                write("\r\n");
            }
            write("--" + boundary + "--\r\n");
            return host.Process("POST", "/" + path, "multipart/form-data; boundary=" + boundary, body.ToArray(), cookies);
        }
    }

    /// <summary>
    /// Serializable so that a Reply made in the application's AppDomain is copied by value back
    /// into the tests' domain.
    /// </summary>
    [Serializable]
    public class Reply
    {
        /// <summary>
        /// Stays 0 if no status is sent; Location stays null unless a Location header comes back.
        /// </summary>
        public int Status;
        public string Location;
        public List<string> SetCookies = new List<string>();
        public string Body;
    }

    public class Proxy : MarshalByRefObject
    {
        /// <summary>
        /// A null lease never expires, so the remote Proxy held in host stays reachable however
        /// long the tests run.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        public Reply Process(string verb, string path, string contentType, byte[] body, string cookies)
        {
            var writer = new StringWriter();
            var request = new Request(verb, path, contentType, body, cookies, writer);
            HttpRuntime.ProcessRequest(request);
            // ProcessRequest can return before the request has ended, and EndOfRequest sets Done;
            // after 30 seconds the reply is returned with whatever had been written so far.
            request.Done.WaitOne(30000);
            request.Reply.Body = writer.ToString();
            return request.Reply;
        }

        class Request : SimpleWorkerRequest
        {
            readonly string verb, contentType, cookies;
            readonly byte[] body;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public readonly Reply Reply = new Reply();

            /// <summary>
            /// SimpleWorkerRequest takes the page relative to the application root and the query
            /// separately: "/api/StaticData/Version?x=1" gives page "api/StaticData/Version" and
            /// query "x=1".
            /// </summary>
            public Request(string verb, string path, string contentType, byte[] body, string cookies, TextWriter output)
                : base(path.Split('?')[0].TrimStart('/'), path.Contains("?") ? path.Split('?')[1] : "", output)
            {
                this.verb = verb; this.contentType = contentType; this.body = body; this.cookies = cookies;
            }

            public override string GetHttpVerbName() { return verb; }
            public override string GetKnownRequestHeader(int index)
            {
                // The Cookie header is always answered, with null when no cookies are passed;
                // Content-Type and Content-Length only when there is a body.
                if (index == HeaderCookie) return cookies;
                if (body != null && index == HeaderContentType) return contentType;
                if (body != null && index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
            public override byte[] GetPreloadedEntityBody() { return body; }
            /// <summary>
            /// With the whole body preloaded, ASP.NET reads the form and files from
            /// GetPreloadedEntityBody and never asks for more.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override void SendStatus(int statusCode, string statusDescription) { Reply.Status = statusCode; }
            public override void SendKnownResponseHeader(int index, string value) { Header(GetKnownResponseHeaderName(index), value); }
            public override void SendUnknownResponseHeader(string name, string value) { Header(name, value); }
            /// <summary>
            /// Only Location and Set-Cookie are kept; each Set-Cookie header is added, so several
            /// cookies set by one answer all reach Browser.
            /// </summary>
            void Header(string name, string value)
            {
                if (name == "Location") Reply.Location = value;
                if (name == "Set-Cookie") Reply.SetCookies.Add(value);
            }
            /// <summary>
            /// Done is set after the base work, so Process reads the writer only once ASP.NET has
            /// reported the request finished.
            /// </summary>
            public override void EndOfRequest() { base.EndOfRequest(); Done.Set(); }
        }
    }
}
