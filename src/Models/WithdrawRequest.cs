using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// A withdrawal request. At most one of UserID, CraftmanID or MerchantID is meant to name the
    /// requester, and all three are nullable.
    /// </summary>
    public class WithdrawRequest
    {
        public WithdrawRequest()
        {
            // RequestTime uses local server time at construction.
            RequestTime = DateTime.Now;
            // New requests start unfinished. Finished is only set to true elsewhere.
            Finished = false;
        }
        /// <summary>
        /// 提现请求标识.
        /// </summary>
        [Display(Name = "标识")]
        public int WithdrawRequestID { get; set; }

        /// <summary>
        /// 发出请求的时间.
        /// </summary>
        [Display(Name = "请求时间")]
        public DateTime RequestTime { get; set; }

        /// <summary>
        /// 请求的提现金额.
        /// </summary>
        [Display(Name = "提现金额" )]
        public decimal Sum { get; set; }

        /// <summary>
        /// 用户标识.
        /// </summary>
        [Display(Name = "用户")]
        public int? UserID { get; set; }
        /// <summary>
        /// 用户.
        /// </summary>
        [Display(Name = "用户")]
        public User User { get; set; }

        /// <summary>
        /// 手艺人标识.
        /// </summary>
        [Display(Name = "手艺人" )]
        public int? CraftmanID { get; set; }
        /// <summary>
        /// 手艺人.
        /// </summary>
        [Display(Name = "手艺人")]
        public Craftman Craftman { get; set; }

        /// <summary>
        /// 商家标识.
        /// </summary>
        [Display(Name = "商家")]
        public int? MerchantID { get; set; }
        /// <summary>
        /// 商家.
        /// </summary>
        [Display(Name = "商家")]
        public Merchant Merchant { get; set; }

        /// <summary>
        /// 银行户名
        /// </summary>
        [Display(Name = "银行户名")]
        public string BankAccName { get; set; }

        /// <summary>
        /// 银行账户.
        /// </summary>
        [Display(Name = "银行账号")]
        public string BankAccount { get; set; }

        /// <summary>
        /// 开户行.
        /// </summary>
        [Display(Name = "开户行")]
        public string OpenBank { get; set; }
        /// <summary>
        /// 微信.
        /// </summary>
        [Display(Name = "微信")]
        public string Wiexin { get; set; }
        /// <summary>
        /// 支付宝.
        /// </summary>
        [Display(Name = "支付宝")]
        public string Alipay { get; set; }

        /// <summary>
        /// 是否已完成.
        /// </summary>
        [Display(Name = "是否完成" )]
        public bool Finished { get; set; }
    }
}
