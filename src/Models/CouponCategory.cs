/*
 * Groups coupons as life or food; the Display names supply the label for each value.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 优惠券分类
    /// </summary>
    public enum CouponCategory
    {
        [Display(Name = "生活类")]
        Life = 0,
        [Display(Name = "美食类")]
        Food = 1,
    }
}
