using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 定义省.
    /// </summary>
    public class City
    {
        /// <summary>
        /// 城市标识.
        /// </summary>
        [Display(Name = "标识")]
        public int CityID { get; set; }
        /// <summary>
        /// 城市名称.
        /// </summary>
        [Display(Name = "名称")]
        [StringLength(24)]
        public string CityName { get; set; }
        /// <summary>
        /// 是否是热门城市.
        /// </summary>
        [Display(Name = "是否热点")]
        public bool IsHot { get; set; }
    }
}
