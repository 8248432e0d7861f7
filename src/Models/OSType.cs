/*
 * Client operating system (Apple, Android or other), each with a Display label for listing.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    public enum OSType
    {
        [Display(Name = "苹果")]
        iOS = 0,
        [Display(Name = "安卓")]
        Android = 1,
        [Display(Name = "其它")]
        Other = 2,
    }
}
