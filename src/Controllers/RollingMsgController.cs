/*
 * Serves a Web API GET that returns the newest rolling messages, up to Count of them, along with
 * all their captions joined into one string. Failures come back as a Code/Message object instead
 * of an HTTP error status.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace CommunityBackend.Controllers
{
    public class RollingMsgController : ApiController
    {
        [HttpGet]
        public object GetRollingMsgs(int Count)
        {
            try
            {
                using (CommunityEntities ce = new CommunityEntities())
                {
                    // Sorting by UpdateTime descending means Take(Count) keeps the most recently
                    // created or edited messages. The query is deferred, so the foreach and ToList
                    // each run it.
                    var ls = 
                        (from rm in ce.RollingMsgs
                        orderby rm.UpdateTime descending
                        select new
                        {
                            rm.RollingMsgID, rm.Caption, rm.UpdateTime
                        }).Take(Count);

                    string totalCaption = string.Empty;
                    foreach (var item in ls)
                    {
                        // A space goes only between captions: "A" then "B" gives "A B". No rows
                        // leaves it empty.
                        if (totalCaption.Length > 0)
                        {
                            totalCaption += " ";
                        }
                        totalCaption += item.Caption;
                    }

                    return new { Code = 1, Message = "成功", TotalCaption = totalCaption, Data = ls.ToList() };
                }
            }
            catch (QuameRioException ex_Quamerio)
            {
                return new { ex_Quamerio.Code, ex_Quamerio.Message };
            }
            catch (Exception ex)
            {
                // Code 0 marks any failure other than QuameRioException, and the exception text
                // becomes the Message.
                return new { Code = 0, ex.Message };
            }
        }
    }
}
