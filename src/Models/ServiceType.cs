using System;
namespace CommunityBackend.Models
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// 服务类型
    /// </summary>
    public class ServiceType
    {
        /// <summary>
        /// 标识
        /// </summary>
        [Display(Name = "标识")]
        public int ServiceTypeID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [Display(Name = "服务类型")]
        public string ServiceTypeName { get; set; }
    }
}
