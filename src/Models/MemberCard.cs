/*
 * Defines a merchant's membership card: a name, a discount, service texts, a required category, an
 * enabled flag and a creation time. It is linked to its merchant through MerchantID and the
 * Merchant navigation property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 会员卡.
    /// </summary>
    public class MemberCard
    {
        /// <summary>
        /// Fills CreateDate with the local current time for a new card, while rows read back from
        /// the database carry their stored date instead.
        /// </summary>
        public MemberCard()
        {
            CreateDate = DateTime.Now;
        }

        /// <summary>
        /// 会员卡标识.
        /// </summary>
        [Display(Name = "会员卡标识")]
        public int MemberCardID { get; set; }
        /// <summary>
        /// 会员卡名称.
        /// </summary>
        [Display(Name = "会员卡名称")]
        public string CardName { get; set; }
        /// <summary>
        /// 商家.
        /// </summary>
        [Display(Name = "商家")]
        [ForeignKey("Merchant")]
        public int MerchantID { get; set; }        
        /// <summary>
        /// 创建时间.
        /// </summary>
        [Display(Name = "创建时间")]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// 是否是启用的.
        /// </summary>
        [Display(Name = "是否有效")]
        public bool Eable { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        [Display(Name = "折扣")]
        public int discount { get; set; }
        /// <summary>
        /// 特殊服务
        /// </summary>
        [Display(Name = "特殊服务")]
        public string SpecialService { get; set; }
        /// <summary>
        /// 其他服务
        /// </summary>
        [Display(Name = "其它服务")]
        public string OtherService { get; set; }
        /// <summary>
        /// 类别
        /// </summary>
        [Required]
        [Display(Name = "类别")]
        public MemberCardCategory category { get; set; }

        /// <summary>
        /// Navigation to the owning merchant, resolved through the ForeignKey("Merchant") attribute
        /// on MerchantID, which names this property.
        /// </summary>
        public Merchant Merchant { get; set; }    
    }
}
