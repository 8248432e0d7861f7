/*
 * Serves local news over Web API: one item by id, or a page of all items. Each call uses its own
 * short-lived context. Any failure is caught and returned as Code 0 with the exception message
 * rather than an error status.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using CommunityBackend.Models;

namespace CommunityBackend.Controllers
{
    public class LocalNewsController : ApiController
    {
        /// <summary>
        /// 获取指定的一条新消息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public object GetLocalNews(int LocalNewsID)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    var ln=db.LocalNewses.Find(LocalNewsID);
                                                           
                    // Find returns null for an unknown id, which is reported as Code 0 with a
                    // not-found message instead of an empty success.
                    if (ln == null)
                    {
                        return new
                        {
                            Code = 0,
                            Msg = "失败，未找到指定的新消息"
                        };
                    }
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        LocalNews = ln
                    };
                }
            }
            catch(Exception e)
            {
                return new
                {
                    Code = 0,
                    Msg = e.Message
                };
            }
        }

        [HttpGet]
        public object GetLocalNewses(int pageSize, int pageIndex)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    var lns =
                        from ins in db.LocalNewses
                        select ins;
                    // Counting before Skip and Take keeps TotalCount equal to the whole table, so
                    // the client can work out the page count.
                    int allCount = lns.Count();
                    // Items come highest LocalNewsID first, with a 1-based pageIndex; pageSize 5
                    // and pageIndex 2 skip five rows and return the next five.
                    lns=lns.OrderByDescending(c => c.LocalNewsID).Skip(pageSize* (pageIndex- 1)).Take(pageSize);
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        TotalCount = allCount,
                        LocalNewses=lns.ToList()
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
    }
}
