/*
 * Reason for a balance movement: top-ups, order payments, the repair commission, the repair margin
 * and its return, and cash withdrawal.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    public enum PayType
    {
        [Display(Name = "手艺人充值")]
        CraftmanPay = 0,
        [Display(Name = "用户充值")]
        UserPay = 1,
        [Display(Name = "用户支付销售单")]
        UserPaySaleOrder = 2,
        [Display(Name = "用户支付维修单")]
        UserPayRepairOrder = 3,
        [Display(Name = "扣除维修手续费")]
        ChargeRepairOrderCommission = 4,
        [Display(Name = "维修保证金")]
        RepairOrderMargin = 5,
        /// <summary>
        /// Labelled as returning the repair margin, so it pairs with RepairOrderMargin despite its
        /// name.
        /// </summary>
        [Display(Name = "返还维修保证金")]
        RepairOrderCancel = 6,

        [Display(Name = "提取现金")]
        Withdraw = 7,
    }
}
