/*
 * Models a repair request that a user files for a community, with a location, contact details, a
 * status and a submission time. Community and User are linked through the ForeignKey attributes on
 * CommunityID and UserID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace CommunityBackend.Models
{
    public class EstateRepair
    {
        /// <summary>
        /// Only PostTime gets a default, taken from the local clock. Status keeps the default value
        /// of its type until it is set.
        /// </summary>
        public EstateRepair()
        {
            PostTime = DateTime.Now;
        }
        [Display(Name = "报修标识")]
        public int EstateRepairID { get; set; }
        [Display(Name = "报修地址")]
        public string Location { get; set; }
        [Display(Name = "标题")]
        public string Title { get; set; }
        [Display(Name = "备注")]
        [DataType(DataType.MultilineText)]
        public string Remark { get; set; }
        [Display(Name = "报修人")]
        public string Reporter { get; set; }
        [Display(Name = "报修电话")]
        public string ReportPhone { get; set; }
        [Display(Name = "报修时间")]
        public DateTime PostTime { get; set; }
        /// <summary>
        /// ForeignKey names the Community navigation, so CommunityID is the stored column behind
        /// it. UserID below pairs with User the same way.
        /// </summary>
        [ForeignKey("Community")]
        [Display(Name = "报修社区")]
        public int CommunityID { get; set; }
        [ForeignKey("User")]
        [Display(Name = "报修用户")]
        public int UserID { get; set; }
        [Display(Name = "状态")]
        public EstateRepairStatus Status { get; set; }
        [Display(Name = "社区")]
        public Community Community { get; set; }
        [Display(Name = "用户")]
        public User User { get; set; }
    }
}
