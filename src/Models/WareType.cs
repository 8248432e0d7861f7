/*
 * Defines a ware category as an integer identifier paired with a name that StringLength limits to
 * 24 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace CommunityBackend.Models
{
    public class WareType
    {

        /// <summary>
        /// 商品类型标识
        /// </summary>
        [Display(Name = "商品类别标识")]
        public int WareTypeID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [Display(Name = "商品类别名称")]
        [StringLength(24)]
        public string WareTypeName { get; set; }


    }

}
