/*
 * Exposes HTTP endpoints that post, reply to and read remarks (a rate plus text) on three kinds of
 * bills: sale order details, repair orders and preorders. Each action opens its own
 * CommunityEntities context in a using block, so no state is kept between requests. The three Add
 * actions read form fields from the underlying ASP.NET request, reject a bill that is already
 * remarked, mark the bill, pass the remark to the related ware, merchant or craftman through Take,
 * then add the remark and commit everything in one SaveChanges call. Reads either fetch one remark
 * through a db helper and call AttachFrontInfo on it, or join Remarks to Users and project a flat
 * shape with the user's phone, head image extension and nickname. Exceptions are caught and
 * returned as a response object carrying a Code and Message instead of an HTTP error.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace CommunityBackend.Controllers
{
    /// <summary>
    /// 评价管理
    /// </summary>
    public class RemarkController : ApiController
    {
        /// <summary>
        /// 获得销售订单的评价（GetBySaleDetail）
        /// //               -1   订单不存在
        /// </summary>
        /// <param name="SaleOrderDetailID"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetBySaleDetail(int SaleOrderDetailID)
        {
            // Any exception from the lookup or from AttachFrontInfo is returned as Code 0 with its
            // message, so the caller always gets a normal response body.
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    Remark result = db.GetRemarkBySaleOrderDetail(SaleOrderDetailID);
                    // AttachFrontInfo is called on the same context before the using block
                    // disposes it, so anything it reads comes from this request's connection.
                    db.AttachFrontInfo(result);
                    return new { Code = 1, Message = "成功", Remark = result};
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message};
            }
        }
        /// <summary>
        /// 为销售订单添加评价(AddForSale)
        /// //              -1     商品不存在
        /// //              -2     商家不存在
        /// //              -3     用户不存在
        /// </summary>
        /// <param name="SaleOrderID"></param>
        /// <param name="SaleOrderDetailID"></param>
        /// <param name="UserPhonenum"></param>
        /// <param name="Rate"></param>
        /// <param name="Content"></param>
        /// <returns></returns>
        [HttpPost]
        public object AddForSale()
        {
            // Form fields are read from the HttpContextBase that Web API stores under
            // "MS_HttpContext" when hosted on ASP.NET, so this cast needs web hosting to succeed.
            HttpRequestBase request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;
            try
            {
                Remark remark = new Remark();
                remark.Type = RemarkType.Sale;
                // int.Parse throws when a field is missing (Form returns null) or is not a whole
                // number. The exception reaches the general catch before any database work
                // happens.
                remark.BillID = int.Parse(request.Form["SaleOrderID"]);
                // ItemID holds the sale order detail id; the detail lookup below uses it.
                remark.ItemID = int.Parse(request.Form["SaleOrderDetailID"]);
                // double.Parse follows the server's current culture, so "4.5" parses to 4.5 only
                // where the decimal separator is a dot.
                remark.Rate = double.Parse(request.Form["Rate"]);
                remark.Content = request.Form["Content"];
                using (CommunityEntities db = new CommunityEntities())
                {
                    SaleOrderDetail detail = db.GetSaleOrderDetail(remark.ItemID);
                    // Rejects a second remark on the same detail. Nothing has been changed yet, so
                    // the throw leaves the database untouched.
                    if (detail.IsRemarked)
                        throw new Exception("该商品已评价，不能重复评价。");
                    // These changes are only staged on the tracked detail. If a later lookup
                    // throws, SaveChanges is never reached, the context is disposed, and neither
                    // the flag nor the rate is stored.
                    detail.IsRemarked = true;
                    detail.Rate = remark.Rate;
                    Ware ware = db.GetWare(detail.WareID);
                    Merchant merchant = db.GetMerchant(ware.MerchantID);
                    // The user is found from the UserPhonenum form field, not from a numeric id.
                    User user = db.GetUser(request.Form["UserPhonenum"]);
                    // WareID, UserID and MerchantID are all taken from the looked-up entities
                    // rather than from the form, so the ware and merchant always match the detail
                    // being remarked.
                    remark.WareID = detail.WareID;
                    remark.UserID = user.UserID;
                    remark.MerchantID = merchant.MerchantID;
                    // The ware and the merchant each receive the remark before it is added. Any
                    // changes they make to tracked entities are committed by the same SaveChanges
                    // as the remark.
                    ware.Take(remark);
                    merchant.Take(remark);
                    db.Remarks.Add(remark);
                    // A single SaveChanges writes the detail flags, the ware and merchant updates
                    // and the new remark together.
                    db.SaveChanges();
                }
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException ex)
            {
                // QuameRioException carries its own Code, which is returned unchanged. C# requires
                // this handler to come before the general Exception catch, or it could never be
                // reached.
                return new { Code = ex.Code, Message = ex.Message };
            }
            catch (Exception ex)
            {
                // Every other failure lands here, including parse errors and the duplicate-remark
                // exception above, which is a plain Exception.
                return new ReturnMsg(ex);
            }
        }
        /// <summary>
        /// 为维修订单添加评价(AddForRepair)
        /// //              -1    维修订单不存在
        /// //              -2    师傅不存在
        /// //              -3    用户不存在
        /// </summary>
        /// <param name="RepairOrderID"></param>
        /// <param name="UserPhonenum"></param>
        /// <param name="Rate"></param>
        /// <param name="Content"></param>
        /// <returns></returns>
        [HttpPost]
        public object AddForRepair()
        {
            HttpRequestBase request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;
            try
            {
                // Only BillID identifies a repair remark; ItemID is left unset.
                Remark remark = new Remark();
                remark.Type = RemarkType.Repair;
                remark.BillID = int.Parse(request.Form["RepairOrderID"]);
                remark.Rate = double.Parse(request.Form["Rate"]);
                remark.Content = request.Form["Content"];
                using (CommunityEntities db = new CommunityEntities())
                {
                    RepairOrder order = db.GetRepairOrder(remark.BillID);
                    // A repair order whose Status is already Remarked is refused before anything
                    // is changed.
                    if (order.Status == RepairOrderStatus.Remarked)
                        throw new Exception("该维修单已评价，不能重复评价。");
                    // The order updates itself from the remark through TakeRemark. The preorder
                    // path instead sets the status and rate directly in the action.
                    order.TakeRemark(remark);
                    // Find looks up the craftman by key and uses the context's tracked copy if one
                    // is already loaded. Whatever Take changes on it is saved by the SaveChanges
                    // below.
                    db.Craftmen.Find(order.CraftmanID).Take(remark);
                    // The remark's user is resolved from the UserPhonenum form field.
                    remark.UserID = db.GetUser(request.Form["UserPhonenum"]).UserID;
                    db.Remarks.Add(remark);
                    // The order, craftman and remark changes are committed in one call. A throw on
                    // any earlier line saves none of them.
                    db.SaveChanges();
                }
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Message = ex.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }
        /// <summary>
        /// 为预约添加评价(AddForPreorder)
        /// //               -1   预约订单不存在
        /// //               -2   师傅不存在
        /// //               -3   用户不存在
        /// </summary>
        /// <param name="PreorderID"></param>
        /// <param name="Rate"></param>
        /// <param name="Content"></param>
        /// <param name="UserPhonenum"></param>
        /// <returns></returns>
        [HttpPost]
        public object AddForPreorder()
        {
            HttpRequestBase request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;
            try
            {
                Remark remark = new Remark();
                // Preorder remarks set MerchantID but not WareID or CraftmanID. The merchant
                // queries below filter on MerchantID for this reason.
                remark.Type = RemarkType.Preorder;
                remark.BillID = int.Parse(request.Form["PreorderID"]);
                remark.Rate = double.Parse(request.Form["Rate"]);
                remark.Content = request.Form["Content"];
                using (CommunityEntities db = new CommunityEntities())
                {
                    Preorder order = db.GetPreorder(remark.BillID);
                    // The duplicate check uses the preorder's Status, so a second post for the
                    // same PreorderID fails here.
                    if (order.Status == PreorderStatus.Remarked)
                        throw new Exception("该预约已评价，不能重复评价。");
                    // Status, merchant and rate are staged on the tracked preorder and saved
                    // together with the remark.
                    order.Status = PreorderStatus.Remarked;
                    remark.MerchantID = order.MerchantID;
                    order.Rate = remark.Rate;
                    // The merchant is loaded by the preorder's MerchantID and receives the remark,
                    // so its changes join the same save.
                    db.Merchants.Find(order.MerchantID).Take(remark);
                    remark.UserID = db.GetUser(request.Form["UserPhonenum"]).UserID;
                    db.Remarks.Add(remark);
                    db.SaveChanges();
                }
                // OKMsg is returned only after SaveChanges completes without throwing.
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Message = ex.Message };
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }
        /// <summary>
        /// 回复(Reply)
        /// //            -1     记录不存在
        /// //            -2     该评价已被回复，不能再回复      
        /// </summary>
        /// <param name="RemarkID"></param>
        /// <param name="Reply"></param>
        /// <returns></returns>
        [HttpPost]
        public object Reply(int RemarkID)
        {
            HttpRequestBase request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    Remark remark = db.GetRemark(RemarkID);
                    // A reply is allowed only while Replay (the model's spelling) is null; any
                    // non-null value, even one that is empty, blocks a second reply.
                    if (remark.Replay != null)
                        throw new Exception("评介只能回复一次。");
                    // If the Reply field is absent, Form returns null, so Replay stays null and a
                    // later reply is still accepted.
                    remark.Replay = request.Form["Reply"];
                    db.SaveChanges();
                }
                return ReturnMsg.OKMsg;
            }
            catch (Exception ex)
            {
                // This action has no QuameRioException handler, so every failure goes through
                // ReturnMsg.
                return new ReturnMsg(ex);
            }
        }
        /// <summary>
        /// 获得维修订单评价(GetByRepair)
        /// //                -1    维修单不存在
        /// </summary>
        /// <param name="RepairOrderID"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetByRepair(int RepairOrderID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Same shape as GetBySaleDetail, except the remark is found by its repair
                    // order.
                    Remark remark = db.GetRemarkByRepairOrder(RepairOrderID);
                    db.AttachFrontInfo(remark);
                    return new { Code = 1, Message = "成功", Remark = remark };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 获得预约订单评价(GetByPreorder)
        /// //                 -1     预约不存在
        /// </summary>
        /// <param name="PreorderID"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetByPreorder(int PreorderID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Same shape again, keyed by preorder; errors become Code 0 with the message.
                    Remark remark = db.GetRemarkByPreorder(PreorderID);
                    db.AttachFrontInfo(remark);
                    return new { Code = 1, Message = "成功", Remark = remark };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 获得师傅评价(GetByCraftman)
        /// //                  -1   师傅不存在
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="Count"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetByCraftman(string phonenum, int Count)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // The craftman is resolved by phone number first, and its CraftmanID drives
                    // the filter below.
                    Craftman craftman = db.GetCraftman(phonenum);
                    // The inner join drops any remark whose UserID has no matching user row. Only
                    // Repair remarks are included.
                    var result = (from r in db.Remarks
                                    join u in db.Users on r.UserID equals u.UserID
                                    where r.Type == RemarkType.Repair && r.CraftmanID == craftman.CraftmanID
                                    orderby r.PostTime ascending
                                    select new
                                    {
                                        r.RemarkID,
                                        r.BillID,
                                        r.PostTime,
                                        r.UserID,
                                        r.Rate,
                                        r.Content,
                                        r.Replay,
                                        UserPhonenum = u.phonenumber,
                                        UserHeadExt = u.HeadImgExtName,
                                        UserName = u.nickname
                                    }).Take(Count);
                    // ToList runs the query while the context is still open. A deferred query
                    // would otherwise run during serialization, after the using block has disposed
                    // the context.
                    return new { Code = 1, Message = "成功", Remarks = result.ToList() };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 获得师傅评价，分页(GetByCraftman)
        /// //                -1   师傅不存在
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetByCraftman(string phonenum, int pageSize, int pageIndex)
        {
            // Web API picks this overload over the Count one when the query string carries
            // pageSize and pageIndex instead of Count.
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    Craftman craftman = db.GetCraftman(phonenum);
                    var q = from r in db.Remarks
                            join u in db.Users on r.UserID equals u.UserID
                            where r.Type == RemarkType.Repair && r.CraftmanID == craftman.CraftmanID
                            select new
                            {
                                r.RemarkID,
                                r.BillID,
                                r.PostTime,
                                r.UserID,
                                r.Rate,
                                r.Content,
                                r.Replay,
                                UserPhonenum = u.phonenumber,
                                UserHeadExt = u.HeadImgExtName,
                                UserName = u.nickname
                            };
                    // Count issues a separate query over the unpaged filter, so it reports the
                    // total number of matching remarks, not the number on this page.
                    int Count = q.Count();
                    // pageIndex is 1-based. With pageSize 10 and pageIndex 3, the query skips 20
                    // rows and returns rows 21 to 30. OrderBy must come before Skip because LINQ
                    // to Entities only supports Skip on ordered input.
                    var result = q.OrderBy(r => r.PostTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    return new { Code = 1, Message = "成功", Count = Count, Remarks = result.ToList() };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 获得商家评价（GetByMerchant）
        /// //                 -1   商家不存在
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="Count"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetByMerchant(string phonenum,int Count)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // The merchant is looked up by phone number; only its MerchantID is used
                    // afterwards.
                    Merchant merchant=db.GetMerchant(phonenum);
                    // There is no Type filter here, so remarks of any type that carry this
                    // MerchantID are returned, oldest first, up to Count.
                    var result=(from r in db.Remarks
                                join u in db.Users on r.UserID equals u.UserID
                                where r.MerchantID==merchant.MerchantID
                                   orderby r.PostTime ascending
                                   select new
                                   {
                                       r.RemarkID,
                                       r.BillID,
                                       r.PostTime,
                                       r.UserID,
                                       r.Rate,
                                       r.Content,
                                       r.Replay,
                                       UserPhonenum = u.phonenumber,
                                       UserHeadExt = u.HeadImgExtName,
                                       UserName = u.nickname
                                   }).Take(Count);
                    return new { Code = 1, Message = "成功", Remarks = result.ToList() };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 获得商家评价，分页（GetByMerchant）
        /// //                 -1   商家不存在
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetByMerchant(string phonenum, int pageSize,int pageIndex)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    Merchant merchant = db.GetMerchant(phonenum);
                    // This paged overload keeps only Preorder remarks. For the same merchant, its
                    // Count and pages can therefore differ from the Count overload, which has no
                    // type filter.
                    var q = from r in db.Remarks
                                join u in db.Users on r.UserID equals u.UserID
                                where r.Type==RemarkType.Preorder
                                && r.MerchantID == merchant.MerchantID
                            select new
                            {
                                r.RemarkID,
                                r.BillID,
                                r.PostTime,
                                r.UserID,
                                r.Rate,
                                r.Content,
                                r.Replay,
                                UserPhonenum = u.phonenumber,
                                UserHeadExt = u.HeadImgExtName,
                                UserName = u.nickname
                            };
                    int Count = q.Count();
                    // Paging follows the same 1-based arithmetic as the craftman pager: pageIndex
                    // 1 skips nothing.
                    var result = q.OrderBy(r => r.PostTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    return new { Code = 1, Message = "成功", Count = Count, Remarks = result.ToList() };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 获得商品某页的评价（GetByWare）
        /// //                 -1   商品不存在
        /// </summary>
        /// <param name="WareID"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetByWare(int WareID, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Only Sale remarks for this WareID are selected. The ware is never looked up,
                    // so an unknown id yields Count 0 and an empty list rather than an error.
                    var q = from r in db.Remarks
                                join u in db.Users on r.UserID equals u.UserID
                                where r.Type == RemarkType.Sale
                                   && r.WareID == WareID
                                   select new
                                   {
                                       r.RemarkID,
                                       r.BillID,
                                       r.PostTime,
                                       r.UserID,
                                       r.Rate,
                                       r.Content,
                                       r.Replay,
                                       UserPhonenum=u.phonenumber,
                                       UserHeadExt=u.HeadImgExtName,
                                       UserName=u.nickname
                                   };
                    int Count = q.Count();
                    // Results are sorted by PostTime before paging, so the pages stay consistent
                    // between calls while no new remarks arrive.
                    var result = q.OrderBy(r => r.PostTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    return new { Code = 1, Message = "成功",Count=Count, Remarks = result.ToList() };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 获得店铺评价（GetByStore）
        /// //                 -1   店铺不存在
        /// </summary>
        /// <param name="StoreID"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        [HttpGet]
        public object GetByStore(int StoreID, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities db=new CommunityEntities())
                {
                    // StoreID is compared with the remark's MerchantID, and only Sale remarks
                    // count.
                    var q = from r in db.Remarks
                            join u in db.Users on r.UserID equals u.UserID
                            where r.Type == RemarkType.Sale
                               && r.MerchantID == StoreID
                            select new
                            {
                                r.RemarkID,
                                r.BillID,
                                r.WareID,
                                r.PostTime,
                                r.UserID,
                                r.Rate,
                                r.Content,
                                r.Replay,
                                UserPhonenum=u.phonenumber,
                                UserHeadExt=u.HeadImgExtName,
                                UserName=u.nickname
                            };
                    int Count = q.Count();
                    // Count covers every sale remark for the store; Skip and Take then return one
                    // page of it.
                    var result = q.OrderBy(r => r.PostTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    return new { Code = 1, Message = "成功",Count=Count, Remarks = result.ToList() };
                }
            }
            catch (Exception ex)
            {
                return new { Code = 0, Message = ex.Message };
            }
        }
        /// <summary>
        /// 获得用户的评价（GetByUser）
        /// //                 -1    用户不存在
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="Count"></param>
        /// <returns></returns>
         [HttpGet]
        public object GetByUser(string phonenum,int Count)
         {
             try
             {
                 using (CommunityEntities db=new CommunityEntities())
                 {
                     // The user is resolved by phone number, and its UserID is passed to
                     // GetRemarkByUser along with Count.
                     User user = db.GetUser(phonenum);
                     List<Remark> remarks = db.GetRemarkByUser(user.UserID, Count);
                     // AttachFrontInfo runs on each remark while the context is still open, before
                     // the list is returned.
                     remarks.ForEach(r => db.AttachFrontInfo(r));
                     return new { Code = 1, Message = "成功", Remarks = remarks };
                 }
             }
             catch (Exception ex)
             {
                 return new { Code = 0, Message = ex.Message };
             }
         }
        /// <summary>
        /// 获得被回复的评论（GetReplies）
        /// //                -1    记录不存在
        /// </summary>
        /// <param name="RemarkID"></param>
        /// <returns></returns>
         [HttpGet]
         public object GetReplies(int RemarkID)
         {
             try
             {
                 using (CommunityEntities db=new CommunityEntities())
                 {
                     // Only the reply text is returned. It is null when the remark has not been
                     // replied to yet.
                     string result = db.GetRemark(RemarkID).Replay;
                     return new { Code = 1, Message = "成功", Result = result };
                 }
             }
             catch (Exception ex)
             {
                 return new { Code = 0, Message = ex.Message };
             }
         }
    }
}
