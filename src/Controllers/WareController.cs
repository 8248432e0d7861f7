/*
 * Serves ware queries: best sellers, a keyword search across merchants near a position, and one
 * ware's details with the merchant's distance and whether a given user has favourited it. Each
 * action opens its own CommunityEntities and answers Code 1 with the data or Code 0 with the error
 * message.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace CommunityBackend.Controllers
{
    public class WareController : ApiController
    {
        [HttpGet]
        public object GetBestSalesWares(int Count, int? WareTypeID = null)
        {
            try
            {
                using (CommunityEntities entity = new CommunityEntities())
                {
                    var wares = WareExtend.GetBestSales(entity, Count, WareTypeID);
                    return new { Code = 1, Message = "成功", Wares = wares };
                }
            }
            catch (Exception e)
            {
                return new { Code = 0, Message = e.Message };
            }
        }

        [HttpGet]
        public object Search(string keyword, double lon, double lat)
        {
            try
            {
                Mall mall = Mall.Instance();
                // Nearby merchants come from the Mall singleton, and each merchant's wares are
                // searched separately; every ware found gets that merchant object attached so the
                // reply shows who sells it.
                var merchants = mall.TakeNearMerchants(lon, lat);
                List<Ware> result = new List<Ware>();
                using (CommunityEntities entity = new CommunityEntities())
                {
                    foreach (var merchant in merchants)
                    {
                        var inMerchant = entity.SearchWares(merchant.MerchantID, keyword);
                        inMerchant.ForEach(r => r.Merchant = merchant);
                        result.AddRange(inMerchant);
                    }
                }
                // The merged list is ordered by WareID, highest first, not by distance or by
                // merchant.
                var wares = result.OrderByDescending(w => w.WareID).ToList();
                return new { Code = 1, Message = "成功", Wares = wares };
            }
            catch (Exception e)
            {
                return new { Code = 0, Message = e.Message };
            }
        }

        [HttpGet]
        public object GetWare(int WareID, double lon, double lat, string phonenum)
        {
            try
            {
                using (CommunityEntities entity = new CommunityEntities())
                {
                    var ware = entity.GetWare(WareID);
                    // The merchant is loaded explicitly so its distance from the caller's lon and
                    // lat can be set on it before the ware is serialized.
                    entity.Entry(ware).Reference(w => w.Merchant).Load();
                    ware.Merchant.distance = GeoTool.GetDistance(lon, lat, ware.Merchant);
                    // Query() filters the favourites collection in the database for this phone
                    // number instead of loading every user who favourited the ware, and a match
                    // makes hasFarvourited true.
                    var user = entity.Entry(ware).Collection(w => w.FarvouritedByUsers).Query().Where(u => u.phonenumber == phonenum).FirstOrDefault();
                    return new
                    {
                        Code = 1,
                        Message = "成功",
                        hasFarvourited = (user != null),
                        Ware = ware
                    };
                }
            }
            catch (Exception e)
            {
                return new { Code = 0, Message = e.Message };
            }
        }
    }
}
