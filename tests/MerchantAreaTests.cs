/*
 * Signs in to the merchant back office with seeded accounts through a Browser, which carries the
 * sign-in to its later requests, and checks what each merchant sees and can create. The seeded
 * merchant 13900006789 with password 789 owns 商品三 but not 自营商品一, and 13900006700 signs in with
 * 700.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xunit;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// The merchants' own back office under /merchant.
    /// </summary>
    public class MerchantAreaTests
    {
        /// <summary>
        /// Sends the sign-in form and returns the browser, which the tests then use as that
        /// merchant; whether the sign-in worked is shown only by the pages fetched afterwards.
        /// </summary>
        static Browser SignedIn(string phonenum, string password)
        {
            var browser = new Browser();
            browser.Submit("merchant/Account/Login", "merchant/Account/Login", new NameValueCollection { { "phonenumber", phonenum }, { "Password", password } });
            return browser;
        }

        [Fact]
        public void SeededMerchantSignsInAndListsOnlyItsWares()
        {
            // Without a sign-in both pages answer with a redirect to the sign-in page.
            Assert.Equal("/merchant/Account/Login", new Browser().Get("merchant/Home/Index").Location);
            Assert.Equal("/merchant/Account/Login", new Browser().Get("merchant/Wares/Index").Location);
            using (var db = WebHost.Db())
            {
                // The stored password must differ from the typed 789, so it is not kept as
                // entered.
                Assert.NotEqual("789", db.Merchants.Single(m => m.phonenumber == "13900006789").password);
            }
            Assert.Contains("密码错误", new Browser().Submit("merchant/Account/Login", "merchant/Account/Login",
                new NameValueCollection { { "phonenumber", "13900006789" }, { "Password", "788" } }).Body);
            var unknown = new Browser().Submit("merchant/Account/Login", "merchant/Account/Login",
                new NameValueCollection { { "phonenumber", "13900000000" }, { "Password", "789" } });
            // An unknown account gets the form back with status 200 and a message, not a redirect.
            Assert.Equal(200, unknown.Status);
            Assert.Contains("商家账号不存在", unknown.Body);

            var browser = SignedIn("13900006789", "789");
            Assert.Contains("789", browser.Get("merchant/Home/Index").Body);
            var wares = browser.Get("merchant/Wares/Index").Body;
            Assert.Contains("商品三", wares);
            // Wares of other merchants are left out of this merchant's list.
            Assert.DoesNotContain("自营商品一", wares);
        }

        [Fact]
        public void WareIsCreatedWithItsPicturesAndFoundBySearch()
        {
            var browser = SignedIn("13900006700", "700");
            var files = new Dictionary<string, KeyValuePair<string, byte[]>>();
            // All six picture fields are filled, each with the same small content.
            foreach (var name in new[] { "Img", "Img0", "Img1", "Img2", "Img3", "Img4" })
            {
                files[name] = new KeyValuePair<string, byte[]>(name + ".png", new byte[] { 137, 80, 78, 71 });
            }
            var created = browser.Submit("merchant/Wares/Create", "merchant/Wares/Create", new NameValueCollection
            {
                { "WareName", "新到台灯" }, { "WareTypeID", "4" }, { "MarketPrice", "30" }, { "SpecialPrice", "25" }
            }, files);
            // A valid create redirects back to the ware list.
            Assert.Equal("/merchant/Wares", created.Location);

            var found = browser.Get("merchant/Wares/Search?kword=" + System.Web.HttpUtility.UrlEncode("台灯")).Body;
            // The new ware's ID is taken from the first details link in the search results, so 台灯
            // must match only this ware.
            int id = int.Parse(System.Text.RegularExpressions.Regex.Match(found, "Wares/Details/([0-9]+)").Groups[1].Value);
            // Img4's picture is stored as 4.png under Content/Ware/<ID>/.
            Assert.Contains("/Content/Ware/" + id + "/4.png", browser.Get("merchant/Wares/Details/" + id).Body);

            // Only the main picture is replaced by SVG text; the create is refused with no
            // redirect, and the form comes back naming the file.
            files["Img"] = new KeyValuePair<string, byte[]>("Img.svg", System.Text.Encoding.ASCII.GetBytes("<svg xmlns=\"http://www.w3.org/2000/svg\"/>"));
            var refused = browser.Submit("merchant/Wares/Create", "merchant/Wares/Create", new NameValueCollection
            {
                { "WareName", "矢量台灯" }, { "WareTypeID", "4" }, { "MarketPrice", "30" }, { "SpecialPrice", "25" }
            }, files);
            Assert.Null(refused.Location);
            Assert.Contains("提交的文件不是图片:Img.svg", refused.Body);
        }
    }
}
