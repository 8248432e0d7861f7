using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 手机主页轮播信息.
    /// </summary>
    public class RollingMsg
    {
        /// <summary>
        /// 轮播标识.
        /// </summary>
        [Display(Name = "轮播标识")]
        public int RollingMsgID { get; set; }
        /// <summary>
        /// 轮播标题.
        /// </summary>
        [Display(Name = "轮播标题")]
        public string Caption { get; set; }
        /// <summary>
        /// 更新时间.
        /// </summary>
        [Display(Name = "更新时间")]
        public DateTime UpdateTime { get; set; }
    }
}
