/*
 * Holds one property-management notice for a community: title, multi-line content, post time,
 * type, and the IDs of the management office and community it belongs to. Those IDs are plain
 * integers with no navigation properties. A new instance is stamped with the current time when it
 * is constructed.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 小区物业通知
    /// </summary>
    public class EstateNotice
    {
        /// <summary>
        /// Gives every new notice a post time, so PostTime starts at the moment of creation rather
        /// than at DateTime's minimum value.
        /// </summary>
        public EstateNotice()
        {
            PostTime = System.DateTime.Now;
        }

        /// <summary>
        /// 通知标识
        /// </summary>
        [Display(Name = "通知标识")]
        public int EstateNoticeID { get; set; }
        /// <summary>
        /// 通知标题
        /// </summary>
        [Display(Name = "标题")]
        public string Title { get; set; }
        /// <summary>
        /// 通知内容
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name = "通知内容")]
        public string Content { get; set; }
        /// <summary>
        /// 通知日期
        /// </summary>
        [Display(Name = "通知日期")]
        public DateTime PostTime { get; set; }
        /// <summary>
        /// 物业标识
        /// </summary>
        [Display(Name = "物业标识")]
        public int EstateServID { get; set; }
        /// <summary>
        /// 通知类型
        /// </summary>
        [Display(Name = "类型")]
        public EstateNoticeType Type { get; set; }

        /// <summary>
        /// 社区标识
        /// </summary>
        [Display(Name = "社区标识")]
        public int CommunityID { get; set; }
    }
}
