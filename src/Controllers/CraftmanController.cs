/*
 * Serves the craftsman-facing HTTP API: registration and login by phone number plus verification
 * code, profile edits, entering and leaving the shared in-memory order pool, taking repair orders,
 * top-up payments and password changes. Each action opens its own CommunityEntities context, loads
 * the craftsman by phone number, and turns any exception into a Code/Msg object instead of an HTTP
 * error. The RepairFair singleton is state shared by every request: StartWork puts a craftsman in
 * it, the order queries read from it, and ApplyOrder and AcceptOrder move orders through it. An
 * order's database status goes ForApply to ForConfirm in ApplyOrder, and AcceptOrder only acts on
 * ForConfirm, so those two run in that order.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using CommunityBackend.Models;
using CommunityBackend.Tool;

namespace CommunityBackend.Controllers
{
    /// <summary>
    /// Responses are anonymous objects or ReturnMsg; in the literals written here Code 1 means
    /// success and Code 0 failure, while QuameRioException carries its own Code through.
    /// </summary>
    public class CraftmanController : ApiController
    {
        [HttpPost]
        public object Register()
        {
            // Gets the web-hosted request so form fields can be read; it sits before the try, so a
            // failure here escapes as an HTTP error rather than a ReturnMsg.
            HttpRequestBase request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;
            var srv = IdentifyService.Instance();
            try
            {
                string phonenum = request.Form["phonenum"];
                string code = request.Form["idencode"];
                // Runs before any database work, so a bad code never opens a context or creates a
                // row.
                if (!srv.Check(phonenum, code))
                {
                    throw new Exception("验证码未通过!");
                }
                using (var db = new CommunityEntities())
                {
                    // The phone number is the lookup key throughout this controller, so a second
                    // registration for the same number is refused with the dedicated exception
                    // rather than adding a duplicate row.
                    Craftman craftman = db.Craftmen.Where(c => c.phonenumber == phonenum).FirstOrDefault();
                    if (craftman != null)
                    {
                        throw QuameRioException.PhoneNumberAlreadyRegException;
                    }
                    craftman = new Craftman();
                    craftman.phonenumber = phonenum;
                    craftman.WorkType = WorkType.DefaultType;
                    // The nickname starts as the phone number and can later be changed through
                    // Update with item "nickname".
                    craftman.nickname = phonenum;
                    var headimagetool = HeadImageTool.Create(Tool.HeadImageType.ForCraftman);
                    // The default head image is created before SaveChanges; if saving then fails,
                    // the image has already been made for this phone number.
                    headimagetool.MakeDefaultImage(phonenum);
                    // Only the file extension is stored on the craftman row.
                    craftman.HeadImgExtName = headimagetool.GetExtionName(phonenum);
                    db.Craftmen.Add(craftman);
                    db.SaveChanges();
                }
            }
            catch (QuameRioException ex)
            {
                // Caught ahead of the general handler so the exception's own Code reaches the
                // client instead of the generic ReturnMsg wrapping.
                return new { Code = ex.Code, Msg = ex.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
            return ReturnMsg.OKMsg;
        }

        [HttpGet]

        public ReturnMsg Login(string phonenum, string idencode, int PhoneType)
        {
            // Login needs no password, only the phone number and a code that srv.Check accepts.
            var srv = IdentifyService.Instance();
            try
            {
                if (!srv.Check(phonenum, idencode))
                {
                    throw new Exception("验证码未通过!");
                }
                using (var db = new CommunityEntities())
                {
                    Craftman craftman = db.Craftmen.Where(c => c.phonenumber == phonenum).FirstOrDefault();
                    if (craftman != null)
                    {
                        // The integer from the query string is cast to OSType without a range
                        // check, so any int is stored as given.
                        craftman.PhoneTypeByLogin = (OSType)PhoneType;
                        db.SaveChanges();
                        return ReturnMsg.OKMsg;
                    }
                    else
                    {
                        // An unknown phone number comes back with Code 0 rather than as an
                        // exception.
                        return new ReturnMsg() { Code = 0, Message = "工程师不存在" };
                    }
                }
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }




        [HttpGet]

        public ReturnMsg Logout(string phonenum)
        {
            // Returns success whatever phonenum is and touches no state.
            return ReturnMsg.OKMsg;
        }


        [HttpGet]

        public object GetCraftman(string phonenum)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    // The result goes back as Code 1 whatever db.GetCraftman returns; failures
                    // surface only if it throws.
                    Craftman craftman = db.GetCraftman(phonenum);
                    return new { Code = 1, Msg = "成功", craftman = craftman };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Msg = ex.Message };
            }
        }

        [HttpGet]

        public object GetCraftmanByID(int ID)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    // Find looks up by primary key; a missing ID is turned into an exception so it
                    // leaves through the catch with Code 0.
                    Craftman craftman = db.Craftmen.Find(ID);
                    if (craftman == null)
                    {
                        throw new Exception("手艺人不存在!");
                    }
                    return new { Code = 1, Msg = "成功", craftman = craftman };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Msg = ex.Message };
            }
        }


        //Set Craftman Brief

        [HttpPost]

        public object UpdateBrief(string phonenum, string item)
        {
            // The new value is read from the form field "value" while phonenum and item come from
            // the query string.
            HttpRequestBase request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;
            try
            {
                using (var db = new CommunityEntities())
                {
                    Craftman craftman = db.GetCraftman(phonenum);
                    // Only "WorkingTime" and "brief" are accepted, matched case-sensitively;
                    // anything else returns before SaveChanges, so nothing is written.
                    switch (item)
                    {
                        case "WorkingTime": craftman.WorkingTime = request.Form["value"];
                            break;
                        case "brief": craftman.Brief = request.Form["value"];
                            break;
                        default: return new ReturnMsg() { Code = 0, Message = "不支持的修改项" };
                       
                    }
                    db.SaveChanges();
                    // Runs after SaveChanges, so the copy held in memory is replaced only once the
                    // database write has succeeded.
                    db.ReplaceCraftmanInMemory(craftman);
                }
            }
            catch (QuameRioException ex)
            {
                return new {Code=ex.Code,Msg=ex.Message};
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
            return ReturnMsg.OKMsg;
        }
        //Set Craftman Detail
        [HttpGet]
        public object Update(string phonenum, string item, string value)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    Craftman craftman = db.GetCraftman(phonenum);
                    switch (item)
                    {
                        case "recphonenumber": craftman.Recphonenumber = value;
                            break;
                        case "nickname": craftman.nickname = value;
                            break;
                        // Only a value equal to the literal sets gender to true; any other string,
                        // including null, sets false.
                        case "gender": craftman.gender = (value=="男"?true:false);
                            break;
                        case "address": craftman.address = value;
                            break;
                        case "tradeareas": craftman.TradeAreas = value;
                            break;
                        // int.Parse throws FormatException on non-numeric text, which the general
                        // catch returns as a ReturnMsg, and no change is saved; CityID and
                        // CommunityID below behave the same way.
                        case "worktype": craftman.WorkType = int.Parse(value);
                            break;
                        case "personid": craftman.PersonId = value;
                            break;
                        case "CityID": craftman.CityID = int.Parse(value);
                            break;
                        case "CommunityID": craftman.CommunityID = int.Parse(value);
                            break;
                        case "neednotify":
                            // bool.Parse accepts "true" or "false" in any letter case and throws
                            // on anything else.
                            craftman.NeedNotify = bool.Parse(value);
                            break;
                        default: return new ReturnMsg() { Code = 0, Message = "不支持的修改项" };
                       
                    }
                    db.SaveChanges();
                    // Keeps the in-memory craftman in step with the saved row, as in UpdateBrief.
                    db.ReplaceCraftmanInMemory(craftman);
                }
            }
            catch (QuameRioException ex)
            {
                return new {Code=ex.Code,Msg=ex.Message};
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
            return ReturnMsg.OKMsg;
        }



        //开工，位置不会自动更新，需要定期轮询更新
        [HttpGet]

        public object StartWork(string phonenum, double lon, double lat)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    // The extra true argument is passed only here, where the craftman enters the
                    // pool.
                    Craftman craftman = db.GetCraftman(phonenum,true);
                    // The craftman is added to the RepairFair pool at the given longitude and
                    // latitude; the database context is used only to load the craftman.
                    RepairFair.Instance().AddToWork(craftman, lon, lat);
                    return ReturnMsg.OKMsg;
                }
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }



        [HttpGet]

        public object StopWork(string phonenum)
        {
            try
            {
                // Removal touches only the in-memory pool, and no database context is opened.
                RepairFair.Instance().ExitFromFair(phonenum);
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Msg = ex.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }
      

        [HttpGet]

        public object GetNearOrders(string phonenum, double lon, double lat)
        {
            try
            {
                var rList = RepairFair.Instance().TakeNearOrders(phonenum, lon, lat);
                // Comparing y to x sorts newest PostTime first: orders posted at 10:05 and 09:30
                // come out as 10:05 then 09:30.
                rList.Sort((x, y) =>
                    {
                        return y.PostTime.CompareTo(x.PostTime);
                    });
                return new
                {
                    Code = 1,
                    Msg = "成功",
                    Orders = rList
                };
                
            }
            catch (QuameRioException ex)
            {
                return  new { Code = ex.Code, Msg = ex.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }

        [HttpGet]
        public object GetApplyOrders(string phonenum)
        {
            try
            {
                // Reads the pool's own craftman entry, so ApplyingOrders reflects the in-memory
                // state and not the database.
                var craftman=RepairFair.Instance().GetCraftmanFromFair(phonenum);
                return new
                {
                    Code = 1,
                    Msg = "成功",
                    Orders = craftman.ApplyingOrders
                };

            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Msg = ex.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }

        [HttpGet]

        public object GetNearOrdersByPage(string phonenum, int pageSize, int pageIndex,double lon,double lat)
        {
            try
            {
                var rlist=RepairFair.Instance().TakeNearOrders(phonenum, lon, lat);
                // The total is counted before paging so the client can work out how many pages
                // exist.
                int totalCnt = rlist.Count();
                // Pages are 1-based: pageSize 10 and pageIndex 3 skip 20 orders and return orders
                // 21 to 30, newest first.
                var rpagelist = rlist.OrderByDescending(r => r.PostTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                return new
                {
                    Code = 1,
                    Msg = "成功",
                    TotalCnt = totalCnt,
                    Orders = rpagelist.ToList()
                };
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Msg = ex.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }


        [HttpGet]

        public object ApplyOrder(string phonenum,int OrderID)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    // The order is taken from the pool first, so an order not in the pool fails
                    // here before any database change.
                    var order = RepairFair.Instance().GetOrderFromFair(OrderID);
                    var user = db.Users.Find(order.UserID);
                    Craftman craftman = db.GetCraftman(phonenum);
                    // Eligibility is checked before the status change, so an ineligible craftman
                    // leaves the order untouched.
                    if (!craftman.IsEnableForApplyOrder())
                    {
                        throw new Exception("已过试用期，必须认证才能抢单！");
                    }
                    RepairOrder o = db.GetRepairOrder(OrderID);
                    // Only an order still in ForApply moves to ForConfirm; if it is already past
                    // that state the save is skipped, but the pool call and push below still run.
                    if (o.Status == RepairOrderStatus.ForApply)
                    {
                        o.Status = RepairOrderStatus.ForConfirm; //抢单成功，变为待确定
                        db.SaveChanges();
                    }
                    RepairFair.Instance().ApplyRepairOrder(phonenum, OrderID);
                    // The push runs after the status is saved and the pool is updated, so an
                    // exception from it still leaves the order taken.
                    UMengPushTool.PushRepairOrderApplyMsg(order, user, craftman);
                }
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Msg = ex.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }
        //工程师点击“修理完成”
        [HttpGet]

        public object FinishRepairOrder(int RepairOrderID)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    RepairOrder o = db.GetRepairOrder(RepairOrderID);
                    // Only an order in Repairing moves to ForConfirmWork; any other status is left
                    // as it is and still answered with Code 1.
                    if (o.Status == RepairOrderStatus.Repairing)
                    {
                        o.Status = RepairOrderStatus.ForConfirmWork;
                        db.SaveChanges();
                    }
                }
            }
            catch (QuameRioException ex)
            {
                return new {Code=ex.Code,Msg=ex.Message };
            }
            catch (Exception ex)
            {
                return new
                {
                    Code = 0,
                    Msg = ex.Message
                };
            }
            return new
            {
                Code = 1,
                Msg = "成功"
            };
        }

        [HttpGet]

        public object QueryResult(string phonenum, int OrderID)
        {
            try
            {
                using (var db = new CommunityEntities())
                {

                    // Both lookups run before the status checks, so an unknown order or craftman
                    // fails with a ReturnMsg first.
                    RepairOrder o = db.GetRepairOrder(OrderID);
                    Craftman craftman = db.GetCraftman(phonenum);
                    // ForApply and ForConfirm both answer Code 2, so a craftman who applied sees
                    // no result until the order has gone past confirmation.
                    if (o.Status == RepairOrderStatus.ForApply)
                    {
                        return new { Code = 2, Msg = "订单未分配！" };
                    }
                    else if(o.Status==RepairOrderStatus.ForConfirm)
                    {
                        return new { Code = 2, Msg = "订单未分配！" };
                    }
                    else if(o.Status==RepairOrderStatus.WorkFinished)
                    {
                        return new { Code = 3, Msg = "订单已完成！" };
                    }
                    else if (o.CraftmanID != craftman.CraftmanID)
                    {
                        // Reached only when the order is past confirmation, not finished, and held
                        // by another craftman.
                        return new { Code = 0, Msg = "抢单失败！" };
                    }
                    else
                    {
                        var user = db.Users.Find(o.UserID);
                        // The customer's contact details and address are released only to the
                        // craftman recorded on the order.
                        return new {Code=1,Msg="抢单成功",nickname=user.nickname, userphonenum = user.phonenumber, useraddress = o.Address, userdetail = o.Detail };
                   }
                    
                   

                }
            }
            catch(Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }

        /// <summary>
        /// 手艺人充值: a payment of SumCent cents by PayBy (WeiXin or Alipay), finished when the
        /// payment notification comes.
        /// </summary>
        [HttpGet]
        public object Pay(string PayBy, string Phonenum, int SumCent)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    var craftman = db.GetCraftman(Phonenum);
                    // PayBy is parsed ignoring letter case, and an unknown name throws
                    // ArgumentException, returned as Code 0; SumCent is turned into a decimal
                    // amount, so 1999 cents gives 19.99.
                    var pm = Payment.CreateCraftmanChargePayment(craftman, (PayMethod)Enum.Parse(typeof(PayMethod), PayBy, true), SumCent / 100m);
                    // The payment row is saved unfinished here; GetPaymentHistory lists only
                    // payments whose Finished is true.
                    db.Payments.Add(pm);
                    db.SaveChanges();
                    return new { Code = 1, Msg = "成功", Payment = pm };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Msg = ex.Message };
            }
        }

        /// <summary>
        /// The passwords come in the form (OldPwd, NewPwd), not in the URL.
        /// </summary>
        [HttpPost]
        public ReturnMsg ChangePwd(string phonenum)
        {
            HttpRequestBase request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;
            // A missing field reads as null, and both values are passed on to PasswordTool as they
            // are.
            string OldPwd = request.Form["OldPwd"], NewPwd = request.Form["NewPwd"];
            try
            {
                using (var db = new CommunityEntities())
                {
                    var craftman = db.GetCraftman(phonenum);
                    if(!PasswordTool.Check(craftman.password, OldPwd))
                    {
                        throw new Exception("旧密码不对！");
                    }
                    // Only the hash of the new password is stored, and it is saved only after the
                    // old one matched.
                    craftman.password = PasswordTool.Hash(NewPwd);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
            return ReturnMsg.OKMsg;
        }

        [HttpGet]
        public object AcceptOrder(string phonenum,int OrderID,bool YesOrNo)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    var craftman = db.GetCraftman(phonenum);
                    var order =db.GetRepairOrder(OrderID);
                    // Guards both branches: cancelling and accepting both require an order waiting
                    // in ForConfirm.
                    if (order.Status != RepairOrderStatus.ForConfirm)
                        throw new Exception("订单只有在等待确认状态，才能接受或拒绝。");
                    
                    var user = db.Users.Find(order.UserID);
                    if (YesOrNo)
                    {
                        if (order.Status == RepairOrderStatus.ForConfirm)
                        {
                            // Deal takes the craftman, and only an accepted order raises the
                            // craftman's OrderCnt.
                            order.Deal(craftman);
                            craftman.OrderCnt++;
                        }
                        
                    }
                    else
                    {
                        // A refusal cancels the order outright rather than returning it to
                        // ForApply.
                        order.Status = RepairOrderStatus.Cancelled;
                    }
                    db.SaveChanges();
                    // The customer is told the outcome after the save, with YesOrNo saying which
                    // one.
                    UMengPushTool.PushRepairOrderAcceptMsgToUser(order, user, craftman, YesOrNo);//通知客户
                    // The order leaves the pool's wait set in both the accept and the refuse case.
                    RepairFair.Instance().ExitFromWait(OrderID); //wait 池

                }
            }
            catch (Exception ex)
            {
                return new {Code=0,Msg=ex.Message };
            }
            return new{Code=1,Msg="成功"};
        }


        [HttpGet]

        public object GetPaymentHistory(string phonenum, int pageSize, int pageIndex)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    Craftman craftman = db.GetCraftman(phonenum);
                    // Only finished payments are listed, ordered by PaymentID so the paging stays
                    // stable between calls.
                    var queryExp = from pm in db.Payments where pm.CraftmanID==craftman.CraftmanID && pm.Finished==true orderby pm.PaymentID 
                                       select new {pm.PayTime,pm.Brief,pm.Sum} ;
                    // The count and the page run as separate database queries against the same
                    // filter.
                    int totalCnt = queryExp.Count();
                    // Paging runs in the database; ToList then brings the rows into memory so
                    // PayTime can be formatted with ToString, which LINQ to Entities cannot
                    // translate into SQL.
                    var paylist = queryExp.Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().Select(pm=>new {bt=pm.PayTime.ToString("yyyy-MM-dd HH:mm:ss"), bf=pm.Brief, sm=pm.Sum});
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        TotalCnt = totalCnt,
                        PayMents = paylist
                    };

                }
            }
            catch (QuameRioException ex)
            {
                return new {Code=ex.Code,Msg=ex.Message};
            }
            catch (Exception ex)
            {
                return new { Code = 0, Msg = ex.Message };
            }
        }


    }
}
