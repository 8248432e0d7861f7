/*
 * Stores a system message with a title, content and push time, addressed to any combination of a
 * craftsman, a merchant and a user. Each recipient is an optional foreign key, a nullable int
 * paired with its navigation property by a ForeignKey attribute, so a null ID means that kind of
 * recipient is not targeted. ToString renders the message as plain text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 系统消息
    /// </summary>
    public class SystemMsg
    {
        /// <summary>
        /// 系统消息标识
        /// </summary>
        [Display(Name = "系统消息标识")]
        public int SystemMsgID { get; set; }
        /// <summary>
        /// 系统消息标题
        /// </summary>
        [Display(Name = "标题")]
        public string Title { get; set; }
        /// <summary>
        /// 系统通知内容
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name = "内容")]
        public string Content { get; set; }
        /// <summary>
        /// 通知消息接收手艺人标识
        /// </summary>
        [Display(Name = "手艺人标识")]
        [ForeignKey("Craftman")]
        public int? CraftmanID { get; set; }
        /// <summary>
        /// 通知消息接收商家标识
        /// </summary>
        [Display(Name = "商家标识")]
        [ForeignKey("Merchant")]
        public int? MerchantID { get; set; }
        /// <summary>
        /// 通知消息接收用户标识
        /// </summary>
        [Display(Name = "用户标识")]
        [ForeignKey("User")]
        public int? UserID { get; set; }
        
        /// <summary>
        /// 推送时间
        /// </summary>
        [Display(Name = "推送时间")]
        public DateTime PostTime { get; set; }



        //==============================================================//
        //
        // 外键属性
        //
        //==============================================================//

        /// <summary>
        /// 手艺人
        /// </summary>
        public Craftman Craftman { get; set; }
        /// <summary>
        /// 商家
        /// </summary>
        public Merchant Merchant { get; set; }
        /// <summary>
        /// 用户
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Joins the title, a blank line and the content. For example, Title "Notice" and Content
        /// "Water off" give "Notice\n\nWater off", and a null part becomes an empty string in the
        /// concatenation.
        /// </summary>
        public string ToString()
        {
            return Title + "\n\n" + Content;
        }

    }
}
