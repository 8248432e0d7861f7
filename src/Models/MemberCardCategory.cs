/*
 * Member card groups, life or food, with the same numbering and labels as CouponCategory.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 会员卡分类
    /// </summary>
    public enum MemberCardCategory
    {
        [Display(Name = "生活类")]
        Life = 0,
        [Display(Name = "美食类")]
        Food = 1,
    }

}
