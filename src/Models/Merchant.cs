using System;
using System.Collections.Generic;
namespace CommunityBackend.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    using System.Linq;

    using Newtonsoft.Json;

    /// <summary>
    /// Entity for a shop or service merchant; distance is in-memory working state set by the
    /// halls' nearby searches and is not written to the database.
    /// </summary>
    public class Merchant
    {
        public Merchant()
        {
            NeedNotify = true;
            FarvouritedByUsers = new List<User>();
            PreorderRanges = new List<PreorderRange>();
        }

        /// <summary>
        /// 自营店标识(初始数据中的第一个商家)
        /// </summary>
        public static int SelfMerchantID = 1;

        /// <summary>
        /// 商家标识
        /// </summary>
        [Display(Name = "商家标识")]
        public int MerchantID { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        [Display(Name = "手机")]
        [Required]
        [StringLength(24)]
        public string phonenumber { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [Display(Name = "密码")]
        [StringLength(50)]
        [JsonIgnore]
        public string password { get; set; }

        /// <summary>
        /// 呢称
        /// </summary>
        [Display(Name = "呢称")]
        public string nickname { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        [Display(Name = "性别")]
        public bool? gender { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        [Display(Name = "地址")]
        public string address { get; set; }

        /// <summary>
        /// 店名
        /// </summary>
        [Display(Name = "店名")]
        public string StoreName { get; set; }

        /// <summary>
        /// 营业时间
        /// </summary>
        [Display(Name = "营业时间")]
        public string OpenRange { get; set; }

        /// <summary>
        /// 简介
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name = "简介")]
        public string Brief { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        [Display(Name = "头像格式")]
        public string HeadImgExtName { get; set; }

        /// <summary>
        /// 店招
        /// </summary>
        [Display(Name = "店招格式")]
        public string BannerImgExtName { get; set; }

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
        /// 服务类型
        /// </summary>
        [Display(Name = "服务类型")]
        public int ServiceTypeID { get; set; }

        /// <summary>
        /// 社区标识
        /// </summary>
        [Display(Name = "所属社区")]
        public int communityID { get; set; }

        /// <summary>
        /// 评分
        /// </summary>
        [Display(Name = "评分")]
        public double Rate { get; set; }

        /// <summary>
        /// 评价数
        /// </summary>
        [Display(Name = "评价数")]
        public int RateCnt { get; set; }

        /// <summary>
        /// 接单数
        /// </summary>
        [Display(Name = "接单数")]
        public int OrderCnt { get; set; }

        /// <summary>
        /// 需要接受通知
        /// </summary>
        [Display(Name = "接受通知")]
        public bool NeedNotify { get; set; }

        /// <summary>
        /// 登录机型
        /// </summary>
        [Display(Name = "登录机型")]
        public OSType PhoneTypeByLogin { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        [Display(Name = "审核状态")]
        public bool Checked { get; set; }

        /// <summary>
        /// 与查询位置的距离(米, 不需要写入数据库)
        /// </summary>
        public double distance;

        /// <summary>
        /// 收藏本店的用户
        /// </summary>
        [JsonIgnore]
        [Display(Name = "收藏本店的用户")]
        public List<User> FarvouritedByUsers { get; set; }

        /// <summary>
        /// 可预约时间段
        /// </summary>
        [Display(Name = "可预约时间段")]
        public List<PreorderRange> PreorderRanges { get; set; }

        /// <summary>
        /// Folds one review into the running average, as Craftman.Take does.
        /// </summary>
        public void Take(Remark r)
        {
            Rate = (r.Rate + Rate * RateCnt) / (RateCnt + 1);
            Rate = Math.Round(Rate, 1);

            RateCnt++;
        }

        /// <summary>
        /// A copy of this merchant for one caller of the halls to store its own distance on.
        /// </summary>
        public Merchant Clone()
        {
            return (Merchant)MemberwiseClone();
        }
    }

    public static class MerchantExtend
    {
        /// <summary>
        /// 根据ID获取商家.
        /// </summary>
        public static Merchant GetMerchant(this CommunityEntities content, int MerchantID, bool isDetach = false)
        {
            var mer = content.Merchants.Where(m => m.MerchantID == MerchantID).FirstOrDefault();

            if (mer == null)
            {
                throw new Exception("商家不存在!");
            }
            if (isDetach)
            {
                content.Detach(mer);
            }

            return mer;
        }
    }
}
