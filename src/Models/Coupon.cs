/*
 * Models merchant coupons and the tickets users claim from them. A Coupon holds the amount, the
 * count and the expiry date. A CouponTicket records which user claimed which coupon and whether it
 * has been used. Use reads Coupon.UntilDate, which is why GetCouponTicket loads the ticket's
 * Coupon eagerly. Use changes the ticket only in memory, so the caller must save the context
 * afterwards.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace CommunityBackend.Models
{
    #region Coupon
    public class Coupon
    {

        /// <summary>
        /// CreateDate takes the local clock when the object is built. For rows loaded by Entity
        /// Framework, the stored value replaces it.
        /// </summary>
        public Coupon()
        {
            CreateDate = DateTime.Now;
        }
        [Display(Name = "优惠卷标识")]
        public int CouponID { get; set; }
        [ForeignKey("Merchant")]
        [Display(Name = "商家")]
        public int MerchantID { get; set; }
        [Display(Name = "优惠金额")]
        public decimal Sum { get; set; }
        [Display(Name = "卷数量")]
        public int Count { get; set; }
        [Display(Name = "有效期")]
        public DateTime UntilDate { get; set; }
        [Display(Name = "创建时间")]
        public DateTime CreateDate { get; set; }
        [Required]
        [Display(Name = "类别")]
        public CouponCategory category { get; set; }
        public Merchant Merchant { get; set; }
    }
    public static class CouponExtend
    {
        public static Coupon GetCoupon(this CommunityEntities content, int CouponID, bool isDetach = false)
        {
            Coupon coupon = content.Coupons.Where(c => c.CouponID == CouponID).FirstOrDefault();
            if (coupon == null)
            {
                throw new Exception("优惠卷不存在!");
            }
            if (isDetach)
            {
                content.Detach(coupon);
            }
            return coupon;
        }
    }
    #endregion
    #region CouponTicket
    public class CouponTicket
    {
        /// <summary>
        /// Copies only the two key values and leaves the Coupon navigation null. Use cannot run on
        /// this object until Coupon is set or loaded.
        /// </summary>
        public CouponTicket(Coupon c, User u)
        {
            Finished = false;
            GetDate = DateTime.Now;
            CouponID = c.CouponID;
            UserID = u.UserID;
        }
        public CouponTicket()
        {
            Finished = false;
            GetDate = DateTime.Now;
        }
        [Display(Name = "优惠卷标识")]
        public int CouponTicketID { get; set; }
        [Display(Name = "是否使用")]
        public bool Finished { get; set; }
        [Display(Name = "使用日期")]
        public DateTime? UsingDate { get; set; }
        [Display(Name = "领卷日期")]
        public DateTime GetDate { get; set; }
        [Display(Name = "用户")]
        public int UserID { get; set; }
        [Required]
        [ForeignKey("Coupon")]
        [Display(Name = "优惠")]
        public int CouponID { get; set; }
        public Coupon Coupon { get; set; }
        /// <summary>
        /// Expiry is checked before the used flag, so a ticket that is both used and expired
        /// reports expiry. The comparison is strict: at exactly UntilDate the ticket is still
        /// accepted, and one tick later it is rejected. On success, UsingDate gets the local time
        /// and Finished becomes true, so a second call throws.
        /// </summary>
        public void Use(string phonenum)
        {
            if (DateTime.Now > Coupon.UntilDate)
            {
                throw new Exception("优惠卷已过期!");
            }
            if (Finished)
            {
                throw new Exception("优惠卷不可用!");
            }
            UsingDate = DateTime.Now;
            Finished = true;
        }
    }
    public static class CouponTicketExtend
    {
        public static CouponTicket GetCouponTicket(this CommunityEntities content, int CouponTicketID, bool isDetach = false)
        {
            // Include("Coupon") loads the coupon in the same query, so Use can read its expiry
            // without hitting a null navigation.
            CouponTicket CouponTicket = content.CouponTickets.Include("Coupon").Where(c => c.CouponTicketID == CouponTicketID).FirstOrDefault();
            if (CouponTicket == null)
            {
                throw new Exception("优惠卷不存在!");
            }
            if (isDetach)
            {
                content.Detach(CouponTicket);
            }
            return CouponTicket;
        }
    }
    #endregion
}
