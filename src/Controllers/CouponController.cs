/*
 * Serves coupon data over HTTP GET: one coupon with its merchant, the coupons of a category a user
 * can still claim, a page of a user's claimed tickets in a category, using a ticket, and claiming
 * a coupon. Each action opens its own CommunityEntities context, disposes it before returning, and
 * answers with an anonymous object: code 1 with data on success, or code 0 with the exception's
 * message. Merchant details come through a left join, so a coupon whose MerchantID matches no
 * merchant still appears, with those fields null. Claiming is the only action that takes the
 * shared static lock around its read, decrement and save.
 */
using CommunityBackend.Models;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace CommunityBackend.Controllers
{
    public class CouponController : ApiController
    {
        /// <summary>
        /// Held while a coupon's count is read, lowered and saved, so two users cannot both take the last one.
        /// </summary>
        private static readonly object CouponCountLock = new object();

        /// <summary>
        /// Filters by CouponID, left-joins the merchant and keeps the first row, so at most one
        /// coupon is returned.
        /// </summary>
        [HttpGet]
        public dynamic GetCoupon(int CouponID)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    // DefaultIfEmpty makes the join outer, which is why every merchant field is
                    // guarded against a null m.
                    var coupon = (from c in Content.Coupons.Where(c => c.CouponID == CouponID)
                                  join m in Content.Merchants on c.MerchantID equals m.MerchantID into JoinedCoupons
                                  from m in JoinedCoupons.DefaultIfEmpty()
                                  select new
                                  {
                                      c.CouponID,
                                      c.MerchantID,
                                      c.Sum,
                                      c.Count,
                                      c.UntilDate,
                                      c.CreateDate,
                                      c.category,
                                      Merchant = m == null ? null : m.phonenumber,
                                      MerchantHeadExt = m == null ? null : m.HeadImgExtName,
                                      MerchantBannerExt = m == null ? null : m.BannerImgExtName,
                                      MerchantName = m == null ? null : m.nickname,
                                      StoreName = m == null ? null : m.StoreName,
                                  }).FirstOrDefault();
                    // A missing coupon is raised as an exception so that it leaves through the
                    // same catch as any other error and the caller gets code 0 with this message.
                    if (coupon == null)
                        throw new Exception("优惠不存在！");
                    return new
                    {
                        code = 1,
                        message = "成功",
                        Coupon = coupon,
                    };
                }
            }
            catch (Exception ex)
            {
                return new
                {
                    code = 0,
                    message = ex.Message,
                };
            }
        }

        /// <summary>
        /// 所属类别的优惠券
        /// </summary>
        [HttpGet]
        public dynamic GetCouponsForGive(int CategoryID, string phonenum)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    // The user's id is looked up once, before the query, so the ticket subquery
                    // compares against a fixed value.
                    int UserID = Content.GetUser(phonenum).UserID;
                    // A coupon is offered only if it is in the requested category, has not
                    // expired, has stock left and the user holds no ticket for it. For example, a
                    // coupon with Count 3 that expires tomorrow is listed until this user claims
                    // it and is then left out, even while others can still claim it.
                    var result = (from c in Content.Coupons.Where(c =>
                                  c.category == (CommunityBackend.Models.CouponCategory)CategoryID &&
                       c.UntilDate > DateTime.Now                              //选时间未过期
                       && c.Count > 0                                   //数量不为0
                       && !(from t in Content.CouponTickets
                           where t.UserID == UserID
                           select t.CouponID).Contains(c.CouponID))        //用户没有这个优惠券
                                  join m in Content.Merchants on c.MerchantID equals m.MerchantID into JoinedCoupons
                                  from m in JoinedCoupons.DefaultIfEmpty()
                                  select new
                                  {
                                      // Results are sorted by CouponID, highest first; the list is
                                      // not paged.
                                      c.CouponID,
                                      c.MerchantID,
                                      c.Sum,
                                      c.Count,
                                      c.UntilDate,
                                      c.CreateDate,
                                      c.category,
                                      Merchant = m == null ? null : m.phonenumber,
                                      MerchantHeadExt = m == null ? null : m.HeadImgExtName,
                                      MerchantBannerExt = m == null ? null : m.BannerImgExtName,
                                      MerchantName = m == null ? null : m.nickname,
                                      StoreName = m == null ? null : m.StoreName,
                                  }).OrderByDescending(c => c.CouponID).ToList();
                    return new
                    {
                        code = 1,
                        message = "成功",
                        Coupons = result
                    };
                }
            }
            catch (Exception ex)
            {
                return new
                {
                    code = 0,
                    message = ex.Message,
                };
            }
        }

        /// <summary>
        /// 用户领到的某类优惠券, 分页, with the CouponTicketID to use it by
        /// </summary>
        [HttpGet]
        public dynamic GetCouponByUser(string phonenum, int CategoryID, int PageSize, int PageIndex)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    int UserID = Content.GetUser(phonenum).UserID;
                    // The inner join to Coupons drops any ticket whose coupon row is gone. Only
                    // the merchant join keeps unmatched rows.
                    var q = from t in Content.CouponTickets.Where(t => t.UserID == UserID)
                            join c in Content.Coupons on t.CouponID equals c.CouponID
                            where c.category == (CommunityBackend.Models.CouponCategory)CategoryID
                            join m in Content.Merchants on c.MerchantID equals m.MerchantID into JoinedCoupons
                            from m in JoinedCoupons.DefaultIfEmpty()
                            select new
                            {
                                // CouponTicketID is returned so the client can pass it to
                                // UseCoupon.
                                t.CouponTicketID,
                                t.Finished,
                                t.UsingDate,
                                t.GetDate,
                                c.CouponID,
                                c.MerchantID,
                                c.Sum,
                                c.UntilDate,
                                c.category,
                                Merchant = m == null ? null : m.phonenumber,
                                MerchantHeadExt = m == null ? null : m.HeadImgExtName,
                                MerchantBannerExt = m == null ? null : m.BannerImgExtName,
                                MerchantName = m == null ? null : m.nickname,
                                StoreName = m == null ? null : m.StoreName,
                            };
                    // The total is counted before paging so the client can work out how many pages
                    // there are.
                    int Count = q.Count();
                    // PageIndex starts at 1: with PageSize 10 and PageIndex 3, the query skips 20
                    // tickets and returns the 21st to 30th, newest CouponTicketID first.
                    var result = q.OrderByDescending(t => t.CouponTicketID).Skip(PageSize * (PageIndex - 1)).Take(PageSize).ToList();
                    return new
                    {
                        code = 1,
                        message = "成功",
                        Count = Count,
                        Coupons = result
                    };
                }
            }
            catch (Exception ex)
            {
                return new
                {
                    code = 0,
                    message = ex.Message,
                };
            }
        }

        /// <summary>
        /// Marks one claimed ticket as used on behalf of the given phone number. Nothing is stored
        /// unless both the lookup and Use finish without throwing.
        /// </summary>
        [HttpGet]
        public dynamic UseCoupon(string phonenum, int CouponTicketID)
        {
            try
            {
                using (CommunityEntities Content = new CommunityEntities())
                {
                    Content.GetCouponTicket(CouponTicketID).Use(phonenum);
                    // Changes made by Use live only in this context until they are saved here.
                    Content.SaveChanges();
                    return new
                    {
                        code = 1,
                        message = "成功",
                    };
                }
            }
            catch (Exception ex)
            {
                return new
                {
                    code = 0,
                    message = ex.Message,
                };
            }
        }

        /// <summary>
        /// Claims one unit of a coupon for a user. Web API tells this action apart from the paged
        /// GetCouponByUser by which query parameters the request carries.
        /// </summary>
        [HttpGet]
        public dynamic GetCouponByUser(string phonenum, int CouponID)
        {
            try
            {
                // The lock is taken before the context is created and is held until SaveChanges
                // returns. As a result, claims run one after another even when they are for
                // different coupons.
                lock (CouponCountLock)
                using (CommunityEntities Content = new CommunityEntities())
                {
                    var c = Content.GetCoupon(CouponID);
                    // Running out of stock returns code 0 directly instead of throwing. A Count of
                    // 1 passes this check, and 0 is refused.
                    if (c.Count < 1)
                    {
                        return new
                        {
                            code = 0,
                            message = "优惠数量不够了。",
                        };
                    }
                    var u = Content.GetUser(phonenum);
                    // The new ticket and the lowered count go out in one SaveChanges call, so they
                    // are written together or not at all.
                    CouponTicket ct = new CouponTicket(c,u);
                    // For example, with Count at 1 this claim takes it to 0, and the next claim
                    // stops at the check above.
                    c.Count--;
                    Content.CouponTickets.Add(ct);
                    Content.SaveChanges();
                    return new
                    {
                        code = 1,
                        message = "成功",
                    };
                }
            }
            catch (Exception ex)
            {
                // Errors from the lookups or the save end up here. The lock statement releases the
                // lock on the way out, so a failed claim does not block later ones.
                return new
                {
                    code = 0,
                    message = ex.Message,
                };
            }
        }
    }
}
