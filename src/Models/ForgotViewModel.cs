/*
 * Carries one email value that model validation rejects when it is missing.
 */
using System.ComponentModel.DataAnnotations;

namespace CommunityBackend.Models
{
    public class ForgotViewModel
    {
        [Required]
        [Display(Name = "电子邮件")]
        public string Email { get; set; }
    }
}
