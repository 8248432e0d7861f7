/*
 * Exercises coupons, member cards, preorders, merchant accounts and remarks through the Web API.
 * Small helpers seed the rows each test needs straight into the database, and the tests then check
 * replies field by field and, where the API alone cannot show an effect, the stored rows. Each
 * test uses its own phone numbers, which keeps its merchants, users and their lists apart from
 * other tests' rows. Coupon and member endpoints answer with code, message and data, while the
 * rest answer with Code and Message.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using CommunityBackend.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// Coupons and member cards, preorders through the merchants' preorder hall, and remarks, as
    /// residents' and merchants' apps call them.
    /// </summary>
    public class CouponPreorderRemarkTests
    {
        /// <summary>
        /// Taking a coupon removes it from the ForGive list and gives the user one ticket. The
        /// first Use succeeds, a second Use gets the not-usable message, and the ticket then shows
        /// Finished.
        /// </summary>
        [Fact]
        public void CouponIsTakenListedAndUsedOnce()
        {
            int coupon = NewCoupon("13630000101", DateTime.Now.AddDays(10), 5);
            NewUser("13630000102");

            Assert.Equal(1, (int)WebHost.Get("api/Coupon/GetByUser/13630000102/" + coupon)["code"]);
            Assert.DoesNotContain(WebHost.Get("api/Coupon/ForGive/1/13630000102")["Coupons"], c => (int)c["CouponID"] == coupon);
            var ticket = Assert.Single(WebHost.Get("api/Coupon/User/13630000102/1/10/1")["Coupons"]);
            Assert.Equal(coupon, (int)ticket["CouponID"]);

            string use = "api/Coupon/Use/13630000102/" + (int)ticket["CouponTicketID"];
            Assert.Equal(1, (int)WebHost.Get(use)["code"]);
            Assert.Equal("优惠卷不可用!", (string)WebHost.Get(use)["message"]);
            Assert.True((bool)WebHost.Get("api/Coupon/User/13630000102/1/10/1")["Coupons"][0]["Finished"]);
            using (var db = WebHost.Db())
            {
                // The stock started at 5, and after one take and one use it is 4.
                Assert.Equal(4, db.Coupons.Find(coupon).Count);
            }
        }

        /// <summary>
        /// An expired coupon can still be taken with code 1 and is only refused at Use. A coupon
        /// with a stock of 0 is refused when taken, so the user's single ticket is the expired one.
        /// A ticket ID of 0 matches no ticket.
        /// </summary>
        [Fact]
        public void CouponsOutOfDateOrOutOfStockAreRefused()
        {
            int expired = NewCoupon("13630000111", DateTime.Now.AddDays(-1), 5);
            int none = NewCoupon("13630000113", DateTime.Now.AddDays(10), 0);
            NewUser("13630000112");

            Assert.Equal("优惠数量不够了。", (string)WebHost.Get("api/Coupon/GetByUser/13630000112/" + none)["message"]);
            Assert.Equal(1, (int)WebHost.Get("api/Coupon/GetByUser/13630000112/" + expired)["code"]);
            var ticket = Assert.Single(WebHost.Get("api/Coupon/User/13630000112/1/10/1")["Coupons"]);
            Assert.Equal("优惠卷已过期!", (string)WebHost.Get("api/Coupon/Use/13630000112/" + (int)ticket["CouponTicketID"])["message"]);
            Assert.Equal("优惠卷不存在!", (string)WebHost.Get("api/Coupon/Use/13630000112/0")["message"]);
        }

        /// <summary>
        /// Joining moves the card from AllCards to MyCards. The MyCards URL ending in 0 stays
        /// empty, while the one ending in 1 lists the card along with the MemberID that Quit takes.
        /// A second Quit of the same MemberID reports in data that the member no longer exists.
        /// </summary>
        [Fact]
        public void MemberCardIsJoinedListedAndQuit()
        {
            int card;
            using (var db = WebHost.Db())
            {
                // The card's merchant is unchecked, and joining still succeeds.
                var mc = new MemberCard { CardName = "卡", Merchant = NewMerchant(db, "13630000201", false), Eable = true, category = MemberCardCategory.Food };
                db.MemberCards.Add(mc);
                db.SaveChanges();
                card = mc.MemberCardID;
            }
            NewUser("13630000202");

            Assert.Equal(1, (int)WebHost.Get("api/Member/Join/13630000202/" + card)["code"]);
            Assert.DoesNotContain(WebHost.Get("api/Member/AllCards/13630000202")["cards"], c => (int)c["MemberCardID"] == card);
            Assert.Empty(WebHost.Get("api/Member/MyCards/13630000202/0")["cards"]);
            var mine = Assert.Single(WebHost.Get("api/Member/MyCards/13630000202/1")["cards"]);
            Assert.Equal(card, (int)mine["MemberCardID"]);

            Assert.Equal(1, (int)WebHost.Get("api/Member/Quit/" + (int)mine["MemberID"])["code"]);
            Assert.Empty(WebHost.Get("api/Member/MyCards/13630000202/1")["cards"]);
            Assert.Equal("会员不存在!", (string)WebHost.Get("api/Member/Quit/" + (int)mine["MemberID"])["data"]);
        }

        [Fact]
        public void PreorderIsPlacedAcceptedAndFinished()
        {
            int range = NewMerchantWithRange("13630000301", true);
            NewUser("13630000302");

            // A preorder placed before EnablePreorder is refused, and it never appears, since
            // GetPreorder later finds only the two placed after enabling.
            Assert.Equal("未启动预约！", (string)Place("13630000302", "13630000301", range)["Message"]);
            Assert.Equal(1, (int)WebHost.Get("api/Merchant/EnablePreorder/13630000301")["Code"]);
            Place("13630000302", "13630000301", range);
            Place("13630000302", "13630000301", range);
            var ids = WebHost.Get("api/Merchant/GetPreorder/13630000301")["Preorders"].Select(p => (int)p["PreorderID"]).ToArray();
            Assert.Equal(2, ids.Length);
            // The push log under App_Data must hold a description naming the second listed
            // preorder's ID.
            Assert.Contains("\"description\":\"预定单:" + ids[1] + "\"", File.ReadAllText(Path.Combine(WebHost.Root, "App_Data/umeng-push.log")));

            // Once the user cancels the second preorder, the paged merchant list shows only the
            // first. Accepting the first empties GetPreorder, so that list shows neither cancelled
            // nor accepted preorders.
            Assert.Equal(1, (int)WebHost.Get("api/Preorder/CancelByUser/13630000302/" + ids[1])["Code"]);
            Assert.Equal(new[] { ids[0] }, WebHost.Get("api/Merchant/GetPreorderByPage/13630000301/10/1")["Preorders"].Select(p => (int)p["PreorderID"]));
            Assert.Equal(1, (int)WebHost.Get("api/Merchant/AcceptPreorder/13630000301/" + ids[0])["Code"]);
            Assert.Empty(WebHost.Get("api/Merchant/GetPreorder/13630000301")["Preorders"]);
            Assert.Equal(1, (int)WebHost.Get("api/User/FinishPreorder/" + ids[0])["Code"]);

            Assert.Equal((int)PreorderStatus.Finished, (int)WebHost.Get("api/Preorder/" + ids[0])["Data"]["Status"]);
            // The user's list keeps both, the finished one first and then the cancelled one, and
            // the merchant's Total still counts both.
            Assert.Equal(new[] { (int)PreorderStatus.Finished, (int)PreorderStatus.Cancelled },
                WebHost.Get("api/Preorder/ByUser/13630000302/10/1")["Data"].Select(p => (int)p["Status"]));
            Assert.Equal(2, (int)WebHost.Get("api/Preorder/ByMerchant/13630000301/1/1")["Total"]);

            Assert.Equal(1, (int)WebHost.Get("api/Merchant/DisablePreorder/13630000301")["Code"]);
            // After DisablePreorder, the pending list is refused with a message rather than
            // returned empty.
            Assert.Equal("商家未开启预约!", (string)WebHost.Get("api/Merchant/GetPreorder/13630000301")["Message"]);
        }

        /// <summary>
        /// EnablePreorder for an unchecked merchant answers Code 10. A user other than the one who
        /// placed a preorder cannot cancel it, and a preorder can only be accepted while it waits,
        /// so a second Accept of the same ID is refused.
        /// </summary>
        [Fact]
        public void PreordersAreRefusedToUncheckedMerchantsAndOtherUsers()
        {
            NewMerchantWithRange("13630000311", false);
            Assert.Equal(10, (int)WebHost.Get("api/Merchant/EnablePreorder/13630000311")["Code"]);

            int range = NewMerchantWithRange("13630000312", true);
            NewUser("13630000313");
            NewUser("13630000314");
            WebHost.Get("api/Merchant/EnablePreorder/13630000312");
            Place("13630000313", "13630000312", range);
            int id = (int)WebHost.Get("api/Merchant/GetPreorder/13630000312")["Preorders"][0]["PreorderID"];

            Assert.Equal("只有下单的用户才能取消。", (string)WebHost.Get("api/Preorder/CancelByUser/13630000314/" + id)["Message"]);
            WebHost.Get("api/Merchant/AcceptPreorder/13630000312/" + id);
            Assert.Equal("订单只有在等待接受状态，才能接受。", (string)WebHost.Get("api/Merchant/AcceptPreorder/13630000312/" + id)["Message"]);
        }

        /// <summary>
        /// Disabling preorders does not stop the merchant accepting one placed while they were
        /// enabled, and the accepted preorder moves to ForExcute.
        /// </summary>
        [Fact]
        public void MerchantClosedForPreordersStillAcceptsThoseAlreadyPlaced()
        {
            int range = NewMerchantWithRange("13630000321", true);
            NewUser("13630000322");
            WebHost.Get("api/Merchant/EnablePreorder/13630000321");
            Place("13630000322", "13630000321", range);
            int id = (int)WebHost.Get("api/Merchant/GetPreorder/13630000321")["Preorders"][0]["PreorderID"];
            WebHost.Get("api/Merchant/DisablePreorder/13630000321");

            Assert.Equal(1, (int)WebHost.Get("api/Merchant/AcceptPreorder/13630000321/" + id)["Code"]);
            Assert.Equal((int)PreorderStatus.ForExcute, (int)WebHost.Get("api/Preorder/" + id)["Data"]["Status"]);
        }

        /// <summary>
        /// Update changes the nickname, refuses unknown fields and answers Code 0 for pwd; the
        /// later failed login with 3 confirms that the password did not change that way. ChangePwd
        /// from 1, the password NewMerchant sets, to 2 works, after which 3 fails and 2 signs in.
        /// </summary>
        [Fact]
        public void MerchantChangesItsDetailsAndPassword()
        {
            using (var db = WebHost.Db())
            {
                // NewMerchant only adds the merchant to the context, so this SaveChanges is what
                // stores it.
                NewMerchant(db, "13630000331", false);
                db.SaveChanges();
            }

            Assert.Equal(1, (int)WebHost.Get("api/Merchant/Update/13630000331/nickname/NewShop")["Code"]);
            Assert.Equal("NewShop", (string)WebHost.Get("api/Merchant/13630000331")["Merchant"]["nickname"]);
            Assert.Equal("不支持的修改项", (string)WebHost.Get("api/Merchant/Update/13630000331/color/red")["Message"]);

            Assert.Equal(0, (int)WebHost.Get("api/Merchant/Update/13630000331/pwd/3")["Code"]);

            Assert.Equal("旧密码不对！", (string)WebHost.Post("api/Merchant/ChangePwd/13630000331", new NameValueCollection { { "OldPwd", "x" }, { "NewPwd", "y" } })["Message"]);
            Assert.Equal(1, (int)WebHost.Post("api/Merchant/ChangePwd/13630000331", new NameValueCollection { { "OldPwd", "1" }, { "NewPwd", "2" } })["Code"]);
            Assert.Equal(0, (int)WebHost.Post("api/Merchant/Login/13630000331/0", new NameValueCollection { { "pwd", "3" } })["Code"]);
            Assert.Equal(1, (int)WebHost.Post("api/Merchant/Login/13630000331/0", new NameValueCollection { { "pwd", "2" } })["Code"]);
        }

        /// <summary>
        /// Seeds a finished preorder and a one-line sale order for the same user and merchant, so
        /// that both kinds of remark can be added.
        /// </summary>
        [Fact]
        public void RemarksAreAddedRepliedAndRead()
        {
            int preorder, order, detail, ware;
            using (var db = WebHost.Db())
            {
                var m = NewMerchant(db, "13630000401", true);
                var u = new User { phonenumber = "13630000402", communityID = 1 };
                var p = new Preorder { User = u, Mer = m, Status = PreorderStatus.Finished };
                var w = new Ware { Merchant = m, WareTypeID = 1, WareName = "货" };
                var so = new SaleOrder { Postor = u };
                var d = new SaleOrderDetail { Ware = w, WareCnt = 1 };
                // The detail is reachable only through the order's collection. Adding the preorder
                // and the sale order stores the user, merchant, ware and detail with them, and
                // their IDs are read after SaveChanges assigns them.
                so.SaleOrderDetails.Add(d);
                db.Preorders.Add(p);
                db.SaleOrders.Add(so);
                db.SaveChanges();
                preorder = p.PreorderID;
                order = so.SaleOrderID;
                detail = d.SaleOrderDetailID;
                ware = w.WareID;
            }

            var forPreorder = new NameValueCollection
            {
                { "PreorderID", preorder.ToString() }, { "Rate", "4" }, { "Content", "准时" }, { "UserPhonenum", "13630000402" }
            };
            var forSale = new NameValueCollection
            {
                { "SaleOrderID", order.ToString() }, { "SaleOrderDetailID", detail.ToString() }, { "Rate", "2" }, { "Content", "一般" }, { "UserPhonenum", "13630000402" }
            };
            // Each remark is accepted once; a repeat is refused with its own message for the
            // preorder and for the sale order line.
            Assert.Equal(1, (int)WebHost.Post("api/Remark/AddForPreorder", forPreorder)["Code"]);
            Assert.Equal(1, (int)WebHost.Post("api/Remark/AddForSale", forSale)["Code"]);
            Assert.Equal("该预约已评价，不能重复评价。", (string)WebHost.Post("api/Remark/AddForPreorder", forPreorder)["Message"]);
            Assert.Equal("该商品已评价，不能重复评价。", (string)WebHost.Post("api/Remark/AddForSale", forSale)["Message"]);

            var remark = WebHost.Get("api/Remark/GetByPreorder/" + preorder)["Remark"];
            Assert.Equal("准时", (string)remark["Content"]);
            Assert.Equal("一般", (string)Assert.Single(WebHost.Get("api/Remark/GetByWare/" + ware + "/10/1")["Remarks"])["Content"]);
            // Both the merchant's list and the user's list hold both remarks, while the merchant
            // URL ending in 1 reports a Count of 1.
            Assert.Equal(2, WebHost.Get("api/Remark/GetByMerchant/13630000401/10")["Remarks"].Count());
            Assert.Equal(1, (int)WebHost.Get("api/Remark/GetByMerchant/13630000401/10/1")["Count"]);
            Assert.Equal(2, WebHost.Get("api/Remark/GetByUser/13630000402/10")["Remarks"].Count());
            using (var db = WebHost.Db())
            {
                var m = db.GetMerchant("13630000401");
                // The merchant's rate is the mean of the two rates, (4 + 2) / 2 = 3.0, over a
                // RateCnt of 2. The ware's rate is its single sale remark's 2, and the preorder
                // and the sale line are both marked as remarked.
                Assert.Equal(new[] { 3.0, 2 }, new[] { m.Rate, m.RateCnt });
                Assert.Equal(PreorderStatus.Remarked, db.Preorders.Find(preorder).Status);
                Assert.True(db.SaleOrderDetails.Find(detail).IsRemarked);
                Assert.Equal(2.0, db.Wares.Find(ware).Rate);
            }

            // A remark takes only one reply: a second is refused, and GetReplies still returns the
            // first text.
            string reply = "api/Remark/Reply/" + (int)remark["RemarkID"];
            Assert.Equal(1, (int)WebHost.Post(reply, new NameValueCollection { { "Reply", "谢谢" } })["Code"]);
            Assert.Equal("评介只能回复一次。", (string)WebHost.Post(reply, new NameValueCollection { { "Reply", "再谢" } })["Message"]);
            Assert.Equal("谢谢", (string)WebHost.Get("api/Remark/GetReplies/" + (int)remark["RemarkID"])["Result"]);
        }

        /// <summary>
        /// Posts a preorder for the given range with the user's phone as the contact phone. The
        /// reply is returned so that callers can read refusals.
        /// </summary>
        static JObject Place(string user, string merchant, int range)
        {
            return WebHost.Post("api/Preorder/Place/" + user + "/" + merchant, new NameValueCollection
            {
                { "PreorderRange", range.ToString() }, { "Preorderer", "张" }, { "Phone", user }, { "Address", "1号楼" }
            });
        }

        /// <summary>
        /// The user is saved at once, so it exists before any API call names its phone.
        /// </summary>
        static void NewUser(string phone)
        {
            using (var db = WebHost.Db())
            {
                db.Users.Add(new User { phonenumber = phone, communityID = 1 });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Adds a merchant to the given context without saving and returns the tracked entity, so
        /// callers can attach rows to it and must call SaveChanges themselves. The nickname is the
        /// phone and the password is 1.
        /// </summary>
        static Merchant NewMerchant(CommunityEntities db, string phone, bool check)
        {
            return db.Merchants.Add(new Merchant { phonenumber = phone, password = "1", nickname = phone, ServiceTypeID = 1, Checked = check });
        }

        /// <summary>
        /// A new merchant with one preorder range, 8:00 to 10:00; gives the range's ID.
        /// </summary>
        static int NewMerchantWithRange(string phone, bool check)
        {
            using (var db = WebHost.Db())
            {
                var range = new PreorderRange { ForMerchant = NewMerchant(db, phone, check), RangeStart = TimeSpan.FromHours(8), RangeEnd = TimeSpan.FromHours(10) };
                db.PreorderRanges.Add(range);
                db.SaveChanges();
                return range.PreorderRangeID;
            }
        }

        /// <summary>
        /// A new merchant's food coupon of 10, valid until the date given; gives its ID.
        /// </summary>
        static int NewCoupon(string merchant, DateTime until, int count)
        {
            using (var db = WebHost.Db())
            {
                // The count sets the coupon's stock, and the coupon's merchant is created
                // unchecked.
                var coupon = new Coupon { Merchant = NewMerchant(db, merchant, false), Sum = 10, Count = count, UntilDate = until, category = CouponCategory.Food };
                db.Coupons.Add(coupon);
                db.SaveChanges();
                return coupon.CouponID;
            }
        }
    }
}
