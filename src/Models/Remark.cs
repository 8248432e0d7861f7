/*
 * Stores a rating and comment left on a bill. It points at a user and at a craftsman or a merchant
 * by id, with 0 meaning unset. RemarkExtend fills the two phone-number properties by looking those
 * ids up in the database context.
 */
using System;
namespace CommunityBackend.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class Remark
    {
        public Remark()
        {
            // PostTime defaults to the local time of creation; a loaded row overwrites it.
            PostTime = DateTime.Now;
        }

        /// <summary>
        /// 标识
        /// </summary>
        [Display(Name="评价标识")]
        public int RemarkID { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        [Display(Name="评价类型")]
        public RemarkType Type { get; set; }
        
        /// <summary>
        /// 单据标识
        /// </summary>
        [Display(Name="单据标识")]
        public int BillID { get; set; }

        /// <summary>
        /// 项目标识
        /// </summary>
        [Display(Name="项目标识")]
        public int ItemID { get; set; }

        /// <summary>
        /// 商品标识
        /// </summary>
        [Display(Name="商品标识")]
        public int WareID { get; set; }

        /// <summary>
        /// 手艺人标识
        /// </summary>
        [Display(Name="手艺人")]
        public int CraftmanID { get; set; }

        /// <summary>
        /// 商家标识
        /// </summary>
        [Display(Name="商家")]
        public int MerchantID { get; set; }

        /// <summary>
        /// 用户标识
        /// </summary>
        [Display(Name="用户")]
        public int UserID { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        [Display(Name="发表时间")]
        public DateTime PostTime { get; set; }

        /// <summary>
        /// 评分
        /// </summary>
        [Range(typeof(double), "0.0", "5.0")]
        [Display(Name="分数")]
        public double Rate { get; set; }

        /// <summary>
        /// 评论内容
        /// </summary>
        [Display(Name="评价内容")]
        [DataType(DataType.MultilineText)]
        public string Content { get; set; }

        /// <summary>
        /// 回复
        /// </summary>
        [Display(Name="回复内容")]
        [DataType(DataType.MultilineText)]
        public string Replay { get; set; }

        /// <summary>
        /// 手机网络上的服务端电话号
        /// </summary>
        public string ServPhonenum { get; set; }

        /// <summary>
        /// 用户电话号
        /// </summary>
        public string UserPhonenum { get; set; }
    }

    public static class RemarkExtend
    {
        public static void AttachFrontInfo(this CommunityEntities Content, Remark r)
        {
            // Each lookup is skipped for id 0. Find returns null for an id with no row, and
            // reading phonenumber from that null throws a NullReferenceException.
            if (r.UserID != 0)
                r.UserPhonenum = Content.Users.Find(r.UserID).phonenumber;

            if (r.CraftmanID != 0)
                r.ServPhonenum = Content.Craftmen.Find(r.CraftmanID).phonenumber;

            // The merchant lookup runs after the craftsman lookup, so when both ids are set, the
            // merchant's phone is what stays in ServPhonenum.
            if (r.MerchantID != 0)
                r.ServPhonenum = Content.Merchants.Find(r.MerchantID).phonenumber;
        }
    }
}
