/*
 * Tells which party a service agreement covers (user, craftsman or merchant); each Display
 * attribute holds the label shown for it.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 用户，手艺人，还是商家的服务协议
    /// </summary>
    public enum AgreementType
    {
        [Display(Name = "用户")]
        ForUser = 0,
        [Display(Name = "手艺人")]
        ForCraftman = 1,
        [Display(Name = "商家")]
        ForMerchant = 2,
    }
}
