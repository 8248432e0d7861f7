/*
 * Fills a newly created database with fixed reference data and sample records. Because the
 * initializer derives from Entity Framework's CreateDatabaseIfNotExists, Seed runs only when the
 * database is first created, and an existing database is left untouched. Seed adds unique
 * phone-number indexes first, then calls the Seed* helpers in a fixed order; each helper builds a
 * list of entities, adds them to the shared context and calls SaveChanges before returning. Rows
 * refer to one another through literal keys (UserID = 2, MerchantID = 1, CityID = 4) rather than
 * navigation objects, so those numbers only match when the referenced rows were saved earlier and
 * received keys 1, 2, 3… in the order they are listed. SeedMerchant also publishes the generated
 * key of its first merchant through the static Merchant.SelfMerchantID.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Web;
using System.Security.Cryptography;
using CommunityBackend.Tool;

namespace CommunityBackend.Models
{
    /// <summary>
    /// Entity Framework calls Seed once, with a context for the new database, after it has created
    /// the schema.
    /// </summary>
    public class CommuntyInitializer : CreateDatabaseIfNotExists<CommunityEntities>
    {
        /// <summary>
        /// The call order mostly puts referenced rows ahead of the rows that name their keys:
        /// cities before communities, communities before accounts, accounts before orders, coupons
        /// before tickets, cards before members, and forums before posts.
        /// </summary>
        protected override void Seed(CommunityEntities context)
        {
            // The indexes come first so that they already constrain every account insert made by
            // the helpers below.
            SeedDatebase(context);

            SeedQuameRio(context);

            // Lookup tables that later rows point into by numeric key.
            SeedCity(context);
            SeedCommunity(context);
            SeedWareType(context);
            SeedServiceType(context);
            SeedWorkType(context);

            // Account tables; SeedMerchant also sets Merchant.SelfMerchantID once its rows are
            // saved.
            SeedUser(context);
            SeedCraftman(context);
            SeedMerchant(context);
            SeedTradeArea(context);

            SeedStaticDataVersion(context);

            // Business records that name accounts created above by their key, mostly user 2,
            // craftsman 2 and merchant 2.
            SeedRepairOrder(context);
            SeedPreorder(context);
            // Wares are saved before SeedRemark and SeedSaleOrder run, because those helpers refer
            // to ware keys 1 and 2.
            SeedWare(context);
            SeedRemark(context);
            SeedSaleOrder(context);

            SeedEstateNotice(context);
            SeedEstateRepair(context);

            SeedInfoNews(context);
            SeedInfoType(context);

            SeedPreInfoType(context);
            SeedUserAgreement(context);

            SeedService(context);
            SeedShopCart(context);

            SeedAdvart(context);
            SeedRollingMsg(context);

            SeedDeliverInfo(context);

            SeedPreorderRange(context);

            // Coupons come before SeedCouponTicket, which names coupons by key.
            SeedPointRule(context);
            SeedCoupon(context);

            SeedCouponTicket(context);

            // Cards come before SeedMember, which names cards 1 and 2.
            SeedMemberCard(context);
            SeedMember(context);

            // Each forum table is seeded before its posts, which use forum key 1.
            SeedBBSForum(context);
            SeedBBSPost(context);

            SeedCraftBBSForum(context);
            SeedCraftBBSPost(context);

            SeedFeedback(context);

            SeedPayment(context);

            SeedEstateServ(context);

            SeedLocalNews(context);

            SeedPreInfo(context);

            SeedWithdrawRequest(context);
        }

        /*
         * 提现请求信息
         */
        private void SeedWithdrawRequest(CommunityEntities context)
        {
            // A single request for user 1, the account that SeedUser creates from
            // QuameRio.AdminPhone; Sum 100 is a plain literal.
            var wrs = new List<WithdrawRequest>
            {
                new WithdrawRequest{Sum = 100, UserID = 1, 
                    BankAccName = "adfsd", BankAccount = "11111111", OpenBank = "osdfas", Wiexin = "asdf", Alipay = "sdf"}
            };
            // Add only tracks the entity. Nothing reaches the database until SaveChanges on the
            // next line, and that save is also when the key is generated.
            wrs.ForEach((WithdrawRequest wr) => { context.WithdrawRequests.Add(wr); });
            context.SaveChanges();
        }

        private void SeedQuameRio(CommunityEntities context)
        {
            // An empty QuameRio row, saved with default values only.
            context.GoHomes.Add(new QuameRio());
            context.SaveChanges();
        }

        /*
         * 初始化积分规则
         */
        private void SeedPointRule(CommunityEntities context)
        {
            // Seven rules keyed by ContinuedSignDays 1 to 7. Points go 10, 15, 15, 20, 25, 30, 35,
            // so days 2 and 3 both earn 15, and no rule exists beyond day 7.
            var prs = new List<PointRule>
            {
                new PointRule{ ContinuedSignDays = 1, GettedPoints = 10 },
                new PointRule{ ContinuedSignDays = 2, GettedPoints = 15 },
                new PointRule{ ContinuedSignDays = 3, GettedPoints = 15 },
                new PointRule{ ContinuedSignDays = 4, GettedPoints = 20 },
                new PointRule{ ContinuedSignDays = 5, GettedPoints = 25 },
                new PointRule{ ContinuedSignDays = 6, GettedPoints = 30 },
                new PointRule{ ContinuedSignDays = 7, GettedPoints = 35 }
            };
            prs.ForEach((PointRule pr) => { context.PointRules.Add(pr); });
            context.SaveChanges();
        }

        private void SeedDeliverInfo(CommunityEntities context)
        {
            // All three addresses belong to user 2. Only the last one sets IsDefalut, so that user
            // has exactly one default entry and two non-default ones.
            var dis = new List<DeliverInfo>
            {
                new DeliverInfo{ UserID = 2, DeliverAddress = "北京", ReceiverPhone = "010", Receiver = "北京人" },
                new DeliverInfo{ UserID = 2, DeliverAddress = "沈阳", ReceiverPhone = "024", Receiver = "沈阳人" },
                new DeliverInfo{ UserID = 2, DeliverAddress = "日本", ReceiverPhone = "024332", Receiver = "日本人", IsDefalut = true }
            };
            dis.ForEach((DeliverInfo di) => { context.DeliverInfoes.Add(di); });
            context.SaveChanges();
        }

        private void SeedRollingMsg(CommunityEntities context)
        {
            // UpdateTime steps one day apart from the seeding moment, so the four captions get
            // distinct and increasingly later times; the fourth is three days ahead.
            var rms = new List<RollingMsg>
            {
                new RollingMsg{ Caption = "轮播测试一", UpdateTime = DateTime.Now },
                new RollingMsg{ Caption = "轮播测试二", UpdateTime = DateTime.Now.AddDays(1) },
                new RollingMsg{ Caption = "轮播测试三", UpdateTime = DateTime.Now.AddDays(2) },
                new RollingMsg{ Caption = "轮播测试四", UpdateTime = DateTime.Now.AddDays(3) },
            };
            rms.ForEach((RollingMsg rm) => { context.RollingMsgs.Add(rm); });
            context.SaveChanges();
        }

        private void SeedAdvart(CommunityEntities context)
        {
            // All four advertisements point at merchant 2, the second Merchant row, and store only
            // the extension of their banner image.
            var ads = new List<Advart>
            {
                new Advart{ Title = "广告测试一", BannerExtName = "jpg", MerchantID = 2 },
                new Advart{ Title = "广告测试二", BannerExtName = "jpg", MerchantID = 2 },
                new Advart{ Title = "广告测试三", BannerExtName = "jpg", MerchantID = 2 },
                new Advart{ Title = "广告测试四", BannerExtName = "jpg", MerchantID = 2 },
            };
            ads.ForEach((Advart ad) => { context.Advarts.Add(ad); });
            context.SaveChanges();
        }

        private void SeedPayment(CommunityEntities context)
        {
            // Each payment fills the owner field that matches its type: UserPay and
            // RepairOrderMargin set UserID, and CraftmanPay sets CraftmanID. Only the craftsman
            // payment is Finished and names SaleOrderID 1; the other two carry SaleOrderID 0. All
            // three share the same PayTranid string.
            var ps = new List<Payment>
            {
                new Payment { UserID = 2, PayTime = DateTime.Now, Sum = 1.0m, Brief = "just a test.", type = PayType.UserPay, method = PayMethod.WeiXin, Finished = false, PayTranid = "2141234", 
                    SaleOrderID = 0 },

                new Payment { CraftmanID = 1, PayTime = DateTime.Now, Sum = 1.0m, Brief = "just a test.", type = PayType.CraftmanPay, method = PayMethod.WeiXin, Finished = true, PayTranid = "2141234", 
                    SaleOrderID = 1 },

                new Payment { UserID = 1, PayTime = DateTime.Now, Sum = 1.0m, Brief = "just a test.", type = PayType.RepairOrderMargin, method = PayMethod.WeiXin, Finished = false, PayTranid = "2141234", 
                    SaleOrderID = 0 }
            };
            ps.ForEach((Payment p) => { context.Payments.Add(p); });
            context.SaveChanges();
        }

        private void SeedUser(CommunityEntities context)
        {
            // Six accounts, all in community 1, which is 北京市 from SeedCommunity. The first uses
            // QuameRio.AdminPhone as both its phone number and its initial password, and only the
            // last has a QQopenid. The phone numbers must all differ because of the unique index
            // that SeedDatebase builds on Users.
            var us = new List<User>
            {
                new User{ phonenumber = QuameRio.AdminPhone, password = QuameRio.AdminPhone, nickname = "运营官方", HeadImgExtName = ".jpg", communityID = 1 },
                new User{ phonenumber = "13800000123", password = "123", nickname = "123", HeadImgExtName = ".jpg", communityID = 1 },
                new User{ phonenumber = "13800000124", password = "124", nickname = "124", HeadImgExtName = ".jpg", communityID = 1 },
                new User{ phonenumber = "13800005709", password = "1234567", nickname = "King", HeadImgExtName = ".jpg", communityID = 1 },
                new User{ phonenumber = "13900006349", password = "123456", nickname = "明天", HeadImgExtName = ".jpg", communityID = 1 },
                new User{ phonenumber = "13900001234", password = "13900001234", nickname = "qq用户", HeadImgExtName = ".jpg", communityID = 1, QQopenid="QQ_OPENID_PLACEHOLDER" }
            };
            // Each plaintext password is replaced by PasswordTool.Hash before the entity is
            // tracked, so only the hashed value is saved. For the first user that is the hash of
            // AdminPhone.
            us.ForEach((User u) => { u.password = PasswordTool.Hash(u.password); context.Users.Add(u); });
            context.SaveChanges();
        }

        private void SeedCraftman(CommunityEntities context)
        {
            // TradeAreas is a comma-separated string of names from SeedTradeArea, not a foreign
            // key, so it does not need SeedTradeArea to have run yet. One value ends with a
            // trailing comma, and one (请选择服务商圈) matches no seeded name. The WorkType values 1 and
            // 2 match the positions of the first two rows added by SeedWorkType.
            var cs = new List<Craftman>
            {
                new Craftman{ phonenumber = "13700000456", password = "456", nickname = "456", gender = true, address = "asdf", HeadImgExtName = ".jpg", TradeAreas = "长白岛", WorkType = 1 },
                new Craftman{ phonenumber = "13700000500", password = "500", nickname = "500", gender = true, address = "asdf", HeadImgExtName = ".jpg", TradeAreas = "长白岛", WorkType = 1 },
                new Craftman{ phonenumber = "13700000702", password = "111111", nickname = "你好", address = "asdf", HeadImgExtName = ".jpg", TradeAreas = "长白岛,三好街", WorkType = 1 },
                new Craftman{ phonenumber = "13900006349", password = "123456", nickname = "明天", gender = true, address = "铭记凯路", HeadImgExtName = ".jpg", TradeAreas = "长白岛,三好街", PersonId = "110101199001010000", Brief = "张三", WorkType = 2 },
                new Craftman{ phonenumber = "13700001122", password = "123456", nickname = "我是手艺人", address = "asdf", HeadImgExtName = ".jpg", TradeAreas = "请选择服务商圈", WorkType = 2 },
                new Craftman{ phonenumber = "159", password = "123456", nickname = "nihao111", address = "asdf", HeadImgExtName = ".jpg", TradeAreas = "长白岛,三好街,", WorkType = 2 }
            };
            // Passwords are hashed the same way as for users. The number 13900006349 also appears
            // among the users and merchants, which the per-table unique indexes allow.
            cs.ForEach((Craftman c) => { c.password = PasswordTool.Hash(c.password); context.Craftmen.Add(c); });
            context.SaveChanges();
        }

        private void SeedMerchant(CommunityEntities context)
        {
            // The first merchant is the self-operated store and shares AdminPhone with the first
            // user. Longitudes step by 0.001 from 123.631737 at a common latitude of 41.589485,
            // and the first two merchants sit at the same spot. Every merchant uses ServiceTypeID
            // 1, the only row SeedServiceType creates, and communityID is either 1 or 4.
            var ms = new List<Merchant>
            {
                new Merchant{ phonenumber = QuameRio.AdminPhone, password = QuameRio.AdminPhone, nickname = "自营店主", StoreName = "自营店", OpenRange = "10 - 22", longitude = 123.631737, latitude = 41.589485, Brief = "自营店主", HeadImgExtName = ".jpg", BannerImgExtName = "jpg", ServiceTypeID=1,
                    RateCnt = 1, Rate = 1, OrderCnt = 1, address = "safafsad", communityID=4 },
                new Merchant{ phonenumber = "13900006789", password = "789", nickname = "789", StoreName = "789的店", OpenRange = "0 - 24", longitude = 123.631737, latitude = 41.589485, Brief = "789的店主", HeadImgExtName = ".jpg", BannerImgExtName = "jpg", ServiceTypeID=1,
                    RateCnt = 1, Rate = 1, OrderCnt = 1, address = "safafsad", communityID=1 },
                new Merchant{ phonenumber = "13900006700", password = "700", nickname = "700", StoreName = "700的店", OpenRange = "0 - 24", longitude = 123.632737, latitude = 41.589485, Brief = "700的店主", HeadImgExtName = ".jpg", BannerImgExtName = "jpg", ServiceTypeID=1,
                    RateCnt = 2, Rate = 2, OrderCnt = 2, address = "safafsad", communityID=1 },
                new Merchant{ phonenumber = "13900006801", password = "801", nickname = "资料", longitude = 123.633737, latitude = 41.589485, Brief = "801的店主", HeadImgExtName = ".jpg", BannerImgExtName = "jpg", ServiceTypeID=1,
                    Rate = 3, OrderCnt = 3, address = "safafsad", StoreName = "搜索全部", OpenRange = "0 - 24" , communityID=4},
                new Merchant{ phonenumber = "13900006802", password = "802", nickname = "nihao", gender=false, address="beijing", longitude = 123.634737, latitude = 41.589485, Brief = "802的店主", HeadImgExtName = ".jpg", BannerImgExtName = "jpg", ServiceTypeID=1,
                    Rate = 4, OrderCnt = 4, OpenRange="0 - 24", StoreName="搜索全部", communityID=4 },
                new Merchant{ phonenumber = "13900006349", password = "123456", nickname = "接口", gender=true, address="考虑考虑", longitude = 123.635737, latitude = 41.589485, Brief = "13900006349的店主", HeadImgExtName = ".jpg", BannerImgExtName = "jpg", ServiceTypeID=1,
                    Rate = 5, OrderCnt = 10, OpenRange="0 - 24", StoreName="搜索全部", communityID=4 }
            };
            // Passwords are hashed before Add, exactly as for users and craftsmen.
            ms.ForEach((Merchant m) => { m.password = PasswordTool.Hash(m.password); context.Merchants.Add(m); });
            context.SaveChanges();

            // SaveChanges has to run first, because Entity Framework writes the database-generated
            // key back into ms[0] only on save; before that, MerchantID still holds its default.
            // This assignment runs only as part of Seed, so it is not reached on a start where the
            // database already existed.
            Merchant.SelfMerchantID = ms[0].MerchantID;
        }

        /// <summary>
        /// Merchants 1 and 2 each get two back-to-back two-hour slots, 08:00–10:00 and 10:00–12:00.
        /// Merchant 3 gets 08:00–12:00 and 13:00–16:00, leaving a one-hour gap.
        /// TimeSpan.Parse("08:00:00") gives a span of 8 hours, used as a time of day.
        /// </summary>
        private void SeedPreorderRange(CommunityEntities context)
        {
            //preorderrange
            var prs = new List<PreorderRange>
            {
                new PreorderRange{ RangeStart = TimeSpan.Parse("08:00:00"), RangeEnd = TimeSpan.Parse("10:00:00"), MerchantID = 1 },
                new PreorderRange{ RangeStart = TimeSpan.Parse("10:00:00"), RangeEnd = TimeSpan.Parse("12:00:00"), MerchantID = 1 },
                new PreorderRange{ RangeStart = TimeSpan.Parse("08:00:00"), RangeEnd = TimeSpan.Parse("10:00:00"), MerchantID = 2 },
                new PreorderRange{ RangeStart = TimeSpan.Parse("10:00:00"), RangeEnd = TimeSpan.Parse("12:00:00"), MerchantID = 2 },
                new PreorderRange{ RangeStart = TimeSpan.Parse("08:00:00"), RangeEnd = TimeSpan.Parse("12:00:00"), MerchantID = 3 },
                new PreorderRange{ RangeStart = TimeSpan.Parse("13:00:00"), RangeEnd = TimeSpan.Parse("16:00:00"), MerchantID = 3 }
            };
            prs.ForEach((PreorderRange pr) => { context.PreorderRanges.Add(pr); });
            context.SaveChanges();
        }

        private void SeedCity(CommunityEntities context)
        {
            // Insertion order fixes the keys used elsewhere: 北京 is 1, 上海 is 2, 深圳 is 3 and 辽宁 is
            // 4. SeedCommunity and SeedTradeArea refer to these numbers, and only 辽宁 is marked
            // hot.
            var cities = new List<City>
            {
                new City{ CityName="北京", IsHot=false },
                new City{ CityName="上海", IsHot=false },
                new City{ CityName="深圳", IsHot=false },
                new City{ CityName="辽宁", IsHot=true }
            };

            cities.ForEach((City c) => { context.Cities.Add(c); });
            context.SaveChanges();
        }

        private void SeedWorkType(CommunityEntities context)
        {
            // 默认 is added first, so it receives key 1 under the insertion-order numbering that the
            // other helpers assume.
            var wts = new List<WorkType>
            {
                new WorkType { Name="默认" },
                new WorkType { Name="电工" },
                new WorkType { Name="木工" },
                new WorkType { Name="大家电" },
                new WorkType { Name="小家电" }
            };

            wts.ForEach((WorkType wt) => { context.WorkTypes.Add(wt); });
            context.SaveChanges();
        }

        private void SeedServiceType(CommunityEntities context)
        {
            // A single service type. Every seeded Merchant and Service refers to it as
            // ServiceTypeID 1.
            var sts = new List<ServiceType>
            {
                new ServiceType { ServiceTypeName="唯一" },
            };

            sts.ForEach((ServiceType st) => { context.ServiceTypes.Add(st); });
            context.SaveChanges();
        }


        private void SeedTradeArea(CommunityEntities context)
        {
            // All five trade areas belong to CityID 1, and their names are the ones that appear
            // inside the Craftman.TradeAreas strings.
            var tradeAreas = new List<TradeArea>
            {
                new TradeArea { TradeAreaName="长白岛", CityID=1 },
                new TradeArea { TradeAreaName="三好街", CityID=1 },
                new TradeArea { TradeAreaName="和平广场", CityID=1 },
                new TradeArea { TradeAreaName="展览馆", CityID=1 },
                new TradeArea { TradeAreaName="南塔", CityID=1 }
            };

            tradeAreas.ForEach((TradeArea ta) => { context.TradeAreas.Add(ta); });
            context.SaveChanges();
        }

        private void SeedStaticDataVersion(CommunityEntities context)
        {
            // One version row that records the initial static data.
            var svs = new List<StaticDataVersion>
            {
                new StaticDataVersion { Comment="初始静态数据。" }                
            };

            svs.ForEach((StaticDataVersion dv) => { context.StaticDataVersions.Add(dv); });
            context.SaveChanges();
        }

        private void SeedCommunity(CommunityEntities context)
        {
            // Each community points at the city in the same position, so community N uses CityID
            // N. Communities 1 and 4 are the ones that users and merchants attach to.
            var communitys = new List<Community>
            {
                new Community {CommunityName="北京市", longitude=116.40455, latitude=39.912781, CityID=1 },
                new Community {CommunityName="上海市", longitude=121.482114, latitude=31.225654, CityID=2 },
                new Community {CommunityName="深圳市", longitude=123.520837, latitude=41.699585, CityID=3 },
                new Community {CommunityName="沈阳市", longitude=123.441031, latitude=41.810271, CityID=4 }
            };

            communitys.ForEach((Community c) => { context.Communities.Add(c); });
            context.SaveChanges();
        }

        private void SeedRepairOrder(CommunityEntities context)
        {
            // Five orders, all posted by user 2. The two ForApply orders have no CraftmanID, and
            // the other three are assigned to craftsman 2. The second order's latitude of
            // 78.699585 places it far from the rest, which sit at 41.699585. Only the Repairing
            // order (0.01) and the last Remarked order (100) set Sum.
            var ros = new List<RepairOrder>
            {
                new RepairOrder { PostTime=DateTime.Now, Address="sss", Detail="sss", longitude=123.520837, latitude=41.699585, AudioId=null, Status = RepairOrderStatus.ForApply, UserID=2 },
                new RepairOrder { PostTime=DateTime.Now, Address="ccc", Detail="ccc", longitude=123.520837, latitude=78.699585, AudioId=null, Status = RepairOrderStatus.ForApply, UserID=2 },
                new RepairOrder { PostTime=DateTime.Now, Address="aaa", Detail="aaa", longitude=123.520837, latitude=41.699585, AudioId=null, Sum=0.01m, Status=RepairOrderStatus.Repairing, UserID=2, CraftmanID=2 },
                new RepairOrder { PostTime=DateTime.Now, Address="bbb", Detail="bbb", longitude=123.520837, latitude=41.699585, AudioId=null, Status=RepairOrderStatus.Remarked, UserID=2, CraftmanID=2 },
                new RepairOrder { PostTime=DateTime.Now, Address="测试Finished", Detail="测试Finished", longitude=123.520837, latitude=41.699585, AudioId=null, Status=RepairOrderStatus.Remarked, UserID=2, CraftmanID=2, Sum=100 }
            };

            ros.ForEach((RepairOrder ro) => { context.RepairOrders.Add(ro); });
            context.SaveChanges();
        }

        private void SeedPreorder(CommunityEntities context)
        {
            // Six bookings by user 2 at merchant 2, all for 08:00–10:00, which matches the first
            // slot seeded for merchant 2 in SeedPreorderRange; these times are plain values, so
            // the later run of that helper does not matter. Three are ForAccept, one is Finished
            // and two are ForExcute.
            var pos = new List<Preorder>
            {
                new Preorder{ PostTime=DateTime.Now, UserID=2, Preorderer="123", MerchantID=2, PreorderPhone="123", Comment="sss", PreorderTime=TimeSpan.Parse("08:00:00"), EndTime=TimeSpan.Parse("10:00:00"), Address="sss", Status=PreorderStatus.ForAccept },
                new Preorder{ PostTime=DateTime.Now, UserID=2, Preorderer="123", MerchantID=2, PreorderPhone="123", Comment="sss", PreorderTime=TimeSpan.Parse("08:00:00"), EndTime=TimeSpan.Parse("10:00:00"), Address="sss", Status=PreorderStatus.Finished },
                new Preorder{ PostTime=DateTime.Now, UserID=2, Preorderer="123", MerchantID=2, PreorderPhone="123", Comment="sss", PreorderTime=TimeSpan.Parse("08:00:00"), EndTime=TimeSpan.Parse("10:00:00"), Address="sss", Status=PreorderStatus.ForAccept },
                new Preorder{ PostTime=DateTime.Now, UserID=2, Preorderer="123", MerchantID=2, PreorderPhone="123", Comment="sdfasdf", PreorderTime=TimeSpan.Parse("08:00:00"), EndTime=TimeSpan.Parse("10:00:00"), Address="dddd", Status=PreorderStatus.ForAccept },
                new Preorder{ PostTime=DateTime.Now, UserID=2, Preorderer="123", MerchantID=2, PreorderPhone="123", Comment="测试Cancel", PreorderTime=TimeSpan.Parse("08:00:00"), EndTime=TimeSpan.Parse("10:00:00"), Address="测试Cancel", Status=PreorderStatus.ForExcute },
                new Preorder{ PostTime=DateTime.Now, UserID=2, Preorderer="123", MerchantID=2, PreorderPhone="123", Comment="测试Finihsh", PreorderTime=TimeSpan.Parse("08:00:00"), EndTime=TimeSpan.Parse("10:00:00"), Address="测试Finihsh", Status=PreorderStatus.ForExcute }
            };
            pos.ForEach((Preorder po) => { context.Preorders.Add(po); });
            context.SaveChanges();
        }

        private void SeedService(CommunityEntities context)
        {
            // Four services at merchant 2, each priced 10, all under the single service type.
            var services = new List<Service>
            {
                new Service { ServiceTypeID = 1, MerchantID = 2, Title="服务1", Price = 10, ImgExtName = ".jpg" },
                new Service { ServiceTypeID = 1, MerchantID = 2, Title="服务2", Price = 10, ImgExtName = ".jpg" },
                new Service { ServiceTypeID = 1, MerchantID = 2, Title="服务3", Price = 10, ImgExtName = ".jpg" },
                new Service { ServiceTypeID = 1, MerchantID = 2, Title="服务4", Price = 10, ImgExtName = ".jpg" }
            };

            services.ForEach((Service s) => { context.Services.Add(s); });
            context.SaveChanges();
        }

        private void SeedRemark(CommunityEntities context)
        {
            // Type decides which party a remark rates. Repair rows set CraftmanID, Preorder and
            // Sale rows set MerchantID, and Sale rows also name WareID 1. Every row uses BillID 1
            // and user 2; the first three carry a Replay and the rest leave it unset.
            var rs = new List<Remark>
            {
                new Remark{ Type = RemarkType.Repair, BillID = 1, CraftmanID = 1, UserID = 2, Rate = 5, Content = "safd", Replay = "replay - asdfsadf" },
                new Remark{ Type = RemarkType.Preorder, BillID = 1, MerchantID = 2, UserID = 2, Rate = 5, Content = "safd", Replay = "replay - asdfsadf" },
                new Remark{ Type = RemarkType.Sale, BillID = 1, MerchantID = 2, UserID = 2, WareID = 1, Rate = 5, Content = "safd", Replay = "replay - asdfsadf" },
                new Remark{ Type = RemarkType.Sale, BillID = 1, MerchantID = 2, UserID = 2, WareID = 1, Rate = 5, Content = "safd" },
                new Remark{ Type = RemarkType.Repair, BillID = 1, CraftmanID = 1, UserID = 2, Rate = 5, Content = "safd" },
                new Remark{ Type = RemarkType.Repair, BillID = 1, CraftmanID = 1, UserID = 2, Rate = 5, Content = "safd" },
                new Remark{ Type = RemarkType.Repair, BillID = 1, CraftmanID = 1, UserID = 2, Rate = 5, Content = "xxx" },
                new Remark{ Type = RemarkType.Repair, BillID = 1, CraftmanID = 1, UserID = 2, Rate = 5, Content = "yyy" },
                new Remark{ Type = RemarkType.Repair, BillID = 1, CraftmanID = 1, UserID = 2, Rate = 5, Content = "zzzz" }
            };

            rs.ForEach((Remark r) => { context.Remarks.Add(r); });
            context.SaveChanges();
        }

        private void SeedUserAgreement(CommunityEntities context)
        {
            // Exactly one agreement for each AgreementType: user, craftsman and merchant.
            var ags = new List<Agreement>
            {
                new Agreement{AgreementType = AgreementType.ForUser, Content= "用户协议测试！" },
                new Agreement{AgreementType = AgreementType.ForCraftman, Content= "手艺人协议测试！" },
                new Agreement{AgreementType = AgreementType.ForMerchant, Content= "商家协议测试！" }
            };

            ags.ForEach(r => context.Agreements.Add(r));
            context.SaveChanges();
        }

        private void SeedWareType(CommunityEntities context)
        {
            // Eight ware types. 美食 gets key 1, which all seeded wares but one use.
            var wts = new List<WareType>
            {
                new WareType{ WareTypeName="美食" },
                new WareType{ WareTypeName="日用" },
                new WareType{ WareTypeName="玩具" },
                new WareType{ WareTypeName="小家电" },
                new WareType{ WareTypeName="工具" },
                new WareType{ WareTypeName="小五金" },
                new WareType{ WareTypeName="文具" },
                new WareType{ WareTypeName="其它" }                
            };

            wts.ForEach(wt => context.WareTypes.Add(wt));
            context.SaveChanges();
        }

        private void SeedWare(CommunityEntities context)
        {
            // The first eight wares belong to merchant 1, the self-operated store recorded in
            // Merchant.SelfMerchantID, and all are Recommended. The remaining five belong to
            // merchants 2, 2, 3, 3 and 4. AddDate advances one day per ware from the seeding
            // moment, so the ware at index k is k days ahead and the thirteenth is 12 days ahead.
            // Every price is 0.01.
            var wares = new List<Ware>
            {
                // 关联到自营商店的商品信息
                new Ware{MerchantID=1, WareTypeID=1, WareName="自营商品一", Brief="商品一的简介", SpecialPrice=0.01m, MarketPrice=0.01m, Recommended=true, OrderCnt=3, 
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg",
                    AddDate = DateTime.Now
                },

                new Ware{MerchantID=1, WareTypeID=1, WareName="自营商品二", Brief="商品二的简介", SpecialPrice=0.01m, MarketPrice=0.01m, Recommended=true, OrderCnt=2, 
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg",
                    AddDate = DateTime.Now.AddDays(1)
                },

                new Ware{MerchantID=1, WareTypeID=1, WareName="自营商品三", Brief="自营商品三的简介", SpecialPrice=0.01m, MarketPrice=0.01m, Recommended=true, OrderCnt=2,
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg",
                    AddDate = DateTime.Now.AddDays(2)
                },

                new Ware{MerchantID=1, WareTypeID=1, WareName="自营商品四", Brief="自营商品四的简介", SpecialPrice=0.01m, MarketPrice=0.01m, Recommended=true, OrderCnt=2, 
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg",
                    AddDate = DateTime.Now.AddDays(3)
                },

                new Ware{MerchantID=1, WareTypeID=1, WareName="自营商品五", Brief="自营商品五的简介", SpecialPrice=0.01m, MarketPrice=0.01m, Recommended=true, OrderCnt=2, 
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg",
                    AddDate = DateTime.Now.AddDays(4)
                },

                new Ware{MerchantID=1, WareTypeID=1, WareName="自营商品六", Brief="自营商品六的简介", SpecialPrice=0.01m, MarketPrice=0.01m, Recommended=true, OrderCnt=2, 
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg", 
                    AddDate = DateTime.Now.AddDays(5)
                },

                new Ware{MerchantID=1, WareTypeID=1, WareName="自营商品七", Brief="自营商品七的简介", SpecialPrice=0.01m, MarketPrice=0.01m, Recommended=true, OrderCnt=2, 
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg",
                    AddDate = DateTime.Now.AddDays(6)
                },

                new Ware{MerchantID=1, WareTypeID=1, WareName="自营商品八", Brief="自营商品八的简介", SpecialPrice=0.01m, MarketPrice=0.01m, Recommended=true, OrderCnt=2, 
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg",
                    AddDate = DateTime.Now.AddDays(7)
                },

                // 系统现有的商品信息
                new Ware{MerchantID=2, WareTypeID=1, WareName="商品三", Brief="商品三的简介", SpecialPrice=0.01m, MarketPrice=0.01m, OrderCnt=5, 
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg",
                    AddDate = DateTime.Now.AddDays(8)
                },

                new Ware{MerchantID=2, WareTypeID=2, WareName="商品四", Brief="商品三的简介", SpecialPrice=0.01m, MarketPrice=0.01m, OrderCnt=7, 
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg",
                    AddDate = DateTime.Now.AddDays(9)
                },

                new Ware{MerchantID=3, WareTypeID=1, WareName="商品五", Brief="商品五的简介", SpecialPrice=0.01m, MarketPrice=0.01m, 
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg",
                    AddDate = DateTime.Now.AddDays(10)
                },

                new Ware{MerchantID=3, WareTypeID=1, WareName="商品六-搜索全部", Brief="商品六的简介", SpecialPrice=0.01m, MarketPrice=0.01m, 
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg",
                    AddDate = DateTime.Now.AddDays(11)
                },

                new Ware{MerchantID=4, WareTypeID=1, WareName="商品七-搜索全部", Brief="商品七的简介", SpecialPrice=0.01m, MarketPrice=0.01m, 
                    ImgExtName="jpg", ImgExtName0="jpg", ImgExtName1="jpg", ImgExtName2="jpg", ImgExtName3="jpg", ImgExtName4="jpg",
                    AddDate = DateTime.Now.AddDays(12)
                },
            };

            // Wares receive keys 1 to 13 in list order. SeedShopCart uses 1–7, and SeedSaleOrder
            // and SeedRemark use 1 and 2.
            wares.ForEach((Ware w) => { context.Wares.Add(w); });
            context.SaveChanges();
        }

        private void SeedFeedback(CommunityEntities context)
        {
            // Each feedback sets exactly one author field, a user, a merchant or a craftsman, and
            // all three use key 2.
            var fs = new List<Feedback>
            {
                new Feedback{ UserID = 2, Content = "反馈测试一" },
                new Feedback{ MerchantID = 2, Content = "反馈测试二" },
                new Feedback{ CraftmanID = 2, Content = "反馈测试三" }
            };

            fs.ForEach((Feedback fb) => { context.Feedbacks.Add(fb); });
            context.SaveChanges();
        }

        private void SeedEstateServ(CommunityEntities context)
        {
            // One estate service account for community 1, with the phone number 900.
            var s = new List<EstateServ>
            {
                new EstateServ{ Name="测试物业", phonenumber="900", password="900", Brief="sadfa", CommunityID=1 }
            };

            s.ForEach((EstateServ es) => { context.EstateServs.Add(es); });
            context.SaveChanges();
        }

        private void SeedMember(CommunityEntities context)
        {
            // User 2 joins with cards 1 and 2, both issued by merchant 2 in SeedMemberCard, which
            // runs just before this helper.
            var ms = new List<Member>
            {
                new Member{ MemberCardID = 1, JoinDate=DateTime.Now, UserID=2 },
                new Member{ MemberCardID = 2, JoinDate=DateTime.Now, UserID=2 }
            };

            ms.ForEach((Member m) => { context.Members.Add(m); });
            context.SaveChanges();
        }

        private void SeedMemberCard(CommunityEntities context)
        {
            // Cards 1 and 2 belong to merchant 2 and differ only in category, Food versus Life.
            // Cards 3 and 4 belong to merchants 3 and 4, with discounts of 20 and 30. Eable is
            // true on all four.
            var ms = new List<MemberCard>
            {
                new MemberCard{ CardName = "测试会员卡1", Eable = true, MerchantID=2, discount = 80, SpecialService = "ssssss", OtherService = "ssssss", category = MemberCardCategory.Food },
                new MemberCard{ CardName = "测试会员卡2", Eable = true, MerchantID=2, discount = 80, SpecialService = "ssssss", OtherService = "ssssss", category = MemberCardCategory.Life },
                new MemberCard{ CardName = "测试会员卡3", Eable = true, MerchantID=3, discount = 20, SpecialService = "sadf", OtherService="sdf", category = MemberCardCategory.Life },
                new MemberCard{ CardName = "测试会员卡4", Eable = true, MerchantID=4, discount = 30, SpecialService = "sadf", OtherService="sadf", category = MemberCardCategory.Life }
            };

            ms.ForEach((MemberCard md) => { context.MemberCards.Add(md); });
            context.SaveChanges();
        }

        private void SeedSaleOrder(CommunityEntities context)
        {
            // Four orders from user 2 to merchant 1, one for each status: Send, Paid, Finished and
            // Placed. Sum is a literal and is not computed from the details.
            var sos = new List<SaleOrder>
            {
                new SaleOrder{ Sum = 200, UserID = 2, DeliverAddress="配送地址1", ReceiverPhone = "1232", Receiver="1232", Status = SaleOrderStatus.Send, MerchantID = 1 },
                new SaleOrder{ Sum = 300, UserID = 2, DeliverAddress="配送地址2", ReceiverPhone = "1232", Receiver="1232", Status = SaleOrderStatus.Paid, MerchantID = 1 },
                new SaleOrder{ Sum = 300, UserID = 2, DeliverAddress="配送地址2", ReceiverPhone = "1232", Receiver="1232", Status = SaleOrderStatus.Finished, MerchantID = 1 },
                new SaleOrder{ Sum = 300, UserID = 2, DeliverAddress="配送地址3", Status=SaleOrderStatus.Placed, ReceiverPhone = "1232", Receiver="1232", MerchantID = 1 }
            };
            // Details are attached through the navigation collection before the order is added.
            // Adding the order to the context then adds its details as well, and SaveChanges fills
            // in their order keys. This requires SaleOrderDetails to be non-null on a new
            // SaleOrder. The second order holds two of ware 2; each of the others holds one ware.
            sos[0].SaleOrderDetails.Add(new SaleOrderDetail { WareID = 1, WareCnt = 1 });
            sos[1].SaleOrderDetails.Add(new SaleOrderDetail { WareID = 2, WareCnt = 2 });
            sos[2].SaleOrderDetails.Add(new SaleOrderDetail { WareID = 2, WareCnt = 1 });
            sos[3].SaleOrderDetails.Add(new SaleOrderDetail { WareID = 2, WareCnt = 1 });
            sos.ForEach((SaleOrder so) => { context.SaleOrders.Add(so); });
            context.SaveChanges();
        }

        private void SeedBBSPost(CommunityEntities context)
        {
            // All six posts are by user 2 in forum 1 and community 1, and all are Recommended.
            // RecommendTime runs from +1 h to +4 h, and the last three share +4 h, so their order
            // by time comes down to the ticks between separate DateTime.Now reads. Posts five and
            // six carry three and two image file names.
            var bfs = new List<BBSPost>
            {
                new BBSPost{ BBSForumID = 1, Title = "帖子测试一", Content = "帖子测试一, 推荐。搜索关键字", UserID = 2, CommunityID = 1, Recommended=true, RecommendTime=DateTime.Now.AddHours(1) },
                new BBSPost{ BBSForumID = 1, Title = "帖子测试二", Content = "帖子测试二, 推荐。", UserID = 2, CommunityID = 1, Recommended=true, RecommendTime=DateTime.Now.AddHours(2) },
                new BBSPost{ BBSForumID = 1, Title = "帖子测试三", Content = "帖子测试三, 推荐。搜索关键字", UserID = 2, CommunityID = 1, Recommended=true, RecommendTime=DateTime.Now.AddHours(3) },
                new BBSPost{ BBSForumID = 1, Title = "帖子测试四", Content = "帖子测试四, 推荐。", UserID = 2, CommunityID = 1, Recommended=true, RecommendTime=DateTime.Now.AddHours(4) },
                new BBSPost{ BBSForumID = 1, Title = "帖子测试五", Content = "帖子测试五, 推荐。", UserID = 2, CommunityID = 1, Recommended=true, RecommendTime=DateTime.Now.AddHours(4),
                    Img0FileName="0.jpg", Img1FileName="1.jpg", Img2FileName="2.png"},
                new BBSPost{ BBSForumID = 1, Title = "帖子测试六", Content = "帖子测试六, 推荐。", UserID = 2, CommunityID = 1, Recommended=true, RecommendTime=DateTime.Now.AddHours(4),
                    Img0FileName="0.png", Img1FileName="1.png"}
            };

            bfs.ForEach((BBSPost bf) => { context.BBSPosts.Add(bf); });
            context.SaveChanges();
        }

        private void SeedBBSForum(CommunityEntities context)
        {
            // Eight forums. 现场求救 receives key 1, the forum that every seeded BBSPost uses.
            var fs = new List<BBSForum>
            {
                new BBSForum{ Title = "现场求救" },
                new BBSForum{ Title = "新鲜趣事" },            
                new BBSForum{ Title = "服务分享" },

                new BBSForum{ Title = "你问我答" },
                new BBSForum{ Title = "闲置分享" },
                new BBSForum{ Title = "出行分享" },

                new BBSForum{ Title = "功夫之家" },
                new BBSForum{ Title = "关于论坛" }
            };

            fs.ForEach((BBSForum bf) => { context.BBSForums.Add(bf); });
            context.SaveChanges();
        }

        private void SeedCraftBBSForum(CommunityEntities context)
        {
            // 木匠 gets key 1, the ForumID used by every seeded craftsman post.
            var fs = new List<CraftBBSForum>
            {
                new CraftBBSForum{ Title = "木匠" },
                new CraftBBSForum{ Title = "电工" }
            };

            fs.ForEach((CraftBBSForum bf) => { context.CraftBBSForums.Add(bf); });
            context.SaveChanges();
        }

        private void SeedCraftBBSPost(CommunityEntities context)
        {
            // Same layout as SeedBBSPost, except that craftsman 2 is the author instead of a user
            // and no community is set.
            var ps = new List<CraftBBSPost>
            {
                new CraftBBSPost{ ForumID = 1, Title = "帖子测试一", Content = "帖子测试一, 推荐。搜索关键字", CraftmanID = 2, Recommended=true, RecommendTime=DateTime.Now.AddHours(1) },
                new CraftBBSPost{ ForumID = 1, Title = "帖子测试二", Content = "帖子测试二, 推荐。", CraftmanID = 2, Recommended=true, RecommendTime=DateTime.Now.AddHours(2) },
                new CraftBBSPost{ ForumID = 1, Title = "帖子测试三", Content = "帖子测试三, 推荐。搜索关键字", CraftmanID = 2, Recommended=true, RecommendTime=DateTime.Now.AddHours(3) },
                new CraftBBSPost{ ForumID = 1, Title = "帖子测试四", Content = "帖子测试四, 推荐。", CraftmanID = 2, Recommended=true, RecommendTime=DateTime.Now.AddHours(4) },
                new CraftBBSPost{ ForumID = 1, Title = "帖子测试五", Content = "帖子测试五, 推荐。", CraftmanID = 2, Recommended=true, RecommendTime=DateTime.Now.AddHours(4),
                    Img0FileName="0.jpg", Img1FileName="1.jpg", Img2FileName="2.png"},
                new CraftBBSPost{ ForumID = 1, Title = "帖子测试六", Content = "帖子测试六, 推荐。", CraftmanID = 2, Recommended=true, RecommendTime=DateTime.Now.AddHours(4),
                    Img0FileName="0.png", Img1FileName="1.png"}
            };

            ps.ForEach((CraftBBSPost p) => { context.CraftBBSPosts.Add(p); });
            context.SaveChanges();
        }

        private void SeedEstateRepair(CommunityEntities context)
        {
            // One repair for each status (ForDeal, Dealing, Finished), all by user 2 in community
            // 1.
            var ns = new List<EstateRepair>
            {
                new EstateRepair{ Title = "物业报修一", Location = "沈阳", Remark="测试测试", Status= EstateRepairStatus.ForDeal, CommunityID = 1, UserID = 2 },
                new EstateRepair{ Title = "物业报修二", Location = "北京", Remark="测试测试", Status= EstateRepairStatus.Dealing, CommunityID = 1, UserID = 2 },
                new EstateRepair{ Title = "物业报修三", Location = "上海", Remark="测试测试", Status= EstateRepairStatus.Finished, CommunityID = 1, UserID = 2 }
            };

            ns.ForEach((EstateRepair er) => { context.EstateRepairs.Add(er); });
            context.SaveChanges();
        }

        private void SeedEstateNotice(CommunityEntities context)
        {
            // One notice for each EstateNoticeType (Announce, Notice, Claim), all under
            // EstateServID 1 in community 1.
            var ns = new List<EstateNotice>
            {
                new EstateNotice{Title="测试1", Content="测试1", EstateServID=1, Type= EstateNoticeType.Announce, CommunityID=1},
                new EstateNotice{Title="测试2", Content="测试2", EstateServID=1, Type= EstateNoticeType.Notice, CommunityID=1},
                new EstateNotice{Title="测试3", Content="测试3", EstateServID=1, Type= EstateNoticeType.Claim, CommunityID=1}
            };

            ns.ForEach((EstateNotice en) => { context.EstateNotices.Add(en); });
            context.SaveChanges();
        }

        private void SeedInfoType(CommunityEntities context)
        {
            // Four info types, which receive keys 1 to 4.
            var its = new List<InfoType>
            {
                new InfoType{InfoTypeName="包装设备"},
                new InfoType{InfoTypeName="办公设备"},
                new InfoType{InfoTypeName="加工设备"},
                new InfoType{InfoTypeName="净化设备"}
            };
            its.ForEach((InfoType it) => { context.InfoTypes.Add(it); });
            context.SaveChanges();
        }

        private void SeedDatebase(CommunityEntities context)
        {
            // These indexes go straight onto the created tables as raw SQL. Because they are built
            // at the start of Seed, the constraint is in force when SeedUser, SeedCraftman and
            // SeedMerchant insert, and a repeated phone number within one table makes that
            // helper's SaveChanges throw. The indexes are per table, so the same number can exist
            // once in each of Users, Craftmen and Merchants.
            context.Database.ExecuteSqlCommand("CREATE UNIQUE INDEX IX_Users_phonenumber ON Users(phonenumber)");
            context.Database.ExecuteSqlCommand("CREATE UNIQUE INDEX IX_Craftmen_phonenumber ON Craftmen(phonenumber)");
            context.Database.ExecuteSqlCommand("CREATE UNIQUE INDEX IX_Merchants_phonenumber ON Merchants(phonenumber)");
        }

		private void SeedInfoNews(CommunityEntities context)
        {
            // All four use InfoTypeID 1. The first two set phonenumber and no Content, and the
            // last two set Content and no phonenumber. communityID is spread over 1, 1, 2 and 3.
            var iS = new List<InfoNews>
            {
                new InfoNews{Title="test1", phonenumber="43342", InfoTypeID=1, ImgExtName="jpg",communityID=1},
                new InfoNews{Title="test11", phonenumber="43342", InfoTypeID=1, ImgExtName="jpg",communityID=1},
                new InfoNews{Title="test", Content="43342", InfoTypeID=1, ImgExtName="jpg",communityID=2},
                new InfoNews{Title="InfoNews3", Content="InfoNews", InfoTypeID=1, ImgExtName="jpg",communityID=3},
            };

			iS.ForEach((InfoNews ins) => { context.InfoNewses.Add(ins); });
            context.SaveChanges();
        }

        private void SeedLocalNews(CommunityEntities context)
        {
            // Two identical local news rows, with no keys to other data set.
            var iS = new List<LocalNews>
            {
                new LocalNews{Title="test", Content="43342", ImgExtName="jpg"},
                new LocalNews{Title="test", Content="43342", ImgExtName="jpg"}
            };

            iS.ForEach((LocalNews ins) => { context.LocalNewses.Add(ins); });
            context.SaveChanges();
        }

        private void SeedCoupon(CommunityEntities context)
        {
            // Eight coupons, seven from merchant 2 and one from merchant 3, all with Count 100.
            // UntilDate is relative to the seeding moment, so coupons 3 (−30 days) and 5 (−20
            // days) are already past their UntilDate when saved. Keys follow list order from 1 to
            // 8, which SeedCouponTicket relies on.
            var coupons = new List<Coupon>
            {
                new Coupon{ Sum = 10, MerchantID = 2, UntilDate = DateTime.Now.AddDays(10), category = CouponCategory.Life, Count = 100 },
                new Coupon{ Sum = 20, MerchantID = 2, UntilDate = DateTime.Now.AddDays(20), category = CouponCategory.Life, Count = 100 },
                new Coupon{ Sum = 30, MerchantID = 2, UntilDate = DateTime.Now.AddDays(-30), category = CouponCategory.Life, Count = 100 },

                new Coupon{ Sum = 10, MerchantID = 2, UntilDate = DateTime.Now.AddDays(10), category = CouponCategory.Life, Count = 100 },
                new Coupon{ Sum = 20, MerchantID = 2, UntilDate = DateTime.Now.AddDays(-20), category = CouponCategory.Food, Count = 100 },
                new Coupon{ Sum = 30, MerchantID = 2, UntilDate = DateTime.Now.AddDays(30), category = CouponCategory.Food, Count = 100 },
                new Coupon{ Sum = 10, MerchantID = 2, UntilDate = DateTime.Now.AddDays(10), category = CouponCategory.Food, Count = 100 },

                // 其他店的优惠券
                new Coupon{ Sum = 10, MerchantID = 3, UntilDate = DateTime.Now.AddDays(10), category = CouponCategory.Food, Count = 100 }
            };

            coupons.ForEach((Coupon cp) => { context.Coupons.Add(cp); });
            context.SaveChanges();
        }

        private void SeedCouponTicket(CommunityEntities context)
        {
            // User 2 holds tickets for coupons 1–6 and 8, but none for 7. The tickets for 1 and 4
            // are Finished, and those for 3 and 5 point at coupons whose UntilDate has passed.
            // Coupon 8 is the one with MerchantID 3.
            var cts = new List<CouponTicket>
            {
                new CouponTicket{ CouponID=1, UserID=2, Finished = true },
                new CouponTicket{ CouponID=2, UserID=2 },
                new CouponTicket{ CouponID=3, UserID=2 },
                
                new CouponTicket{ CouponID=4, UserID=2, Finished=true },
                new CouponTicket{ CouponID=5, UserID=2 },
                new CouponTicket{ CouponID=6, UserID=2 },

                // 商店2的其他优惠券
                new CouponTicket{ CouponID=8, UserID=2 }
            };

            cts.ForEach((CouponTicket cp) => { context.CouponTickets.Add(cp); });
            context.SaveChanges();
        }

        private void SeedShopCart(CommunityEntities context)
        {
            // Seven cart lines for user 2, one each of wares 1–7, and all seven wares belong to
            // the self-operated merchant 1.
            var scs = new List<ShopCart>
            {
                new ShopCart{UserID = 2, WareID = 1, Count = 1 },
                new ShopCart{UserID = 2, WareID = 2, Count = 1 },
                new ShopCart{UserID = 2, WareID = 3, Count = 1 },
                new ShopCart{UserID = 2, WareID=4, Count = 1 },
                new ShopCart{UserID = 2, WareID = 5, Count = 1 },
                new ShopCart{UserID = 2, WareID = 6, Count = 1 },
                new ShopCart{UserID = 2, WareID = 7, Count = 1 },
            };

            scs.ForEach((ShopCart sc) => { context.ShopCarts.Add(sc); });
            context.SaveChanges();
        }

        private void SeedPreInfo(CommunityEntities context)
        {
            // Two rows of type 1. As with InfoNews, one sets phonenumber and the other sets
            // Content.
            var iS = new List<PreInfo>
            {
                new PreInfo{Title="test", phonenumber="43342", TypeID=1, ImgExtName="jpg"},
                new PreInfo{Title="test", Content="43342", TypeID=1, ImgExtName="jpg"},                
            };

            iS.ForEach((PreInfo ins) => { context.PreInfoes.Add(ins); });
            context.SaveChanges();
        }

        private void SeedPreInfoType(CommunityEntities context)
        {
            // The same four names as SeedInfoType, in their own table, giving keys 1–4 for
            // PreInfo.TypeID.
            var its = new List<PreInfoType>
            {
                new PreInfoType{PreInfoTypeName="包装设备"},
                new PreInfoType{PreInfoTypeName="办公设备"},
                new PreInfoType{PreInfoTypeName="加工设备"},
                new PreInfoType{PreInfoTypeName="净化设备"}
            };
            its.ForEach((PreInfoType it) => { context.PreInfoTypes.Add(it); });
            context.SaveChanges();
        }
    }
}
