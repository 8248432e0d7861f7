/*
 * Converts between a stored system message and an editing form that names recipients by phone
 * number instead of by ID. CreateSystemMsg resolves each given phone number to a craftsman,
 * merchant or user ID through the context. CreateViewModal goes the other way, loading each
 * referenced entity to read its phone number.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    public class SystemMsgViewModal
    {
        /// <summary>
        /// A fixed key string, kept as a constant so all code refers to the same value.
        /// </summary>
        public const String CustomErrorKey = "SystemMsgCustomError";

        /// <summary>
        /// 系统消息标识
        /// </summary>
        [Display(Name = "系统消息标识")]
        public int SystemMsgID { get; set; }
        /// <summary>
        /// 系统消息标题
        /// </summary>
        [Display(Name = "标题")]
        public string Title { get; set; }
        /// <summary>
        /// 系统通知内容
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name = "内容")]
        public string Content { get; set; }
        /// <summary>
        /// 通知消息接收手艺人标识
        /// </summary>
        [Display(Name = "手艺人手机")]
        public String CraftPhonenum { get; set; }
        /// <summary>
        /// 通知消息接收商家标识
        /// </summary>
        [Display(Name = "商家手机")]
        public String MerPhonenum { get; set; }
        /// <summary>
        /// 通知消息接收用户标识
        /// </summary>
        [Display(Name = "用户手机")]
        public String UserPhonenum { get; set; }

        /// <summary>
        /// Copies the ID, title and content, and sets a recipient ID only when that recipient's
        /// phone field is non-empty. For example, with only UserPhonenum filled, CraftmanID and
        /// MerchantID stay null.
        /// </summary>
        public SystemMsg CreateSystemMsg(CommunityEntities db)
        {
            SystemMsg msg = new SystemMsg()
            {
                SystemMsgID = this.SystemMsgID,
                Title = this.Title,
                Content = this.Content,
            };

            if (!String.IsNullOrEmpty(CraftPhonenum))
            {
                msg.CraftmanID = db.GetCraftman(CraftPhonenum).CraftmanID;
            }
            if (!String.IsNullOrEmpty(MerPhonenum))
            {
                msg.MerchantID = db.GetMerchant(MerPhonenum).MerchantID;
            }
            if (!String.IsNullOrEmpty(UserPhonenum))
            {
                msg.UserID = db.GetUser(UserPhonenum).UserID;
            }

            // PostTime is always set to the current local time, so converting an existing message
            // back from the form gives it a new push time.
            msg.PostTime = DateTime.Now;

            return msg;
        }

        /// <summary>
        /// Reads each recipient with DbSet.Find by primary key. A recipient whose ID is null leaves
        /// its phone field null, and PostTime is not carried into the form.
        /// </summary>
        public static SystemMsgViewModal CreateViewModal(SystemMsg msg,CommunityEntities db)
        {
            SystemMsgViewModal viewModal = new SystemMsgViewModal()
            {
                SystemMsgID = msg.SystemMsgID,
                Title = msg.Title,
                Content = msg.Content,
            };

            if (msg.CraftmanID.HasValue)
            {
                viewModal.CraftPhonenum = db.Craftmen.Find(msg.CraftmanID).phonenumber;
            }
            if (msg.MerchantID.HasValue)
            {
                viewModal.MerPhonenum = db.Merchants.Find(msg.MerchantID).phonenumber;
            }
            if (msg.UserID.HasValue)
            {
                viewModal.UserPhonenum = db.Users.Find(msg.UserID).phonenumber;
            }

            return viewModal;
        }
    }
}
