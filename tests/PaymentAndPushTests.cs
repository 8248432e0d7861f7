/*
 * Makes users, craftsmen, repair orders and sale orders straight in the database, then drives the
 * payment, withdraw, repair order, preorder and system message routes over HTTP and checks stored
 * rows, notification replies and the push log. The verify flags, the repair hall and its closing
 * live inside the running site, so InHost writes a small handler page into the site root and sends
 * it queries that HostDomainHandler carries out there. Tests that turn verification on turn it off
 * again in a finally block, because the flags stay set for every later request. Pushes are read
 * back from a log file of JSON lines, filtered by alias type and numeric ID.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using CommunityBackend.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// Payments and their notifications, the pushes of UMengPushTool and the closing of the repair
    /// hall.
    /// </summary>
    public class PaymentAndPushTests
    {
        [Fact]
        public void ChargeAndMarginPaymentsAreMadeUnpaid()
        {
            int user = NewUser("13650000001", OSType.Android);
            int craftman = NewCraftman("13650000002", 1, OSType.Android);
            int order = NewOrder(user, RepairOrderStatus.ForToPay, DateTime.Now);

            // This route takes the amount in yuan: 12.5 becomes a Sum of 12.5m.
            int userCharge = (int)WebHost.Get("api/Pay/MakeUserChargePayment/13650000001/12.5")["Data"]["PaymentID"];
            int craftmanCharge = (int)WebHost.Get("api/Pay/MakeCraftmanChargePayment/13650000002/20")["Data"]["PaymentID"];
            int margin = (int)WebHost.Get("api/Pay/MakeRepairMarginPayment/" + order + "/30")["Data"]["PaymentID"];
            // The WeiXin route takes cents: 2550 is stored as a Sum of 25.5m with method WeiXin.
            int byWeixin = (int)WebHost.Get("api/Craftman/Pay/WeiXin/13650000002/2550")["Payment"]["PaymentID"];

            using (var db = WebHost.Db())
            {
                var u = db.Payments.Find(userCharge);
                // A made payment only waits for a notification, so Finished is false for each of
                // these.
                Assert.Equal(new object[] { user, PayType.UserPay, 12.5m, false }, new object[] { u.UserID, u.type, u.Sum, u.Finished });
                var c = db.Payments.Find(craftmanCharge);
                Assert.Equal(new object[] { craftman, 20m, false }, new object[] { c.CraftmanID, c.Sum, c.Finished });
                var m = db.Payments.Find(margin);
                Assert.Equal(new object[] { order, PayType.RepairOrderMargin, 30m, false }, new object[] { m.RepairOrderID, m.type, m.Sum, m.Finished });
                // Making the margin payment also writes its amount onto the repair order.
                Assert.Equal(30m, db.RepairOrders.Find(order).Sum);
                var w = db.Payments.Find(byWeixin);
                Assert.Equal(new object[] { craftman, 25.5m, PayMethod.WeiXin, false }, new object[] { w.CraftmanID, w.Sum, w.method, w.Finished });
            }
            Assert.Equal("用户不存在!", (string)WebHost.Get("api/Pay/MakeUserChargePayment/13659999999/1")["Message"]);
            Assert.Equal("手艺人不存在!", (string)WebHost.Get("api/Pay/MakeCraftmanChargePayment/13659999999/1")["Message"]);
            // No repair order has ID 0, so this shows the missing-order answer.
            Assert.Equal("修理单不存在!", (string)WebHost.Get("api/Pay/MakeRepairMarginPayment/0/1")["Message"]);
        }

        [Fact]
        public void WeChatPreordersAreSignedForTheRightAppAndGetNoPrepayId()
        {
            int user = NewUser("13650000011", OSType.Android);
            NewCraftman("13650000012", 1, OSType.Android);
            int order = NewOrder(user, RepairOrderStatus.ForToPay, DateTime.Now);
            int sale = NewSaleOrder(user, 88);
            // PaymentID is read as a string here because it goes straight into routes and trade
            // numbers.
            string userCharge = (string)WebHost.Get("api/Pay/MakeUserChargePayment/13650000011/5")["Data"]["PaymentID"];
            string craftmanCharge = (string)WebHost.Get("api/Pay/MakeCraftmanChargePayment/13650000012/6")["Data"]["PaymentID"];
            string margin = (string)WebHost.Get("api/Pay/MakeRepairMarginPayment/" + order + "/7")["Data"]["PaymentID"];

            // Each pair is a preorder route and the app ID its answer must carry: the craftsman
            // charge is signed for the craftsman app, the sale order, user charge and margin for
            // the user app.
            foreach (var query in new[]
            {
                new[] { "api/Pay/QueryWXSOPreorder/" + sale, "YOUR_USER_WX_APP_ID" },
                new[] { "api/Pay/UserRechargePreorder/13650000011/" + userCharge, "YOUR_USER_WX_APP_ID" },
                new[] { "api/Pay/CraftmanRechargePreorder/13650000012/" + craftmanCharge, "YOUR_CRAFTMAN_WX_APP_ID" },
                new[] { "api/Pay/RepairOrderMarginPreorder/" + order + "/" + margin, "YOUR_USER_WX_APP_ID" }
            })
            {
                var data = WebHost.Get(query[0])["Data"];
                Assert.Equal(query[1], (string)data["appid"]);
                // package comes back empty, and paySign is 32 uppercase hex digits, the X2 form of
                // an MD5 digest.
                Assert.Equal("", (string)data["package"]);
                Assert.Matches("^[0-9A-F]{32}$", (string)data["paySign"]);
            }
            // Users' and craftsmen's preorders at once: each answer keeps its own app, nonce and timestamp.
            var answers = Enumerable.Range(0, 400).AsParallel().WithDegreeOfParallelism(16).Select(i => i % 2 == 0
                ? new { app = "USER", data = WebHost.Get("api/Pay/UserRechargePreorder/13650000011/" + userCharge)["Data"] }
                : new { app = "CRAFTMAN", data = WebHost.Get("api/Pay/CraftmanRechargePreorder/13650000012/" + craftmanCharge)["Data"] }).ToList();
            // Even indexes ask for a user preorder and odd ones for a craftsman preorder, 200 of
            // each, 16 at a time; all 400 nonceStr values must differ, so no two answers may share
            // a nonce even when made at once.
            Assert.Equal(400, answers.Select(a => (string)a.data["nonceStr"]).Distinct().Count());
            foreach (var a in answers)
            {
                // Each answer must carry the app ID of its own kind, never the other one's.
                Assert.Equal("YOUR_" + a.app + "_WX_APP_ID", (string)a.data["appid"]);
                // The fields are listed alphabetically with the kind's app ID, the answer's own
                // nonce and timestamp and the kind's merchant ID and key; the package part is
                // Sign=WXPay, not the empty package returned.
                string signed = "appid=YOUR_" + a.app + "_WX_APP_ID&noncestr=" + a.data["nonceStr"] + "&package=Sign=WXPay&partnerid=YOUR_" + a.app + "_WX_MCH_ID&timestamp=" + a.data["timestamp"] + "&key=YOUR_" + a.app + "_WX_APP_KEY";
                using (var md5 = MD5.Create())
                {
                    // paySign must be the MD5 of that UTF-8 string as uppercase hex, so a nonce,
                    // timestamp or key mixed in from another request breaks the match.
                    Assert.Equal(string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(signed)).Select(b => b.ToString("X2"))), (string)a.data["paySign"]);
                }
            }
            // Missing sale and repair orders answer in Message.
            Assert.Equal("销售单不存在!", (string)WebHost.Get("api/Pay/QueryWXSOPreorder/0")["Message"]);
            Assert.Equal("修理单不存在!", (string)WebHost.Get("api/Pay/RepairOrderMarginPreorder/0/" + margin)["Message"]);
        }

        [Fact]
        public void NotificationsNotVerifiedOrOfUnpaidTradesChangeNothing()
        {
            int user = NewUser("13650000021", OSType.Android);
            int craftman = NewCraftman("13650000022", 1, OSType.Android);
            int order = NewOrder(user, RepairOrderStatus.ForToPay, DateTime.Now);
            int sale = NewSaleOrder(user, 88);
            string userCharge = (string)WebHost.Get("api/Pay/MakeUserChargePayment/13650000021/5")["Data"]["PaymentID"];
            string craftmanCharge = (string)WebHost.Get("api/Pay/MakeCraftmanChargePayment/13650000022/6")["Data"]["PaymentID"];
            string margin = (string)WebHost.Get("api/Pay/MakeRepairMarginPayment/" + order + "/7")["Data"]["PaymentID"];

            // With verification off every Alipay notice is answered fail, even with a trade number
            // and price that match the payment.
            Assert.Equal("fail", Alipay("NotifyUserChargeByAlipay", userCharge, "5"));
            Assert.Equal("fail", Alipay("NotifyCraftmanChargeByAlipay", craftmanCharge, "6"));
            Assert.Equal("fail", Alipay("NotifyRepairMarginByAlipay", margin, "7"));
            Assert.Equal("fail", Alipay("NotifySaleOrderPaidByAlipay", sale.ToString(), "88"));
            // WeChat trade numbers carry a prefix per kind: UR_PaymentID-, CR_PaymentID- and
            // RO_PaymentID- before the payment ID, SaleOrderNO- before the sale order ID.
            foreach (var notify in new[]
            {
                new[] { "NotifyUserRechangePaidByWX", "UR_PaymentID-" + userCharge },
                new[] { "NotifyCraftmanRechangePaidByWX", "CR_PaymentID-" + craftmanCharge },
                new[] { "NotifyRepairMarginByWeiXin", "RO_PaymentID-" + margin },
                new[] { "NotifySaleOrderPaidByWX", "SaleOrderNO-" + sale }
            })
            {
                // Unverified WeChat notices get exactly this FAILED XML.
                Assert.Equal("<xml><return_code><![CDATA[FAILED]]></return_code><return_msg><![CDATA[Sign is false]]></return_msg></xml>", WeChat(notify[0], notify[1], "500"));
            }
            // Verified now, but the statuses say the trade is unpaid or closed; each notice is
            // still answered success, yet none may change anything.
            InHost("verify=true");
            try
            {
                Assert.Equal("success", Alipay("NotifyUserChargeByAlipay", userCharge, "5", "WAIT_BUYER_PAY"));
                Assert.Equal("success", Alipay("NotifyCraftmanChargeByAlipay", craftmanCharge, "6", "WAIT_BUYER_PAY"));
                Assert.Equal("success", Alipay("NotifyRepairMarginByAlipay", margin, "7", "TRADE_CLOSED"));
                Assert.Equal("success", Alipay("NotifySaleOrderPaidByAlipay", sale.ToString(), "88", "TRADE_CLOSED"));
            }
            finally
            {
                // Turned off in finally so a failed assertion cannot leave verification on for
                // other tests.
                InHost("verify=false");
            }

            using (var db = WebHost.Db())
            {
                // Nothing moved: no payment of these two is finished, both balances are 0, the
                // repair order is still ForToPay and the sale order still Placed.
                Assert.DoesNotContain(db.Payments.Where(p => p.UserID == user || p.CraftmanID == craftman).ToList(), p => p.Finished);
                Assert.Equal(0m, db.Users.Find(user).MoneyBalance);
                Assert.Equal(0m, db.Craftmen.Find(craftman).MoneyBalance);
                Assert.Equal(RepairOrderStatus.ForToPay, db.RepairOrders.Find(order).Status);
                Assert.Equal(SaleOrderStatus.Placed, db.SaleOrders.Find(sale).Status);
            }
        }

        [Fact]
        public void VerifiedNotificationsMarkThePaymentPaidAndMoveTheOrderOrBalanceOn()
        {
            int user = NewUser("13650000031", OSType.Android);
            int craftman = NewCraftman("13650000032", 1, OSType.Android);
            int[] orders = { NewOrder(user, RepairOrderStatus.ForToPay, DateTime.Now), NewOrder(user, RepairOrderStatus.ForToPay, DateTime.Now) };
            int[] sales = { NewSaleOrder(user, 88), NewSaleOrder(user, 99) };
            // Makes a payment through the route and returns its PaymentID as a string.
            Func<string, string> make = path => (string)WebHost.Get(path)["Data"]["PaymentID"];
            string[] userCharges = { make("api/Pay/MakeUserChargePayment/13650000031/5"), make("api/Pay/MakeUserChargePayment/13650000031/8") };
            string[] craftmanCharges = { make("api/Pay/MakeCraftmanChargePayment/13650000032/6"), make("api/Pay/MakeCraftmanChargePayment/13650000032/9") };
            string[] margins = { make("api/Pay/MakeRepairMarginPayment/" + orders[0] + "/7"), make("api/Pay/MakeRepairMarginPayment/" + orders[1] + "/7") };

            InHost("verify=true");
            try
            {
                // The same Alipay notice arrives twice; both are answered success but the charge
                // counts once.
                Assert.Equal("success", Alipay("NotifyUserChargeByAlipay", userCharges[0], "5"));
                Assert.Equal("success", Alipay("NotifyUserChargeByAlipay", userCharges[0], "5"));
                Assert.Equal("success", Alipay("NotifyCraftmanChargeByAlipay", craftmanCharges[0], "6"));
                Assert.Equal("success", Alipay("NotifyRepairMarginByAlipay", margins[0], "7"));
                Assert.Equal("success", Alipay("NotifySaleOrderPaidByAlipay", sales[0].ToString(), "88"));
                // WeChat settles the second payments; total_fee is in cents, so 800 matches the 8
                // yuan charge and 9900 the sale of 99.
                Assert.Contains("SUCCESS", WeChat("NotifyUserRechangePaidByWX", "UR_PaymentID-" + userCharges[1], "800"));
                Assert.Contains("SUCCESS", WeChat("NotifyCraftmanRechangePaidByWX", "CR_PaymentID-" + craftmanCharges[1], "900"));
                Assert.Contains("SUCCESS", WeChat("NotifyRepairMarginByWeiXin", "RO_PaymentID-" + margins[1], "700"));
                Assert.Contains("SUCCESS", WeChat("NotifySaleOrderPaidByWX", "SaleOrderNO-" + sales[1], "9900"));
                // Even verified, a notice for payment 0, which does not exist, is answered fail.
                Assert.Equal("fail", Alipay("NotifyUserChargeByAlipay", "0", "5"));
            }
            finally
            {
                InHost("verify=false");
            }

            using (var db = WebHost.Db())
            {
                // Every payment of the two is now finished.
                Assert.DoesNotContain(db.Payments.Where(p => p.UserID == user || p.CraftmanID == craftman).ToList(), p => !p.Finished);
                // 5 from the repeated Alipay notice counted once plus 8 by WeChat gives 13;
                // counting the repeat would give 18.
                Assert.Equal(13m, db.Users.Find(user).MoneyBalance);
                // 6 by Alipay plus 9 by WeChat gives 15.
                Assert.Equal(15m, db.Craftmen.Find(craftman).MoneyBalance);
                // A paid margin moves each repair order from ForToPay to Repairing.
                Assert.All(orders, o => Assert.Equal(RepairOrderStatus.Repairing, db.RepairOrders.Find(o).Status));
                Assert.All(sales, s => Assert.Equal(SaleOrderStatus.Paid, db.SaleOrders.Find(s).Status));
                // No payment was made for the sale orders before the notices, yet each now has
                // one, with the method of the notice that paid it and the type UserPaySaleOrder.
                Assert.Equal(new[] { PayMethod.Alipay, PayMethod.WeiXin }, sales.Select(s => db.GetPaymentBySaleOrderID(s).method).ToArray());
                Assert.All(sales, s => Assert.Equal(PayType.UserPaySaleOrder, db.GetPaymentBySaleOrderID(s).type));
            }
        }

        [Fact]
        public void WithdrawRequestsAreFiledAndPaymentHistoriesListFinishedPayments()
        {
            int user = NewUser("13650000041", OSType.Android);
            int craftman = NewCraftman("13650000042", 1, OSType.Android);

            // Each withdraw request is filed with its sum and account details; users give bank
            // fields, craftsmen an Alipay account.
            Assert.Equal(1, (int)WebHost.Post("api/Pay/WithdrawRequestForUser", new NameValueCollection { { "UserPhone", "13650000041" }, { "Sum", "50" }, { "BankAccName", "张三" }, { "BankAccount", "6222" }, { "OpenBank", "工行" } })["Code"]);
            Assert.Equal(1, (int)WebHost.Post("api/Pay/WithdrawRequestForCraftman", new NameValueCollection { { "CraftmanPhone", "13650000042" }, { "Sum", "30" }, { "Alipay", "a@b.c" } })["Code"]);
            // Unknown phone numbers are refused in Message for both kinds.
            Assert.Equal("用户不存在!", (string)WebHost.Post("api/Pay/WithdrawRequestForUser", new NameValueCollection { { "UserPhone", "13659999999" }, { "Sum", "1" } })["Message"]);
            Assert.Equal("手艺人不存在!", (string)WebHost.Post("api/Pay/WithdrawRequestForCraftman", new NameValueCollection { { "CraftmanPhone", "13659999999" }, { "Sum", "1" } })["Message"]);
            using (var db = WebHost.Db())
            {
                var byUser = db.WithdrawRequests.Single(w => w.UserID == user);
                Assert.Equal(new object[] { 50m, "张三", "6222", "工行" }, new object[] { byUser.Sum, byUser.BankAccName, byUser.BankAccount, byUser.OpenBank });
                var byCraftman = db.WithdrawRequests.Single(w => w.CraftmanID == craftman);
                Assert.Equal(new object[] { 30m, "a@b.c" }, new object[] { byCraftman.Sum, byCraftman.Alipay });

                // Three payments each for the user and the craftsman, sums 1, 2 and 3, with the
                // sum 2 left unfinished so the histories must skip it.
                foreach (var sum in new[] { 1m, 2m, 3m })
                {
                    db.Payments.Add(new Payment { UserID = user, Sum = sum, Brief = "u" + sum, Finished = sum != 2m });
                    db.Payments.Add(new Payment { CraftmanID = craftman, Sum = sum, Brief = "c" + sum, Finished = sum != 2m });
                }
                db.SaveChanges();
            }

            // The route reads phone, page size and page: with size 1, page 1 holds u3 and page 2
            // holds u1, so finished payments come newest first and Count is 2, the total of
            // finished ones.
            var userPage = WebHost.Get("api/User/PaymentHistory/13650000041/1/1");
            Assert.Equal(2, (int)userPage["Count"]);
            Assert.Equal("u3", (string)userPage["Payments"].Single()["Brief"]);
            Assert.Equal("u1", (string)WebHost.Get("api/User/PaymentHistory/13650000041/1/2")["Payments"].Single()["Brief"]);
            // The craftsman history uses other keys (TotalCnt, PayMents, bf) and lists c1 before
            // c3, oldest first; a page size of 5 fits both.
            var craftmanPage = WebHost.Get("api/Craftman/PaymentHistory/13650000042/5/1");
            Assert.Equal(2, (int)craftmanPage["TotalCnt"]);
            Assert.Equal(new[] { "c1", "c3" }, craftmanPage["PayMents"].Select(p => (string)p["bf"]).ToArray());
            // The user route answers in Message, the craftsman route in Msg.
            Assert.Equal("用户不存在!", (string)WebHost.Get("api/User/PaymentHistory/13659999999/1/1")["Message"]);
            Assert.Equal("手艺人不存在!", (string)WebHost.Get("api/Craftman/PaymentHistory/13659999999/1/1")["Msg"]);
        }

        [Fact]
        public void RepairOrderEventsArePushedToTheCraftsmenAndTheUser()
        {
            int user = NewUser("13650000051", OSType.iOS);
            int near = NewCraftman("13650000052", 1, OSType.Android);
            int other = NewCraftman("13650000053", 1, OSType.iOS);
            int otherTrade = NewCraftman("13650000054", 2, OSType.Android);
            int quiet = NewCraftman("13650000055", 1, OSType.Android, false);
            // All four craftsmen start work at one spot and the order is placed 0.001 degrees east
            // of it, within reach of them all, so only work type and NeedNotify decide who is
            // pushed.
            foreach (var phone in new[] { "13650000052", "13650000053", "13650000054", "13650000055" })
            {
                WebHost.Get("api/Craftman/StartWork/" + phone + "?lon=100.0&lat=30.0");
            }

            WebHost.Post("api/RepairOrder/Place/13650000051", new NameValueCollection { { "Address", "一号楼" }, { "Detail", "水管漏了" }, { "longitude", "100.001" }, { "latitude", "30.0" }, { "WorkType", "1" } });
            int order;
            using (var db = WebHost.Db())
            {
                order = db.RepairOrders.Where(r => r.UserID == user).Max(r => r.RepairOrderID);
            }
            // near uses Android and its push carries address and detail in payload.body.text;
            // other uses iOS and is checked by the description, 维修单: plus the order ID.
            Assert.Equal("地址:一号楼详情:水管漏了", (string)Pushes("CRAFTMAN", near).Single()["payload"]["body"]["text"]);
            Assert.Equal("维修单:" + order, (string)Pushes("CRAFTMAN", other).Single()["description"]);
            // otherTrade differs only by work type 2 and quiet only by NeedNotify false; neither
            // gets a push.
            Assert.Empty(Pushes("CRAFTMAN", otherTrade));
            Assert.Empty(Pushes("CRAFTMAN", quiet));

            WebHost.Get("api/Craftman/Apply/13650000052/" + order);
            WebHost.Get("api/Craftman/Apply/13650000053/" + order);
            // Each application pushes the user 维修工: plus the craftsman's ID, in the order they
            // applied.
            Assert.Equal(new[] { "维修工:" + near, "维修工:" + other }, Pushes("USER", user).Select(p => (string)p["description"]).ToArray());

            // The user picks near: near's Android push is titled as a win and other's iOS alert
            // reports the loss.
            WebHost.Get("api/User/RepairDeal/" + order + "/13650000052");
            Assert.Equal("维修单抢单成功", (string)Pushes("CRAFTMAN", near).Last()["payload"]["body"]["title"]);
            Assert.Equal("功夫人 - 维修单抢单失败！", (string)Pushes("CRAFTMAN", other).Last()["payload"]["aps"]["alert"]);
        }

        [Fact]
        public void PreordersAndSystemMessagesArePushed()
        {
            int user = NewUser("13650000061", OSType.Android);
            int quietUser = NewUser("13650000062", OSType.Android, false);
            int craftman = NewCraftman("13650000063", 1, OSType.iOS);
            int merchant, range;
            using (var db = WebHost.Db())
            {
                // The merchant is added already checked, with the phone type the pushes need.
                var m = new Merchant { phonenumber = "13650000064", password = "pw", nickname = "六四", StoreName = "六四店", ServiceTypeID = 1, communityID = 1, Checked = true, PhoneTypeByLogin = OSType.Android };
                db.Merchants.Add(m);
                // A preorder range from 8:00 to 10:00 belonging to that merchant.
                var r = new PreorderRange { RangeStart = TimeSpan.FromHours(8), RangeEnd = TimeSpan.FromHours(10), ForMerchant = m };
                db.PreorderRanges.Add(r);
                db.SaveChanges();
                merchant = m.MerchantID;
                range = r.PreorderRangeID;
            }
            // Preorders must be enabled for the merchant before any can be placed.
            Assert.Equal(1, (int)WebHost.Get("api/Merchant/EnablePreorder/13650000064")["Code"]);

            foreach (var phone in new[] { "13650000061", "13650000062" })
            {
                // Both users, the one with NeedNotify false too, place a preorder in that range.
                WebHost.Post("api/Preorder/Place/" + phone + "/13650000064", new NameValueCollection { { "PreorderRange", range.ToString() }, { "Preorderer", "王" }, { "Phone", phone }, { "Address", "二号楼" }, { "Comment", "上午" } });
            }
            // The merchant gets one push per preorder, so two.
            Assert.Equal(2, Pushes("MERCHANT", merchant).Count(p => (string)p["payload"]["body"]["title"] == "有人给你发预定单了"));
            using (var db = WebHost.Db())
            {
                // The merchant accepts every preorder it received.
                foreach (var preorder in db.Preorders.Where(p => p.MerchantID == merchant).ToList())
                {
                    WebHost.Get("api/Merchant/AcceptPreorder/13650000064/" + preorder.PreorderID);
                }
            }
            // Acceptance pushes 预定成功: plus the merchant's nickname 六四, not its store name, and
            // only to the user who wants notices.
            Assert.Equal("预定成功:六四", (string)Pushes("USER", user).Single()["description"]);
            Assert.Empty(Pushes("USER", quietUser));

            // The admin form takes one phone number of each kind and pushes the message to each.
            new Browser().Submit("SystemMsgs/Create", "SystemMsgs/Create", new NameValueCollection
            {
                { "Title", "停水通知" }, { "Content", "明天停水" }, { "UserPhonenum", "13650000061" }, { "CraftPhonenum", "13650000063" }, { "MerPhonenum", "13650000064" }
            });
            // The Android user gets the content as body text, with after_open set to go_app.
            Assert.Equal("明天停水", (string)Pushes("USER", user).Last()["payload"]["body"]["text"]);
            Assert.Equal("go_app", (string)Pushes("USER", user).Last()["payload"]["body"]["after_open"]);
            // The iOS craftsman gets a fixed alert, not the message text.
            Assert.Equal("功夫人 - 系统消息", (string)Pushes("CRAFTMAN", craftman).Single()["payload"]["aps"]["alert"]);
            // The merchant's description is the title, a blank line, then the content.
            Assert.Equal("停水通知\n\n明天停水", (string)Pushes("MERCHANT", merchant).Last()["description"]);

            // Editing the message changes it in place.
            int msg;
            using (var db = WebHost.Db())
            {
                msg = db.SystemMsgs.Single(m => m.Title == "停水通知").SystemMsgID;
            }
            // The edit form is resubmitted with the message's ID and new content.
            new Browser().Submit("SystemMsgs/Edit/" + msg, "SystemMsgs/Edit/" + msg, new NameValueCollection
            {
                { "SystemMsgID", msg.ToString() }, { "Title", "停水通知" }, { "Content", "后天停水" }, { "UserPhonenum", "13650000061" }
            });
            using (var db = WebHost.Db())
            {
                // Single on the title shows the edit changed the row rather than adding one.
                Assert.Equal("后天停水", db.SystemMsgs.Single(m => m.Title == "停水通知").Content);
            }
        }

        [Fact]
        public void ClosingTheHallSendsCraftsmenHomeAndCancelsOrdersWaitingTooLong()
        {
            int user = NewUser("13650000071", OSType.Android);
            NewCraftman("13650000072", 1, OSType.Android);
            // The craftsman starts work where NewOrder places every order.
            WebHost.Get("api/Craftman/StartWork/13650000072?lon=101.0&lat=31.0");
            // Two orders posted thirty days ago and one posted now, all waiting for applicants.
            int stale = NewOrder(user, RepairOrderStatus.ForApply, DateTime.Now.AddDays(-30));
            int staleMovedOn = NewOrder(user, RepairOrderStatus.ForApply, DateTime.Now.AddDays(-30));
            int fresh = NewOrder(user, RepairOrderStatus.ForApply, DateTime.Now);
            // Orders made straight in the database are not in the hall, so each is put there
            // through InHost.
            foreach (var order in new[] { stale, staleMovedOn, fresh })
            {
                InHost("hall=" + order);
            }
            // stale gets an applicant, staleMovedOn is set to Repairing in the database only, and
            // fresh is left alone.
            WebHost.Get("api/Craftman/Apply/13650000072/" + stale);
            using (var db = WebHost.Db())
            {
                db.RepairOrders.Find(staleMovedOn).Status = RepairOrderStatus.Repairing;
                db.SaveChanges();
            }

            // Closes the hall inside the site.
            InHost("close=1");

            // The craftsman who started work is no longer working.
            Assert.False((bool)WebHost.Get("api/Craftman/13650000072")["craftman"]["IsWorking"]);
            using (var db = WebHost.Db())
            {
                // Only the stale order still waiting is cancelled, even with an applicant; the
                // stale one already Repairing keeps that state and the fresh one keeps waiting.
                Assert.Equal(RepairOrderStatus.Cancelled, db.RepairOrders.Find(stale).Status);
                Assert.Equal(RepairOrderStatus.Repairing, db.RepairOrders.Find(staleMovedOn).Status);
                Assert.Equal(RepairOrderStatus.ForApply, db.RepairOrders.Find(fresh).Status);
            }
            // The cancelled order no longer takes applicants, while fresh still answers Code 1.
            Assert.Equal("维修单不在等待接单状态!", (string)WebHost.Get("api/RepairOrder/Applicants/" + stale)["Message"]);
            Assert.Equal(1, (int)WebHost.Get("api/RepairOrder/Applicants/" + fresh)["Code"]);
        }

        /// <summary>
        /// Adds a user in community 1 with the phone type and NeedNotify the push tests check; the
        /// ID is read after SaveChanges, once the database has assigned it.
        /// </summary>
        static int NewUser(string phone, OSType os, bool needNotify = true)
        {
            using (var db = WebHost.Db())
            {
                var user = new User { phonenumber = phone, nickname = phone.Substring(7), password = "pw", communityID = 1, PhoneTypeByLogin = os, NeedNotify = needNotify };
                db.Users.Add(user);
                db.SaveChanges();
                return user.UserID;
            }
        }

        /// <summary>
        /// Adds a craftsman the same way, with a work type that decides which repair orders reach
        /// it.
        /// </summary>
        static int NewCraftman(string phone, int workType, OSType os, bool needNotify = true)
        {
            using (var db = WebHost.Db())
            {
                var craftman = new Craftman { phonenumber = phone, nickname = phone.Substring(7), password = "pw", WorkType = workType, PhoneTypeByLogin = os, NeedNotify = needNotify };
                db.Craftmen.Add(craftman);
                db.SaveChanges();
                return craftman.CraftmanID;
            }
        }

        /// <summary>
        /// Adds a repair order at longitude 101.0, latitude 31.0 with the given status and post
        /// time, without putting it in the repair hall.
        /// </summary>
        static int NewOrder(int user, RepairOrderStatus status, DateTime postTime)
        {
            using (var db = WebHost.Db())
            {
                var order = new RepairOrder { UserID = user, Status = status, PostTime = postTime, Address = "三号楼", Detail = "修门", longitude = 101.0, latitude = 31.0 };
                db.RepairOrders.Add(order);
                db.SaveChanges();
                return order.RepairOrderID;
            }
        }

        /// <summary>
        /// Adds a sale order of the given sum for merchant 1; no status is set, and the
        /// notification tests expect it to read Placed.
        /// </summary>
        static int NewSaleOrder(int user, decimal sum)
        {
            using (var db = WebHost.Db())
            {
                var sale = new SaleOrder { UserID = user, MerchantID = 1, Sum = sum, DeliverAddress = "四号楼", Receiver = "李", ReceiverPhone = "1" };
                db.SaleOrders.Add(sale);
                db.SaveChanges();
                return sale.SaleOrderID;
            }
        }

        /// <summary>
        /// An Alipay notification of the trade number, price and trade status; the reply's text.
        /// </summary>
        static string Alipay(string action, string tradeNo, string price, string status = "TRADE_SUCCESS")
        {
            // The notice's trade number, price and status vary; sign and notify_id are fixed, and
            // whether it verifies follows the flag InHost sets.
            return Reply(WebHost.Send("POST", "api/Pay/" + action, new NameValueCollection
            {
                { "out_trade_no", tradeNo }, { "trade_no", "2016" }, { "trade_status", status }, { "price", price }, { "notify_id", "n1" }, { "sign", "s1" }
            }, null));
        }

        /// <summary>
        /// A successful WeChat pay notification of the trade number and fee in cents; the reply's text.
        /// </summary>
        static string WeChat(string action, string tradeNo, string totalFee)
        {
            // Both codes are SUCCESS, so only the verify flag and the payment's state decide the
            // answer.
            return Reply(WebHost.Send("POST", "api/Pay/" + action, new NameValueCollection
            {
                { "return_code", "SUCCESS" }, { "result_code", "SUCCESS" }, { "out_trade_no", tradeNo }, { "total_fee", totalFee }, { "sign", "s1" }
            }, null));
        }

        /// <summary>
        /// The text of a notification's reply, which the payment service reads only from a 200 OK.
        /// </summary>
        static string Reply(Reply reply)
        {
            // Failure answers arrive with status 200 too; only the body tells them apart.
            Assert.Equal(200, reply.Status);
            return reply.Body;
        }

        /// <summary>
        /// The posts of the push stand-in's log to one user, craftsman or merchant.
        /// </summary>
        static JObject[] Pushes(string aliasType, int id)
        {
            // Each log line is a JSON object whose post member is the sent request; alias_type
            // names the kind and alias holds the numeric ID.
            string log = Path.Combine(WebHost.Root, "App_Data", "umeng-push.log");
            // A missing log means no push yet and gives an empty array, so Assert.Empty holds
            // before the first push.
            return (File.Exists(log) ? File.ReadAllLines(log) : new string[0])
                .Select(line => (JObject)JObject.Parse(line)["post"])
                .Where(post => (string)post["alias_type"] == "QuameRio." + aliasType + "_ID" && (string)post["alias"] == id.ToString())
                .ToArray();
        }

        /// <summary>
        /// Runs the query in the program's application domain (see HostDomainHandler).
        /// </summary>
        static string InHost(string query)
        {
            string page = Path.Combine(WebHost.Root, "HostDomain.ashx");
            // Written once into the site root; the directive names HostDomainHandler so the site
            // runs it in its own application domain.
            if (!File.Exists(page))
            {
                File.WriteAllText(page, "<%@ WebHandler Language=\"C#\" Class=\"" + typeof(HostDomainHandler).FullName + "\" %>");
            }
            // Returns the handler's body, done when the query has been carried out.
            return WebHost.Send("GET", "HostDomain.ashx?" + query, null, null).Body;
        }
    }

    /// <summary>
    /// A handler the tests' site runs in the program's own application domain, where the stand-ins'
    /// test results and the repair hall live: verify=true|false sets Notify.TestVerifyResult and
    /// ResponseHandler.TestSignResult, hall=ID puts that stored order in the hall as the start
    /// does, close=1 runs RepairFair.Close.
    /// </summary>
    public class HostDomainHandler : IHttpHandler
    {
        /// <summary>
        /// No state is kept between requests, so one instance may serve them all.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            NameValueCollection query = context.Request.QueryString;
            // Each parameter is handled on its own and in this order, so one query may carry
            // several; bool.Parse accepts only true or false, in any case.
            if (query["verify"] != null)
            {
                // The Alipay and WeChat checks are set together to the same result.
                Com.Alipay.Notify.TestVerifyResult = WeiPay.ResponseHandler.TestSignResult = bool.Parse(query["verify"]);
            }
            if (query["hall"] != null)
            {
                // The order is read without tracking and handed to the hall; Single throws when no
                // order has that ID.
                using (var db = new CommunityEntities())
                {
                    int id = int.Parse(query["hall"]);
                    RepairFair.Instance().AddForApply(db.RepairOrders.AsNoTracking().Single(ro => ro.RepairOrderID == id));
                }
            }
            if (query["close"] != null)
            {
                // Runs the hall's closing, which cancels stale waiting orders and ends craftsmen's
                // work.
                RepairFair.Instance().Close();
            }
            // The body the tests read back from InHost.
            context.Response.Write("done");
        }
    }
}
