using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 协议
    /// </summary>
    public class Agreement
    {
        /// <summary>
        /// 协议类型
        /// </summary>
        [Key]
        [Display(Name = "类型")]
        public AgreementType AgreementType { get; set; }
        /// <summary>
        /// 协议文本
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name = "协议文本")]
        public string Content { get; set; }
    }
}
