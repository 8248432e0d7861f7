/*
 * Models a booking notice with a title, content, a contact phone, an image extension and a type.
 * Its helper looks a notice up by key and throws when it is absent.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Web;

namespace CommunityBackend.Models
{
    public class PreInfo
    {
        /// <summary>
        /// PostTime defaults to the local clock at construction. Rows loaded by Entity Framework
        /// overwrite it.
        /// </summary>
        public PreInfo()
        {
            PostTime = DateTime.Now;
        }
        [Display(Name = "预约信息标识")]
        public int PreInfoID { get; set; }
        [Display(Name = "标题")]
        public string Title { get; set; }
        [Display(Name = "内容")]
        [DataType(DataType.MultilineText)]
        public string Content { get; set; }
        [Display(Name = "相关电话")]
        public string phonenumber { get; set; }
        [Display(Name = "发表时间")]
        public DateTime PostTime { get; set; }
        /// <summary>
        /// ForeignKey("type") pairs TypeID with the lower-case type navigation, so renaming that
        /// property means changing this string too.
        /// </summary>
        [ForeignKey("type")]
        [Display(Name = "预约信息类型标识")]
        public int TypeID { get; set; }
        [Display(Name = "图片格式")]
        public string ImgExtName { get; set; }
        [Display(Name = "预约信息类型")]
        public PreInfoType type { get; set; }
    }
    public static class PreInfoExtend
    {
        /// <summary>
        /// Takes the first match by key. A missing notice throws a plain Exception. When isDetach
        /// is true, the entity is passed to content.Detach before it is returned.
        /// </summary>
        public static PreInfo GetPreInfo(this CommunityEntities content, int PreInfoID, bool isDetach = false)
        {
            PreInfo ne = content.PreInfoes.Where(i => i.PreInfoID == PreInfoID).FirstOrDefault();
            if (ne == null)
            {
                throw new Exception("信息不存在!");
            }
            if (isDetach)
            {
                content.Detach(ne);
            }
            return ne;
        }
    }
}
