/*
 * Lifecycle of a preorder, from open for bidding to awaiting execution and finished; Cancelled and
 * Remarked (reviewed) come after those in numbering.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 预约单状态
    /// </summary>
    public enum PreorderStatus
    {
        [Display(Name = "招标中")]
        ForAccept = 0,
        [Display(Name = "待执行")]
        ForExcute = 1,
        [Display(Name = "完成")]
        Finished = 2,
        [Display(Name = "取消")]
        Cancelled = 3,
        [Display(Name = "已评价")]
        Remarked = 4,
        
    }
}
