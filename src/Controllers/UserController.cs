/*
 * Serves the mobile client's user-facing HTTP GET and POST actions: registration and login,
 * profile edits, favourites, payment history, points sign-in, chat setup, nearby merchant and
 * craftsman lists, and confirming repair, pre-order and sale orders. Most actions open their own
 * CommunityEntities context, look up the user by phone number, change or read entities, and call
 * SaveChanges before the context is disposed. Nearby lists come from the shared Mall, RepairFair
 * and ServiceFair instances rather than a context. Each action returns an anonymous object or
 * ReturnMsg carrying Code and Message, where Code 1 means success.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace CommunityBackend.Controllers
{
    public class UserController : ApiController
    {
        /// <summary>
        /// 获取聊天账号和密码
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="CommunityID"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetChatInfo(string phonenum, int CommunityID)
        {
            // A QuameRioException is caught before the general handler so its own Code reaches the
            // client; any other exception becomes a ReturnMsg built from it.
            try
            {
                using (var Content = new CommunityEntities())
                {
                    // The chat account map is keyed by UserID, so the user must be resolved before
                    // the map can be searched.
                    var user = Content.GetUser(phonenum);
                    //找到或创建账号
                    var chatAcc = Content.UmenChatAccMaps.Where(um => um.UserID == user.UserID).FirstOrDefault();
                    // The chat account is created only when this user has no mapping yet; later
                    // calls reuse the stored account and password.
                    if (chatAcc == null)
                    {
                        // The current request URL is read from the underlying HttpContext and
                        // handed to the account helper together with the user.
                        var nowUrl = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request.Url;
                        chatAcc = TopAPITool.QueryOrAddChatAccount(user, nowUrl);
                        Content.UmenChatAccMaps.Add(chatAcc);
                        // Saving here persists the new mapping on its own, so a failure in the
                        // group steps below does not undo the account.
                        Content.SaveChanges();//1
                    }
                    //创建群
                    Content.Entry(user).Reference(u => u.Community).Load();
                    // The community's group is created at most once; after the save below, later
                    // calls see UmenChatTribeID set and skip this branch.
                    if (!user.Community.UmenChatTribeID.HasValue)
                    {
                        TopAPITool.CreateChatTribe(chatAcc, user.Community);
                        // This save persists whatever CreateChatTribe changed on the tracked
                        // community, including the group id that is returned below.
                        Content.SaveChanges();//2
                    }
                    //加入群
                    TopAPITool.JoinChatTribe(chatAcc, user.Community);
                    return new
                    {
                        Code = 1,
                        Message = "成功",
                        ChatAccount = chatAcc.ChatAccount,
                        ChatPassword = chatAcc.ChatPassword,
                        ChatTribeID = user.Community.UmenChatTribeID
                    };
                }
            }
            catch (QuameRioException ghe)
            {
                return new { Code = ghe.Code, Message = ghe.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }
        /// <summary>
        /// 以关键词搜索店铺
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="Count"></param>
        /// <returns></returns>
        [HttpGet]
        public object SearchMerchantAndWare(string keyword, int Count)
        {
            try
            {
                using (var Content = new CommunityEntities())
                {
                    // Both queries match the keyword as a substring and take the newest rows by
                    // id. Count limits each list on its own, so Count 5 gives up to 5 merchants
                    // and up to 5 wares.
                    var merchantQ = Content.Merchants.Where(m => m.StoreName.Contains(keyword)).OrderByDescending(m => m.MerchantID).Take(Count);
                    var wareQ = Content.Wares.Where(w => w.WareName.Contains(keyword)).OrderByDescending(w => w.WareID).Take(Count);
                    return new
                    {
                        Code = 1,
                        Message = "成功",
                        Merchants = merchantQ.OrderByDescending(m => m.MerchantID).ToList(),
                        Wares = wareQ.OrderByDescending(w => w.WareID).ToList()
                    };
                }
            }
            catch (QuameRioException ghe)
            {
                return new { Code = ghe.Code, Message = ghe.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }
        /// <summary>
        /// 获取收藏店铺
        /// </summary>
        /// <param name="phonenum"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetFavouriteStores(string phonenum)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    // favourMerchants: true asks GetUser to include the favourite collection,
                    // which is read before the context is disposed.
                    var mlist = Content.GetUser(phonenum, favourMerchants: true).FarvouriteMerchants;
                    return new { Code = 1, Message = "成功", Result = mlist.OrderByDescending(m => m.MerchantID).ToList() };
                }
            }
            catch (Exception ex)
            {
                // Every failure, QuameRioException included, is reported here as Code 0 with the
                // exception message.
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 取消收藏
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="StoreID"></param>
        /// <returns></returns>
        [HttpGet]
        public object UnfavourStore(string phonenum, int StoreID)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    // The favourite collection is loaded with the user so that Remove works
                    // against its actual contents before the save.
                    var user = Content.GetUser(phonenum, favourMerchants: true);
                    var Merchant = Content.GetMerchant(StoreID);
                    // Removing the merchant only drops the link between the user and the merchant;
                    // the merchant row itself stays.
                    user.FarvouriteMerchants.Remove(Merchant);
                    Content.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
            return new { Code = 1, Message = "成功" };
        }
        /// <summary>
        /// 收藏店铺
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="StoreID"></param>
        /// <returns></returns>
        [HttpGet]
        public object FavourStore(string phonenum, int StoreID)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    // Unlike the unfavour path, this lookup asks GetUser for no collections.
                    var user = Content.GetUser(phonenum);
                    var Merchant = Content.GetMerchant(StoreID);
                    // The link is added on both ends of the user–merchant relation before the
                    // save.
                    user.FarvouriteMerchants.Add(Merchant);
                    Merchant.FarvouritedByUsers.Add(user);
                    Content.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
            return new { Code = 1, Message = "成功" };
        }
        /// <summary>
        /// 获取收藏商品
        /// </summary>
        /// <param name="phonenum"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetFavouriteWares(string phonenum)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    // Same pattern as GetFavouriteStores: the favourite wares are included with
                    // the user and sorted newest first by WareID.
                    var list = Content.GetUser(phonenum, favourWares: true).FarvouriteWares;
                    return new { Code = 1, Message = "成功", Result = list.OrderByDescending(w => w.WareID).ToList() };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 取消收藏
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="WareID"></param>
        /// <returns></returns>
        [HttpGet]
        public object UnfavourWare(string phonenum, int WareID)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    User user = Content.GetUser(phonenum, favourWares: true);
                    // Find returns null for an unknown id, which is turned into an explicit error
                    // so Remove is never called with null.
                    Ware ware = Content.Wares.Find(WareID);
                    if (ware == null) throw new Exception("商品未找到！");
                    user.FarvouriteWares.Remove(ware);
                    Content.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
            return new { Code = 1, Message = "成功" };
        }
        /// <summary>
        /// 获取已付款记录，分页。
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetPaymentHistory(string phonenum, int pageSize, int pageIndex)
        {
            // The QuameRioException handler keeps its own Code, while any other failure returns
            // Code 0 with the message.
            try
            {
                using (var Content = new CommunityEntities())
                {
                    var user = Content.GetUser(phonenum: phonenum);
                    // Only finished payments for this user are listed, newest first by PaymentID.
                    var pms = Content.Payments.Where(pm => pm.UserID == user.UserID && pm.Finished == true).OrderByDescending(pm => pm.PaymentID);
                    var temp = pms.Select(pm => new { pm.PayTime, pm.Brief, pm.Sum });
                    // Count is taken before paging, so it is the total number of finished payments
                    // and not the size of this page.
                    int Count = temp.Count();
                    // pageIndex starts at 1: with pageSize 10 and pageIndex 3 this skips 20 rows
                    // and takes rows 21 to 30. The rows are materialised by ToList before PayTime
                    // is formatted, so the formatting runs in memory.
                    var entities = temp.Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList()
                        .Select(pm => new { PayTime = pm.PayTime.ToString("yyyy-MM-dd HH:mm:ss"), pm.Brief, pm.Sum });
                    return new { Code = 1, Message = "成功", Count, Payments = entities };
                }
            }
            catch (QuameRioException gg)
            {
                return new { Code = gg.Code, Message = gg.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }

        /// <summary>
        /// 收藏
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="WareID"></param>
        /// <returns></returns>
        [HttpGet]
        public object FavourWare(string phonenum, int WareID)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    User user = Content.GetUser(phonenum);
                    Ware ware = Content.Wares.Find(WareID);
                    // An unknown WareID is turned into an explicit error before any link is added.
                    if (ware == null) throw new Exception("商品未找到！");
                    // Both sides of the user–ware relation get the new link before the single
                    // save.
                    user.FarvouriteWares.Add(ware);
                    ware.FarvouritedByUsers.Add(user);
                    Content.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
            return new { Code = 1, Message = "成功" };
        }
        /// <summary>
        /// 获取用户
        /// </summary>
        /// <param name="phonenum"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetUser(string phonenum)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    User user = Content.GetUser(phonenum);
                    // Community and then its City are loaded explicitly while the context is still
                    // open, so the returned user carries both in the response.
                    Content.Entry(user).Reference(u => u.Community).Load();
                    Content.Entry(user.Community).Reference(c => c.City).Load();
                    return new { Code = 1, Message = "成功", User = user };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// QQ用户的注册。使用表单而非Get方式
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public object RegisterForQQ()
        {
            // This local Request shadows the controller's Request property and reads the ASP.NET
            // request behind it so the form fields can be accessed.
            var Request = ((HttpContextBase)base.Request.Properties["MS_HttpContext"]).Request;
            try
            {
                string openid = Request.Form["openid"];
                string nickName = Request.Form["nickname"];
                string phonenum = Request.Form["phonenum"];
                // int.Parse throws on a missing or non-numeric CommunityID, and that reaches the
                // general handler.
                int CommunityID = int.Parse(Request.Form["CommunityID"]);
                string Address = Request.Form["Address"];
                string HeadImgURL = Request.Form["HeadImgURL"];
                using (CommunityEntities Content = new CommunityEntities())
                {
                    // The openid is checked before the phone number, so a request that repeats
                    // both gets the openid error.
                    if (Content.Users.Where(u => u.QQopenid == openid).FirstOrDefault() != null) throw new Exception("此OpenID已注册");
                    if (Content.Users.Where(u => u.phonenumber == phonenum).FirstOrDefault() != null) throw QuameRioException.PhoneNumberAlreadyRegException;
                    // The head image is fetched from HeadImgURL and stored under the phone number
                    // before any user row exists. The stored image's extension name is then kept
                    // on the user.
                    var HIT = HeadImageTool.Create(HeadImageType.ForUser);
                    HIT.SaveAs(HeadImgURL, phonenum);
                    User user = new User()
                    {
                        phonenumber = phonenum,
                        nickname = nickName,
                        communityID = CommunityID,
                        address = Address,
                        QQopenid = openid,
                        HeadImgExtName = HIT.GetExtionName(phonenum)
                    };
                    DeliverInfo deli = new DeliverInfo()
                    {
                        ReceiverPhone = phonenum,
                        Receiver = nickName,
                        IsDefalut = true,
                        DeliverAddress = DeliverInfoExtend.MakeDeliverAddress(Content, CommunityID, Address),
                    };
                    // Two saves are needed because the delivery record needs the UserID generated
                    // by the first insert. The scope commits both inserts together only when
                    // Complete is reached, so an exception between them leaves neither row.
                    using (System.Transactions.TransactionScope ts = new System.Transactions.TransactionScope())
                    {
                        Content.Users.Add(user);
                        Content.SaveChanges();
                        deli.UserID = user.UserID;
                        Content.DeliverInfoes.Add(deli);
                        Content.SaveChanges();
                        ts.Complete();
                    }
                }
            }
            catch (QuameRioException gg)
            {
                return new { Code = gg.Code, Message = gg.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
            // Success is returned only after the using blocks have finished, once the transaction
            // has been completed.
            return ReturnMsg.OKMsg;
        }
        /// <summary>
        /// 常规注册
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="idencode"></param>
        /// <returns></returns>
        [HttpGet]
        public object Register(string phonenum, string idencode)
        {
            // Phone-number registrations always start in community 1; the community can be changed
            // later through Update with item "community".
            int communityID = 1;//默认为国庆一
            try
            {
                // The verification code is checked against the phone number before the database is
                // opened, so a failed check creates nothing.
                if (!IdentifyService.Instance().Check(phonenum, idencode))
                {
                    throw new Exception("验证码未通过!");
                }
                using (CommunityEntities Content = new CommunityEntities())
                {
                    if (Content.Users.Where(u => u.phonenumber == phonenum).FirstOrDefault() != null)
                        throw QuameRioException.PhoneNumberAlreadyRegException;
                    //处理头像
                    HeadImageTool hit = HeadImageTool.Create(HeadImageType.ForUser);
                    // A default head image is made for the phone number, and its extension name is
                    // stored on the user.
                    hit.MakeDefaultImage(phonenum);
                    // The nickname starts as the phone number itself.
                    User user = new User() { phonenumber = phonenum, nickname = phonenum, communityID = communityID, HeadImgExtName = hit.GetExtionName(phonenum) };
                    DeliverInfo deli = new DeliverInfo()
                    {
                        ReceiverPhone = phonenum,
                        Receiver = phonenum,
                        IsDefalut = true,
                        DeliverAddress = "未设置",
                    };
                    // Same two-step insert as RegisterForQQ: the user is saved first to get its
                    // id, then the delivery record is saved, and both are committed together.
                    using (System.Transactions.TransactionScope ts = new System.Transactions.TransactionScope())
                    {
                        Content.Users.Add(user);
                        Content.SaveChanges();
                        deli.UserID = user.UserID;
                        Content.DeliverInfoes.Add(deli);
                        Content.SaveChanges();
                        ts.Complete();
                    }
                }
            }
            catch (QuameRioException gg)
            {
                return new { Code = gg.Code, Message = gg.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
            return ReturnMsg.OKMsg;
        }

        /// <summary>
        /// 登录功能。用qq登录时调用该过程，并不会返回密码。
        /// </summary>
        /// <param name="openid"></param>
        /// <returns></returns>
        [HttpGet]
        public object LoginByQQ(string openid, int PhoneType)
        {
            try
            {
                using (var Content = new CommunityEntities())
                {
                    var user = Content.Users.Where(uo => uo.QQopenid == openid).FirstOrDefault();
                    // Code 2 tells the client that no account uses this openid, as distinct from
                    // Code 0, which means an error occurred.
                    if (user == null) return new { Code = 2, Message = "未找到认证消息。" };
                    // The integer is cast to OSType as given, and the save records which phone OS
                    // was used for this login.
                    user.PhoneTypeByLogin = (OSType)PhoneType;
                    Content.SaveChanges();
                    return new { Code = 1, Message = "成功", User = user };
                }
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }

        /// <summary>
        /// 常规登录
        /// </summary>
        /// <param name="phonenum">手机号</param>
        /// <param name="IdenCode">验证码</param>
        /// <returns></returns>
        [HttpGet]
        public ReturnMsg Login(string phonenum, string IdenCode, int PhoneType)
        {
            try
            {
                // The verification code must pass before the account is looked up.
                if (!IdentifyService.Instance().Check(phonenum, IdenCode))
                {
                    throw new Exception("验证码未通过!");
                }
                using (CommunityEntities Content = new CommunityEntities())
                {
                    var user = Content.Users.Where(u => u.phonenumber == phonenum).FirstOrDefault();
                    // A known user gets the OS of this login recorded and a plain OK message; the
                    // user object itself is not returned here.
                    if (user != null)
                    {
                        user.PhoneTypeByLogin = (OSType)PhoneType;
                        Content.SaveChanges();
                        return ReturnMsg.OKMsg;
                    }
                    // An unknown phone number gives Code 0 rather than a separate code.
                    return new ReturnMsg() { Code = 0, Message = "用户名不存在!" };
                }
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }
        /// <summary>
        /// 登出
        /// </summary>
        /// <param name="phonenum"></param>
        /// <returns></returns>
        [HttpGet]
        public ReturnMsg Logout(string phonenum)
        {
            // No server state is touched; the call always answers OK.
            return ReturnMsg.OKMsg;
        }
        /// <summary>
        /// 更新个人资料
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="item"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpGet]
        public object Update(string phonenum, string item, string value)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    var user = Content.GetUser(phonenum);
                    // item must match one of these exact lowercase keys. Any other key returns
                    // "unsupported item" with Code 0, and nothing is saved.
                    switch (item)
                    {
                        case "recphonenumber":
                            user.Recphonenumber = value;
                            break;
                        case "nickname":
                            user.nickname = value;
                            break;
                        case "gender":
                            // gender becomes true only when value equals this exact literal; any
                            // other string, including an empty one, stores false.
                            user.gender = (value == "男" ? true : false);
                            break;
                        case "address":
                            user.address = value;
                            break;
                        case "community":
                            // int.Parse and bool.Parse throw on text that does not parse, and the
                            // general handler turns that into a ReturnMsg without saving.
                            user.communityID = int.Parse(value);
                            break;
                        case "neednotify":
                            user.NeedNotify = bool.Parse(value);
                            break;
                        case "qqopenid":
                            user.QQopenid = value;
                            break;
                        default:
                            return new ReturnMsg() { Code = 0, Message = "不支持的修改项" };
                    }
                    Content.SaveChanges();
                    return ReturnMsg.OKMsg;
                }
            }
            catch (QuameRioException gg)
            {
                return new { Code = gg.Code, Message = gg.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }
        /// <summary>
        /// 获取积分规则
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public object GetPointRules()
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    // All point rules are returned unfiltered, with an empty Message on success.
                    return new { Code = 1, Message = "", Rules = Content.PointRules.ToList() };
                }
            }
            catch (QuameRioException gg)
            {
                return new { Code = gg.Code, Message = gg.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 每日签到
        /// </summary>
        /// <param name="phonenum"></param>
        /// <returns></returns>
        [HttpGet]
        public object Sign(string phonenum)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    User user = Content.GetUser(phonenum);
                    // The point rules are loaded as a dictionary, and Sigh uses it to work out the
                    // points earned for this sign-in.
                    var dict = Content.GetDictOfPointRule();
                    // p is the amount awarded for this sign-in, while user.point and ContinuedSigh
                    // are the totals after it; the save persists the changes Sigh made.
                    int p = user.Sigh(dict);
                    Content.SaveChanges();
                    return new { Code = 1, Message = "签到成功", Point = p, TotalPoint = user.point, ContinuedSigh = user.ContinuedSigh };
                }
            }
            catch (QuameRioException gg)
            {
                return new { Code = gg.Code, Message = gg.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 完成维修单
        /// </summary>
        /// <param name="OrderID"></param>
        /// <param name="phonenum"></param>
        /// <returns></returns>
        [HttpGet]
        public object RepairDeal(int OrderID, string phonenum)
        {
            try
            {
                using (var Content = new CommunityEntities())
                {
                    var order = Content.GetRepairOrder(OrderID);
                    var craftman = Content.GetCraftman(phonenum);
                    // The order is dealt to the craftsman and his OrderCnt is raised only when the
                    // order is not ForToPay; in that state nothing is saved.
                    if (order.Status != RepairOrderStatus.ForToPay)
                    {
                        order.Deal(craftman);
                        craftman.OrderCnt++;
                        Content.SaveChanges();
                    }
                    //推送
                    UMengPushTool.PushRepairOrderPassOrFail(RepairFair.Instance().GetOrderFromFair(OrderID), craftman);
                    RepairFair.Instance().ExitFromWait(OrderID);
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
            return new { Code = 1, Message = "成功" };
        }
        /// <summary>
        /// 完成维修任务。用户确认任务已完成
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public object RepairFinished(int RepairOrderID)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    var order = Content.GetRepairOrder(RepairOrderID);

                    // The payment records are written only while the order is ForConfirmWork. A
                    // repeated call after the status has become WorkFinished skips this block and
                    // still answers success, so the records are not written twice.
                    if (order.Status == RepairOrderStatus.ForConfirmWork)//可能被表单取过一次了
                    {
                        var craftman = Content.Craftmen.Find(order.CraftmanID);
                        //生成要匠人收入的流水
                        var PayForCraftman = Payment.CreateRepairOrderCraftmanPayment(order);
                        // The craftsman's balance gains the craftsman payment and then loses the
                        // commission. For example, a craftsman payment of 100 and a commission of
                        // 10 leave the balance 90 higher.
                        craftman.MoneyBalance += PayForCraftman.Sum;
                        Content.Payments.Add(PayForCraftman);
                        //生成要用户支付的流水(已支付所以只须记账)
                        var PayForUser = Payment.CreateRepairOrderUserPayment(order);
                        // The user's payment is recorded only as a ledger entry, and no balance is
                        // changed here.
                        Content.Payments.Add(PayForUser);
                        //生成要平台支付的流水
                        var PayForPlatformAsCommission = Payment.CreateRepairOrderCommissionPayment(craftman, order);
                        craftman.MoneyBalance -= PayForPlatformAsCommission.Sum;
                        PayForPlatformAsCommission.Finished = true;
                        Content.Payments.Add(PayForPlatformAsCommission);
                        //设置订单为已完成状态
                        order.Status = RepairOrderStatus.WorkFinished;

                        // One save writes the three payments, the balance change and the new
                        // status together, so a failure leaves none of them stored.
                        Content.SaveChanges();
                    }
                    return new { Code = 1, Message = "成功" };
                }
            }
            catch (QuameRioException gg)
            {
                return new { Code = gg.Code, Message = gg.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 用户确认预约单已完成
        /// </summary>
        /// <param name="PreorderID"></param>
        /// <returns></returns>
        [HttpGet]
        public object PreorderFinished(int PreorderID)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    //更改表单中的状态
                    var preorder = Content.GetPreorder(PreorderID);
                    // The status is set to Finished whatever state the pre-order was in.
                    preorder.Status = PreorderStatus.Finished;
                    Content.SaveChanges();
                }
                return new { Code = 1, Message = "成功" };
            }
            catch (QuameRioException gg)
            {
                return new { Code = gg.Code, Message = gg.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 打包到店自取的销售单
        /// </summary>
        /// <param name="SaleOrderID"></param>
        /// <returns></returns>
        [HttpGet]
        public object SaleFinished(int SaleOrderID)
        {
            try
            {
                using (var Content = new CommunityEntities())
                {
                    var salesorder = Content.GetSaleOrder(SaleOrderID);
                    // As with pre-orders, the sale order becomes Finished with no check on its
                    // current status.
                    salesorder.Status = SaleOrderStatus.Finished;
                    Content.SaveChanges();
                    return new { Code = 1, Message = "成功" };
                }
            }
            catch (QuameRioException gg)
            {
                return new { Code = gg.Code, Message = gg.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="phonenum"></param>
        /// <remarks>旧密码和新密码在表单中（OldPwd、NewPwd），不在URL中</remarks>
        /// <returns></returns>
        [HttpPost]
        public ReturnMsg ChangePwd(string phonenum)
        {
            // The passwords come from the posted form and not the query string; they are read
            // outside the try block.
            var Request = ((HttpContextBase)base.Request.Properties["MS_HttpContext"]).Request;
            string OldPwd = Request.Form["OldPwd"], NewPwd = Request.Form["NewPwd"];
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    User user = Content.GetUser(phonenum);
                    // The old password is checked against the stored value before anything
                    // changes; only the hash of the new password is stored.
                    if (!PasswordTool.Check(user.password, OldPwd)) throw new Exception("旧密码不对！");
                    user.password = PasswordTool.Hash(NewPwd);
                    Content.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
            return ReturnMsg.OKMsg;
        }

        /// <summary>
        /// 获取周围店铺消息。
        /// </summary>
        /// <param name="phonenum">因为用户ID可由手机号获得，因此此处不融入UserID</param>
        /// <param name="lon">经度</param>
        /// <param name="lat">纬度</param>
        /// <returns></returns>
        [HttpGet]
        public object GetStores(string phonenum, double lon, double lat)
        {
            List<Merchant> merchantList;
            try
            {
                // The list comes from the shared Mall instance and not from a database context, so
                // no context is opened here.
                merchantList = Mall.Instance().TakeNearMerchants(lon, lat);

                return new
                {
                    Code = 1,
                    Message = "成功",
                    Stores = merchantList
                };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }

        /// <summary>
        /// 服务人员市场，不分页
        /// </summary>
        /// <param name="WorkTypeID"></param>
        /// <param name="lon"></param>
        /// <param name="lat"></param>
        [HttpGet]
        public object GetCraftmem(int WorkTypeID, double lon, double lat)
        {
            try
            {
                // The nearby craftsmen come from the shared RepairFair instance, filtered by work
                // type and position, and are not paged.
                var cl = RepairFair.Instance().TakeNearCraftman(WorkTypeID, lon, lat);
                return new
                {
                    Code = 1,
                    Message = "成功",
                    Craftmen = cl.ToList(),
                };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 店铺列表。
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public object GetMerchant(int ServiceTypeID, double lon, double lat, string sortby, string sortpara)
        {
            //从ServiceFair拿列表后排序
            List<Merchant> mlist;
            try
            {
                if (sortby == "Distance")
                {
                    // For distance sorting, sortpara is a whole number that is multiplied by 1000
                    // before being passed as the bias. For example, "3" becomes 3000. Text that
                    // does not parse throws and the request returns Code 0.
                    int bias = int.Parse(sortpara) * 1000;
                    mlist = ServiceFair.Instance().TakeNearServices(ServiceTypeID, lon, lat, bias);
                    // Distance results are always sorted nearest first; sortpara only sets the
                    // bias here.
                    mlist.Sort((x, y) => x.distance.CompareTo(y.distance));
                }
                else
                {
                    // Every other sort fetches with a bias of 0. If sortby matches neither case
                    // below, the list keeps the order it was returned in.
                    mlist = ServiceFair.Instance().TakeNearServices(ServiceTypeID, lon, lat, 0);
                    switch (sortby)
                    {
                        case "Remark"://评价
                            // "UP" sorts by Rate from low to high. Any other sortpara, including
                            // null, sorts from high to low.
                            if (sortpara == "UP") mlist.Sort((x, y) => x.Rate.CompareTo(y.Rate));
                            else mlist.Sort((x, y) => y.Rate.CompareTo(x.Rate));
                            break;
                        case "Order"://订单
                            // The same UP rule applies to order counts.
                            if (sortpara == "UP") mlist.Sort((x, y) => x.OrderCnt.CompareTo(y.OrderCnt)); //升序
                            else mlist.Sort((x, y) => y.OrderCnt.CompareTo(x.OrderCnt));//降序
                            break;
                    }
                }

                return new
                {
                    Code = 1,
                    Message = "成功",
                    Merchants = mlist.ToList(),
                };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 获取维修单列表
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetRepairOrders(string phonenum, int status)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    var u = Content.GetUser(phonenum);
                    var RepairOrders = Content.RepairOrders.Where(ro => ro.UserID == u.UserID).AsQueryable();
                    // A status of -1 means every status. Any other value keeps orders whose
                    // Status, taken as an integer, equals it; for example, 2 keeps only orders
                    // whose status value is 2.
                    if (status != -1)
                        RepairOrders = RepairOrders.Where(ro => (int)ro.Status == status);
                    RepairOrders = RepairOrders.OrderByDescending(ro => ro.RepairOrderID);
                    List<RepairOrder> List = RepairOrders.ToList();
                    // AttachFrontInfo runs on each loaded order while the context is still open,
                    // before the list is returned.
                    List.ForEach(ro => Content.AttachFrontInfo(ro));
                    return new { Code = 1, Message = "成功", RepairOrders = List };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
    }
}
