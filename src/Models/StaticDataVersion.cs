using System;
namespace CommunityBackend.Models
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// 静态数据版本: a new row tells the apps to reload cities, communities and the other static
    /// lists.
    /// </summary>
    public class StaticDataVersion
    {
        /// <summary>
        /// 版本号
        /// </summary>
        [Key]
        [Display(Name = "版本号")]
        public int VersionID { get; set; }

        /// <summary>
        /// 说明
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name = "说明")]
        public string Comment { get; set; }
    }
}
