/*
 * Says which kind of order a review is for: repair, preorder or sale, stored as 0 to 2.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 评价类型
    /// </summary>
    public enum RemarkType
    {
        [Display(Name = "维修")]
        Repair = 0,
        [Display(Name = "预约")]
        Preorder = 1,
        [Display(Name = "销售")]
        Sale = 2,
    }
}
