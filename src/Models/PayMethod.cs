/*
 * Payment channel of a transaction; NoPay sits at zero with the label for unknown, so a default
 * value means no known channel.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 支付方式
    /// </summary>
    public enum PayMethod
    {
        [Display(Name = "未知")]
        NoPay = 0,
        [Display(Name = "微信")]
        WeiXin = 1,
        [Display(Name = "支付宝")]
        Alipay = 2,
        [Display(Name = "内部转账")]
        InnerTranfer=3,
    }
}
