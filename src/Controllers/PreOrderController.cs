/*
 * Serves the preorder endpoints: listing a user's or a merchant's preorders a page at a time,
 * fetching one preorder, cancelling one, and placing a new one. Each action opens its own
 * CommunityEntities context and disposes it before returning. Failures inside the try come back as
 * a result object with a Code and a Message, not as an HTTP error; success carries Code 1 or
 * ReturnMsg.OKMsg. Cancelling and placing first save to the database and only then notify the
 * ServiceFair singleton under the merchant's phone; placing also pushes a message through
 * UMengPushTool.
 */
namespace CommunityBackend.Controllers
{
    using CommunityBackend.Models;
    using CommunityBackend.Tool;
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Web;
    using System.Web.Http;

    /// <summary>
    /// 预订接口
    /// </summary>
    public class PreorderController : ApiController
    {
        /// <summary>
        /// 获取所有预约单
        /// </summary>
        [HttpGet]
        public Object GetPreordersByUser(String UserPhone, Int32 pageSize, Int32 pageIndex)
        {
            // Any exception from the lookups, the query or paging ends in the catch and is
            // returned as Code 0 with the exception's message.
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User user = db.GetUser(UserPhone);
                    // The inner join leaves out preorders whose MerchantID matches no merchant.
                    // Postor is simply the caller's phone, since the Where keeps only this user's
                    // rows; the filter runs on the projection but still compares the preorder's
                    // own UserID.
                    var list = (from po in db.Preorders
                                join m in db.Merchants on po.MerchantID equals m.MerchantID
                                select new { 
                                    po.PreorderID,     
                                    po.PostTime,       
                                    po.UserID,           
                                    po.Preorderer,     
                                    po.PreorderPhone,  
                                    po.MerchantID,    
                                    po.Comment,       
                                    po.PreorderTime, 
                                    po.Address, 
                                    po.Status,
                                    po.Rate,    
                                    Merchant = m.phonenumber, 
                                    Postor = UserPhone,
                                    MerchantHeadExt = m.HeadImgExtName,
                                    MerchantName = m.nickname
                                }).Where(po => po.UserID == user.UserID);

                    // Total counts every matching row before paging, in its own query, so the
                    // client can work out how many pages exist.
                    int total = list.Count();
                    // pageIndex counts from 1: with pageSize 10 and pageIndex 3, Skip(20) and
                    // Take(10) give rows 21–30 in ascending PostTime order. LINQ to Entities needs
                    // the OrderBy before Skip.
                    var rst = list.OrderBy(r => r.PostTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    // ToList runs the paged query while the context is still open; a deferred
                    // query returned past the using block could not run once the context is
                    // disposed.
                    return new { Code = 1, Message="成功", Total = total, Data = rst.ToList() };
                }
            }
            catch (Exception exp)
            {
                return new { Code = 0, Message = exp.Message };
            }
        }

        /// <summary>
        /// Mirrors GetPreordersByMerchant's user counterpart, but joins Users so each row carries
        /// the posting user's phone, head image extension and nickname, while Merchant is just the
        /// caller's phone.
        /// </summary>
        [HttpGet]
        public Object GetPreordersByMerchant(String MerchantPhone, Int32 pageSize, Int32 pageIndex)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    Merchant merchant = db.GetMerchant(MerchantPhone);
                    var list = (from po in db.Preorders
                                join u in db.Users on po.UserID equals u.UserID
                                select new
                                {
                                    po.PreorderID,     
                                    po.PostTime,       
                                    po.UserID,           
                                    po.Preorderer,     
                                    po.PreorderPhone,  
                                    po.MerchantID,    
                                    po.Comment,       
                                    po.PreorderTime, 
                                    po.Address, 
                                    po.Status,
                                    po.Rate,   
                                    Merchant = MerchantPhone,
                                    Postor = u.phonenumber, 
                                    UserHeadExt = u.HeadImgExtName,
                                    UserName = u.nickname
                                }).Where(po => po.MerchantID == merchant.MerchantID);

                    int total = list.Count();
                    // Same 1-based paging as the user listing, ordered by PostTime ascending.
                    var rst = list.OrderBy(r => r.PostTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    return new { Code = 1, Message = "成功", Total = total, Data = rst.ToList() };
                }
            }
            catch (Exception exp)
            {
                return new { Code = 0, Message = exp.Message };
            }
        }

        [HttpGet]
        public Object CancelByUser(String UserPhone, Int32 PreorderID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Find looks up by primary key; an unknown ID returns a Code 0 reply directly
                    // instead of throwing.
                    Preorder preorder = db.Preorders.Find(PreorderID);
                    if (preorder == null)
                        return new { Code = 0, Message = "预定单不存在!" };
                    User user = db.GetUser(UserPhone);
                    // If Cancel throws, control goes to the catch before SaveChanges, so nothing
                    // is stored.
                    preorder.Cancel(user.UserID);
                    db.SaveChanges();
                    // Runs only after the cancellation is saved. Here the merchant is looked up by
                    // ID, not by phone, to get the phone that ServiceFair uses as its key. If this
                    // step throws, the cancellation stays saved but the reply is Code 0.
                    ServiceFair.Instance().RemoveWaitedPreorder(db.GetMerchant(preorder.MerchantID).phonenumber, PreorderID);

                    return new { Code = 1, Message = "成功" };
                }
            }
            catch (Exception exp)
            {
                return new { Code = 0, Message=exp.Message};
            }
        }

        [HttpGet]
        public Object GetPreorder(Int32 PreorderID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Both stages compose into one query that runs only at FirstOrDefault. The
                    // first stage joins Users and filters by ID; the second joins Merchants and
                    // renames the user columns to match the listing endpoints.
                    var list = (from po in db.Preorders
                                join u in db.Users on po.UserID equals u.UserID
                                select new
                                {
                                    po.PreorderID,     
                                    po.PostTime,       
                                    po.UserID,           
                                    po.Preorderer,     
                                    po.PreorderPhone,  
                                    po.MerchantID,    
                                    po.Comment,       
                                    po.PreorderTime, 
                                    po.Address, 
                                    po.Status,
                                    po.Rate,
                                    u.phonenumber, 
                                    u.HeadImgExtName,
                                    u.nickname
                                }).Where(po => po.PreorderID == PreorderID);

                    var list2 = from po in list
                                join m in db.Merchants on po.MerchantID equals m.MerchantID
                                select new
                                {
                                    po.PreorderID,     
                                    po.PostTime,       
                                    po.UserID,           
                                    po.Preorderer,     
                                    po.PreorderPhone,  
                                    po.MerchantID,    
                                    po.Comment,       
                                    po.PreorderTime, 
                                    po.Address, 
                                    po.Status,
                                    po.Rate,   
                                    Merchant = m.phonenumber,
                                    Postor = po.phonenumber, 
                                    UserHeadExt = po.HeadImgExtName,
                                    UserName = po.nickname
                                };

                    // Because both joins are inner, the result is null both for an unknown ID and
                    // for a preorder whose user or merchant row is missing; both cases get the
                    // same "not found" reply.
                    var rst = list2.FirstOrDefault();
                    if(rst ==null)
                        return new { Code = 0, Message = "预定单不存在" };
                    return new { Code = 1, Message = "成功", Data = rst };
                }
            }
            catch (QuameRioException exp)
            {
                // QuameRioException carries its own Code, which is passed through unchanged.
                return new { Code = exp.Code, Message = exp.Message };
            }
            catch (Exception exp)
            {
                return new { Code = 0, Message = exp.Message };
            }
        }

        [HttpPost]
        public Object Place(String UserPhone, String MerchantPhone)
        {
            // The form fields are read from the underlying ASP.NET request, which Web API exposes
            // through the MS_HttpContext property.
            HttpRequestBase req = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;
            try
            {
                // Checked before any database work; the plain Exception thrown here goes to the
                // general catch.
                if(!ServiceFair.Instance().IsOpenForPreorder(MerchantPhone))
                    throw new Exception("未启动预约！");

                using (CommunityEntities db = new CommunityEntities())
                {                    
                    User user = db.GetUser(UserPhone);
                    Merchant merchant = db.GetMerchant(MerchantPhone);

                    // The form's PreorderRange value is parsed as an integer key, e.g. "5" gives
                    // Find(5); a missing or non-numeric value makes int.Parse throw. The range's
                    // start and end become the preorder's time window.
                    PreorderRange range = db.PreorderRanges.Find(int.Parse(req.Form["PreorderRange"]));
                    Preorder preorder = new Preorder(user);
                    preorder.Preorderer = req.Form["Preorderer"];
                    preorder.PreorderPhone = req.Form["Phone"];
                    preorder.PreorderTime = range.RangeStart;
                    preorder.EndTime = range.RangeEnd;
                    preorder.Address = req.Form["Address"];
                    preorder.Comment = req.Form["Comment"];
                    preorder.MerchantID = merchant.MerchantID;
                    db.Preorders.Add(preorder);
                    // Saving before MakePreorder means the row is stored before the merchant's
                    // side sees it. A failure in the notification or the push leaves the preorder
                    // saved but returns an error.
                    db.SaveChanges();

                    //预约单发送给机构
                    ServiceFair.Instance().MakePreorder(MerchantPhone, preorder);
                    UMengPushTool.PushNewPreorderMsg(preorder,merchant, user);
                }
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException exp)
            {
                return new { Code = exp.Code, Message = exp.Message };
            }
            catch (Exception exp)
            {
                return new ReturnMsg(exp);
            }            
        }
    }
}
