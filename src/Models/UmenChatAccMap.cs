using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 用户--友盟聊天账号 映射.
    /// </summary>
    public class UmenChatAccMap
    {
        /// <summary>
        /// 聊天账户与用户 影射表标识.
        /// </summary>
        [Display(Name = "认证标识")]
        public int UmenChatAccMapID { get; set; }

        /// <summary>
        /// 用户标识.
        /// </summary>
        [Display(Name = "用户标识")]
        [Required]
        [ForeignKey("User")]
        public int UserID { get; set; }
        /// <summary>
        /// 用户.
        /// </summary>
        [Display(Name = "用户")]
        public User User { get; set; }


        /// <summary>
        /// 聊天账户.
        /// </summary>
        [Display(Name = "聊天账号")]
        [Required]
        [StringLength(24)]
        public string ChatAccount { get; set; }

        /// <summary>
        /// 聊天密码.
        /// </summary>
        [Display(Name = "聊天密码")]
        [StringLength(24)]
        public string ChatPassword { get; set; }

        /// <summary>
        /// 生成 认证实体
        /// </summary>
        /// <param name="u"></param>
        /// <returns></returns>
        public static UmenChatAccMap MakeMap(User u)
        {
            // The chat account is derived from the user ID. Example: UserID 42 gives "QuameRio-42",
            // which fits the 24-character limit. The chat password is the account's own: 12 random
            // bytes as 24 hex digits, so the user's login password never goes to the chat service.
            byte[] bytes = new byte[12];
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return new UmenChatAccMap()
            {
                UserID = u.UserID,
                ChatAccount = "QuameRio-" + u.UserID.ToString(),
                ChatPassword = BitConverter.ToString(bytes).Replace("-", "")
            };
        }

    }
}
