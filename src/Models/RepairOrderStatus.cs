/*
 * Steps of a repair order, numbered in the order their labels read: waiting to be grabbed,
 * awaiting confirmation, awaiting payment, in service, done pending confirmation, finished and
 * reviewed; Cancelled takes 3 in the middle.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 维修单状态
    /// </summary>
    public enum RepairOrderStatus
    {
        [Display(Name = "待抢单")]
        ForApply = 0,
        [Display(Name = "待确认")]
        ForConfirm = 1,
        [Display(Name = "待付款")]
        ForToPay = 2,
        [Display(Name = "已取消")]
        Cancelled = 3,
        [Display(Name = "服务中")]
        Repairing = 4,
        [Display(Name = "完成待确认")]
        ForConfirmWork=5,
        [Display(Name="已完成")]
        WorkFinished =6,
        [Display(Name = "已评价")]
        Remarked = 7,
    }
}
