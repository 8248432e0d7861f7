/*
 * Models a customer's booking with a merchant. A user creates it in the ForAccept state, a
 * merchant takes it through Deal, and the posting user can withdraw it through Cancel. Postor and
 * Merchant are public fields carrying phone numbers for local use, alongside the stored MerchantID
 * and the Mer navigation.
 */
using System;
namespace CommunityBackend.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class Preorder
    {
        public Preorder()
        {
            PostTime = DateTime.Now;
            Status = PreorderStatus.ForAccept;
        }

        /// <summary>
        /// Copies the user's id and phone number. The User navigation itself is left unset, so only
        /// the foreign key links the two.
        /// </summary>
        public Preorder(User user)
        {
            PostTime = DateTime.Now;
            Status = PreorderStatus.ForAccept;
            UserID = user.UserID;
            Postor = user.phonenumber;
        }

        /// <summary>
        /// 标识
        /// </summary>
        [Display(Name="标识")]
        public int PreorderID { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        [Display(Name="发布时间")]
        public DateTime PostTime { get; set; }

        /// <summary>
        /// 用户
        /// </summary>
        [ForeignKey("User")] 
        [Display(Name="预约用户")]
        public int UserID { get; set; }
              
        /// <summary>
        /// 预约用户
        /// </summary>
        [Display(Name="预约用户")]
        public User User { get; set; }

        /// <summary>
        /// 下单电话
        /// </summary>
        public string Postor;

        /// <summary>
        /// 预约人
        /// </summary>
        [Display(Name="预约人")]
        public string Preorderer { get; set; }

        /// <summary>
        /// 预约电话
        /// </summary>
        [Display(Name="预约电话")]
        public string PreorderPhone { get; set; }

        /// <summary>
        /// 预约商家
        /// </summary>
        [ForeignKey("Mer")]
        [Display(Name="预约商家")]
        public int MerchantID { get; set; }

        /// <summary>
        /// 接单商家电话(网络上不传输,本地用以推送)
        /// </summary>
        public string Merchant;

        /// <summary>
        /// 预约商家
        /// </summary>
        [Display(Name="预约商家")]
        public Merchant Mer { get; set; }              

        /// <summary>
        /// 预约备注
        /// </summary>
        [Display(Name="预约备注")]
        [DataType(DataType.MultilineText)]
        public string Comment { get; set; }

        /// <summary>
        /// 预约时间
        /// </summary>
        [Display(Name="预约时间")]
        public TimeSpan PreorderTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        [Display(Name="结束时间")]
        public TimeSpan EndTime { get; set; }

        /// <summary>
        /// 预约地址
        /// </summary>
        [Display(Name="预约地址")]
        public string Address { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [Display(Name="状态")]
        public PreorderStatus Status { get; set; }

        /// <summary>
        /// 评分
        /// </summary>
        [Range(typeof(double), "0.0", "5.0")]
        [Display(Name="分数")]
        public double Rate { get; set; }

        public string StatueName
        {
            get
            {
                return Status.GetDisplayName();
            }
        }

        #region 方法
        public void Deal(Merchant m)
        {
            // Only a booking still waiting can be taken. A second Deal on the same object throws,
            // so the first merchant keeps it.
            if (Status != PreorderStatus.ForAccept)
                throw new Exception("订单只有在等待接受状态，才能接受。");

            // Only the foreign key is set; the Mer navigation and the Merchant phone field keep
            // what they had.
            MerchantID = m.MerchantID;

            Status = PreorderStatus.ForExcute;

            // The counter is raised on the merchant object passed in, after the status has
            // changed.
            m.OrderCnt++;
        }

        public void Cancel(int UserIDForCancel)
        {
            // Any other user id, including 0, throws. Ownership is the only check made before the
            // status becomes Cancelled.
            if (UserIDForCancel != UserID)
                throw new Exception("只有下单的用户才能取消。");

            Status = PreorderStatus.Cancelled;
        }
        #endregion
    }
}
