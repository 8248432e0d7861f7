using System;
namespace CommunityBackend.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    using CommunityBackend.Tool;

    /// <summary>
    /// 意见反馈. Each row names exactly one sender kind: a user, a merchant or a craftsman.
    /// </summary>
    public class Feedback
    {
        /// <summary>
        /// 标识
        /// </summary>
        [Display(Name = "标识")]
        public int FeedbackID { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name = "反馈内容")]
        public string Content { get; set; }

        /// <summary>
        /// 用户标识
        /// </summary>
        [ForeignKey("User")]
        [Display(Name = "用户")]
        public int? UserID { get; set; }

        /// <summary>
        /// 用户
        /// </summary>
        [Display(Name = "用户")]
        public User User { get; set; }

        /// <summary>
        /// 商家标识
        /// </summary>
        [ForeignKey("Merchant")]
        [Display(Name = "商家")]
        public int? MerchantID { get; set; }

        /// <summary>
        /// 商家
        /// </summary>
        [Display(Name = "商家")]
        public Merchant Merchant { get; set; }

        /// <summary>
        /// 手艺人标识
        /// </summary>
        [ForeignKey("Craftman")]
        [Display(Name = "手艺人")]
        public int? CraftmanID { get; set; }

        /// <summary>
        /// 手艺人
        /// </summary>
        [Display(Name = "手艺人")]
        public Craftman Craftman { get; set; }
    }

    public static class FeedbackExtend
    {
        /// <summary>
        /// UserType numbers the sender kinds as HeadImageType does: user 0, craftsman 1,
        /// merchant 2.
        /// </summary>
        public static void SetFeedbackSenderID(CommunityEntities db, Feedback fb, string phonenum, int UserType)
        {
            switch ((HeadImageType)UserType)
            {
                case HeadImageType.ForUser:
                    fb.UserID = db.GetUser(phonenum).UserID;
                    break;
                case HeadImageType.ForCraftman:
                    fb.CraftmanID = db.GetCraftman(phonenum).CraftmanID;
                    break;
                case HeadImageType.ForMerchant:
                    fb.MerchantID = db.GetMerchant(phonenum).MerchantID;
                    break;
                default:
                    throw new Exception("用户类型不正确!");
            }
        }
    }
}
