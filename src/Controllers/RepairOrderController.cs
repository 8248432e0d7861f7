/*
 * Web API actions for repair orders: owners list their finished or unfinished orders, craftsmen
 * list the orders assigned to them, and callers cancel, fetch, place or query applicants for an
 * order. Each database action opens its own CommunityEntities context and turns any exception into
 * an object with Code 0 and the exception message, with Code 1 meaning success. Placing an order
 * parses form fields, optionally stores one uploaded audio file as an mp3 named by a new GUID, and
 * saves the order. Open orders then go to RepairFair and a push to nearby craftsmen, while
 * one-to-one orders go to ForConfirm and only the chosen craftsman is notified.
 */
using CommunityBackend.Tool;
using CommunityBackend.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Data.Entity;

namespace CommunityBackend.Controllers
{
    public class RepairOrderController : ApiController
    {
        /// <summary>
        /// Statuses at or above WorkFinished count as complete; UserHistoryForNotComplete uses the
        /// strict opposite test, so between them every order of the owner falls in exactly one
        /// list.
        /// </summary>
        [HttpGet]
        /// <summary>
        /// 业主的完成维修历史
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public object UserHistoryForComplete(string phonenum, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User u = db.GetUser(phonenum);
                    var query = from ro in db.RepairOrders
                                where ro.UserID == u.UserID && ro.Status >= RepairOrderStatus.WorkFinished
                                orderby ro.RepairOrderID descending
                                select ro;
                    int total = query.Count();
                    // LINQ to Entities needs an ordered query before Skip; descending ID puts the
                    // newest first, and pageIndex is 1-based, so pageSize 10 with pageIndex 3
                    // skips 20 rows and returns rows 21 to 30.
                    var orders = query.OrderByDescending(r => r.RepairOrderID).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    // ToList runs the query here, while the context is still open; handing back
                    // the deferred query would make serialization run it after the using block has
                    // disposed the context.
                    return new { Code = 1, Message = "成功", Orders = orders.ToList() };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }

        [HttpGet]
        /// <summary>
        /// 业主的未完成维修历史
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public object UserHistoryForNotComplete(string phonenum, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User u = db.GetUser(phonenum);
                    // Same paging and ordering as the completed list, with the status test
                    // reversed.
                    var query = from ro in db.RepairOrders
                                where ro.UserID == u.UserID && ro.Status < RepairOrderStatus.WorkFinished
                                orderby ro.RepairOrderID descending
                                select ro;
                    int total = query.Count();
                    var orders = query.OrderByDescending(r => r.RepairOrderID).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    return new { Code = 1, Message = "成功", Orders = orders.ToList() };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }

        [HttpGet]
        /// <summary>
        /// 师傅的维修单
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public object GetRepairOrders(string phonenum, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // The craftsman is looked up by phone, then only orders carrying that
                    // craftsman's ID are joined to their reporting user to add the reporter's
                    // phone, nickname and head image extension.
                    Craftman c = db.GetCraftman(phonenum);
                    var joinquery = from ro in db.RepairOrders
                                    where ro.CraftmanID == c.CraftmanID
                                    join u in db.Users on ro.UserID equals u.UserID
                                    select new
                                    {
                                        ro.RepairOrderID,
                                        ro.PostTime,
                                        ro.Address,
                                        ro.Detail,
                                        ro.longitude,
                                        ro.latitude,
                                        ro.AudioId,
                                        ro.Status,
                                        ro.UserID,
                                        ro.CraftmanID,
                                        ro.Rate,
                                        ro.Sum,
                                        Repairer = phonenum,
                                        Reporter = u.phonenumber,
                                        UserHeadExt = u.HeadImgExtName,
                                        UserName = u.nickname,
                                    };
                    int total = joinquery.Count();
                    // Paging is applied in the database, so only one page of rows is loaded before
                    // the in-memory projection below.
                    var orders = joinquery.OrderByDescending(r => r.RepairOrderID).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    // This second projection runs after ToList because LINQ to Entities cannot
                    // translate DateTime.ToString with a format; PostTime becomes a 24-hour string
                    // with seconds, and all other fields pass through unchanged.
                    var r2 = from ro in orders.ToList()
                             select new
                             {
                                 ro.RepairOrderID,
                                 PostTime = ro.PostTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                 ro.Address,
                                 ro.Detail,
                                 ro.longitude,
                                 ro.latitude,
                                 ro.AudioId,
                                 ro.Status,
                                 ro.UserID,
                                 ro.CraftmanID,
                                 ro.Rate,
                                 ro.Sum,
                                 ro.Repairer,
                                 ro.Reporter,
                                 ro.UserHeadExt,
                                 ro.UserName,
                             };
                    return new { Code = 1, Message = "成功", Orders = r2.ToList() };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }

        [HttpGet]
        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="OrderID"></param>
        /// <returns></returns>
        public object Cancel(string phonenum, int OrderID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Find looks the order up by primary key; an unknown ID returns Code 0 with a
                    // message instead of throwing.
                    RepairOrder ro = db.RepairOrders.Find(OrderID);
                    if (ro == null)
                        return new { Code = 0, Message = "定单不存在!" };

                    // An order already cancelled returns success with no changes, so a repeated
                    // cancel request never issues a second refund payment.
                    if (ro.Status != RepairOrderStatus.Cancelled)
                    {
                        User u = db.GetUser(phonenum);
                        ro.Cancel(u.UserID);
                        // The refund payment is built from the cancelled order, and its Sum is
                        // credited to the caller's balance; the balance change, the order change
                        // and the new payment are stored by one SaveChanges call.
                        Payment p = Payment.CreateRepairOrderCancelPayment(ro);
                        u.MoneyBalance += p.Sum;
                        db.Payments.Add(p);
                        db.SaveChanges();

                        // The order leaves the RepairFair waiting state only after the save
                        // succeeded; if SaveChanges throws, the fair is left as it was.
                        RepairFair.Instance().ExitFromWait(OrderID);
                    }
                    return new { Code = 1, Message = "成功" };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }

        [HttpGet]
        /// <summary>
        /// 获取一个完整的维修单
        /// </summary>
        /// <param name="OrderID"></param>
        /// <returns></returns>
        public object GetRepairOrder(int OrderID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Unlike Cancel, this looks the order up with a query rather than Find, and a
                    // missing order again gives Code 0.
                    RepairOrder ro = db.RepairOrders.Where(r => r.RepairOrderID == OrderID).FirstOrDefault();
                    if (ro == null)
                        return new { Code = 0, Message = "定单不存在!" };

                    // Extra display data is attached while the context is still open, and the
                    // order entity itself is returned as Order.
                    RepairOrderExtend.AttachFrontInfo(db, ro);

                    return new { Code = 1, Message = "成功", Order = ro };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }

        private string TempFolder = Properties.Settings.Default.TempFolder;
        /// <summary>
        /// A virtual path read from application settings; the placing actions map it to a physical
        /// folder with MapPath before saving audio files.
        /// </summary>
        private string AudioFolder = Properties.Settings.Default.AudioFolder;

        /// <summary>
        /// 公共区提交维修单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public Object Place(string phonenum)
        {
            var httpRequest = HttpContext.Current.Request;
            string root = System.Web.Hosting.HostingEnvironment.MapPath(AudioFolder);
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User u = db.GetUser(phonenum);
                    RepairOrder ro = new RepairOrder(u);
                    ro.Address = httpRequest.Form["Address"];
                    ro.Detail = httpRequest.Form["Detail"];
                    // double.Parse and int.Parse throw on missing or malformed fields, which the
                    // catch turns into a ReturnMsg built from the exception, and nothing is saved.
                    ro.longitude = double.Parse(httpRequest.Form["longitude"]);
                    ro.latitude = double.Parse(httpRequest.Form["latitude"]);
                    ro.WorkTypeID = int.Parse(httpRequest.Form["WorkType"]);
                    // Audio is stored only when exactly one file is uploaded; with zero or several
                    // files the order is saved without an AudioId.
                    if (httpRequest.Files.Count == 1)
                    {
                        ro.AudioId = Guid.NewGuid();
                        // CreateDirectory does nothing if the folder already exists, so calling it
                        // on every upload is harmless.
                        System.IO.Directory.CreateDirectory(root);
                        // The file is always named after the new GUID with an mp3 extension,
                        // whatever format was uploaded, so GetRepairOrder callers can locate it
                        // from AudioId alone.
                        httpRequest.Files[0].SaveAs(root + "/" + ro.AudioId.ToString() + ".mp3");
                    }
                    db.RepairOrders.Add(ro);
                    // The order is stored before it is offered to RepairFair and pushed to
                    // craftsmen, so a failed save means no craftsman is ever notified about it.
                    db.SaveChanges();
                    RepairFair.Instance().AddForApply(ro);
                    UMengPushTool.PushRepairOrderToNearCraftman(ro);
                }

                return ReturnMsg.OKMsg;
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }

        /// <summary>
        /// 求指定师傅上门修理
        /// </summary>
        /// <param name="UserPhone"></param>
        /// <param name="CraftmanPhone"></param>
        /// <returns></returns>
        [HttpPost]
        public Object PlaceForOne(string UserPhone, string CraftmanPhone)
        {
            var httpRequest = HttpContext.Current.Request;
            string root = System.Web.Hosting.HostingEnvironment.MapPath(AudioFolder);
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User u = db.GetUser(UserPhone);
                    RepairOrder ro = new RepairOrder(u);
                    Craftman c = db.GetCraftman(CraftmanPhone);
                    // The target craftsman is fixed at creation, with both ID and phone set on the
                    // order, so it skips the open competition used by Place.
                    ro.CraftmanID = c.CraftmanID;
                    ro.Repairer = c.phonenumber;
                    ro.Address = httpRequest.Form["Address"];
                    ro.Detail = httpRequest.Form["Detail"];
                    ro.longitude = double.Parse(httpRequest.Form["longitude"]);
                    ro.latitude = double.Parse(httpRequest.Form["latitude"]);
                    ro.WorkTypeID = int.Parse(httpRequest.Form["WorkType"]);
                    // Starting in ForConfirm instead of the constructor's default status, and
                    // flagged one-to-one, the order is not added to RepairFair; only the chosen
                    // craftsman receives a push.
                    ro.Status = RepairOrderStatus.ForConfirm;
                    ro.IsOneToOne = true;
                    if (httpRequest.Files.Count == 1)
                    {
                        ro.AudioId = Guid.NewGuid();
                        System.IO.Directory.CreateDirectory(root);
                        httpRequest.Files[0].SaveAs(root + "/" + ro.AudioId.ToString() + ".mp3");
                    }
                    db.RepairOrders.Add(ro);
                    db.SaveChanges();
                    UMengPushTool.PushRepairOrderToCraftman(ro, c);
                }

                return ReturnMsg.OKMsg;
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }


        /// <summary>
        /// 快速维修请求发布
        /// </summary>
        /// <param name="UserPhone"></param>
        /// <returns></returns>
        [HttpPost]
        public Object QuickPlace(string UserPhone)
        {
            var httpRequest = HttpContext.Current.Request;
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User u = db.GetUser(UserPhone);
                    RepairOrder ro = new RepairOrder(u);
                    // A quick order carries only the detail text and coordinates: no address, work
                    // type or audio; like Place, it is offered to RepairFair and pushed to nearby
                    // craftsmen.
                    ro.Detail = httpRequest.Form["Detail"];
                    ro.longitude = double.Parse(httpRequest.Form["longitude"]);
                    ro.latitude = double.Parse(httpRequest.Form["latitude"]);
                    db.RepairOrders.Add(ro);
                    db.SaveChanges();
                    RepairFair.Instance().AddForApply(ro);
                    UMengPushTool.PushRepairOrderToNearCraftman(ro);
                }

                return ReturnMsg.OKMsg;
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }

        /// <summary>
        /// 快速指定师傅发布
        /// </summary>
        /// <param name="UserPhone"></param>
        /// <param name="CraftmanPhone"></param>
        /// <returns></returns>
        [HttpPost]
        public Object QuickPlaceForOne(string UserPhone, string CraftmanPhone)
        {
            var httpRequest = HttpContext.Current.Request;
            string root = System.Web.Hosting.HostingEnvironment.MapPath(AudioFolder);
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User u = db.GetUser(UserPhone);
                    RepairOrder ro = new RepairOrder(u);
                    Craftman c = db.GetCraftman(CraftmanPhone);
                    ro.CraftmanID = c.CraftmanID;
                    ro.Repairer = c.phonenumber;
                    // Same fields as QuickPlace, but bound to one craftsman in ForConfirm like
                    // PlaceForOne, and no uploaded file is read.
                    ro.Detail = httpRequest.Form["Detail"];
                    ro.longitude = double.Parse(httpRequest.Form["longitude"]);
                    ro.latitude = double.Parse(httpRequest.Form["latitude"]);
                    ro.Status = RepairOrderStatus.ForConfirm;
                    ro.IsOneToOne = true;
                    db.RepairOrders.Add(ro);
                    db.SaveChanges();
                    UMengPushTool.PushRepairOrderToCraftman(ro, c);
                }

                return ReturnMsg.OKMsg;
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }

        [HttpGet]
        /// <summary>
        /// 师傅获取维修单被抢单列表
        /// </summary>
        /// <param name="OrderID"></param>
        /// <returns></returns>
        public object GetApplicants(int OrderID)
        {
            try
            {
                // Applicants are read from the in-memory RepairFair singleton rather than the
                // database, so no context is opened here.
                List<Craftman> q = RepairFair.Instance().GetOrderApplicants(OrderID);

                return new { Code = 1, Message = "成功", Applicants = q };
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Message = ex.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
    }
}
