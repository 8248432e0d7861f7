using System;
namespace CommunityBackend.Models
{
    using System.Collections.Generic;
    using System.Linq;

    using CommunityBackend.Tool;

    /// <summary>
    /// 购物大厅
    /// </summary>
    public class Mall
    {
        /// <summary>
        /// Guards MerchantDict: every member that reads, writes or enumerates the dictionary takes it.
        /// </summary>
        private object Dictlock = new object();

        // 营业中的商家
        private Dictionary<string, Merchant> MerchantDict = new Dictionary<string, Merchant>();

        /// <summary>
        /// Radius for the nearby listing; SearchMerchant uses StoreSearchRadius instead, so the two
        /// can differ.
        /// </summary>
        private int NearRadius = Properties.Settings.Default.StoreRadius;

        private int StoreSearchRadius = Properties.Settings.Default.StoreSearchRadius;

        public Mall()
        { 
        }

        // 工作大厅(简易架构，可以使用静态字典来进行缓存) 
        private static Mall _Instance;

        /// <summary>
        /// 置换商家信息
        /// </summary>
        /// <param name="newm"></param>
        public void ReplaceMerchant(Merchant newm)
        {
            // Only merchants already open are swapped; for anyone else the call does nothing. The
            // check, the lookup and the swap hold the lock together, so a merchant leaving in
            // between cannot make the lookup throw.
            lock(Dictlock)
            {
                if(IsWorking(newm.phonenumber))
                {
                    Merchant Oldm = GetMerchantFromDict(newm.phonenumber);

                    MerchantDict.Remove(Oldm.phonenumber);
                    // Keyed by phone number, which is also the old key, so the swap keeps one
                    // entry per phone.
                    MerchantDict.Add(newm.phonenumber,newm);
                }
            }
        }

        private Merchant GetMerchantFromDict(string phonenum)
        {
            lock (Dictlock)
            {
                if (MerchantDict.ContainsKey(phonenum) == false)
                    throw QuameRioException.MerchantNotOpenForPreorderException;

                return MerchantDict[phonenum];
            }
        }

        /// <summary>
        /// 将商家加入营业接单状态
        /// </summary>
        /// <param name="m"></param>
        public void AddMerchant(Merchant m)
        {
            // A merchant already open keeps the existing object; the new one is ignored, so use
            // ReplaceMerchant to refresh data.
            lock (Dictlock)
            {
                if (!IsWorking(m.phonenumber))
                {
                    MerchantDict.Add(m.phonenumber,m);
                }
            }
        }

        /// <summary>
        /// 退出社区
        /// </summary>
        /// <param name="phonenum"></param>
        public void ExitFromWork(string phonenum)
        {
            // Removing a phone that is not present is a no-op.
            lock (Dictlock)
            {
                MerchantDict.Remove(phonenum);
            }
        }

        /// <summary>
        /// 是否在营业
        /// </summary>
        /// <param name="Merphone"></param>
        /// <returns></returns>
        public bool IsWorking(string Merphone)
        {
            lock (Dictlock)
            {
                return MerchantDict.ContainsKey(Merphone);
            }
        }

        /// <summary>
        /// 提取附近商家
        /// </summary>
        public List<Merchant> TakeNearMerchants(double lon, double lat)
        {
            List<Merchant> merchants = new List<Merchant>();

            lock (Dictlock)
            {
                foreach (Merchant open in MerchantDict.Values)
                {
                    // The distance is stored on this call's own copy of the merchant, so callers
                    // from other positions cannot overwrite it before the sort or the reply reads it.
                    Merchant m = open.Clone();
                    m.distance = GeoTool.GetDistance(lon, lat, m);

                    // Merchants exactly at the radius are kept.
                    if (m.distance > NearRadius)
                        continue;

                    merchants.Add(m);
                }
            }

            //排序

            merchants.Sort(
                (Merchant x, Merchant y) =>
                {
                    // Nearest first.
                    return x.distance.CompareTo(y.distance);
                }
                );

            return merchants;
        }

        /// <summary>
        /// 查询附近商家
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="lon"></param>
        /// <param name="lat"></param>
        /// <returns></returns>
        public List<Merchant> SearchMerchant(string keyword, double lon, double lat)
        {
            List<KeyValuePair<double, Merchant>> MDict = new List<KeyValuePair<double, Merchant>>();

            lock (Dictlock)
            {
                foreach (Merchant m in MerchantDict.Values)
                {
                    // Distance is kept in the pair rather than on the merchant, so this search does
                    // not touch Merchant.distance.
                    double dbDist = GeoTool.GetDistance(lon, lat, m);

                    if (dbDist > StoreSearchRadius)
                        continue;

                    //名字不为空，并包含了关键词
                    if (m.StoreName != null && m.StoreName.Contains(keyword))
                        MDict.Add(new KeyValuePair<double, Merchant>(dbDist, m));
                }
            }

            // OrderBy is stable, so merchants at equal distance keep dictionary order.
            return MDict.OrderBy(s => s.Key).Select(s => s.Value).ToList();
        }

        // 工作大厅(简易架构，可以使用静态字典来进行缓存)
        public static Mall Instance()
        {
            // Lazy creation without a lock, so two first calls at once can each build a separate
            // hall.
            if (_Instance == null)
            {
                _Instance = new Mall();
            }

            return _Instance;
        }
    }
}
