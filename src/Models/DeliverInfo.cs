/*
 * Stores a user's delivery address, receiver name and phone under validation limits. Its helper
 * builds a full address string from city, community and street parts.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    public class DeliverInfo
    {
        public DeliverInfo()
        {
            IsDefalut = false;
        }
        [Display(Name = "配送信息标识")]
        public int DeliverInfoID { get; set; }
        [Display(Name = "用户")]
        public int UserID { get; set; }
        [Display(Name = "配送地址")]
        [Required]
        public string DeliverAddress { get; set; }
        [Display(Name = "收货手机")]
        [Required]
        [StringLength(24)]
        public string ReceiverPhone { get; set; }
        [Display(Name = "收货人")]
        [StringLength(16)]
        [Required]
        public string Receiver { get; set; }
        [Display(Name = "是否默认")]
        public bool IsDefalut { get; set; }
    }
    public static class DeliverInfoExtend
    {
        /// <summary>
        /// Both lookups use Find by key, and the parts are joined with no separator: city "A",
        /// community "B" and address "C" give "ABC". An unknown CommID makes Find return null, and
        /// reading Comm.CityID then throws a NullReferenceException.
        /// </summary>
        public static string MakeDeliverAddress(this CommunityEntities Content, int CommID, string Address)
        {
            Community Comm = Content.Communities.Find(CommID);
            City City = Content.Cities.Find(Comm.CityID);
            return City.CityName + Comm.CommunityName + Address;
        }
    }
}
