/*
 * Checks stores, wares, the mall's nearby stores, preorder merchants, favourites, the cart and
 * sale orders through the web host's routes, with a few checks made straight on the database or on
 * a Mall object. Tests set up their own rows, either through WebHost.Db or the sign-up routes, and
 * otherwise lean on the seeded data: the user 13800000123, the merchant 13900006789, merchant 2,
 * and the wares 9, 10 and 11. Responses are read as JSON tokens, and Ids turns a list into the ids
 * it holds, keeping their order, so that order can be asserted.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CommunityBackend.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// Stores and wares, the nearby stores of the mall, the merchants open for preorders,
    /// favourites, the shopping cart and sale orders.
    /// </summary>
    public class StoreAndShoppingTests
    {
        /// <summary>
        /// Inserts a bare user in community 1 straight into the database and returns the phone for
        /// use in route paths; each test passes its own number.
        /// </summary>
        static string NewUser(string phonenum)
        {
            using (var db = WebHost.Db())
            {
                db.Users.Add(new User { phonenumber = phonenum, communityID = 1 });
                db.SaveChanges();
            }
            return phonenum;
        }

        /// <summary>
        /// Keeps the order of the JSON list, so the assertions that compare against its result also
        /// check the order of the response.
        /// </summary>
        static int[] Ids(JToken list, string key)
        {
            return list.Select(t => (int)t[key]).ToArray();
        }

        [Fact]
        public void StoreShowsItsWaresAndTheMallListsTheStoresNearby()
        {
            using (var db = WebHost.Db())
            {
                var m = db.Merchants.Single(x => x.phonenumber == "13900006789");
                // The merchant's two newest wares by AddDate; the route asked for 1 and 2 must
                // answer exactly these, in this order.
                var newest = db.Wares.Where(w => w.MerchantID == m.MerchantID).OrderByDescending(w => w.AddDate).Select(w => w.WareID).Take(2).ToArray();
                Assert.Equal(m.StoreName, (string)WebHost.Get("api/Store/" + m.MerchantID)["Obj"]["StoreName"]);
                Assert.Equal(newest, Ids(WebHost.Get("api/Store/GetWares/" + m.MerchantID + "/1/2")["Obj"], "WareID"));
                // An id with no merchant behind it answers Code 0.
                Assert.Equal(0, (int)WebHost.Get("api/Store/999999")["Code"]);

                // The mall holds the stores from the start of the program, nearest first.
                string at = "?lon=" + m.longitude + "&lat=" + m.latitude;
                var near = WebHost.Get("api/User/GetStores/13800000123" + at)["Stores"];
                Assert.Contains(m.MerchantID, Ids(near, "MerchantID"));
                Assert.True(near.Count() > 1);
                // The distances must already be in ascending order, i.e. nearest first.
                Assert.Equal(near.Select(s => (double)s["distance"]).OrderBy(d => d), near.Select(s => (double)s["distance"]));
                Assert.Equal(new[] { m.MerchantID }, Ids(WebHost.Get("api/Store/Search/" + m.StoreName + at)["Obj"], "MerchantID"));
                var nearIds = Ids(near, "MerchantID");
                // The name filter runs in the database; after ToList the nearby-store filter runs
                // in memory. The expected result is the matches from nearby stores, highest WareID
                // first.
                var wares = db.Wares.Where(w => w.WareName.Contains("商品")).ToList().Where(w => nearIds.Contains(w.MerchantID)).Select(w => w.WareID).OrderByDescending(id => id);
                Assert.Equal(wares, Ids(WebHost.Get("api/Ware/Search/商品" + at)["Wares"], "WareID"));
                // From longitude 0, latitude 0 no store counts as nearby.
                Assert.Empty(WebHost.Get("api/User/GetStores/13800000123?lon=0&lat=0")["Stores"]);
            }
        }

        [Fact]
        public void NearbyStoresKeepTheDistancesOfTheirOwnCaller()
        {
            // Uses a Mall object directly, with two merchants 0.002 degrees of longitude apart.
            var mall = new Mall();
            mall.AddMerchant(new Merchant { phonenumber = "13620000031", longitude = 10, latitude = 10 });
            mall.AddMerchant(new Merchant { phonenumber = "13620000032", longitude = 10.002, latitude = 10 });

            // From 9.999 the first merchant is 0.001 degrees away and the second 0.003. The next
            // call from 10.003 reverses those distances, yet the first result must keep its own
            // order and distances.
            var fromWest = mall.TakeNearMerchants(9.999, 10);
            mall.TakeNearMerchants(10.003, 10);
            Assert.Equal(new[] { "13620000031", "13620000032" }, fromWest.Select(m => m.phonenumber));
            Assert.True(fromWest[0].distance < fromWest[1].distance);
        }

        [Fact]
        public void RecommendedWaresAreTheLatestRecommendedFirstUpToTheCount()
        {
            Assert.Equal(1, (int)WebHost.Post("api/Merchant/Reg/13620000041/荐店/1", new NameValueCollection { { "pwd", "pw" } })["Code"]);
            int merchant;
            int[] ids;
            using (var db = WebHost.Db())
            {
                merchant = db.GetMerchant("13620000041").MerchantID;
                // AddDate is now plus i days, so ids[3] is the newest ware and ids[0] the oldest.
                var wares = Enumerable.Range(0, 4).Select(i => new Ware { MerchantID = merchant, WareTypeID = 1, WareName = "荐" + i, AddDate = DateTime.Now.AddDays(i) }).ToList();
                wares.ForEach(w => db.Wares.Add(w));
                db.SaveChanges();
                ids = wares.Select(w => w.WareID).ToArray();
            }

            // The merchant recommends the second, the first and the third ware, in that order; the
            // newest ware stays unrecommended.
            var browser = new Browser();
            browser.Submit("merchant/Account/Login", "merchant/Account/Login", new NameValueCollection { { "phonenumber", "13620000041" }, { "Password", "pw" } });
            // Every picture field of the edit form gets a small file named after the field.
            var pictures = new[] { "Img", "Img0", "Img1", "Img2", "Img3", "Img4" }.ToDictionary(n => n, n => new KeyValuePair<string, byte[]>(n + ".png", new byte[] { 137, 80, 78, 71 }));
            foreach (int id in new[] { ids[1], ids[0], ids[2] })
            {
                var fields = new NameValueCollection { { "WareID", id.ToString() }, { "WareName", "荐" }, { "WareTypeID", "1" }, { "MarketPrice", "1" }, { "SpecialPrice", "1" }, { "Recommended", "true" } };
                // A redirect to /merchant/Wares shows that the edit was accepted.
                Assert.Equal("/merchant/Wares", browser.Submit("merchant/Wares/Edit/" + id, "merchant/Wares/Edit/" + id, fields, pictures).Location);
            }

            // The expected order is the reverse of the order in which the wares were recommended:
            // the latest recommended comes first. ids[3] is left out even though it is the newest
            // ware, and Count=3 caps the list.
            Assert.Equal(new[] { ids[2], ids[0], ids[1] }, Ids(WebHost.Get("api/Store/RecommendedWares/" + merchant + "?Count=3")["Obj"], "WareID"));
        }

        [Fact]
        public void RecommendedStoresAreTheBestRatedFirst()
        {
            using (var db = WebHost.Db())
            {
                var m = db.Merchants.Single(x => x.phonenumber == "13900006789");
                string at = "?lon=" + m.longitude + "&lat=" + m.latitude;
                // A store's score is Rate times RateCnt.
                var scores = WebHost.Get("api/Store/Recommended/3" + at)["Obj"].Select(s => (double)s["Rate"] * (int)s["RateCnt"]).ToList();
                Assert.Equal(3, scores.Count);
                Assert.Equal(scores.OrderByDescending(s => s), scores);
                // The top score must equal the best score among all stores near the same point.
                Assert.Equal(WebHost.Get("api/User/GetStores/13800000123" + at)["Stores"].Max(s => (double)s["Rate"] * (int)s["RateCnt"]), scores[0]);
            }
        }

        [Fact]
        public void MerchantsOpenForPreorderAreFoundBySearchAndSorted()
        {
            using (var db = WebHost.Db())
            {
                // Both merchants are checked, of service type 1, and 0.001 degrees of longitude
                // apart at latitude 10.
                db.Merchants.Add(new Merchant { phonenumber = "13620000001", StoreName = "1362甲店", longitude = 10, latitude = 10, ServiceTypeID = 1, OrderCnt = 1, Checked = true });
                db.Merchants.Add(new Merchant { phonenumber = "13620000002", StoreName = "1362乙店", longitude = 10.001, latitude = 10, ServiceTypeID = 1, OrderCnt = 5, Checked = true });
                db.SaveChanges();
            }
            WebHost.Get("api/Merchant/EnablePreorder/13620000001");
            WebHost.Get("api/Merchant/EnablePreorder/13620000002");

            string at = "?lon=10&lat=10";
            var byDistance = WebHost.Get("api/User/GetMerchant/1" + at + "&sortby=Distance&sortpara=1")["Merchants"];
            Assert.Equal(new[] { "13620000001", "13620000002" }, byDistance.Select(m => (string)m["phonenumber"]));
            // 0.001 degrees of longitude at latitude 10 is about 109 metres, so the distance
            // passes the 100 check.
            Assert.True((double)byDistance[1]["distance"] > 100);
            var byOrder = WebHost.Get("api/User/GetMerchant/1" + at + "&sortby=Order&sortpara=DOWN")["Merchants"].Select(m => (int)m["OrderCnt"]);
            Assert.Equal(byOrder.OrderByDescending(c => c), byOrder);
            // Service type 2 has no merchants open for preorder here.
            Assert.Empty(WebHost.Get("api/User/GetMerchant/2" + at + "&sortby=Distance&sortpara=1")["Merchants"]);
            var found = WebHost.Get("api/Merchant/Search/1362乙/1" + at + "&sortby=Distance&sortpara=1")["Merchants"];
            Assert.Equal(new[] { "13620000002" }, found.Select(m => (string)m["phonenumber"]));
            Assert.Equal(2, WebHost.Get("api/User/SearchAll/1362/5")["Merchants"].Count());
        }

        [Fact]
        public void FavouriteStoresAndWaresAreAddedListedAndRemoved()
        {
            string user = NewUser("13620000010");
            Assert.Equal(1, (int)WebHost.Get("api/User/FavourStore/" + user + "/2")["Code"]);
            Assert.Equal(1, (int)WebHost.Get("api/User/FavourStore/" + user + "/3")["Code"]);
            // Favourite stores are listed latest added first, so 3 comes before 2.
            Assert.Equal(new[] { 3, 2 }, Ids(WebHost.Get("api/User/favourStores/" + user)["Result"], "MerchantID"));
            WebHost.Get("api/User/UnfavourStore/" + user + "/3");
            Assert.Equal(new[] { 2 }, Ids(WebHost.Get("api/User/favourStores/" + user)["Result"], "MerchantID"));

            WebHost.Get("api/User/FavourWare/" + user + "/9");
            WebHost.Get("api/User/FavourWare/" + user + "/11");
            WebHost.Get("api/User/UnfavourWare/" + user + "/9");
            Assert.Equal(new[] { 11 }, Ids(WebHost.Get("api/User/favourWares/" + user)["Result"], "WareID"));
            Assert.True((bool)WebHost.Get("api/Ware/11?lon=0&lat=0&phonenum=" + user)["hasFarvourited"]);
            Assert.False((bool)WebHost.Get("api/Ware/9?lon=0&lat=0&phonenum=" + user)["hasFarvourited"]);

            Assert.Equal("商家不存在!", (string)WebHost.Get("api/User/FavourStore/" + user + "/999999")["Message"]);
            Assert.Equal("商品未找到！", (string)WebHost.Get("api/User/FavourWare/" + user + "/999999")["Message"]);
            // Favouring a store that is already a favourite answers Code 0.
            Assert.Equal(0, (int)WebHost.Get("api/User/FavourStore/" + user + "/2")["Code"]);
            Assert.Equal("用户不存在!", (string)WebHost.Get("api/User/favourWares/13629999999")["Message"]);
        }

        [Fact]
        public void CartIsFilledAndEmptiedByWareAndByMerchant()
        {
            string user = NewUser("13620000020");
            WebHost.Get("api/ShopCart/Add/" + user + "/9/2");
            WebHost.Get("api/ShopCart/Add/" + user + "/10/1");
            WebHost.Get("api/ShopCart/Add/" + user + "/11/1");
            // Ware 9 is added a second time; its count grows from 2 to 3 in a single cart item, as
            // the following asserts show.
            WebHost.Get("api/ShopCart/Add/" + user + "/9/1");
            WebHost.Get("api/ShopCart/Remove/" + user + "/11/1");

            var items = WebHost.Get("api/ShopCart/Details/" + user)["Data"];
            Assert.Equal(new[] { 9, 10 }, items.Select(i => (int)i["Ware"]["WareID"]).OrderBy(id => id));
            Assert.Equal(3, (int)items.Single(i => (int)i["Ware"]["WareID"] == 9)["Count"]);
            using (var db = WebHost.Db())
            {
                Assert.Equal(db.Wares.Include("Merchant").Single(w => w.WareID == 9).Merchant.StoreName, (string)items[0]["StoreName"]);
            }
            // Ware 11 was already removed, so a second removal gets the not-found message.
            Assert.Equal("未找到购物车项", (string)WebHost.Get("api/ShopCart/Remove/" + user + "/11/1")["Message"]);

            WebHost.Get("api/ShopCart/Add/" + user + "/11/1");
            // Removing merchant 2's items leaves only ware 11, so wares 9 and 10 belong to
            // merchant 2 and ware 11 does not.
            Assert.Equal(1, (int)WebHost.Get("api/ShopCart/RemoveByM/" + user + "/2")["Code"]);
            Assert.Equal(new[] { 11 }, WebHost.Get("api/ShopCart/Details/" + user)["Data"].Select(i => (int)i["Ware"]["WareID"]));
            Assert.Equal(0, (int)WebHost.Get("api/ShopCart/Details/13629999999")["Code"]);
        }

        [Fact]
        public void PlacedOrdersGoOneToAMerchantAndThroughTheirStates()
        {
            string user = NewUser("13620000030");
            WebHost.Get("api/ShopCart/Add/" + user + "/9/1");
            // The order is split by merchant: the first sale order holds wares 9 and 10, the
            // second holds ware 11.
            var placed = WebHost.Post("api/Sale/Place/" + user, new NameValueCollection
            {
                { "WareIDs", "9,11,10" }, { "WareCnts", "2,1,3" }, { "ReceiverPhone", user }, { "DeliverAddress", "一号楼" }, { "Receiver", "李" }, { "PayMethod", "1" }
            });
            Assert.Equal(1, (int)placed["Status"]);
            int first = (int)placed["Data"][0]["Value"]["SaleOrderID"], second = (int)placed["Data"][1]["Value"]["SaleOrderID"];
            using (var db = WebHost.Db())
            {
                // Sum for the first order: ware 9 taken 2 times plus ware 10 taken 3 times, each
                // through CalcSum.
                decimal sum = db.Wares.Find(9).CalcSum(2) + db.Wares.Find(10).CalcSum(3);
                Assert.Equal(sum, (decimal)WebHost.Get("api/Sale/" + first)["SaleOrder"]["Sum"]);
                // Placing the order leaves ware 9's monthly sale count equal to what
                // CalcSalesByMonth computes.
                Assert.Equal(db.CalcSalesByMonth(9), db.Wares.Find(9).SaleCntByMonth);
            }
            // Ware 9 was in the cart before the order, and placing the order empties the cart.
            Assert.Empty(WebHost.Get("api/ShopCart/Details/" + user)["Data"]);
            Assert.Equal(2, WebHost.Get("api/Sale/" + first)["SaleOrder"]["SaleOrderDetails"].Count());

            var history = WebHost.Get("api/Sale/History/" + user + "/1/2");
            // The history counts both orders in TotalCountOfRows while its Data holds only the
            // first.
            Assert.Equal(2, (int)history["TotalCountOfRows"]);
            Assert.Equal(new[] { first }, Ids(history["Data"], "SaleOrderID"));
            Assert.Equal(1, (int)WebHost.Get("api/User/FinishSale/" + first)["Code"]);
            // After one order is finished and the other returned, they fall into the complete and
            // not-complete lists; the returned order is filed under the Cancelled status.
            Assert.Equal(1, (int)WebHost.Get("api/Sale/ReturnSaleOrder/" + second)["Status"]);
            Assert.Equal(new[] { first }, Ids(WebHost.Get("api/Sale/HistoryForComplete/" + user + "/10/1")["Data"], "SaleOrderID"));
            Assert.Equal(new[] { second }, Ids(WebHost.Get("api/Sale/HistoryForNotComplete/" + user + "/10/1")["Data"], "SaleOrderID"));
            Assert.Equal(new[] { second }, Ids(WebHost.Get("api/Sale/OrdersOfUser/" + user + "/" + (int)SaleOrderStatus.Cancelled)["Data"], "SaleOrderID"));

            // No payment exists yet, so Data is null.
            Assert.Equal(JTokenType.Null, WebHost.Get("api/Pay/QueryPaymentForSale/" + first)["Data"].Type);
            using (var db = WebHost.Db())
            {
                db.Payments.Add(Payment.CreatePayment(db.GetSaleOrder(first), PayMethod.Alipay));
                db.SaveChanges();
            }
            Assert.Equal(first, (int)WebHost.Get("api/Pay/QueryPaymentForSale/" + first)["Data"]["SaleOrderID"]);
        }

        [Fact]
        public void WrongOrdersAreRefusedWithAMessage()
        {
            string user = NewUser("13620000040");
            // Two ware ids with one count are refused before anything else is checked.
            Assert.Equal("商品与数量不匹配！", (string)WebHost.Post("api/Sale/Place/" + user, new NameValueCollection { { "WareIDs", "9,10" }, { "WareCnts", "1" } })["Info"]);
            Assert.Equal(0, (int)WebHost.Post("api/Sale/Place/" + user, new NameValueCollection())["Status"]);
            // A negative count such as -3 is refused.
            Assert.Equal("商品数量必须大于零！", (string)WebHost.Post("api/Sale/Place/" + user, new NameValueCollection { { "WareIDs", "9,10" }, { "WareCnts", "2,-3" }, { "PayMethod", "1" } })["Info"]);
            Assert.Equal("用户不存在!", (string)WebHost.Post("api/Sale/Place/13629999999", new NameValueCollection { { "WareIDs", "9" }, { "WareCnts", "1" }, { "PayMethod", "1" } })["Info"]);
            Assert.Equal("销售单不存在!", (string)WebHost.Get("api/Sale/999999")["Info"]);
            Assert.Equal("销售单不存在!", (string)WebHost.Get("api/Sale/ReturnSaleOrder/999999")["Info"]);
            Assert.Equal("销售单不存在!", (string)WebHost.Get("api/User/FinishSale/999999")["Message"]);
            using (var db = WebHost.Db())
            {
                // None of the refused requests stored a sale order for this user.
                Assert.Empty(db.SaleOrders.Where(so => so.Postor.phonenumber == user));
            }
        }
    }
}
