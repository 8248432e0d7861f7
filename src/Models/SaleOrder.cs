using System;
using System.Collections.Generic;
namespace CommunityBackend.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;

    /// <summary>
    /// 销售单. The detail list is created here, so lines can be added to a new order at once.
    /// </summary>
    public class SaleOrder
    {
        public SaleOrder()
        {
            Status = SaleOrderStatus.Placed;
            SaleOrderDetails = new List<SaleOrderDetail>();
        }

        /// <summary>
        /// 标识
        /// </summary>
        [Display(Name = "标识")]
        public int SaleOrderID { get; set; }

        /// <summary>
        /// 用户
        /// </summary>
        [ForeignKey("Postor")]
        [Display(Name = "下单用户")]
        public int UserID { get; set; }

        /// <summary>
        /// 下单用户
        /// </summary>
        [Display(Name = "下单用户")]
        public User Postor { get; set; }

        /// <summary>
        /// 商家
        /// </summary>
        [Display(Name = "商家")]
        public int MerchantID { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        [Display(Name = "金额")]
        public decimal Sum { get; set; }

        /// <summary>
        /// 配送地址
        /// </summary>
        [Display(Name = "配送地址")]
        public string DeliverAddress { get; set; }

        /// <summary>
        /// 收货人
        /// </summary>
        [Display(Name = "收货人")]
        public string Receiver { get; set; }

        /// <summary>
        /// 收货电话
        /// </summary>
        [Display(Name = "收货电话")]
        public string ReceiverPhone { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [Display(Name = "状态")]
        public SaleOrderStatus Status { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        [Display(Name = "支付方式")]
        public PayMethod PayMethod { get; set; }

        /// <summary>
        /// 明细
        /// </summary>
        [Display(Name = "明细")]
        public List<SaleOrderDetail> SaleOrderDetails { get; set; }

        /// <summary>
        /// 支付完成
        /// </summary>
        public void ChangeToPaid()
        {
            Status = SaleOrderStatus.Paid;
        }

        /// <summary>
        /// Used as the brief of the order's payment.
        /// </summary>
        public override string ToString()
        {
            return string.Format("销售单[{0}]", SaleOrderID);
        }
    }

    public static class SaleOrderExtend
    {
        /// <summary>
        /// 根据ID获取销售单明细.
        /// </summary>
        public static SaleOrderDetail GetSaleOrderDetail(this CommunityEntities content, int SaleOrderDetailID)
        {
            var sod = content.SaleOrderDetails.Where(d => d.SaleOrderDetailID == SaleOrderDetailID).FirstOrDefault();
            if (sod == null)
            {
                throw new Exception("销售单明细不存在!");
            }
            return sod;
        }

        /// <summary>
        /// 商品的销售量: the count of the ware over the saved sale order lines.
        /// </summary>
        public static int CalcSalesByMonth(this CommunityEntities content, int WareID)
        {
            return content.SaleOrderDetails.Where(d => d.WareID == WareID).Sum(d => (int?)d.WareCnt) ?? 0;
        }
    }
}
