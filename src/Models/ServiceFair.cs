using System;
namespace CommunityBackend.Models
{
    using System.Collections.Generic;
    using System.Linq;

    using CommunityBackend.Tool;

    /// <summary>
    /// 服务大厅
    /// Merchants open for preorders, each with the preorders waiting for it to accept.
    /// </summary>
    public class ServiceFair
    {
        /// <summary>
        /// Guards MerchantDict and PreorderDict.
        /// </summary>
        private object Dictlock = new object();

        // 开放预约的商家
        private Dictionary<string, Merchant> MerchantDict = new Dictionary<string, Merchant>();

        // 各商家等待接受的预约单
        private Dictionary<string, List<Preorder>> PreorderDict = new Dictionary<string, List<Preorder>>();

        /// <summary>
        /// 开放预约, with the preorders already waiting for the merchant
        /// </summary>
        public void AddToWait(Merchant m, List<Preorder> preorders)
        {
            lock (Dictlock)
            {
                MerchantDict[m.phonenumber] = m;
                PreorderDict[m.phonenumber] = preorders;
            }
        }

        /// <summary>
        /// 关闭预约
        /// </summary>
        public void ExitFromWait(string phonenum)
        {
            lock (Dictlock)
            {
                MerchantDict.Remove(phonenum);
                PreorderDict.Remove(phonenum);
            }
        }

        /// <summary>
        /// 是否开放预约
        /// </summary>
        public bool IsOpenForPreorder(string MerchantPhone)
        {
            lock (Dictlock)
            {
                return MerchantDict.ContainsKey(MerchantPhone);
            }
        }

        /// <summary>
        /// 等待接受的预约单(副本)
        /// </summary>
        public List<Preorder> GetWaitedPreorders(string phonenum)
        {
            lock (Dictlock)
            {
                return GetPreordersFromDict(phonenum).ToList();
            }
        }

        /// <summary>
        /// 预约单发送给商家
        /// </summary>
        public void MakePreorder(string MerchantPhone, Preorder preorder)
        {
            lock (Dictlock)
            {
                GetPreordersFromDict(MerchantPhone).Add(preorder);
            }
        }

        /// <summary>
        /// 商家已处理的预约单退出等待; a merchant that is not open has none waiting, so nothing is removed.
        /// </summary>
        public void RemoveWaitedPreorder(string phonenum, int PreorderID)
        {
            lock (Dictlock)
            {
                if (PreorderDict.ContainsKey(phonenum))
                    PreorderDict[phonenum].RemoveAll(po => po.PreorderID == PreorderID);
            }
        }

        /// <summary>
        /// 置换商家信息; merchants that are not open are left alone.
        /// </summary>
        public void ReplaceMerchant(Merchant m)
        {
            lock (Dictlock)
            {
                if (MerchantDict.ContainsKey(m.phonenumber))
                    MerchantDict[m.phonenumber] = m;
            }
        }

        /// <summary>
        /// 查询附近的服务
        /// </summary>
        public List<Merchant> SerchNearServices(string keyword, int ServiceTypeID, double lon, double lat, int range)
        {
            return TakeNearServices(ServiceTypeID, lon, lat, range)
                .Where(m => m.StoreName != null && m.StoreName.Contains(keyword)).ToList();
        }

        /// <summary>
        /// 提取附近的服务. A ServiceTypeID of 0 means any type; a range of 0 means no radius.
        /// Each merchant's distance to the position is stored on this call's own copy of it for
        /// sorting, so callers from other positions cannot overwrite it.
        /// </summary>
        public List<Merchant> TakeNearServices(int ServiceTypeID, double lon, double lat, int range)
        {
            List<Merchant> merchants = new List<Merchant>();

            lock (Dictlock)
            {
                foreach (Merchant open in MerchantDict.Values)
                {
                    if (ServiceTypeID != 0 && open.ServiceTypeID != ServiceTypeID)
                        continue;

                    Merchant m = open.Clone();
                    m.distance = GeoTool.GetDistance(lon, lat, m);

                    if (range != 0 && m.distance > range)
                        continue;

                    merchants.Add(m);
                }
            }

            return merchants;
        }

        private List<Preorder> GetPreordersFromDict(string phonenum)
        {
            if (PreorderDict.ContainsKey(phonenum) == false)
                throw QuameRioException.MerchantNotOpenForPreorderException;

            return PreorderDict[phonenum];
        }

        // 服务大厅(简易架构，可以使用静态字典来进行缓存)
        private static ServiceFair _Instance = new ServiceFair();

        public static ServiceFair Instance()
        {
            return _Instance;
        }
    }
}
