/*
 * Provides Web API reads of pre-info entries: a single entry by id through PreInfoExtend, or a
 * paged list filtered by TypeID. Each call opens and disposes its own context. It answers with
 * Code 1 plus the data, or with Code 0 plus the exception message.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using CommunityBackend.Models;
using System.Data.Entity;
namespace CommunityBackend.Controllers
{
    public class PreInfoController : ApiController
    {
        [HttpGet]
        public object GetPreInfo(int PreInfoID)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    PreInfo pi = PreInfoExtend.GetPreInfo(db, PreInfoID, false);
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        PreInfo = pi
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
        public object GetPreInfoes(int TypeID, int pageSize, int pageIndex)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    var pis = from pi in db.PreInfoes
                              where pi.TypeID == TypeID
                              select pi;
                    // Taken before paging, so TotalCount reports all entries of this type.
                    int totalCount = pis.Count();
                    // Pages are 1-based and ordered by descending PreInfoID; pageSize 20 with
                    // pageIndex 1 skips nothing and returns the 20 highest ids.
                    pis = pis.OrderByDescending(pi => pi.PreInfoID).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    // ToList runs inside the using block, so the query executes before the context
                    // is disposed.
                    return new
                    {
                        Code = 1,
                        Msg = "成功",
                        TotalCount = totalCount,
                        PreInfoes = pis.ToList()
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
