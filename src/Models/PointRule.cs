using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// 积分规则
    /// </summary>
    public class PointRule
    {
        /// <summary>
        /// 积分规则标识.
        /// </summary>
        [Display(Name = "积分规则标识")]
        public int PointRuleID { get; set; }
        /// <summary>
        /// 持续签到天数.
        /// </summary>
        [Display(Name = "连签天数")]
        public int ContinuedSignDays { get; set; }
        /// <summary>
        /// 应获得的分数.
        /// </summary>
        [Display(Name = "应得分数")]
        public int GettedPoints { get; set; }
    }

    /// <summary>
    /// 积分规则扩展
    /// </summary>
    public static class PointRuleExtend
    {
        /// <summary>
        /// 字典形式
        /// </summary>
        private static Dictionary<int,int> DictOfPointRule;
        /// <summary>
        /// Guards DictOfPointRule: its load, reload and the copy handed out.
        /// </summary>
        private static object DictLock = new object();
        /// <summary>
        /// 获取字典
        /// </summary>
        /// <param name="content"></param>
        /// <param name="Reload"></param>
        /// <returns></returns>
        public static Dictionary<int,int> GetDictOfPointRule(this CommunityEntities content,bool Reload = false)
        {
            // The cache is static, so it is shared across every context and request. It loads on
            // first use or when Reload is true, under the lock, so concurrent callers neither see
            // it partly filled nor add to it at once. The non-short-circuit | evaluates both
            // sides, which gives the same result here.
            lock (DictLock)
            {
                if (DictOfPointRule == null | Reload)
                {                
                    // On reload the existing dictionary is cleared and reused.
                    if (DictOfPointRule == null)
                    {
                        DictOfPointRule = new Dictionary<int,int>();
                    }
                    else
                    {
                        DictOfPointRule.Clear();
                    }

                    // This enumerates every PointRule row through the passed context.
                    foreach (var rule in content.PointRules)
                    {
                        // The key is the number of consecutive sign-in days and the value is the
                        // points earned. Two rules with the same day count make Add throw
                        // ArgumentException. An empty table leaves the dictionary empty.
                        DictOfPointRule.Add(rule.ContinuedSignDays,rule.GettedPoints);                    
                    }                
                }

                // The returned dictionary is a copy taken under the lock, so a later reload does
                // not change it while the caller reads it.
                return new Dictionary<int,int>(DictOfPointRule);
            }
        }
    }
}
