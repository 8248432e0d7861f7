/*
 * Keeps the repair hall in memory. Craftsmen at work are keyed by phone number and orders waiting
 * for applicants by order id, with one lock guarding both. Craftsmen join with AddToWork, poll
 * orders with TakeNearOrders and apply with ApplyRepairOrder, which links craftsman and order both
 * ways through Applcants and ApplyingOrders. ExitFromWork removes a craftsman from the applicants
 * of the orders it applied to, and ExitFromWait clears an order's applicants and drops the order.
 * Instance creates one shared hall on first call and starts a ten-minute timer. From the closing
 * hour on, each tick empties the craftsmen and cancels stale waiting orders in the database.
 */
using System;
namespace CommunityBackend.Models
{
    using System.Collections.Generic;
    using System.Linq;

    using CommunityBackend.Tool;

   
    using System.Timers;   
    

    /// <summary>
    /// 维修大厅
    /// 所有维修的相关动作，集中于此
    /// </summary>
    public class RepairFair
    {
        /// <summary>
        /// 附近半径
        /// </summary>
        private int NearRadius = Properties.Settings.Default.RepairRadius;

        /// <summary>
        /// One monitor guards both dictionaries. Monitor locks are re-entrant, so public methods
        /// can call IsWorking inside their own lock. The private helpers take no lock and rely on
        /// their callers holding it.
        /// </summary>
        private object Dictlock = new object();

        /// <summary>
        /// 简易实现，用户检查手机号是否可用
        /// 工作中的手艺人字典
        /// </summary>
        private Dictionary<string, Craftman> CraftmanDict = new Dictionary<string,Craftman>();

        /// <summary>
        /// 简易实现，用户检查手机号是否可用
        /// 等待接单中的维修单
        /// 仅在维修大厅中 子订单才存在
        /// </summary>
        private Dictionary<int, RepairOrder> OrderDict = new Dictionary<int, RepairOrder>();

        /// <summary>
        /// 提取附近手艺人
        /// </summary>
        public List<Craftman> TakeNearCraftman(double lon, double lat)
        {
            List<Craftman> cman = new List<Craftman>();

            //列举所有的字段
            lock (Dictlock)
            {
                // Returns the cached craftsman objects themselves, unsorted, so callers share the
                // hall's state.
                foreach (Craftman c in CraftmanDict.Values)
                {
                    if (GeoTool.GetDistance(lon, lat, c) > NearRadius)
                        continue;

                    cman.Add(c);
                } 
            }

            return cman;
        }


        /// <summary>
        /// 提取附近指定工种的手艺人
        /// </summary>
        public List<Craftman> TakeNearCraftman(int WorkTypeID, double lon, double lat)
        {
            List<Craftman> cman = new List<Craftman>();

            //列举所有的字段
            lock (Dictlock)
            {
                foreach (Craftman c in CraftmanDict.Values)
                {
                    // A WorkTypeID of 0 turns the type filter off, making this overload behave
                    // like the one without it.
                    if (WorkTypeID != 0 && c.WorkType != WorkTypeID)
                        continue ;

                    if (GeoTool.GetDistance(lon, lat, c) > NearRadius)
                        continue;                                                         

                    cman.Add(c);
                }
            }

            return cman;
        }

        /// <summary>
        /// Read once when the type is initialized; a later change to the setting does not reach
        /// this field.
        /// </summary>
        private static int FairCloseHour = Properties.Settings.Default.RepairFairCloseHour;

        /// <summary>
        /// 关闭维修间
        /// </summary>
        public void Close()
        {
            lock (Dictlock)
            {
                //所有正在工作的手艺人退出
                foreach (var cm in CraftmanDict.Keys.ToList())
                {
                    // The keys are copied with ToList first because ExitFromWork removes entries,
                    // and removing from a dictionary while enumerating it would throw.
                    ExitFromWork(cm);                    
                }

                //清除多余的订单

                //可以中途查看超过一天的，进一步清除。
                int DayCntOfToRemove = Properties.Settings.Default.DayCntOfToRemoveRepairOrder;

                // One context serves the whole sweep, with a single SaveChanges at the end, so all
                // status changes are written together.
                using (var Content = new CommunityEntities())
                {
                    foreach (var ro in OrderDict.Values.ToList())
                    {
                        var repairOrder = Content.RepairOrders.Find(ro.RepairOrderID);

                        // An order missing from the database is skipped and stays in the hall
                        // dictionary.
                        if (repairOrder == null)
                            continue;

                        // Days counts whole elapsed days, dropping the remainder, and the test is
                        // strict. With a setting of 1, an order posted 47 hours ago gives 1 and
                        // stays; one posted 49 hours ago gives 2 and is checked. Age comes from
                        // the cached order, status from the database row.
                        if ((DateTime.Now - ro.PostTime).Days > DayCntOfToRemove)
                        {
                            //等待状态的清除
                            if (repairOrder.Status == RepairOrderStatus.ForApply || repairOrder.Status == RepairOrderStatus.ForConfirm)
                            {
                                // The unlocked variant is used because Close already holds
                                // Dictlock. It clears the applicants and removes the order before
                                // the row is marked Cancelled.
                                ExitOrderWaiting(ro.RepairOrderID);

                                repairOrder.Status = RepairOrderStatus.Cancelled;
                            }
                        }
                    }

                    // Younger orders, and orders in any other status, stay waiting in the hall
                    // after the close.
                    Content.SaveChanges();
                }
            }
        }

        public void AddToWork(Craftman cm, double longitude, double latitude)
        {
            // The check, the Add and the position hold the lock together, so two concurrent first
            // logins for one phone add it once.
            lock (Dictlock)
            {
                if (!IsWorking(cm.phonenumber))
                {
                    // A craftsman already at work keeps the cached object; cm is then used only
                    // for its phone number, and the new coordinates go onto the cached one.
                    CraftmanDict.Add(cm.phonenumber, cm);
                }

                //置换经纬度
                CraftmanDict[cm.phonenumber].Worklongitude = longitude;
                CraftmanDict[cm.phonenumber].Worklatitude = latitude;
            }
        }

        /// <summary>
        /// 用户更新了用户信息
        /// 置换用户缓存已经保存的网络对象
        /// </summary>
        /// <param name="newcm"></param>
        public void ReplaceCraftman(Craftman newcm)
        {
            lock (Dictlock)
            {
                //不工作，直接跳出
                if (IsWorking(newcm.phonenumber) == false)
                    return;

                // Position and pending applications are copied onto newcm so they survive the
                // swap.
                Craftman oldcman = GetCraftmanFromDict(newcm.phonenumber);

                newcm.Worklongitude = oldcman.Worklongitude;
                newcm.Worklatitude = oldcman.Worklatitude;

                //旧宿主的订单记录全复制到新宿主中
                oldcman.ApplyingOrders.ToList().ForEach(
                    ao =>
                    {
                        // Dictionary.Add throws if newcm already holds the same order id.
                        newcm.ApplyingOrders.Add(ao.Key, ao.Value);
                    }
                );

                //替换

                CraftmanDict.Remove(oldcman.phonenumber);

                // Remove and Add happen under one lock, so no reader sees the phone missing
                // between the two steps.
                CraftmanDict.Add(newcm.phonenumber, newcm);
            }
        }

        #region 订单接单相关

        /// <summary>
        /// 添加一个待接单
        /// </summary>
        /// <param name="ro"></param>
        public void AddForApply(RepairOrder ro)
        {
            lock (Dictlock)
            {
                // Add throws an ArgumentException if an order with the same id is already waiting.
                OrderDict.Add(ro.RepairOrderID, ro);
            }
        }

        /// <summary>
        /// 获取订单申请者(通常有两个，用户可以取其一)
        /// </summary>
        /// <param name="OrderID"></param>
        /// <returns></returns>
        public List<Craftman> GetOrderApplicants(int OrderID)
        {
            lock (Dictlock)
            {
                RepairOrder ro = GetWaitingOrder(OrderID);

                // Throws when the order is not waiting. Otherwise it returns a new list, but the
                // craftsman objects in it are the cached ones.
                return ro.Applcants.Values.ToList();
            }
        }
        #endregion

        /// <summary>
        /// 判断是否在工作中
        /// </summary>
        /// <param name="phonenum"></param>
        /// <returns></returns>
        public bool IsWorking(string phonenum)
        {
            lock (Dictlock)
            {
                return CraftmanDict.ContainsKey(phonenum);
            }
        }


        /// <summary>
        /// 退出订单等待
        /// </summary>
        /// <param name="OrderID"></param>
        public RepairOrder ExitFromWait(int OrderID)
        {
            // An order that is no longer waiting returns null instead of throwing, so a repeated
            // or late call changes nothing.
            lock (Dictlock)
            {
                //这个有时会触发，不影响主功能
                if (OrderDict.ContainsKey(OrderID) == false)
                    return null;

                RepairOrder rof = GetWaitingOrder(OrderID);

                // Craftsmen's ApplyingOrders maps still keep this order.
                rof.Applcants.Clear();

                OrderDict.Remove(OrderID);

                return rof;
            }
        }

        /// <summary>
        /// 退出等待
        /// </summary>
        /// <param name="OrderID"></param>
        /// <returns></returns>
        private RepairOrder ExitOrderWaiting(int OrderID)
        {
            //这个有时会触发，不影响主功能
            if (OrderDict.ContainsKey(OrderID) == false)
                return null; 

            // Same steps as ExitFromWait without taking the lock. In this class only Close calls
            // it, and Close already holds Dictlock.
            RepairOrder rof = GetWaitingOrder(OrderID);

            rof.Applcants.Clear();

            OrderDict.Remove(OrderID);

            return rof;
        }

        /// <summary>
        /// 手艺人退出等待
        /// </summary>
        /// <param name="phonenum"></param>
        private void ExitFromWork(string phonenum)
        {
            // Throws CraftManNotInWorkingException if the phone is not in the hall. Through
            // ExitFromFair that reaches the caller, while Close passes only keys it has just read.
            Craftman cman = GetCraftmanFromDict(phonenum);

            // Removes only this craftsman's entry from each order it applied to. Other applicants
            // stay, and the orders keep their current status.
            foreach (RepairOrder ro in cman.ApplyingOrders.Values)
            {
                //只移除自己的申请表
                ro.Applcants.Remove(cman.phonenumber);
            }

            //移除列表
            CraftmanDict.Remove(phonenum);
        }

        /// <summary>
        /// 从等候工作工人名单中退出
        /// </summary>
        /// <param name="phonenum"></param>
        public void ExitFromFair(string phonenum)
        {
            lock (Dictlock)
            {
                ExitFromWork(phonenum);
            }
        }

        /// <summary>
        /// 申请接受维修单
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="OrderID"></param>
        public void ApplyRepairOrder(string phonenum,int OrderID)
        {
            lock (Dictlock)
            {
                // Both lookups throw, before anything changes, when the craftsman is not working
                // or the order is not waiting.
                Craftman cman = GetCraftmanFromDict(phonenum);

                RepairOrder ro = GetWaitingOrder(OrderID);

                //可能会发生情况,一个工人响应申请了,所以要判断OrderID是否已经被其它同事接单了
                if (ro.Applcants.ContainsKey(phonenum))
                    return;

                //读出放到缓存里面
                ro.Applcants.Add(phonenum, cman);

                // Every new application sets ForConfirm, including one made while the order is
                // already in that state.
                ro.Status = RepairOrderStatus.ForConfirm;//等待确认 
                
                // This reverse link lets ExitFromWork find the order again when the craftsman
                // leaves.
                cman.ApplyingOrders.Add(OrderID, ro);
            }
        }
       

        /// <summary>
        /// 取得附近订单
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        public List<RepairOrder> TakeNearOrders(string phonenum,double longitude, double latitude)
        {
            List<RepairOrder> orders = new List<RepairOrder>();
          
            lock (Dictlock)
            {
                // Throws if the craftsman is not working.
                Craftman cman = GetCraftmanFromDict(phonenum);

                //置换经纬度
                cman.Worklongitude = longitude;
                // Each poll stores the coordinates just sent on the cached craftsman, so the hall
                // keeps the position from the latest poll.
                cman.Worklatitude = latitude;

                foreach (RepairOrder ro in OrderDict.Values)
                {
                    //不属于指定订单的不出
                    if (ro.CraftmanID != null)
                    {
                        // An order with a CraftmanID is shown only to that craftsman, at any
                        // distance. Orders without one go through the radius check.
                        if (ro.CraftmanID == cman.CraftmanID)
                            orders.Add(ro);
                    }
                    else if (GeoTool.GetDistance(cman, ro) > NearRadius)
                    {
                        continue;
                    }
                    else //从近到远 加入订单
                    {
                        orders.Add(ro);
                    }
                }
            }

            return orders;
        }
       
        /// <summary>
        /// 获取手艺人(只对本地经纬度相关属性有效)
        /// </summary>
        /// <returns></returns>
        public Craftman GetCraftmanFromFair(string phonenum)
        {
            lock (Dictlock)
            {
                // Returns the cached object itself, so changes made by the caller affect the hall.
                return GetCraftmanFromDict(phonenum); 
            }
        }

        private Craftman GetCraftmanFromDict(string phonenum)
        {
            // Lookup without a lock, for use inside Dictlock. A missing phone throws instead of
            // returning null.
            if (CraftmanDict.ContainsKey(phonenum) == false)
                throw QuameRioException.CraftManNotInWorkingException;

            return CraftmanDict[phonenum];        
        }

        /// <summary>
        /// 获取单据(只对本地经纬度相关属性有效)
        /// </summary>
        /// <returns></returns>
        public RepairOrder GetOrderFromFair(int OrderID)
        {
            lock (Dictlock)
            {
                return GetWaitingOrder(OrderID);
            }
        }

        private RepairOrder GetWaitingOrder(int OrderID)
        {
            // Also without a lock; a missing id throws RepairOrderNotInFairException.
            if (OrderDict.ContainsKey(OrderID) == false)
                throw QuameRioException.RepairOrderNotInFairException;

            return OrderDict[OrderID];
        }

        // 维修大厅(简易架构，可以使用静态字典来进行缓存)
        private static RepairFair _Instance;

        // 计时器
        private static System.Timers.Timer timer;

        /// <summary>
        /// Guards the lazy creation of the hall and its timer, so concurrent first calls build one.
        /// </summary>
        private static object InstanceLock = new object();

        // 维修大厅(简易架构，可以使用静态字典来进行缓存)
        public static RepairFair Instance()
        {
            lock (InstanceLock)
            {
                if (_Instance == null)
                {
                    _Instance = new RepairFair();
                    //添加事件
                    timer = new Timer(1000 * 60 * 10);
                    // The interval is 1000 * 60 * 10 ms, ten minutes. AutoReset keeps its default
                    // of true, so the handler runs on a thread-pool thread every interval from
                    // here on.
                    timer.Elapsed += timer_Elapsed;
                    timer.Start();
                }
            }

            return _Instance;
        }

        /// <summary>
        /// 时间到了。
        /// 做相应的动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Ticks before FairCloseHour do nothing; every tick from that hour until midnight runs
            // Close. With a close hour of 22, that is about twelve runs, each removing the
            // craftsmen who rejoined since the last one. The hour comes from the local clock.
            if (DateTime.Now.Hour < FairCloseHour)
                return;

            Instance().Close();
        }
    }
}
