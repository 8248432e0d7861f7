using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 小区
    /// </summary>
    public class Community
    {
        /// <summary>
        /// 小区标识
        /// </summary>
        [Display(Name = "城市标识")]
        public int CommunityID { get; set; }
        /// <summary>
        /// 小区名称
        /// </summary>
        [Display(Name = "城市名称")]
        [StringLength(24)]
        public string CommunityName { get; set; }
        /// <summary>
        /// 小区经度.
        /// </summary>
        [Display(Name = "经度")]
        public double longitude { get; set; }
        /// <summary>
        /// 小区纬度.
        /// </summary>
        [Display(Name = "纬度")]
        public double latitude { get; set; }
        /// <summary>
        /// 聊天群标识
        /// </summary>
        [Display(Name = "聊天群标识")]
        public Nullable<Int64> UmenChatTribeID { get; set; }
        /// <summary>
        /// 城市标识.
        /// </summary>
        [Required]
        [Display(Name = "所属省区" )]
        [ForeignKey("City")]
        public int CityID { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        public City City { get; set; }
    }
}
