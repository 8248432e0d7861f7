/*
 * Holds the merchant login form: phone number and password are required, and RememberMe makes the
 * sign-in cookie persistent.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Areas.merchant.Models
{
    public class LoginViewModel
    {

        [Required]
        [Display(Name = "手机号")]
        public string phonenumber { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "密码")]
        public string Password { get; set; }

        [Display(Name = "记住登录状态")]
        public bool RememberMe { get; set; }
    }
}
