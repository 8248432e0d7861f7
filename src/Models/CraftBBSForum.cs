/*
 * Defines a forum section entity for craftsman posts, with a key, a title and a brief shown as
 * multi-line text.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    public class CraftBBSForum
    {
        [Display(Name = "版块标识")]
        public int CraftBBSForumID { get; set; }
        [Display(Name = "标题")]
        public string Title { get; set; }
        [Display(Name = "简介")]
        [DataType(DataType.MultilineText)]
        public string Brief { get; set; }
    }
}
