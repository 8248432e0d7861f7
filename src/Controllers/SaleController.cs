/*
 * Serves a user's sale orders: three paged history queries, a single-order lookup, a by-status
 * list, order placement and cancellation. Each action opens its own CommunityEntities context and,
 * where needed, resolves the user from the phone number through db.GetUser. It replies with an
 * anonymous object carrying Status 1 plus data, or Status 0 with the exception message.
 * GetSaleOrdersByUser and ReturnSaleOrder instead pass a QuameRioException's Code through as
 * Status. Place splits the requested wares into one order per merchant, updates monthly sales and
 * clears the matching cart rows, all in one SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using CommunityBackend.Models;
using System.Data.Entity;
using CommunityBackend.Tool;

namespace CommunityBackend.Controllers
{
    public class SaleController : ApiController
    {
        [HttpGet]
        public object History(string phonenum, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User user = db.GetUser(phonenum);

                    // Include loads each order's details and their wares in the same query, so
                    // Data carries them without further database access once the context is
                    // disposed; newest orders come first by descending SaleOrderID.
                    var v = (from so in db.SaleOrders.Include("SaleOrderDetails").Include("SaleOrderDetails.Ware")
                             where so.UserID == user.UserID
                             orderby so.SaleOrderID descending
                             select so);

                    // cnt is the full match count before paging and feeds TotalCountOfRows.
                    // pageIndex is 1-based: with pageSize 10 and pageIndex 3, Skip(20).Take(10)
                    // returns rows 21 to 30.
                    int cnt = v.Count();
                    var items = v.Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        TotalCountOfRows = cnt,
                        Data = items.ToList()
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

        [HttpGet]
        public object HistoryForComplete(string phonenum, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User user = db.GetUser(phonenum);

                    var v = (from so in db.SaleOrders.Include("SaleOrderDetails").Include("SaleOrderDetails.Ware")
                             where so.UserID == user.UserID && so.Status==SaleOrderStatus.Finished
                             orderby so.SaleOrderID descending
                             select so);

                    int cnt = v.Count();
                    var items = v.Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        TotalCountOfRows = cnt,
                        Data = items.ToList()
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

        [HttpGet]
        public object HistoryForNotComplete(string phonenum, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User user = db.GetUser(phonenum);

                    var v = (from so in db.SaleOrders.Include("SaleOrderDetails").Include("SaleOrderDetails.Ware")
                             where so.UserID == user.UserID && so.Status != SaleOrderStatus.Finished
                             orderby so.SaleOrderID descending
                             select so);

                    int cnt = v.Count();
                    var items = v.Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        TotalCountOfRows = cnt,
                        Data = items.ToList()
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

        [HttpGet]
        public object GetSaleOrder(int SaleOrderID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    SaleOrder order = db.GetSaleOrder(SaleOrderID, true, false);

                    return new
                        {
                            Status = 1,
                            Info = "成功",
                            SaleOrder = order
                    };
                }
            }
            catch (Exception ex)
            {
                return new
                {
                    Status = 0,
                    Info = ex.Message
                };
            }
        }

        [HttpGet]
        public object GetSaleOrdersByUser(string UserPhone, int Status)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User user=db.GetUser(UserPhone);
                    var so=from o in db.SaleOrders.Include("SaleOrderDetails").Include("SaleOrderDetails.Ware")
                           where o.UserID == user.UserID && o.Status == (SaleOrderStatus)Status
                           orderby o.SaleOrderID descending
                           select o;

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        Data = so.ToList()
                    };
                }
            }
            catch (QuameRioException ex)
            {
                return new
                {
                    Status = ex.Code,
                    Info = ex.Message
                };
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

        [HttpPost]
        public object Place(string Phonenum)
        {
            // The form is read through the MS_HttpContext request property, which yields an
            // HttpRequestBase, instead of through HttpContext.Current.
            HttpRequestBase request = ((HttpContextBase)this.Request.Properties["MS_HttpContext"]).Request;

            try
            {
                // WareIDs and WareCnts are parallel comma-separated lists: WareIDs "5,9" with
                // WareCnts "2,1" orders two of ware 5 and one of ware 9.
                String[] WareIDs = request.Form["WareIDs"].Split(',');
                String[] WareCnts = request.Form["WareCnts"].Split(',');

                if (WareIDs.Length != WareCnts.Length)
                {
                    return new
                    {
                        Status = 0,
                        Info = "商品与数量不匹配！"
                    };
                }

                // Keyed by MerchantID so that wares from the same merchant share one SaleOrder;
                // wares from three merchants yield three orders.
                Dictionary<int, SaleOrder> SaleOrdersByMerchant = new Dictionary<int, SaleOrder>();

                using (CommunityEntities db = new CommunityEntities())
                {
                    User user=db.GetUser(Phonenum);
                    int i;
                    for (i = 0; i < WareIDs.Length; i++)
                    {
                        Ware w = db.Wares.Find(int.Parse(WareIDs[i]));
                        SaleOrder so;
                        // The first ware of a merchant creates that merchant's order and copies
                        // the shared receiver, address and payment form fields into it; later
                        // wares of that merchant only add detail lines.
                        if (!SaleOrdersByMerchant.TryGetValue(w.MerchantID, out so))
                        {
                            so = new SaleOrder();
                            so.ReceiverPhone = request.Form["ReceiverPhone"];
                            so.DeliverAddress = request.Form["DeliverAddress"];
                            so.Receiver = request.Form["Receiver"];
                            so.PayMethod = (PayMethod)int.Parse(request.Form["PayMethod"]);
                            so.SaleOrderDetails = new List<SaleOrderDetail>();
                            so.UserID = user.UserID;
                            so.MerchantID = w.MerchantID;
                            SaleOrdersByMerchant.Add(w.MerchantID, so);

                            db.SaleOrders.Add(so);
                        }

                        SaleOrderDetail sod = new SaleOrderDetail();
                        sod.WareID = w.WareID;
                        sod.WareCnt = int.Parse(WareCnts[i]);
                        // A count below 1 throws after orders were added to the context, but
                        // SaveChanges has not run yet, so nothing from this request is stored.
                        if (sod.WareCnt < 1)
                            throw new Exception("商品数量必须大于零！");

                        // Sum accumulates within each merchant's order, using the ware's own
                        // CalcSum for the requested count.
                        so.Sum += w.CalcSum(sod.WareCnt);
                        so.SaleOrderDetails.Add(sod);


                        //更新月销售量
                        w.SaleCntByMonth = db.CalcSalesByMonth(sod.WareID) + sod.WareCnt;


                        //删除购物车中的该商品
                        //尽量不改变购物车结构，所以只做删除，而不做商品id和数量的更新
                        ShopCart sc = db.ShopCarts.Where(s => s.UserID == user.UserID && s.WareID == sod.WareID).FirstOrDefault();
                        // Only this user's cart row for this ware is removed, whatever quantity it
                        // held; a ware not in the cart is skipped.
                        if (sc != null)
                        {
                            db.ShopCarts.Remove(sc);
                        }
                    }
                    // One SaveChanges writes every new order, detail line, monthly sales count and
                    // cart removal together.
                    db.SaveChanges();
                }
                // Data lists the merchant-to-order pairs built in the loop above.
                return new
                {
                    Status = 1,
                    Info = "销售单保存成功.",
                    Data = SaleOrdersByMerchant.ToList()
                };
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

        [HttpGet]
        public object ReturnSaleOrder(int SaleOrderID )
        {
            try
            {

                using (CommunityEntities db = new CommunityEntities())
                {
                    // Cancelling only sets Status to Cancelled; detail lines, sums and monthly
                    // sales counts are left unchanged.
                    SaleOrder order=db.GetSaleOrder(SaleOrderID,false,false);
                    order.Status = SaleOrderStatus.Cancelled; 
                    db.SaveChanges();
                }
            }
            catch (QuameRioException ex)
            {
                return new
                {
                    Status = ex.Code,
                    Info = ex.Message
                };
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }

            // The success reply is built after the try block, so it is reached only when neither
            // catch returned.
            return new
                    {
                        Status = 1,
                        Info = "成功"
                    };

        }
    }
}
