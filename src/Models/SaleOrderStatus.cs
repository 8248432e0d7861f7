/*
 * Sale order states; Send (shipped) is numbered 3, after Finished (received) at 2, so numeric
 * order is not the shipping order.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    public enum SaleOrderStatus
    {
        [Display(Name = "已下单")]
        Placed = 0,
        [Display(Name = "已支付")]
        Paid = 1,
        [Display(Name = "已收货")]
        Finished = 2,
        [Display(Name = "已发货")]
        Send = 3,
        [Display(Name = "已取消")]
        Cancelled = 4,
    }
}
