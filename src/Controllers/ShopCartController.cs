/*
 * Keeps a per-user cart of ware counts, keyed by a phone number that GetUser resolves to a user on
 * a context opened per call. Add merges into an existing row for the same user and ware, Remove
 * decrements or deletes it, GetDetails lists rows joined to their ware and store name, and
 * RemoveByM deletes every row whose ware belongs to one merchant. Each action returns status 1 on
 * success, the code and message of a QuameRioException, or a message built from any other
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using CommunityBackend.Models;
using CommunityBackend.Tool;

namespace CommunityBackend.Controllers
{
    public class ShopCartController : ApiController
    {

        [HttpGet]
        public Object Add(string phonenum, int WareID, int Count)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User user = db.GetUser(phonenum, false, false, false);
                    // At most one row per user and ware is expected, because Add increments the
                    // first match instead of inserting another; adding 2 and then 3 of ware 7
                    // leaves one row with Count 5.
                    ShopCart sc = db.ShopCarts.Where(s => s.UserID == user.UserID && s.WareID == WareID).FirstOrDefault();
                    if (sc == null)
                    {
                        ShopCart newsc = new ShopCart() { UserID = user.UserID, WareID = WareID, Count = Count };
                        db.ShopCarts.Add(newsc);
                    }
                    else
                    {
                        sc.Count += Count;
                    }
                    // Nothing is written before this call, so an exception from GetUser or the
                    // lookup leaves the cart unchanged.
                    db.SaveChanges();
                }
            }
            catch (QuameRioException ge)
            {
                return new ReturnMsg<QuameRioErrType, string>(ge.Code, ge.Message);
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
            return new ReturnMsg<int, string>(1, "成功");
        }
        [HttpGet]
        public Object Remove(string phonenum, int WareID, int Count)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User user = db.GetUser(phonenum, false, false, false);
                    ShopCart sc = db.ShopCarts.Where(s => s.UserID == user.UserID && s.WareID == WareID).FirstOrDefault();

                    if (sc == null)
                    {
                        throw new Exception("未找到购物车项");
                    }
                    else
                    {
                        // A request for as many as or more than the row holds deletes the row
                        // rather than leaving a zero or negative count. With Count 5, removing 2
                        // leaves 3, while removing 5 or 8 deletes it.
                        if (sc.Count > Count)
                        {
                            sc.Count -= Count;
                        }
                        else
                        {
                            //全部移除
                            db.ShopCarts.Remove(sc);
                        }
                    }
                    db.SaveChanges();
                }
            }
            catch (QuameRioException ge)
            {
                return new ReturnMsg<QuameRioErrType, string>(ge.Code, ge.Message);
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
            return new ReturnMsg<int, string>(1, "成功");
        }
        /// <summary>
        /// 购物车明细: each item's count with its ware and the name of the ware's store
        /// </summary>
        [HttpGet]
        public Object GetDetails(string phonenum)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User user = db.GetUser(phonenum, false, false, false);
                    // The join runs in the database, and ToList below materializes it before the
                    // context is disposed. Each item carries the whole Ware entity plus the
                    // StoreName read through its Merchant navigation.
                    var details = from sc in db.ShopCarts
                                  join w in db.Wares on sc.WareID equals w.WareID
                                  where sc.UserID == user.UserID
                                  select new { sc.ShopCartID, sc.Count, Ware = w, w.Merchant.StoreName };
                    return new ReturnJSon<int, string, object>(1, "成功", details.ToList());
                }
            }
            catch (QuameRioException ge)
            {
                return new ReturnMsg<QuameRioErrType, string>(ge.Code, ge.Message);
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }
        /// <summary>
        /// 移除购物车中某商家的全部商品
        /// </summary>
        [HttpGet]
        public Object RemoveByM(string phonenum, int MerchantID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User user = db.GetUser(phonenum, false, false, false);
                    // The query is passed unmaterialized, and RemoveRange enumerates it to mark
                    // each matching row deleted. If nothing matches, nothing is removed and the
                    // action still reports success.
                    db.ShopCarts.RemoveRange(from sc in db.ShopCarts
                                             join w in db.Wares on sc.WareID equals w.WareID
                                             where sc.UserID == user.UserID && w.MerchantID == MerchantID
                                             select sc);
                    db.SaveChanges();
                }
            }
            catch (QuameRioException ge)
            {
                return new ReturnMsg<QuameRioErrType, string>(ge.Code, ge.Message);
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
            return new ReturnMsg<int, string>(1, "成功");
        }
    }
}
