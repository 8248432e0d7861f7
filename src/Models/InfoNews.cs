/*
 * Models a local classified-information post that belongs to a community and an information type,
 * and adds a lookup that fetches one post by its ID. The lookup queries the context's InfoNewses
 * set and throws when the ID is unknown. It can also detach the found entity from the context
 * before returning it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 同城信息.
    /// </summary>
    public class InfoNews
    {
        /// <summary>
        /// Stamps a new post with the local current time, and values loaded from the database
        /// replace it.
        /// </summary>
        public InfoNews()
        {
            PostTime = DateTime.Now;
        }

        /// <summary>
        /// 信息标识
        /// </summary>
        [Display(Name = "信息标识")]
        public int InfoNewsID { get; set; }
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
        /// 相关电话
        /// </summary>
        [Display(Name = "相关电话")]
        public string phonenumber { get; set; }
        /// <summary>
        /// 发表时间
        /// </summary>
        [Display(Name = "发表时间")]
        public DateTime PostTime { get; set; }
        /// <summary>
        /// 所属类别标识
        /// </summary>
        [Display(Name = "信息类型")]
        public int InfoTypeID { get; set; }
        /// <summary>
        /// 图片后缀名
        /// </summary>
        [Display(Name = "图片格式")]
        public string ImgExtName { get; set; }
        /// <summary>
        /// 所属城市标识
        /// </summary>
        [Required]
        [Display(Name = "所属城市")]
        [ForeignKey("Community")]
        public int communityID { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        [Display(Name = "城市")]
        public Community Community { get; set; }
    }
    /// <summary>
    /// 帖子扩展
    /// </summary>
    public static class InfoNewsExtend
    {
        /// <summary>
        /// 获取帖子
        /// </summary>
        /// <param name="content"></param>
        /// <param name="InfoNewID">信息标识</param>
        /// <returns></returns>
        public static InfoNews GetInfoNew(this CommunityEntities content, int InfoNewID, bool isDetach = false)
        {
            // FirstOrDefault yields null instead of throwing when no row matches, so the check
            // below decides the failure path.
            InfoNews infoNews = content.InfoNewses.Where(i => i.InfoNewsID == InfoNewID).FirstOrDefault();
            if (infoNews == null)
            {
                // Callers get a plain System.Exception rather than a null result, so a missing ID
                // surfaces as an error they have to catch.
                throw new System.Exception("信息不存在!");
            }

            // With the default false, the entity is handed back exactly as the context returned
            // it.
            if (isDetach)
            {
                //从context分离对象，后继获取将重新查询数据库。
                content.Detach(infoNews);
            }

            return infoNews;
        }
    }
}
