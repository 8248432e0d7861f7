/*
 * Describes a merchant for audit: its identifier, a required phone number of at most 24
 * characters, and a Checked flag recording the audit state.
 */
using System.ComponentModel.DataAnnotations;

namespace CommunityBackend.Models
{
    public class MerchantInfoForAudit
    {

        [Display(Name = "标识")]
        public int MerchantID { get; set; }

        /// <summary>
        /// 电话号码
        /// </summary>
        [Required]
        [StringLength(24)]
        [Display(Name = "电话")]
        public string phonenumber { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        [Display(Name = "审核状态")]
        public bool Checked { get; set; }

    }

}
