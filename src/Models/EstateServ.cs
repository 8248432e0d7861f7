/*
 * Models a property-management account for one community, holding a phone number, a password, a
 * name and a brief. Its helper finds an account by phone number.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Web;

namespace CommunityBackend.Models
{
    public class EstateServ
    {
        [Display(Name = "物业标识")]
        public int EstateServID { get; set; }
        [Display(Name = "物业电话")]
        [Required]
        [StringLength(24)]
        public string phonenumber { get; set; }
        [Display(Name = "登录密码")]
        [StringLength(50)]
        public string password { get; set; }
        [Display(Name = "名称")]
        public string Name { get; set; }
        [Display(Name = "简介")]
        [DataType(DataType.MultilineText)]
        public string Brief { get; set; }
        [ForeignKey("Community")]
        [Display(Name = "社区标识")]
        public int CommunityID { get; set; }
        [Display(Name = "社区")]
        public Community Community { get; set; }
    }
    public static class EstateServExtend
    {
        /// <summary>
        /// Matches on phonenumber rather than the key and takes the first match. If two accounts
        /// share a number, the one returned is whichever the database yields first. No match throws
        /// a plain Exception. When isDetach is true, the entity is passed to content.Detach before
        /// it is returned.
        /// </summary>
        public static EstateServ GetEstateServ(this CommunityEntities content, string phonenum, bool isDetach = false)
        {
            EstateServ es = content.EstateServs.Where(e => e.phonenumber == phonenum).FirstOrDefault();
            if (es == null)
            {
                throw new Exception("物业账号不存在!");
            }
            if (isDetach)
            {
                content.Detach(es);
            }
            return es;
        }
    }
}
