/*
 * Describes a local news item with a title, multi-line content, an image file extension and a post
 * time. It stands alone, with no foreign keys to a community or city.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 本地新闻
    /// </summary>
    public class LocalNews
    {
        /// <summary>
        /// Sets PostTime to the local clock when a news item is created, so a new item has a
        /// sensible time before anything else assigns one.
        /// </summary>
        public LocalNews()
        {
            PostTime = DateTime.Now;
        }

        /// <summary>
        /// 信息标识
        /// </summary>
        [Display(Name = "信息标识")]
        public int LocalNewsID { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        [Display(Name = "标题")]
        public string Title { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name = "内容")]
        public string Content { get; set; }
        /// <summary>
        /// 图片后缀名
        /// </summary>
        [Display(Name = "图片格式")]
        public string ImgExtName { get; set; }

        /// <summary>
        /// 发表时间
        /// </summary>
        [Display(Name = "发表时间")]
        public DateTime PostTime { get; set; }
    }
}
