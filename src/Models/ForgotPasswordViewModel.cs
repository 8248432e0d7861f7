/*
 * Carries the email address from the forgotten-password form. The address must be present and well
 * formed.
 */
using System.ComponentModel.DataAnnotations;

namespace CommunityBackend.Models
{
    public class ForgotPasswordViewModel
    {
        [Required]
        [EmailAddress]
        [Display(Name = "电子邮件")]
        public string Email { get; set; }
    }
}
