/*
 * Serves HTTP GET endpoints that return store (merchant) and ware data. Every action wraps its
 * work in try/catch and answers with an anonymous object: Code 1, Msg and Obj on success, or Code
 * 0 and the exception message on failure, so errors reach the client in the response body rather
 * than as an HTTP error status. Ware lists all come from WareExtend.GetWares called with different
 * named filters. Single stores come from MerchantExtend.GetMerchant with their PreorderRanges
 * loaded explicitly, while nearby and keyword results come from the Mall singleton.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace CommunityBackend.Controllers
{
    public class StoreController : ApiController
    {
        [HttpGet]
        public object GetSelfStore()
        {
            try
            {
                // A fresh context is created per request, and the using block disposes it when the
                // action returns.
                using (var db = new CommunityEntities())
                {
                    // Merchant.SelfMerchantID fixes which merchant is returned, so this action
                    // takes no store id from the caller.
                    var m = MerchantExtend.GetMerchant(db, Merchant.SelfMerchantID);
                    // Loads the PreorderRanges collection while the context is still open, so the
                    // merchant carries it when the response is serialized after the using block
                    // ends.
                    db.Entry(m).Collection(j => j.PreorderRanges).Load();


                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        Obj = m
                    };
                }
            }
            catch (Exception e)
            {
                // The failure shape has no Obj, so clients must check Code before reading Obj.
                return new
                {
                    Code = 0,
                    Msg = e.Message
                };
            }
        }

        [HttpGet]
        public object GetWares(int storeid, int? SortByDate = null, int? Count = null)
        {
            try
            {
                using (var db = new CommunityEntities())
                {

                    // SortByDate and Count are forwarded exactly as received, so omitting them
                    // from the query leaves both null for GetWares to handle.
                    var wares = WareExtend.GetWares(db, storeid,SortByDate:SortByDate,Count:Count);
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        Obj = wares
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Code = 0,
                    Msg = e.Message
                };
            }
        }

        [HttpGet]
        public object GetBestSalesWares(int storeid, int? Count = null, int? WareTypeID = null)
        {
            try
            {
                using (var db = new CommunityEntities())
                {

                    // SortByOrder: 1 selects ordering by sales. Count and WareTypeID are passed
                    // through unchanged, so null leaves them to GetWares.
                    var wares = WareExtend.GetWares(db, storeid,WareTypeID:WareTypeID, SortByOrder: 1, Count: Count);
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        Obj = wares
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Code = 0,
                    Msg = e.Message
                };
            }
        }

        [HttpGet]
        public object GetRecommendedStores(int Count,double lon, double lat)
        {
            try
            {
                using (var db=new CommunityEntities()) {
                    // Nearby merchants come from Mall using the caller's longitude and latitude,
                    // and the sort below reorders this returned list in place.
                    var merchants = Mall.Instance().TakeNearMerchants(lon, lat);
                    // Stores are ordered by Rate times RateCnt, highest first. For example, a rate of
                    // 4.5 from 10 ratings scores 45, while 5.0 from 2 ratings scores 10.
                    merchants.Sort((x, y) => (y.Rate * y.RateCnt).CompareTo(x.Rate * x.RateCnt));
                    // Take(Count) keeps at most Count stores. If fewer are nearby, all of them are
                    // returned, and a Count of 0 or less gives an empty list.
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        Obj = merchants.Take(Count),
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Code = 0,
                    Msg = e.Message
                };
            }
        }

        [HttpGet]
        public object GetRecommendWares(int storeid,int? WareTypeID = null,int? Count = null)
        {
            try
            {
                using (var db=new CommunityEntities()) {
                    // Recommend is fixed to true and SortByDate to 1 here. Only WareTypeID and
                    // Count come from the caller.
                    var wares = WareExtend.GetWares(db, storeid, Recommend: true, WareTypeID: WareTypeID,SortByDate:1,Count:Count);
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        Obj = wares,
                    };

                }


            }
            catch (Exception e)
            {
                return new
                {
                    Code = 0,
                    Msg = e.Message
                };
            }
        }

        [HttpGet]
        public object GetDescWares(int storeid, int? WareTypeID = null, int? Count = null)
        {
            try
            {
                using (var db = new CommunityEntities())
                {

                    // This is the same query as GetRecommendWares, but with Recommend set to
                    // false.
                    var wares = WareExtend.GetWares(db, storeid, Recommend: false, WareTypeID: WareTypeID, SortByDate: 1, Count: Count);
                    // The success shape is identical to GetRecommendWares, so clients can read
                    // both results the same way.
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        Obj = wares,
                    };

                }


            }
            catch (Exception e)
            {
                return new
                {
                    Code = 0,
                    Msg = e.Message
                };
            }
        }

        [HttpGet]
        public object Search(string keyword,double lon,double lat)
        {
            try
            {
                

                    // Matching runs entirely through Mall with the keyword and coordinates, so
                    // this action opens no database context.
                    var store = Mall.Instance().SearchMerchant(keyword,lon,lat);
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        Obj = store,
                    };

                


            }
            catch (Exception e)
            {
                return new
                {
                    Code = 0,
                    Msg = e.Message
                };
            }
        }

        [HttpGet]
        public object GetStore(int StoreID)
        {
            try
            {
                using (var db = new CommunityEntities())
                {

                    // The StoreID query value selects the merchant, and the next line applies the
                    // same explicit PreorderRanges load as GetSelfStore.
                    var store = MerchantExtend.GetMerchant(db,StoreID);
                    db.Entry(store).Collection(j => j.PreorderRanges).Load();

                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        Obj = store,
                    };

                }
            }
            catch(QuameRioException e)
            {
                // A QuameRioException carries its own result code, which is returned unchanged. This
                // catch must stay above the general Exception catch, which would otherwise take it
                // and report code 0.
                return new
                {
                    Code =e.Code,
                    Msg =e.Message,
                };
            }
            catch (Exception e)
            {
                // Any exception other than QuameRioException ends here and is reported as Code 0
                // with its message.
                return new
                {
                    Code = 0,
                    Msg = e.Message,
                };
            }
        }
    }
}
