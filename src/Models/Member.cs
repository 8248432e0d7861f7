/*
 * Links a user to a membership card with a join time, and Create builds that link, unsaved, from a
 * card and a user ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 会员.
    /// </summary>
    public class Member
    {
        /// <summary>
        /// 会员标识.
        /// </summary>
        [Display(Name = "会员标识")]
        public int MemberID { get; set; }
        /// <summary>
        /// 会员卡.
        /// </summary>
        [Display(Name = "会员卡标识")]
        [ForeignKey("MemberCard")]
        public int MemberCardID { get; set; }       
        /// <summary>
        /// Navigation to the card whose key is stored in MemberCardID, paired with it by the
        /// ForeignKey attribute above.
        /// </summary>
        public MemberCard MemberCard { get; set; }
        /// <summary>
        /// 加入时间.
        /// </summary>
        [Display(Name = "加入时间")]
        public DateTime JoinDate { get; set; }
        /// <summary>
        /// 用户.
        /// </summary>
        [Display(Name = "用户")]
        [ForeignKey("User")]
        public int UserID { get; set; }       
        /// <summary>
        /// Navigation to the user whose key is UserID, paired with it in the same way.
        /// </summary>
        public User User { get; set; }
        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="mc"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public static Member Create(MemberCard mc, int UserID)
        {
            // Copies only the card's ID, leaves both navigation properties null and stamps
            // JoinDate with the local time. A null card throws NullReferenceException here.
            return new Member()
            {
                MemberCardID = mc.MemberCardID,
                JoinDate = DateTime.Now,
                UserID = UserID
            };
        }
    }
}
