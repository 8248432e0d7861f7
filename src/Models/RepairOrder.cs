using System;
using System.Collections.Generic;
namespace CommunityBackend.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    using Newtonsoft.Json;

    /// <summary>
    /// 维修单. The phone numbers and the applicants are in-memory state for the repair hall and
    /// the apps; they are fields, so they are not written to the database.
    /// </summary>
    public class RepairOrder
    {
        /// <summary>
        /// New orders wait in the hall for craftsmen to apply.
        /// </summary>
        public RepairOrder()
        {
            PostTime = DateTime.Now;
            Status = RepairOrderStatus.ForApply;
        }

        /// <summary>
        /// Records the posting user's ID and phone.
        /// </summary>
        public RepairOrder(User user)
        {
            PostTime = DateTime.Now;
            Status = RepairOrderStatus.ForApply;
            UserID = user.UserID;
            Reporter = user.phonenumber;
        }

        /// <summary>
        /// 标识
        /// </summary>
        [Display(Name = "标识")]
        public int RepairOrderID { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        [Display(Name = "发布时间")]
        public DateTime PostTime { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        [Display(Name = "地址")]
        public string Address { get; set; }

        /// <summary>
        /// 详情
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name = "详情")]
        public string Detail { get; set; }

        /// <summary>
        /// 经度
        /// </summary>
        [Display(Name = "经度")]
        public double longitude { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        [Display(Name = "纬度")]
        public double latitude { get; set; }

        /// <summary>
        /// 语音标识(文件名)
        /// </summary>
        [Display(Name = "语音")]
        public Guid? AudioId { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [Display(Name = "状态")]
        public RepairOrderStatus Status { get; set; }

        /// <summary>
        /// 用户
        /// </summary>
        [ForeignKey("Postor")]
        [Display(Name = "下单用户")]
        public int UserID { get; set; }

        /// <summary>
        /// 下单用户
        /// </summary>
        [Display(Name = "下单用户")]
        public User Postor { get; set; }

        /// <summary>
        /// 手艺人
        /// </summary>
        [ForeignKey("Craftman")]
        [Display(Name = "手艺人")]
        public int? CraftmanID { get; set; }

        /// <summary>
        /// 手艺人
        /// </summary>
        [Display(Name = "手艺人")]
        public Craftman Craftman { get; set; }

        /// <summary>
        /// 工种
        /// </summary>
        [Display(Name = "工种")]
        public int? WorkTypeID { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        [Display(Name = "金额")]
        public decimal Sum { get; set; }

        /// <summary>
        /// 评分
        /// </summary>
        [Range(typeof(double), "0.0", "5.0")]
        [Display(Name = "分数")]
        public double Rate { get; set; }

        /// <summary>
        /// 指定师傅
        /// </summary>
        [Display(Name = "指定师傅")]
        public bool IsOneToOne { get; set; }

        /// <summary>
        /// 下单电话
        /// </summary>
        public string Reporter;

        /// <summary>
        /// 接单手艺人电话
        /// </summary>
        public string Repairer;

        /// <summary>
        /// 申请接单的手艺人(以电话为键, 只在维修大厅中)
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Craftman> Applcants = new Dictionary<string, Craftman>();

        #region 方法
        /// <summary>
        /// The user gives the order to craftsman c, who applied for it; the margin is paid next.
        /// </summary>
        public void Deal(Craftman c)
        {
            if (Status != RepairOrderStatus.ForConfirm)
                throw new Exception("订单只有在等待确认状态，才能成交。");

            CraftmanID = c.CraftmanID;
            Repairer = c.phonenumber;

            Status = RepairOrderStatus.ForToPay;
        }

        /// <summary>
        /// Only the user who posted the order may cancel.
        /// </summary>
        public void Cancel(int UserIDForCancel)
        {
            if (UserIDForCancel != UserID)
                throw new Exception("只有下单的用户才能取消。");

            Status = RepairOrderStatus.Cancelled;
        }

        /// <summary>
        /// Takes the user's remark on the finished work; the remark is for this order's craftsman.
        /// </summary>
        public void TakeRemark(Remark r)
        {
            r.CraftmanID = CraftmanID ?? 0;
            Rate = r.Rate;
            Status = RepairOrderStatus.Remarked;
        }
        #endregion
    }

    public static class RepairOrderExtend
    {
        /// <summary>
        /// Fills in the phone numbers the app shows; a craftsman is looked up only when one is set.
        /// </summary>
        public static void AttachFrontInfo(this CommunityEntities Content, RepairOrder ro)
        {
            ro.Reporter = Content.Users.Find(ro.UserID).phonenumber;

            if (ro.CraftmanID.HasValue)
                ro.Repairer = Content.Craftmen.Find(ro.CraftmanID).phonenumber;
        }
    }
}
