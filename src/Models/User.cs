using CommunityBackend.Tool;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text;

namespace CommunityBackend.Models
{
    /// <summary>
    /// A resident account with balance, points, favourites and the daily sign-in streak. The
    /// collections are created in the constructor so that adding to them never hits null.
    /// </summary>
    public class User
    {
        public User()
        {

            //最爱店铺
            FarvouriteMerchants = new List<Merchant>();


            //收藏的商品
            FarvouriteWares = new List<Ware>();

            // Starting LastSigh at yesterday makes a new user's first sign-in take the interval-1
            // branch, which raises ContinuedSigh from 0 to 1.
            LastSigh = DateTime.Now.AddDays(-1);

            NeedNotify = true;

            // New users get a placeholder password until a real one is set.
            password = "*******";

            nickname = "未设置";

            MoneyBalance = 0m;

        }

        /// <summary>
        /// Builds the avatar address from the request's host and port, always over http. The file
        /// name is the phone number followed by HeadImgExtName, so a null extension gives a name
        /// with no extension.
        /// </summary>
        public string GetfullIconURL(Uri uri)
        {

            StringBuilder url = new StringBuilder("http://");
            url.AppendFormat("{0}:{1}", uri.Host, uri.Port);
            url.AppendFormat("/Content/UserHead/{0}{1}", phonenumber, HeadImgExtName);

            return url.ToString();



        }

        [Display(Name = "ID")]
        public int UserID { get; set; }



        /// <summary>
        /// 手机号
        /// </summary>
        [Required]
        [StringLength(24)]
        [Display(Name = "手机号")]
        public string phonenumber { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        [StringLength(16)]
        [Display(Name = "昵称")]
        public string nickname { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [StringLength(50)]
        [Display(Name = "密码")]
        [JsonIgnore]
        public string password { get; set; }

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
        /// 积分
        /// </summary>
        [Display(Name = "积分")]
        public int point { get; set; }

        /// <summary>
        /// 社区
        /// </summary>
        [ForeignKey("Community")]
        [Required]
        [Display(Name = "所属社区")]
        public int communityID { get; set; }

        /// <summary>
        /// 头像扩展名
        /// </summary>
        [Display(Name = "头像格式")]
        public string HeadImgExtName { get; set; }


        /// <summary>
        /// 余额
        /// </summary>
        [Display(Name = "用户余额")]
        public decimal MoneyBalance { get; set; }



        /// <summary>
        /// 最后签到日期
        /// </summary>
        [Display(Name = "最后签到")]
        public DateTime LastSigh { get; set; }

        /// <summary>
        /// 连续签到次数
        /// </summary>
        [Display(Name = "连续签到")]
        public int ContinuedSigh { get; set; }

        /// <summary>
        /// 收藏的商家
        /// </summary>
        [Display(Name = "最爱店铺")]
        public List<Merchant> FarvouriteMerchants { get; set; }

        /// <summary>
        /// 收藏的商品
        /// </summary>
        [Display(Name = "收藏商品")]
        public List<Ware> FarvouriteWares { get; set; }

        /// <summary>
        /// 允许通知
        /// </summary>
        [Display(Name = "接受通知")]
        public bool NeedNotify { get; set; }

        /// <summary>
        /// 手机标识
        /// </summary>
        [Display(Name = "登录机型")]
        public OSType PhoneTypeByLogin { get; set; }

        /// <summary>
        /// QQ登陆的OpenId
        /// </summary>
        [Display(Name = "QQ标识")]
        public string QQopenid { get; set; }

        /// <summary>
        /// 社区(同名社区不同城市)
        /// </summary>
        [Display(Name = "社区")]
        public Community Community { get; set; }

        /// <summary>
        /// 推荐人的手机号
        /// </summary>
        [StringLength(24)]
        [Display(Name = "推荐人手机号")]
        public string Recphonenumber { get; set; }


        /// <summary>
        /// 用户的物业报修
        /// </summary>
        [JsonIgnore]
        [Display(Name = "本用户的物业报修")]
        public List<EstateRepair> EstateRepairs { get; set; }

        /// <summary>
        /// 用户的成员资格
        /// </summary>
        [JsonIgnore]
        [Display(Name = "本用户的成员资格")]
        public List<Member> Members { get; set; }

        /// <summary>
        /// 用户的预约单
        /// </summary>
        [JsonIgnore]
        [Display(Name = "本用户的预约单")]
        public List<Preorder> Preorders { get; set; }




        /// <summary>
        /// 签到
        /// </summary>
        /// <param name="DictOfRules">从签到次数到积分数增加的映射表</param>
        /// <returns>计算通过签到得到的积分数</returns>
        public int Sigh(Dictionary<int, int> DictOfRules)
        {
            //计算距离上次签到经过的天数
            int interval = (int)(DateTime.Now.Date - LastSigh.Date).TotalDays;


            #region 检查签到间期

            // Comparing calendar dates rather than timestamps means a sign-in just after midnight
            // counts as a new day, even if the previous one was minutes earlier.
            if (interval == 0)
            {
                // Throwing here leaves the points, the streak and LastSigh untouched for a
                // repeated same-day sign-in.
                throw QuameRioException.AlreadySignTodayException;
            }
            //间期为1
            else if (interval == 1)
            {
                //签到次数+1
                ContinuedSigh++;
            }
            // 间期大于1
            else //interval > 1
            {
                //签到次数重置为1(首次签到)
                ContinuedSigh = 1;
            }
            #endregion
            //防止越界
            int key = ContinuedSigh;
            // Streaks longer than the rule table wrap around to the keys 1 to Count. With 7 rules,
            // day 9 uses key 2 and day 14 key 7. An empty table makes this modulo throw
            // DivideByZeroException.
            if (ContinuedSigh > DictOfRules.Count)
            {
                key = (ContinuedSigh - 1) % DictOfRules.Count + 1;
            }

            int PointIncome = 0;
            // A key missing from the table leaves PointIncome at 0, so the sign-in still succeeds
            // and still advances LastSigh and the streak.
            DictOfRules.TryGetValue(key, out PointIncome);

            //更新累计积分
            point += PointIncome;

            //签到有效性检验完毕，更新当前时间
            LastSigh = DateTime.Now;

            //返回获取的签到积分
            return PointIncome;

        }



    }
}
