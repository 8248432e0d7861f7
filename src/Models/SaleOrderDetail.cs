using System;
namespace CommunityBackend.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// 销售单明细: one ware and its count in a sale order.
    /// </summary>
    public class SaleOrderDetail
    {
        /// <summary>
        /// 标识
        /// </summary>
        [Display(Name = "标识")]
        public int SaleOrderDetailID { get; set; }

        /// <summary>
        /// 销售单
        /// </summary>
        [Display(Name = "销售单")]
        public int SaleOrderID { get; set; }

        /// <summary>
        /// 商品
        /// </summary>
        [ForeignKey("Ware")]
        [Display(Name = "商品")]
        public int WareID { get; set; }

        /// <summary>
        /// 商品
        /// </summary>
        [Display(Name = "商品")]
        public Ware Ware { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [Display(Name = "数量")]
        public int WareCnt { get; set; }

        /// <summary>
        /// 已评价
        /// </summary>
        [Display(Name = "已评价")]
        public bool IsRemarked { get; set; }

        /// <summary>
        /// 评分
        /// </summary>
        [Range(typeof(double), "0.0", "5.0")]
        [Display(Name = "分数")]
        public double Rate { get; set; }
    }
}
