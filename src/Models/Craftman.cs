/*
 * Describes a craftsman account. The data annotations give the stored columns, their labels and
 * their limits. ApplyingOrders and the two work coordinates are plain fields that RepairFair fills
 * in memory while the craftsman is at work. Order eligibility is computed, not stored:
 * Authenticated opens all orders at once, and otherwise RegisterDate plus three months is compared
 * with the current time. Take folds each new Remark score into a running average. Recharge adds to
 * the balance and can switch Authenticated on, which also ends probation.
 */
using System;
using System.Collections.Generic;
namespace CommunityBackend.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class Craftman
    {
        public Craftman()
        {
            // New accounts start unauthenticated, opted in to notices, with a zero balance,
            // registered now, and with city and community id 1. An object initializer or a loaded
            // row overwrites these values.
            NeedNotify = true;
            Authenticated = false;
            RegisterDate = DateTime.Now;
            CityID = 1;
            CommunityID = 1;
            MoneyBalance = 0;
        }

        /// <summary>
        /// 手艺人标识
        /// </summary>
        [Display(Name="手艺人标识")]
        public int CraftmanID { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        [Display(Name="手机")]
        [Required]
        [StringLength(24)]
        public string phonenumber { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [Display(Name="密码")]
        [StringLength(50)]
        [Newtonsoft.Json.JsonIgnore]
        public string password { get; set; }

        /// <summary>
        /// 呢称
        /// </summary>
        [Display(Name="呢称")]
        public string nickname { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        [Display(Name="性别")]
        public bool? gender { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        [Display(Name="地址")]
        public string address { get; set; }

        /// <summary>
        /// 服务城市
        /// </summary>
        [ForeignKey("City")]
        [Display(Name="服务城市")]
        public int CityID { get; set; }

        /// <summary>
        /// 服务城市
        /// </summary>
        public City City { get; set; }

        /// <summary>
        /// 社区标识
        /// </summary>
        [Required]
        [ForeignKey("Community")]
        [Display(Name="所属社区")]
        public int CommunityID { get; set; }

        /// <summary>
        /// 社区
        /// </summary>
        [Display(Name="社区")]
        public Community Community { get; set; }

        /// <summary>
        /// 工作类型标识
        /// </summary>
        [ForeignKey("Type")]
        [Display(Name="工作类型")]
        public int WorkType { get; set; }

        /// <summary>
        /// 工作类型
        /// </summary>
        [Display(Name="工作类型")]
        public WorkType Type { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        [Display(Name="头像格式")]
        public string HeadImgExtName { get; set; }

        /// <summary>
        /// 商圈
        /// </summary>
        [Display(Name="商圈")]
        public string TradeAreas { get; set; }

        /// <summary>
        /// 身份证
        /// </summary>
        [Display(Name="身份证")]
        public string PersonId { get; set; }

        /// <summary>
        /// 个人简介
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name="简介")]
        public string Brief { get; set; }

        /// <summary>
        /// 工作时间
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name="服务时间")]
        public string WorkingTime { get; set; }

        /// <summary>
        /// 账务余额
        /// </summary>
        [Display(Name="余额")]
        public decimal MoneyBalance { get; set; }

        /// <summary>
        /// 评分
        /// </summary>
        [Display(Name="评分")]
        public double Rate { get; set; }

        /// <summary>
        /// 评价数
        /// </summary>
        [Display(Name="评价数")]
        public int RateCnt { get; set; }

        /// <summary>
        /// 接单数
        /// </summary>
        [Display(Name="接单数")]
        public int OrderCnt { get; set; }

        /// <summary>
        /// 是否审核
        /// </summary>
        [Display(Name="是否审核")]
        public bool Auditing { get; set; }

        /// <summary>
        /// 需要接受通知
        /// </summary>
        [Display(Name="接受通知")]
        public bool NeedNotify { get; set; }

        // 试用期3个月
        private const int ProbationMonthNum = 3;

        /// <summary>
        /// 已认证为工人,可以直接接所有订单
        /// 当且仅当
        /// 比如缴纳保证金,系统管理员认证后,为true
        /// </summary>
        [Display(Name="是否认证")]
        public bool Authenticated { get; set; }

        /// <summary>
        /// 注册日期
        /// </summary>
        [Display(Name="注册日期")]
        public DateTime RegisterDate { get; set; }

        /// <summary>
        /// 属性:是否在试用期
        /// 收取一定费用后,清除试用期
        /// </summary>
        [Display(Name="是否在试用期")]
        public bool IsProbation 
        {
            get 
            {
                // Authentication ends probation at once, whatever the registration date.
                if (Authenticated == true)
                    return false;

                // AddMonths keeps the day of the month but clamps it to the target month's length.
                // A registration on the 31st therefore ends on the last day of a 30-day month
                // three months later.
                DateTime dateFreeAllOrder = RegisterDate.AddMonths(ProbationMonthNum);

                // The test is strictly later than now, so probation ends at the exact instant the
                // window closes. Both sides use local time, as the constructor does.
                return  dateFreeAllOrder > DateTime.Now;
            }       
        }

        /// <summary>
        /// 是否允许许接单
        /// 当在试用期 或者
        /// 收取过金额
        /// </summary>
        /// <returns></returns>
        public bool IsEnableForApplyOrder()
        {
            // Uses the same window as IsProbation, but this answers whether the craftsman may take
            // orders. An authenticated account, or one still inside its first three months, may
            // apply; an unauthenticated account past that may not.
            if (Authenticated == true)
                return true;

            DateTime dateFreeAllOrder = RegisterDate.AddMonths(ProbationMonthNum);

            return dateFreeAllOrder > DateTime.Now;
        }

        /// <summary>
        /// 上工时登录机型
        /// </summary>
        [Display(Name="登录机型")]
        public OSType PhoneTypeByLogin { get; set; }

        /// <summary>
        /// 是否正在工作
        /// </summary>

        public bool IsWorking
        {
            get
            {
                // Asks the RepairFair singleton by phone number, so the first access creates that
                // hall and starts its timer. The answer reflects the in-memory hall, not a stored
                // column.
                return RepairFair.Instance().IsWorking(phonenumber);            
            }
        }

        // 认证需要的社保金额
        private const int AuthNeedMoneyAmount = 500;

        /// <summary>
        /// 推荐手艺人手机号(登录时提供)
        /// </summary>
        [Display(Name="推荐人手机号")]
        [StringLength(24)]
        public string Recphonenumber { get; set; }

        /// <summary>
        /// 正在申请的订单(不需要写入数据库)
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<int, RepairOrder> ApplyingOrders = new Dictionary<int, RepairOrder>();

        #region 经纬度(只在手机上出现)

        /// <summary>
        /// Last coordinates reported by the phone. RepairFair writes them on AddToWork and
        /// TakeNearOrders and copies them over in ReplaceCraftman.
        /// </summary>
        public double Worklongitude;

        public double Worklatitude;

        #endregion


        public void Take(Remark r)
        {
            // Incremental mean: the old total (Rate * RateCnt) plus the new score, divided by the
            // new count. Example: Rate 4.5 over 2 remarks plus a new 3 gives (3 + 9) / 3 = 4.0.
            // The first remark divides by 1 and simply takes its score.
            Rate = (r.Rate +  Rate * RateCnt) / (RateCnt + 1);
            // The average is rounded to one decimal before it is stored, and the next call
            // rebuilds the total from this rounded value; for example 13 / 3 = 4.333 is stored as
            // 4.3.
            Rate = Math.Round(Rate, 1);

            RateCnt++;
        }

        /// <summary>
        /// 充值
        /// </summary>
        /// <param name="money"></param>
        public void Recharge(decimal money)
        {
            MoneyBalance += money;

            // The balance after this top-up must exceed 500 strictly: exactly 500 stays
            // unauthenticated, 500.01 authenticates. This method never sets Authenticated back to
            // false, even if the balance later drops.
            if (Authenticated == false && MoneyBalance > AuthNeedMoneyAmount)
            {
                Authenticated = true;
            }
        }
    }
}
