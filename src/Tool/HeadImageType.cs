/*
 * Whose head image is meant: user, craftsman or merchant, numbered like AgreementType's values.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Tool
{
    public enum HeadImageType
    {
        [Display(Name = "用户")]
        ForUser = 0,
        [Display(Name = "手艺人")]
        ForCraftman = 1,
        [Display(Name = "商家")]
        ForMerchant = 2,
    }
}
