/*
 * Defines a forum section entity with a key, a title and a brief that views show as multi-line
 * text.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    public class BBSForum
    {
        [Display(Name = "版块标识")]
        public int BBSForumID { get; set; }
        [Display(Name = "标题")]
        public string Title { get; set; }
        [Display(Name = "简介")]
        [DataType(DataType.MultilineText)]
        public string Brief { get; set; }
    }
}
