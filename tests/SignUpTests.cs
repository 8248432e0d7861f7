/*
 * Drives the running web host through its HTTP routes to check identify codes and the sign-up and
 * login of residents, craftsmen and merchants. SignUpTests gets one SmsGateway per class from
 * xUnit. Each test first asks the identify route to send a code, then reads that code back from
 * the gateway's outbox with LastCode, so the request must come before the read. A wrong code is
 * derived from the right one, so it can never match by chance. SmsGatewayNotOkTests instead puts
 * its own HttpListener on the gateway's port, answering 202 with an empty body, and expects every
 * send to be refused.
 */
using System.Collections.Specialized;
using System.Net;
using System.Threading;
using CommunityBackend.Models;
using Xunit;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// Identify codes by SMS, and the sign-up and login of users, craftsmen and merchants.
    /// </summary>
    public class SignUpTests : IClassFixture<SmsGateway>
    {
        readonly SmsGateway sms;

        /// <summary>
        /// xUnit builds the fixture once for the class and passes the same instance to each test,
        /// so all four tests share the gateway process and its outbox. Each test uses its own phone
        /// number, so LastCode finds that test's line.
        /// </summary>
        public SignUpTests(SmsGateway sms)
        {
            this.sms = sms;
        }

        [Fact]
        public void IdentifyCodeIsSentBySmsAndChecked()
        {
            // Code 1 means the send went through; only after this does the outbox hold a line for
            // the phone.
            Assert.Equal(1, (int)WebHost.Get("api/Identify/13811110001")["Code"]);
            string code = sms.LastCode("13811110001");

            // The probe is "000000" unless the real code is "000000", in which case it is
            // "111111", so it always differs from the real code. For example, code "482913" gives
            // the probe "000000".
            Assert.Equal("验证未通过!", (string)WebHost.Get("api/Identify/13811110001/" + (code == "000000" ? "111111" : "000000"))["Message"]);
            Assert.Equal(1, (int)WebHost.Get("api/Identify/13811110001/" + code)["Code"]);
        }

        [Fact]
        public void ResidentRegistersOnceAndLogsIn()
        {
            WebHost.Get("api/Identify/13811110002");
            string code = sms.LastCode("13811110002");
            string wrong = code == "000000" ? "111111" : "000000";

            Assert.Equal(0, (int)WebHost.Get("api/User/Reg/13811110002/" + wrong)["Code"]);
            Assert.Equal(1, (int)WebHost.Get("api/User/Reg/13811110002/" + code)["Code"]);
            // A second registration of the same phone with the same code answers 7 rather than 1.
            Assert.Equal(7, (int)WebHost.Get("api/User/Reg/13811110002/" + code)["Code"]);
            Assert.Equal(0, (int)WebHost.Get("api/User/Login/13811110002/" + wrong + "/1")["Code"]);
            Assert.Equal(1, (int)WebHost.Get("api/User/Login/13811110002/" + code + "/1")["Code"]);
            // Reading the user back shows the head image extension that registration stored.
            Assert.Equal(".png", (string)WebHost.Get("api/User/13811110002")["User"]["HeadImgExtName"]);
        }

        [Fact]
        public void CraftmanRegistersAndLogsInWithTheCodeOnly()
        {
            WebHost.Get("api/Identify/13711110003");
            string code = sms.LastCode("13711110003");
            string wrong = code == "000000" ? "111111" : "000000";

            // Craftsmen send phone and code as form fields in a POST, while residents put them in
            // the path.
            Assert.Equal(0, (int)WebHost.Post("api/Craftman/Reg", new NameValueCollection { { "phonenum", "13711110003" }, { "idencode", wrong } })["Code"]);
            Assert.Equal(1, (int)WebHost.Post("api/Craftman/Reg", new NameValueCollection { { "phonenum", "13711110003" }, { "idencode", code } })["Code"]);
            Assert.Equal(0, (int)WebHost.Get("api/Craftman/Login/13711110003/" + wrong + "/0")["Code"]);
            Assert.Equal(1, (int)WebHost.Get("api/Craftman/Login/13711110003/" + code + "/0")["Code"]);
            // No nickname was sent, so the stored nickname is the phone number itself.
            Assert.Equal("13711110003", (string)WebHost.Get("api/Craftman/13711110003")["craftman"]["nickname"]);
        }

        [Fact]
        public void MerchantRegistersAndLogsInWithItsPassword()
        {
            // Merchant sign-up needs no identify code; the password goes in the form body and the
            // store name in the path.
            Assert.Equal(1, (int)WebHost.Post("api/Merchant/Reg/13911110004/新店/1", new NameValueCollection { { "pwd", "pw4" } })["Code"]);
            Assert.Equal(7, (int)WebHost.Post("api/Merchant/Reg/13911110004/新店/1", new NameValueCollection { { "pwd", "pw4" } })["Code"]);
            Assert.Equal(0, (int)WebHost.Post("api/Merchant/Login/13911110004/0", new NameValueCollection { { "pwd", "pw5" } })["Code"]);
            Assert.Equal(1, (int)WebHost.Post("api/Merchant/Login/13911110004/0", new NameValueCollection { { "pwd", "pw4" } })["Code"]);
            var merchant = WebHost.Get("api/Merchant/13911110004")["Merchant"];
            Assert.Equal("新店", (string)merchant["nickname"]);
            // The password never comes back through the API, and the value read straight from the
            // database differs from the plain text that was sent.
            Assert.Null(merchant["password"]);
            Assert.NotEqual("pw4", WebHost.Db().GetMerchant("13911110004").password);
        }
    }

    /// <summary>
    /// Identify codes while the SMS gateway on 127.0.0.1:8091 answers 202 Accepted, on connections
    /// it keeps open.
    /// </summary>
    public class SmsGatewayNotOkTests
    {
        [Fact]
        public void EverySendFailsAtOnce()
        {
            var gateway = new HttpListener();
            gateway.Prefixes.Add("http://127.0.0.1:8091/");
            gateway.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives; every request gets 202 and an
                        // empty body.
                        var context = gateway.GetContext();
                        context.Response.StatusCode = 202;
                        context.Response.ContentLength64 = 0;
                        context.Response.Close();
                    }
                }
                catch (System.Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                foreach (var phone in new[] { "13811110011", "13811110012", "13811110013" })
                {
                    // Each of three phones gets the same error message, so the 202 is treated as a
                    // failed send every time.
                    Assert.Equal("验证码服务出错!", (string)WebHost.Get("api/Identify/" + phone)["Message"]);
                }
            }
            finally
            {
                gateway.Stop();
            }
        }
    }
}
