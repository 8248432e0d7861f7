/*
 * Describes a service a merchant offers, with a title, a price held as a double and an image file
 * extension. Its required ServiceTypeID is tied to the ServiceType navigation property by an
 * explicit ForeignKey attribute, while MerchantID and Merchant carry no such attribute.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// ServiceTypeID and MerchantID are both non-nullable ints, so each service refers to one type
    /// and one merchant.
    /// </summary>
    public class Service
    {
        /// <summary>
        /// 服务标识
        /// </summary>
        [Display(Name = "服务标识")]
        public int ServiceID { get; set; }
        /// <summary>
        /// 服务类别标识.
        /// </summary>
        [Required]
        [Display(Name = "服务类别")]
        [ForeignKey("ServiceType")]
        public int ServiceTypeID { get; set; }
                /// <summary>
        /// 服务所属商家.
        /// </summary>
        [Display(Name = "商家")]
        public int MerchantID { get; set; }
        /// <summary>
        /// 服务标题.
        /// </summary>
        [Display(Name = "标题")]
        public string Title { get; set; }
        /// <summary>
        /// 价格.
        /// </summary>
        [Display(Name = "价格")]
        public double Price { get; set; }
        /// <summary>
        /// 图片后缀名
        /// </summary>
        [Display(Name = "服务图片")]
        public string ImgExtName { get; set; }
        /// <summary>
        /// 服务类别.
        /// </summary>
        public ServiceType ServiceType { get; set; }
        /// <summary>
        /// 服务所属商家.
        /// </summary>
        [Display(Name = "商家")]
        public Merchant Merchant { get; set; }
    }
}
