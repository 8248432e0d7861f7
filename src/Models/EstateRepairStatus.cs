/*
 * Progress of an estate repair, numbered 0 to 2 in the order pending, in progress, finished.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    public enum EstateRepairStatus
    {
        [Display(Name = "待处理")]
        ForDeal = 0,
        [Display(Name = "处理中")]
        Dealing = 1,
        [Display(Name = "已完成")]
        Finished = 2,
    }
}
