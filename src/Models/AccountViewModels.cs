using System.ComponentModel.DataAnnotations;

namespace CommunityBackend.Models
{
    /// <summary>
    /// Staff sign-in form.
    /// </summary>
    public class StaffLoginViewModel
    {
        [Required]
        [Display(Name = "用户名")]
        public string UserName { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "密码")]
        public string Password { get; set; }

        [Display(Name = "记住登录状态")]
        public bool RememberMe { get; set; }
    }

    /// <summary>
    /// Staff account form; the password is typed twice.
    /// </summary>
    public class StaffRegisterViewModel
    {
        [Required]
        [Display(Name = "用户名")]
        public string UserName { get; set; }

        /// <summary>
        /// {0} is the display name and {2} the minimum length, giving "密码至少6个字符。". The maximum is
        /// 100 characters.
        /// </summary>
        [Required]
        [StringLength(100, ErrorMessage = "{0}至少{2}个字符。", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "密码")]
        public string Password { get; set; }

        /// <summary>
        /// There is no Required attribute here. Compare alone rejects an empty confirmation when
        /// Password is set.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = "确认密码")]
        [Compare("Password", ErrorMessage = "两次输入的密码不一致。")]
        public string ConfirmPassword { get; set; }
    }
}
