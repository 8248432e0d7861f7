/*
 * Tests repair orders end to end through WebHost routes, from both the user's and the craftsman's
 * side. Helpers insert users and craftsmen directly, read back the user's latest order by highest
 * ID, place quick orders from "longitude,latitude" strings, and read the push log. Each test works
 * at its own longitude (101 to 105) with its own phone numbers, so location queries near one
 * test's orders miss everyone else's. The full run moves an order from applying to confirming,
 * paying, repairing (set directly), work confirmation, finished and remarked, and checks the
 * payments and craftsman totals at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using CommunityBackend.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// Repair orders from the user's and the craftsman's side: placing, the repair hall of open
    /// orders and working craftsmen, applying, the deal, finishing and the remark. Each test works
    /// at its own place, far from the others' and the seeded orders.
    /// </summary>
    public class RepairOrderTests
    {
        /// <summary>
        /// The user goes into community 1 with no password, enough for the order routes used here.
        /// </summary>
        static void AddUser(string phone)
        {
            using (var db = WebHost.Db())
            {
                db.Users.Add(new User { phonenumber = phone, nickname = phone, communityID = 1 });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// WorkType 1 matches the orders placed with WorkType 1. The registration date decides
        /// whether the craftsman is still in the trial period.
        /// </summary>
        static void AddCraftman(string phone, DateTime registered)
        {
            using (var db = WebHost.Db())
            {
                db.Craftmen.Add(new Craftman { phonenumber = phone, nickname = phone, WorkType = 1, RegisterDate = registered });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// The highest RepairOrderID is the user's most recently placed order; Max throws if the
        /// user has no orders.
        /// </summary>
        static int LastOrderOf(string phone)
        {
            using (var db = WebHost.Db())
            {
                int userID = db.GetUser(phone).UserID;
                return db.RepairOrders.Where(ro => ro.UserID == userID).Max(ro => ro.RepairOrderID);
            }
        }

        /// <summary>
        /// Reads through a short-lived context, so only the scalar fields of the returned order are
        /// used after it is disposed.
        /// </summary>
        static RepairOrder Order(int id)
        {
            using (var db = WebHost.Db())
            {
                return db.RepairOrders.Find(id);
            }
        }

        /// <summary>
        /// "at" is "longitude,latitude", e.g. "101.0,30.0" becomes longitude "101.0" and latitude
        /// "30.0".
        /// </summary>
        static JObject QuickPlace(string phone, string at)
        {
            return WebHost.Post("api/RepairOrder/QuickPlace/" + phone, new NameValueCollection { { "Detail", "门锁坏了" }, { "longitude", at.Split(',')[0] }, { "latitude", at.Split(',')[1] } });
        }

        /// <summary>
        /// A missing log file yields an empty array, so push counts come out as zero instead of
        /// throwing.
        /// </summary>
        static string[] Pushes()
        {
            string log = Path.Combine(WebHost.Root, "App_Data/umeng-push.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        [Fact]
        public void UserPlacesOrdersWithAudioAndSeesThem()
        {
            AddUser("13640000101");
            AddCraftman("13640000102", DateTime.Now);
            var form = new NameValueCollection { { "Address", "一号楼" }, { "Detail", "水管漏水" }, { "longitude", "101.0" }, { "latitude", "30.0" }, { "WorkType", "1" } };
            var audio = new Dictionary<string, KeyValuePair<string, byte[]>> { { "audio", new KeyValuePair<string, byte[]>("a.mp3", new byte[] { 1, 2, 3 }) } };

            Assert.Equal(1, (int)JObject.Parse(WebHost.SendMultipart("api/RepairOrder/Place/13640000101", form, audio, null).Body)["Code"]);
            int placed = LastOrderOf("13640000101");
            var order = WebHost.Get("api/RepairOrder/" + placed)["Order"];
            Assert.Equal("水管漏水", (string)order["Detail"]);
            // The audio part is stored under Content/RepairAudio, named by the order's AudioId
            // with .mp3, and holds the same bytes that were sent.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(WebHost.Root, "Content/RepairAudio/" + (string)order["AudioId"] + ".mp3")));

            Assert.Equal(1, (int)JObject.Parse(WebHost.SendMultipart("api/RepairOrder/PlaceForOne/13640000101/13640000102", form, audio, null).Body)["Code"]);
            var forOne = Order(LastOrderOf("13640000101"));
            // Naming a craftsman at placing starts the order in ForConfirm with IsOneToOne set.
            Assert.Equal(RepairOrderStatus.ForConfirm, forOne.Status);
            Assert.True(forOne.IsOneToOne);
            Assert.Equal(1, (int)QuickPlace("13640000101", "101.0,30.0")["Code"]);

            // A filter of -1 returns all three orders; the second of them is the one-to-one order
            // and carries the named craftsman's phone as Repairer.
            var mine = WebHost.Get("api/User/RepairOrders/13640000101/-1")["RepairOrders"];
            Assert.Equal(3, mine.Count());
            Assert.Equal("13640000102", (string)mine[1]["Repairer"]);
            Assert.Equal(2, WebHost.Get("api/User/RepairOrders/13640000101/0")["RepairOrders"].Count());
            // None of the orders is finished, so all three count as not complete and the complete
            // history is empty.
            Assert.Equal(3, WebHost.Get("api/RepairOrder/UserHistoryForNotComplete/13640000101/10/1")["Orders"].Count());
            Assert.Empty(WebHost.Get("api/RepairOrder/UserHistoryForComplete/13640000101/10/1")["Orders"]);
        }

        [Fact]
        public void OnlyThePosterCancelsAndTheOrderLeavesTheHall()
        {
            AddUser("13640000201");
            AddUser("13640000202");
            QuickPlace("13640000201", "102.0,30.0");
            int id = LastOrderOf("13640000201");

            // Another user cannot cancel. Applicants answers code 1 before the cancel and code 6
            // after it.
            Assert.Equal("只有下单的用户才能取消。", (string)WebHost.Get("api/RepairOrder/Cancel/13640000202/" + id)["Message"]);
            Assert.Equal(1, (int)WebHost.Get("api/RepairOrder/Applicants/" + id)["Code"]);
            Assert.Equal(1, (int)WebHost.Get("api/RepairOrder/Cancel/13640000201/" + id)["Code"]);
            Assert.Equal(RepairOrderStatus.Cancelled, Order(id).Status);
            Assert.Equal(6, (int)WebHost.Get("api/RepairOrder/Applicants/" + id)["Code"]);
        }

        [Fact]
        public void CraftmanAtWorkCollectsNearOrdersAppliesAndAccepts()
        {
            AddUser("13640000301");
            AddCraftman("13640000302", DateTime.Now);
            QuickPlace("13640000301", "103.0,30.0");
            int near = LastOrderOf("13640000301");
            QuickPlace("13640000301", "103.0,31.0");

            // Before StartWork, collecting gets code 3. Once working at longitude 103.01, only the
            // order 0.01° away is returned, and the one a full degree north is left out.
            Assert.Equal(3, (int)WebHost.Get("api/Craftman/CollectOrder/13640000302?lon=103.01&lat=30.0")["Code"]);
            Assert.Equal(1, (int)WebHost.Get("api/Craftman/StartWork/13640000302?lon=103.01&lat=30.0")["Code"]);
            Assert.Equal(new[] { near }, WebHost.Get("api/Craftman/CollectOrder/13640000302?lon=103.01&lat=30.0")["Orders"].Select(o => (int)o["RepairOrderID"]));
            Assert.Equal(1, (int)WebHost.Get("api/Craftman/CollectOrderByPage/13640000302/5/1?lon=103.01&lat=30.0")["TotalCnt"]);

            // Applying moves the order to ForConfirm and makes this craftsman its only applicant;
            // ApplyOrders keys its entries by the order ID as a string.
            Assert.Equal(1, (int)WebHost.Get("api/Craftman/Apply/13640000302/" + near)["Code"]);
            Assert.Equal(RepairOrderStatus.ForConfirm, Order(near).Status);
            Assert.Equal("13640000302", (string)WebHost.Get("api/RepairOrder/Applicants/" + near)["Applicants"].Single()["phonenumber"]);
            Assert.NotNull(WebHost.Get("api/Craftman/ApplyOrders/13640000302")["Orders"][near.ToString()]);
            // QueryResult is 2 while the user has not yet chosen, 1 once the craftsman has the
            // order and 0 for an applicant who lost.
            Assert.Equal(2, (int)WebHost.Get("api/Craftman/QueryResult/13640000302/" + near)["Code"]);

            WebHost.Post("api/RepairOrder/QuickPlaceForOne/13640000301/13640000302", new NameValueCollection { { "Detail", "指定" }, { "longitude", "103.0" }, { "latitude", "30.0" } });
            int forOne = LastOrderOf("13640000301");
            // Accepting a one-to-one order moves it to ForToPay. A later decline returns 0 and
            // leaves that status unchanged.
            Assert.Equal(1, (int)WebHost.Get("api/Craftman/AcceptOrder/13640000302/" + forOne + "/true")["Code"]);
            Assert.Equal(RepairOrderStatus.ForToPay, Order(forOne).Status);
            Assert.Equal(0, (int)WebHost.Get("api/Craftman/AcceptOrder/13640000302/" + forOne + "/false")["Code"]);
            Assert.Equal(RepairOrderStatus.ForToPay, Order(forOne).Status);
            Assert.Equal(1, (int)WebHost.Get("api/Craftman/QueryResult/13640000302/" + forOne)["Code"]);

            Assert.Equal(1, (int)WebHost.Get("api/Craftman/StopWork/13640000302")["Code"]);
            // After StopWork, ApplyOrders answers code 3.
            Assert.Equal(3, (int)WebHost.Get("api/Craftman/ApplyOrders/13640000302")["Code"]);
        }

        [Fact]
        public void CraftmanPastTheTrialMustBeCertifiedToApply()
        {
            AddUser("13640000401");
            // Registered four months ago, this craftsman is past the trial, so applying is refused
            // and the order stays ForApply until Authenticated is set.
            AddCraftman("13640000402", DateTime.Now.AddMonths(-4));
            QuickPlace("13640000401", "104.0,30.0");
            int id = LastOrderOf("13640000401");
            WebHost.Get("api/Craftman/StartWork/13640000402?lon=104.0&lat=30.0");

            Assert.Equal("已过试用期，必须认证才能抢单！", (string)WebHost.Get("api/Craftman/Apply/13640000402/" + id)["Message"]);
            Assert.Equal(RepairOrderStatus.ForApply, Order(id).Status);
            using (var db = WebHost.Db())
            {
                db.GetCraftman("13640000402").Authenticated = true;
                db.SaveChanges();
            }
            Assert.Equal(1, (int)WebHost.Get("api/Craftman/Apply/13640000402/" + id)["Code"]);
        }

        [Fact]
        public void CraftmanProfileChangesAreSaved()
        {
            AddCraftman("13640000501", DateTime.Now);
            using (var db = WebHost.Db())
            {
                // The raw "old" password and the Auditing flag are set directly; ChangePwd must
                // accept the raw value, and ByID must report the flag.
                db.GetCraftman("13640000501").password = "old";
                db.GetCraftman("13640000501").Auditing = true;
                db.SaveChanges();
            }

            Assert.Equal(1, (int)WebHost.Get("api/Craftman/Update/13640000501/address/五号楼")["Code"]);
            Assert.Equal("不支持的修改项", (string)WebHost.Get("api/Craftman/Update/13640000501/bogus/1")["Message"]);
            // The field name goes in the path and the text is posted under "value".
            Assert.Equal(1, (int)WebHost.Post("api/Craftman/UpdateBrief/13640000501/brief", new NameValueCollection { { "value", "十年经验" } })["Code"]);
            Assert.Equal("旧密码不对！", (string)WebHost.Post("api/Craftman/ChangePwd/13640000501", new NameValueCollection { { "OldPwd", "wrong" }, { "NewPwd", "new" } })["Message"]);
            Assert.Equal(1, (int)WebHost.Post("api/Craftman/ChangePwd/13640000501", new NameValueCollection { { "OldPwd", "old" }, { "NewPwd", "new" } })["Code"]);
            using (var db = WebHost.Db())
            {
                var c = db.GetCraftman("13640000501");
                Assert.Equal(new[] { "五号楼", "十年经验" }, new[] { c.address, c.Brief });
                // The stored password differs from "new" but PasswordTool.Check accepts it.
                Assert.True(c.password != "new" && CommunityBackend.Tool.PasswordTool.Check(c.password, "new"));
                Assert.Equal("五号楼", (string)WebHost.Get("api/Craftman/ByID/" + c.CraftmanID)["craftman"]["address"]);
                Assert.True((bool)WebHost.Get("api/Craftman/ByID/" + c.CraftmanID)["craftman"]["Auditing"]);
            }
        }

        [Fact]
        public void FullRepairRunsFromPlaceToRemark()
        {
            AddUser("13640000601");
            AddCraftman("13640000602", DateTime.Now);
            AddCraftman("13640000603", DateTime.Now);
            // Both craftsmen start work near the order, the second 0.01° east of it, so both can
            // apply.
            WebHost.Get("api/Craftman/StartWork/13640000602?lon=105.0&lat=30.0");
            WebHost.Get("api/Craftman/StartWork/13640000603?lon=105.01&lat=30.0");
            QuickPlace("13640000601", "105.0,30.0");
            int id = LastOrderOf("13640000601");

            // A deal before anyone has applied is refused, because the order is not yet in
            // ForConfirm.
            Assert.Equal("订单只有在等待确认状态，才能成交。", (string)WebHost.Get("api/User/RepairDeal/" + id + "/13640000602")["Message"]);
            WebHost.Get("api/Craftman/Apply/13640000602/" + id);
            WebHost.Get("api/Craftman/Apply/13640000603/" + id);
            Assert.Equal(2, WebHost.Get("api/RepairOrder/Applicants/" + id)["Applicants"].Count());
            Assert.Equal(1, (int)WebHost.Get("api/User/RepairDeal/" + id + "/13640000602")["Code"]);
            // Exactly one push line is addressed by alias to the chosen craftsman's ID and carries
            // the success text.
            Assert.Equal(1, Pushes().Count(p => p.Contains("\"alias\":\"" + Order(id).CraftmanID + "\"") && p.Contains("抢单成功")));
            Assert.Equal(RepairOrderStatus.ForToPay, Order(id).Status);
            Assert.Equal(0, (int)WebHost.Get("api/Craftman/QueryResult/13640000603/" + id)["Code"]);

            // The margin is paid: the notification would set the sum and move the order on.
            using (var db = WebHost.Db())
            {
                var ro = db.RepairOrders.Find(id);
                // A Sum of 50 is the base for the balance check below.
                ro.Sum = 50;
                ro.Status = RepairOrderStatus.Repairing;
                db.SaveChanges();
            }
            // Finishing moves the order to ForConfirmWork, and the user's confirmation moves it to
            // WorkFinished, after which a remark is allowed.
            Assert.Equal(1, (int)WebHost.Get("api/Craftman/FinishOrder/" + id)["Code"]);
            Assert.Equal(RepairOrderStatus.ForConfirmWork, Order(id).Status);
            Assert.Equal(1, (int)WebHost.Get("api/User/FinishRepair/" + id)["Code"]);
            Assert.Equal(RepairOrderStatus.WorkFinished, Order(id).Status);
            var remark = new NameValueCollection { { "RepairOrderID", id.ToString() }, { "Rate", "4" }, { "Content", "修得好" }, { "UserPhonenum", "13640000601" } };
            Assert.Equal(1, (int)WebHost.Post("api/Remark/AddForRepair", remark)["Code"]);
            // A second remark on the same order is refused.
            Assert.Equal("该维修单已评价，不能重复评价。", (string)WebHost.Post("api/Remark/AddForRepair", remark)["Message"]);

            using (var db = WebHost.Db())
            {
                var c = db.GetCraftman("13640000602");
                var paid = db.Payments.Where(pm => pm.RepairOrderID == id).ToList();
                // Sorted by enum value, the order's payments are two UserPayRepairOrder rows and
                // one commission row.
                Assert.Equal(new[] { PayType.UserPayRepairOrder, PayType.UserPayRepairOrder, PayType.ChargeRepairOrderCommission }, paid.Select(pm => pm.type).OrderBy(t => t).ToArray());
                // The balance is the sum minus the commission, e.g. a commission of 5 leaves 45.
                Assert.Equal(50m - paid.Single(pm => pm.type == PayType.ChargeRepairOrderCommission).Sum, c.MoneyBalance);
                // A single rating of 4 gives a Rate of 4.0, with one rating and one order counted.
                Assert.Equal(new object[] { 4.0, 1, 1 }, new object[] { c.Rate, c.RateCnt, c.OrderCnt });
            }
            Assert.Equal(RepairOrderStatus.Remarked, Order(id).Status);
            Assert.Equal("13640000602", (string)WebHost.Get("api/Remark/GetByRepair/" + id)["Remark"]["ServPhonenum"]);
            Assert.Equal("修得好", (string)WebHost.Get("api/Remark/GetByCraftman/13640000602/5")["Remarks"].Single()["Content"]);
            Assert.Equal(1, (int)WebHost.Get("api/Remark/GetByCraftman/13640000602/10/1")["Count"]);
            Assert.Equal(id, (int)WebHost.Get("api/RepairOrder/Craftman/13640000602/10/1")["Orders"].Single()["RepairOrderID"]);
            Assert.Equal(id, (int)WebHost.Get("api/RepairOrder/UserHistoryForComplete/13640000601/10/1")["Orders"].Single()["RepairOrderID"]);
        }
    }
}
