/*
 * Kinds of estate notice (announcement, notice or statement), stored as 0 to 2, with Display
 * labels for showing them.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 物业类型
    /// </summary>
    public enum EstateNoticeType
    {
        [Display(Name = "公告")]
        Announce = 0,
        [Display(Name = "通知")]
        Notice = 1,
        [Display(Name = "声明")]
        Claim = 2,
    }
}
