/*
 * Defines the community forum's post entity and a lookup that loads one post by key. A post links
 * to its section through BBSForumID and to its author through UserID. CommunityID and ParentID are
 * plain integers with no navigation. GetBBSPost throws instead of returning null, so callers can
 * use its result directly.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Web;

namespace CommunityBackend.Models
{
    public class BBSPost
    {
        /// <summary>
        /// Entity Framework also runs this constructor when it loads rows, then overwrites each
        /// mapped property. These defaults therefore matter only for posts built in code. PostTime
        /// takes the local clock at that moment.
        /// </summary>
        public BBSPost()
        {
            ParentID = 0;
            PostTime = DateTime.Now;
            Recommended = false;
            RecommendTime = null;
            IsAnonymous = false;
        }
        [Display(Name = "帖子标识")]
        public int BBSPostID { get; set; }
        [ForeignKey("Forum")]
        [Display(Name = "版块标识")]
        public int BBSForumID { get; set; }
        [Display(Name = "标题")]
        public string Title { get; set; }
        [Display(Name = "版块")]
        public BBSForum Forum { get; set; }
        [Display(Name = "内容")]
        [DataType(DataType.MultilineText)]
        public string Content { get; set; }
        [Display(Name = "发表时间")]
        public DateTime PostTime { get; set; }
        [ForeignKey("Poster")]
        [Display(Name = "用户标识")]
        public int UserID { get; set; }
        [Display(Name = "发贴人")]
        public User Poster { get; set; }
        /// <summary>
        /// No ForeignKey attribute or navigation is declared, so nothing links this value to a
        /// community row.
        /// </summary>
        [Display(Name = "社区标识")]
        public int CommunityID { get; set; }
        [Display(Name = "顶贴次数")]
        public int AgreeCnt { get; set; }
        [Display(Name = "最后顶贴")]
        public string LastAgreeMan { get; set; }
        [Display(Name = "是否推荐")]
        public bool Recommended { get; set; }
        [Display(Name = "是否匿名")]
        public bool IsAnonymous { get; set; }
        [Display(Name = "推荐时间")]
        public DateTime? RecommendTime { get; set; }
        [Display(Name = "回贴数")]
        public int ReplyCnt { get; set; }
        [Display(Name = "父贴标识")]
        public int ParentID { get; set; }
        /// <summary>
        /// Img0FileName through Img8FileName are nine independent image slots. Each holds a file
        /// name or null.
        /// </summary>
        [Display(Name = "图片0")]
        public String Img0FileName { set; get; }
        [Display(Name = "图片1")]
        public String Img1FileName { set; get; }
        [Display(Name = "图片2")]
        public String Img2FileName { set; get; }
        [Display(Name = "图片3")]
        public String Img3FileName { set; get; }
        [Display(Name = "图片4")]
        public String Img4FileName { set; get; }
        [Display(Name = "图片5")]
        public String Img5FileName { set; get; }
        [Display(Name = "图片6")]
        public String Img6FileName { set; get; }
        [Display(Name = "图片7")]
        public String Img7FileName { set; get; }
        [Display(Name = "图片8")]
        public String Img8FileName { set; get; }
    }

    public static class BBSPostExtend
    {
        /// <summary>
        /// Filters by key and takes the first match. A missing post raises a plain Exception with a
        /// fixed message. When isDetach is true, the entity is passed to content.Detach before it
        /// is returned.
        /// </summary>
        public static BBSPost GetBBSPost(this CommunityEntities content, int BBSPostID, bool isDetach = false)
        {
            BBSPost BBSPost = content.BBSPosts.Where(po => po.BBSPostID == BBSPostID).FirstOrDefault();
            if (BBSPost == null)
            {
                throw new Exception("贴子不存在!");
            }
            if (isDetach)
            {
                content.Detach(BBSPost);
            }
            return BBSPost;
        }
    }
}
