using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 购物车.
    /// </summary>
    public class ShopCart
    {
        /// <summary>
        /// 购物车标识.
        /// </summary>
        [Display(Name = "服务标识")]
        public int ShopCartID { get; set; }
        /// <summary>
        /// 所属用户.
        /// </summary>
        [Display(Name = "用户")]
        public int UserID { get; set; }
        /// <summary>
        /// 商品.
        /// </summary>
        [Display(Name = "商品")]
        public int WareID { get; set; }
        /// <summary>
        /// 数量.
        /// </summary>
        [Display(Name = "数量")]
        public int Count { get; set; }
    }
}
