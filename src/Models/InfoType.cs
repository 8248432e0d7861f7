using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 信息类别.
    /// </summary>
    public class InfoType
    {
        /// <summary>
        /// 类型标识.
        /// </summary>
        [Display(Name = "类型标识")]
        public int InfoTypeID { get; set; }
        /// <summary>
        /// 类别名称.
        /// </summary>
        [Display(Name = "类型名称")]
        [StringLength(24)]
        public string InfoTypeName { get; set; }
    }
}
