/*
 * Defines the advertisement entity that Entity Framework maps, tying a title and a banner
 * extension to one merchant.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace CommunityBackend.Models
{
    public class Advart
    {
        [Display(Name = "广告标识")]
        public int AdvartID { get; set; }
        [Display(Name = "标题")]
        public string Title { get; set; }
        [Display(Name = "横幅格式")]
        public string BannerExtName { get; set; }
        /// <summary>
        /// ForeignKey names the Merchant navigation below, so MerchantID is the stored column
        /// behind that link.
        /// </summary>
        [ForeignKey("Merchant")]
        [Display(Name = "商家标识")]
        public int MerchantID { get; set; }
        public Merchant Merchant { get; set; }
    }
}
