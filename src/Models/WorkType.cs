/*
 * Defines a craft category by identifier and a name of at most 24 characters; the static
 * DefaultType field holds 1 as the default category shared by all instances.
 */
using System.ComponentModel.DataAnnotations;

namespace CommunityBackend.Models
{
    public class WorkType
    {
        /// <summary>
        /// 手艺类型标识
        /// </summary>
        [Display(Name = "手艺类别标识")]
        public int WorkTypeID { get; set; }

        /// <summary>
        /// 手艺类型名称
        /// </summary>
        [Display(Name = "手艺类别名称")]
        [StringLength(24)]
        public string Name { get; set; }



        /// <summary>
        /// 默认手艺类别
        /// </summary>
        public static int DefaultType = 1;


    }
}
