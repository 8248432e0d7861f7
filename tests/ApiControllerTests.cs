/*
 * Drives the JSON Web API with WebHost.Get and WebHost.Post and reads each reply's fields by name.
 * Where the reply alone cannot prove the effect, it opens a database context with WebHost.Db and
 * checks the stored rows. Several tests also check that an unknown phone number gets a Code of 0,
 * against 1 on success.
 */
using System.Collections.Specialized;
using System.Linq;
using CommunityBackend.Models;
using Xunit;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// The Web API controllers that WebApiConfig routes to: Estate, DeliverInfo, Service, Advart
    /// and Version.
    /// </summary>
    public class ApiControllerTests
    {
        /// <summary>
        /// There are three notices in all: the first page lists two titles newest first, and the
        /// URL ending in 2 returns the one left.
        /// </summary>
        [Fact]
        public void EstateNoticesComeNewestFirstOnePageAtATime()
        {
            var page = WebHost.Get("api/estate/Notice/1/2/1");

            Assert.Equal(3, (int)page["TotalCount"]);
            Assert.Equal(new[] { "测试3", "测试2" }, page["Data"].Select(n => (string)n["Title"]).ToArray());
            Assert.Single(WebHost.Get("api/estate/Notice/1/2/2")["Data"]);
        }

        /// <summary>
        /// The reply's Data is the new repair's ID. The stored row is ForDeal and takes its
        /// community from the reporting user's record.
        /// </summary>
        [Fact]
        public void EstateRepairIsFiledForTheUsersCommunity()
        {
            var answer = WebHost.Post("api/estate/Repair", new NameValueCollection
            {
                { "phonenum", "13900006349" }, { "Title", "漏水" }, { "Location", "3号楼" }, { "Reporter", "明天" }
            });

            Assert.Equal(1, (int)answer["Code"]);
            using (var db = WebHost.Db())
            {
                var repair = db.EstateRepairs.Find((int)answer["Data"]);
                Assert.Equal("漏水", repair.Title);
                Assert.Equal(EstateRepairStatus.ForDeal, repair.Status);
                Assert.Equal(db.GetUser("13900006349").communityID, repair.CommunityID);
            }
            // A phone that matches no user is refused with Code 0, and no other fields are needed
            // for that.
            Assert.Equal(0, (int)WebHost.Post("api/estate/Repair", new NameValueCollection { { "phonenum", "19900000000" } })["Code"]);
        }

        /// <summary>
        /// Two addresses are added for one user. After SetDefault on the second, exactly one of the
        /// user's entries is flagged IsDefalut, and removing that entry leaves the user with no
        /// default.
        /// </summary>
        [Fact]
        public void DefaultDeliverAddressIsTheOneLastSet()
        {
            WebHost.Get("api/DeliverInfo/Add/13800005709/一号楼/1390/李");
            int second = (int)WebHost.Get("api/DeliverInfo/Add/13800005709/二号楼/1391/王")["Data"]["DeliverInfoID"];

            WebHost.Get("api/DeliverInfo/SetDefault/" + second);
            var byDefault = WebHost.Get("api/DeliverInfo/Default/13800005709")["Data"];
            Assert.Equal(second, (int)byDefault["DeliverInfoID"]);
            // The default address comes back with a prefix in front of the building that was
            // entered.
            Assert.Equal("北京北京市二号楼", (string)byDefault["DeliverAddress"]);
            Assert.Equal(1, WebHost.Get("api/deliverInfo/ByUser/13800005709")["Data"].Count(d => (bool)d["IsDefalut"]));

            WebHost.Get("api/DeliverInfo/Remove/" + second);
            Assert.DoesNotContain(WebHost.Get("api/deliverInfo/ByUser/13800005709")["Data"], d => (int)d["DeliverInfoID"] == second);
            Assert.Equal(0, (int)WebHost.Get("api/DeliverInfo/Default/13800005709")["Code"]);
        }

        [Fact]
        public void ServicesAreListedByTheMerchantsPhone()
        {
            var answer = WebHost.Get("api/Service/ByMerchant/13900006789");

            // The titles must come back in exactly this order.
            Assert.Equal(new[] { "服务1", "服务2", "服务3", "服务4" }, answer["Data"].Select(s => (string)s["Title"]).ToArray());
            Assert.Equal(0, (int)WebHost.Get("api/Service/ByMerchant/100")["Code"]);
        }

        [Fact]
        public void TopAdvertsAreTheNewestWithTheirBanners()
        {
            var data = WebHost.Get("api/Advart/Top/2")["Data"];

            using (var db = WebHost.Db())
            {
                // The expected pair is the two highest AdvartIDs, and the banner URL is built from
                // the ID and the stored BannerExtName. For example, ID 7 with png gives
                // /Content/Advart/7.png.
                var newest = db.Advarts.OrderByDescending(a => a.AdvartID).Take(2).ToList();
                Assert.Equal(newest.Select(a => a.AdvartID), data.Select(a => (int)a["AdvartID"]));
                Assert.Equal("/Content/Advart/" + newest[0].AdvartID + "." + newest[0].BannerExtName, (string)data[0]["BannerURL"]);
            }
        }

        [Fact]
        public void IosCheckingIsOffByDefault()
        {
            Assert.False((bool)WebHost.Get("api/Version/IosChecking")["IosChecking"]);
        }
    }
}
