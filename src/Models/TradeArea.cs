/*
 * Describes a trade area by its identifier, a name of at most 24 characters, and the integer
 * identifier of the city it belongs to.
 */
using System.ComponentModel.DataAnnotations;

namespace CommunityBackend.Models
{
    public class TradeArea
    {
        /// <summary>
        /// 商圈标识
        /// </summary>
        [Display(Name = "标识")]
        public int TradeAreaID { get; set; }

        /// <summary>
        /// 商圈名称
        /// </summary>
        [Display(Name = "商圈名称")]
        [StringLength(24)]
        public string TradeAreaName { get; set; }

        /// <summary>
        /// 所属城市
        /// </summary>
        [Display(Name = "所属城市")]
        public int CityID { get; set; }

    }



}
