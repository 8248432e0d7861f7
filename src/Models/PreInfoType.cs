/*
 * Defines the lookup table of booking-notice types, each with a key and a name of at most 24
 * characters.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    public class PreInfoType
    {
        [Display(Name = "类型标识")]
        public int PreInfoTypeID { get; set; }
        [Display(Name = "类型名称")]
        [StringLength(24)]
        public string PreInfoTypeName { get; set; }
    }
}
