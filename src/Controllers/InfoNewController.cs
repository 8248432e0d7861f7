/*
 * Exposes read-only Web API queries for info news: one item by id, or a page of items for a
 * community and info type. Each call opens and disposes its own context. It replies with Code 1
 * and the data, or with Code 0 and the exception message.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using CommunityBackend.Models;

namespace CommunityBackend.Controllers
{
    public class InfoNewController : ApiController
    {
        [HttpGet]
        public object GetInfoNew(int InfoNewID)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    InfoNews infoNews = InfoNewsExtend.GetInfoNew(db, InfoNewID, false);
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        InfoNews = infoNews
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
        public object GetInfoNews(int CommunityID,int InfoTypeID,int pageSize,int pageIndex)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    var infoNewses =
                        from ins in db.InfoNewses
                        where ins.InfoTypeID == InfoTypeID&&ins.communityID==CommunityID
                        select ins;
                    // The count is taken before paging, so TotalCount covers every matching item,
                    // not just the returned page.
                    int totalCount = infoNewses.Count();
                    // pageIndex is 1-based and items run by ascending PostTime; with pageSize 10
                    // and pageIndex 3, twenty rows are skipped and rows 21 to 30 are returned.
                    infoNewses = infoNewses.OrderBy(c => c.PostTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        TotalCount=totalCount,
                        InfoNewses = infoNewses.ToList()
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
