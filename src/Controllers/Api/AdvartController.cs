using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Linq;
using System.Web.Http;

namespace CommunityBackend.Controllers.Api
{
    public class AdvartController : ApiController
    {
        /// <summary>
        /// 最新的Count条广告, 带横幅地址
        /// </summary>
        [HttpGet]
        public object GetTop(int Count)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    var ads = db.Advarts.OrderByDescending(a => a.AdvartID).Take(Count).ToList();
                    // The projection runs in memory after ToList, because ADBannerTool.GetURL
                    // cannot be translated to SQL.
                    var data = ads.Select(a => new { a.AdvartID, a.Title, a.MerchantID, a.BannerExtName, BannerURL = ADBannerTool.GetURL(a) });
                    return new { Code = 1, Message = "成功", Data = data.ToList() };
                }
            }
            catch (QuameRioException ex_Quamerio)
            {
                // A QuameRioException passes its own code to the client. Any other failure answers
                // Code 0 with the message.
                return new { ex_Quamerio.Code, ex_Quamerio.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, ex.Message };
            }
        }
    }
}
