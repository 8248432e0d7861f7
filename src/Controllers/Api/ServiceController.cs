using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Linq;
using System.Web.Http;

namespace CommunityBackend.Controllers.Api
{
    public class ServiceController : ApiController
    {
        /// <summary>
        /// 商家的服务
        /// </summary>
        [HttpGet]
        public object GetByMerchant(string Phonenum)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    // The merchant is found by phone number. Data lists all of its services, as an
                    // empty list when it has none.
                    Merchant merchant = db.GetMerchant(Phonenum, true);
                    var services = db.Services.Where(s => s.MerchantID == merchant.MerchantID).ToList();
                    return new { Code = 1, Message = "成功", Data = services };
                }
            }
            catch (QuameRioException ex_Quamerio)
            {
                return new { ex_Quamerio.Code, ex_Quamerio.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, ex.Message };
            }
        }
    }
}
