/*
 * Checks the staff back office through Browser, which keeps cookies between requests and copies
 * each form page's antiforgery token into the posted fields. A signed-out visitor to the home
 * frame is sent to /Account/Login. The admin page tests use a fresh Browser that never signs in
 * and still expect status 200. Effects that pages leave behind are read back through WebHost.Db
 * and from the site folder under WebHost.Root.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// The staff back office: sign-in over the staff accounts, and the admin pages.
    /// </summary>
    public class BackOfficeTests
    {
        /// <summary>
        /// One Browser carries the session through registering, logging off and both sign-ins, so
        /// each step sees the cookies the step before it set. Registering alone signs the account
        /// in, as the home page then shows its name.
        /// </summary>
        [Fact]
        public void StaffAccountRegistersSignsInAndReachesTheHomeFrame()
        {
            var browser = new Browser();
            Assert.Equal("/Account/Login", browser.Get("Home/Index").Location);

            var registered = browser.Submit("Account/Register", "Account/Register", new NameValueCollection
            {
                { "UserName", "staff1" }, { "Password", "secret1" }, { "ConfirmPassword", "secret1" }
            });
            Assert.Equal(302, registered.Status);
            Assert.Contains("staff1", browser.Get("Home/Index").Body);

            browser.Submit("Home/Index", "Account/LogOff", new NameValueCollection());
            Assert.Equal("/Account/Login", browser.Get("Home/Index").Location);

            // A wrong password puts the error text in the login page's body, and the session stays
            // signed out until the right password is posted.
            var wrong = browser.Submit("Account/Login", "Account/Login", new NameValueCollection { { "UserName", "staff1" }, { "Password", "secret2" } });
            Assert.Contains("用户名或密码错误", wrong.Body);
            browser.Submit("Account/Login", "Account/Login", new NameValueCollection { { "UserName", "staff1" }, { "Password", "secret1" } });
            Assert.Contains("Advarts", browser.Get("Home/Index").Body);
        }

        /// <summary>
        /// Each row pairs an admin path with text from a seeded row that must appear somewhere in
        /// that path's paged list.
        /// </summary>
        [Theory]
        [InlineData("Advarts", "广告测试一")]
        [InlineData("Agreements", "用户协议测试")]
        [InlineData("Coupons", "789")]
        [InlineData("CraftBBSForums", "木匠")]
        [InlineData("CraftBBSPosts", "帖子测试一")]
        [InlineData("Feedbacks", "反馈测试一")]
        [InlineData("InfoNews", "InfoNews3")]
        [InlineData("InfoTypes", "净化设备")]
        [InlineData("MemberCards", "测试会员卡1")]
        [InlineData("PreInfoTypes", "净化设备")]
        [InlineData("PreInfoes", "43342")]
        [InlineData("Preorders", "08:00:00 - 10:00:00")]
        [InlineData("Remarks", "safd")]
        [InlineData("RepairOrders", "测试Finished")]
        [InlineData("RollingMsgs", "轮播测试四")]
        [InlineData("SaleOrders", "配送地址1")]
        [InlineData("SelfStore/Edit", "自营店")]
        [InlineData("StaticDataVersions", "初始静态数据")]
        [InlineData("SystemMsgs", "系统消息")]
        [InlineData("TradeAreas", "南塔")]
        public void AdminIndexRendersTheSeededRows(string controller, string seeded)
        {
            var browser = new Browser();
            var page = browser.Get(controller);
            Assert.Equal(200, page.Status);

            // Newer rows that other tests add may push the seeded ones to any later page.
            string body = page.Body;
            // The indicator reads 第 current / total 页, and group 1 captures the total. For
            // example, 第 1 / 3 页 allows pages 2 and 3 to be fetched.
            Match pages = Regex.Match(body, "第 [0-9]+ / ([0-9]+) 页");
            // The loop stops once the text is found, when a page has no indicator, or after the
            // last page. Because the indicator is read again from each new page, a changed total
            // is followed.
            for (int i = 2; pages.Success && i <= int.Parse(pages.Groups[1].Value) && !body.Contains(seeded); i++)
            {
                // Pages after the first are requested with the id query value.
                page = browser.Get(controller + "?id=" + i);
                body += page.Body;
                pages = Regex.Match(page.Body, "第 [0-9]+ / ([0-9]+) 页");
            }
            Assert.Contains(seeded, body);
        }

        [Fact]
        public void AdvertIsCreatedWithItsBannerShownOnDetails()
        {
            var browser = new Browser();
            // The banner goes through the multipart Submit, and success redirects to /Advarts. The
            // details page must show the banner under the advert's ID with the uploaded file's
            // extension.
            var created = browser.Submit("Advarts/Create", "Advarts/Create", new NameValueCollection { { "Title", "横幅广告" }, { "MerchantID", "3" } },
                new Dictionary<string, KeyValuePair<string, byte[]>> { { "Banner", new KeyValuePair<string, byte[]>("banner.png", new byte[] { 137, 80, 78, 71 }) } });
            Assert.Equal("/Advarts", created.Location);

            int id;
            using (var db = WebHost.Db())
            {
                id = db.Advarts.Single(a => a.Title == "横幅广告").AdvartID;
            }
            Assert.Contains("<img src=\"/Content/Advart/" + id + ".png\"", browser.Get("Advarts/Details/" + id).Body);

            // A second upload named with an .aspx extension must leave no file with that extension
            // in the banner folder.
            browser.Submit("Advarts/Create", "Advarts/Create", new NameValueCollection { { "Title", "脚本广告" }, { "MerchantID", "3" } },
                new Dictionary<string, KeyValuePair<string, byte[]>> { { "Banner", new KeyValuePair<string, byte[]>("banner.aspx", new byte[] { 60, 37 }) } });
            Assert.Empty(System.IO.Directory.GetFiles(System.IO.Path.Combine(WebHost.Root, "Content/Advart"), "*.aspx"));
        }

        [Fact]
        public void CreateFormWithARequiredFieldEmptyShowsItsMessage()
        {
            // The token is read from the TradeAreas create page while Rate is posted empty to
            // Remarks/Create. A 200 reply with the field-validation-error class, rather than a
            // redirect, shows that the form came back with its message.
            var page = new Browser().Submit("TradeAreas/Create", "Remarks/Create", new NameValueCollection { { "Type", "0" }, { "BillID", "1" }, { "Rate", "" } });

            Assert.Equal(200, page.Status);
            Assert.Contains("field-validation-error", page.Body);
        }
    }
}
