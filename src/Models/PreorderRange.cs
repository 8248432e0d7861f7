using CommunityBackend.JSONConverter;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 商家可预约的时间段
    /// </summary>
    public class PreorderRange
    {
        /// <summary>
        /// 标识
        /// </summary>
        [Display(Name = "标识")]
        public int PreorderRangeID { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [JsonConverter(typeof(PreorderRangeTimeSpanJsonConverter))]
        [Display(Name = "开始时间")]
        public TimeSpan RangeStart { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [JsonConverter(typeof(PreorderRangeTimeSpanJsonConverter))]
        [Display(Name = "结束时间")]
        public TimeSpan RangeEnd { get; set; }
        /// <summary>
        /// 商家标识
        /// </summary>
        [Required]
        [Display(Name = "标识")]
        [ForeignKey("ForMerchant")]
        public int MerchantID { get; set; }
        /// <summary>
        /// 商家
        /// </summary>
        [Display(Name = "预约商家")]
        public Merchant ForMerchant { get; set; }
    }
}
