/*
 * Records one money movement for a user, a craftsman or a merchant, optionally tied to a sale or
 * repair order. The first partial holds the stored columns; the second holds static factories, one
 * for each kind of movement. Each factory fills the party ids, amount, PayType, PayMethod and a
 * Chinese Brief from the account or order passed in. It relies on the constructor for PayTime and
 * for the unfinished state, unless it sets Finished itself. Refunds, withdrawals and the two
 * repair-order transfers are created already finished; margin, commission, top-up and sale-order
 * records start unfinished. PaymentExtend looks up the record for a sale order in the database
 * context.
 */
using System;
namespace CommunityBackend.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;
    using System.Web.Mvc;

    using Newtonsoft.Json;

    using CommunityBackend.Tool;


    /// <summary>
    /// 账户结算纪录
    /// </summary>
    public partial class Payment
    {
        /// <summary>
        /// 标识
        /// </summary>
        [Display(Name = "标识")]
        public int PaymentID { get; set; }

        /// <summary>
        /// 支付时间
        /// </summary>
        [Display(Name = "支付时间")]
        [JsonConverter(typeof(ChinaDateTimeConverter))]
        public DateTime PayTime { get; set; }

        /// <summary>
        /// 支付金额
        /// </summary>
        [Display(Name = "支付金额")]
        public decimal Sum { get; set; }

        /// <summary>
        /// 用户标识
        /// </summary>
        [Display(Name = "用户")]
        public int? UserID { get; set; }

        /// <summary>
        /// 用户
        /// </summary>
        [Display(Name = "用户")]
        public User User { get; set; }

        /// <summary>
        /// 手艺人标识
        /// </summary>
        [Display(Name = "手艺人")]
        public int? CraftmanID { get; set; }
        /// <summary>
        /// 手艺人
        /// </summary>
        [Display(Name = "手艺人")]
        public Craftman Craftman { get; set; }

        /// <summary>
        /// 商家标识
        /// </summary>
        [Display(Name = "商家")]
        public int? MerchantID { get; set; }

        /// <summary>
        /// 商家
        /// </summary>
        [Display(Name = "商家")]
        public Merchant Merchant { get; set; }

        /// <summary>
        /// 简介
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name = "简介")]
        public string Brief { get; set; }

        /// <summary>
        /// 支付类型
        /// </summary>
        [Display(Name = "支付类型")]
        public PayType type { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        [Display(Name = "支付方式")]
        public PayMethod method { get; set; }

        /// <summary>
        /// 是否完成
        /// </summary>
        [Display(Name = "是否完成")]
        public bool Finished { get; set; }

        /// <summary>
        /// 支付事务标识号
        /// </summary>
        [Display(Name = "事务标识")]
        public string PayTranid { get; set; }

        /// <summary>
        /// 销售单标识
        /// </summary>
        [Display(Name = "销售单")]
        public int SaleOrderID { get; set; }

        /// <summary>
        /// 维修单
        /// </summary>
        [Display(Name = "维修单")]
        public int RepairOrderID { get; set; }
    }

    /// <summary>
    /// 账户结算纪录
    /// </summary>
    public partial class Payment
    {
        #region 不入库
        /// <summary>
        /// Records the return of a repair order's margin. It links both the user and the craftsman
        /// of the order and is marked finished when created.
        /// </summary>
        public static Payment CreateRepairOrderCancelPayment(RepairOrder ro)
        {
            return  new Payment
            {
                UserID = ro.UserID,
                CraftmanID = ro.CraftmanID,
                RepairOrderID = ro.RepairOrderID,
                type = PayType.RepairOrderCancel,
                Brief = string.Format("订单[{0}]退还保证金", ro.RepairOrderID),
                method = PayMethod.InnerTranfer,
                Finished = true,
            };
        }

        /// <summary>
        /// The user and craftsman withdrawal factories differ only in which id they fill. Both are
        /// internal transfers recorded as already finished.
        /// </summary>
        public static Payment CreateUserWithdrawPayment(User user, decimal Sum)
        {
            return new Payment
            {
                UserID = user.UserID,
                Sum = Sum,
                type = PayType.Withdraw,
                Brief = "提现",
                method = PayMethod.InnerTranfer,
                Finished = true,
            };
        }

        public static Payment CreateCraftmanWithdrawPayment(Craftman craftman, decimal Sum)
        {
            return new Payment
            {
                CraftmanID = craftman.CraftmanID,
                Sum = Sum,
                type = PayType.Withdraw,
                Brief = "提现",
                method = PayMethod.InnerTranfer,
                Finished = true,
            };
        }

        /// <summary>
        /// Freezes a margin for a repair order using the caller's payment method. Finished keeps
        /// the constructor's false, so the record starts unfinished.
        /// </summary>
        public static Payment CreateRepairOrderMarginPayment(RepairOrder ro, PayMethod pm, decimal Sum)
        {
            return new Payment
            {
                UserID = ro.UserID,
                CraftmanID = ro.CraftmanID,
                RepairOrderID = ro.RepairOrderID,
                Sum = Sum,
                type = PayType.RepairOrderMargin,
                Brief = String.Format("订单[{0}]冻结保证金", ro.RepairOrderID),
                method = pm
            };
        }

        /// <summary>
        /// Craftsman top-up using the caller's payment method, starting unfinished.
        /// </summary>
        public static Payment CreateCraftmanChargePayment(Craftman c, PayMethod pm, decimal Sum)
        {
            return new Payment
            {
                CraftmanID = c.CraftmanID,
                Sum = Sum,
                Brief = "充值",
                method = pm,
            };
        }

        /// <summary>
        /// User top-up, typed UserPay; like the craftsman version, Finished is false.
        /// </summary>
        public static Payment CreateUserChargePayment(User user, PayMethod pm, decimal Sum)
        {
            return new Payment
            {
                UserID = user.UserID,
                Sum = Sum,
                type = PayType.UserPay,
                Brief = "充值",
                method = pm,
            };
        }

        /// <summary>
        /// Sale-order payment by an outside method; Brief takes the sale order's ToString.
        /// </summary>
        public static Payment CreatePayment(SaleOrder so, PayMethod pm)
        {
            // Sum is copied as a decimal value when the record is made, so later changes to so.Sum
            // do not reach it.
            return new Payment
            {
                UserID = so.UserID,
                Sum = so.Sum,
                type = PayType.UserPaySaleOrder,
                method = pm,
                Brief = so.ToString(),
                SaleOrderID = so.SaleOrderID,
            };
        }

        public static Payment CreateSaleOrderPayment(User user, SaleOrder so)
        {
            Payment payment = new Payment
            {
                UserID = user.UserID,
                SaleOrderID = so.SaleOrderID,
                Sum = so.Sum,
                type = PayType.UserPaySaleOrder,
            };

            // Brief is set after the initializer because TypeStr reads type, which must already be
            // UserPaySaleOrder. Brief ends up as that enum member's display name.
            payment.Brief = payment.TypeStr;
            payment.method = PayMethod.InnerTranfer;

            return payment;
        }

        /// <summary>
        /// The user side of a repair-order payment, for the order's whole Sum, as a finished
        /// internal transfer.
        /// </summary>
        public static Payment CreateRepairOrderUserPayment(RepairOrder ro)
        {
            return new Payment
            {
                UserID = ro.UserID,
                RepairOrderID = ro.RepairOrderID,
                Sum = ro.Sum,
                type = PayType.UserPayRepairOrder,
                Brief = string.Format("订单[{0}]支付保证金", ro.RepairOrderID),
                method = PayMethod.InnerTranfer,
                Finished = true,
            };
        }

        /// <summary>
        /// The craftsman side of the same movement: same amount and type as the user record, but
        /// with the craftsman id and a receiving Brief.
        /// </summary>
        public static Payment CreateRepairOrderCraftmanPayment(RepairOrder ro)
        {
            return new Payment
            {
                CraftmanID = ro.CraftmanID,
                RepairOrderID = ro.RepairOrderID,
                Sum = ro.Sum,
                type = PayType.UserPayRepairOrder,
                Brief = string.Format("订单[{0}]收取保证金", ro.RepairOrderID),
                method = PayMethod.InnerTranfer,
                Finished = true,
            };
        }

        /// <summary>
        /// Commission is Sum times the configured percentage, divided by 100, computed in decimal
        /// after casting the setting. Example: Sum 200 with a setting of 5 gives 200 * 5 / 100 =
        /// 10. Unlike the other internal transfers here, it starts unfinished.
        /// </summary>
        public static Payment CreateRepairOrderCommissionPayment(Craftman c, RepairOrder ro)
        {
            return new Payment
            {
                CraftmanID = c.CraftmanID,
                RepairOrderID = ro.RepairOrderID,
                Sum = ro.Sum * (decimal)Properties.Settings.Default.RepairCommissionPercent / 100,
                type = PayType.ChargeRepairOrderCommission,
                Brief = string.Format("订单[{0}]扣除信息费",ro.RepairOrderID),
                method = PayMethod.InnerTranfer,
            };
        }

        #endregion

        /// <summary>
        /// Object initializers run after this constructor. Factories that set Finished = true
        /// therefore override the false set here, and every factory gets PayTime as the local time
        /// of creation.
        /// </summary>
        public Payment()
        {
            Finished = false;
            PayTime = DateTime.Now;
        }

        /// <summary>
        /// Reads type at call time, so the text follows any later change to type.
        /// </summary>
        public string TypeStr { get { return type.GetDisplayName(); } }
    }

    public static class PaymentExtend
    {
        /// <summary>
        /// 根据销售编号获取支付对象
        /// </summary>
        /// <param name="SaleOrderID"></param>
        /// <returns></returns>
        public static Payment GetPaymentBySaleOrderID(this CommunityEntities content, int SaleOrderID)
        {
            // Returns null when no payment has that SaleOrderID, and one of them when several do.
            // The Where runs in the database through the Payments set.
            return content.Payments.Where(pm => pm.SaleOrderID ==  SaleOrderID).FirstOrDefault();
        }
    }
}
