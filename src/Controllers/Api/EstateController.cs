using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace CommunityBackend.Controllers.Api
{
    public class EstateController : ApiController
    {
        /// <summary>
        /// 社区物业通知, 最新的在前, 分页
        /// </summary>
        [HttpGet]
        public object GetNotices(int CommunityID, int pageSize, int pageIndex)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    var notices = db.EstateNotices.Where(n => n.CommunityID == CommunityID);
                    // TotalCount counts every notice of the community, not just this page, so the
                    // client can work out the number of pages.
                    int allCount = notices.Count();
                    // pageIndex starts at 1: pageSize 10 with pageIndex 3 skips 20 and takes
                    // notices 21–30. EstateNoticeID orders notices with equal PostTime, so pages
                    // do not overlap.
                    var page = notices.OrderByDescending(n => n.PostTime).ThenByDescending(n => n.EstateNoticeID)
                                      .Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    return new { Code = 1, Message = "成功", TotalCount = allCount, Data = page.ToList() };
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

        /// <summary>
        /// 物业报修: the form fields are named like EstateRepair's properties; phonenum names the user.
        /// </summary>
        [HttpPost]
        public object PostEstateRepair()
        {
            // This runs outside the try, so a request without the MS_HttpContext entry throws
            // instead of answering Code 0.
            HttpRequestBase request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;
            try
            {
                using (var db = new CommunityEntities())
                {
                    User user = db.GetUser(request.Form["phonenum"]);
                    // The repair takes the reporter's own community, and every new repair starts
                    // as ForDeal.
                    EstateRepair repair = new EstateRepair
                    {
                        Title = request.Form["Title"],
                        Location = request.Form["Location"],
                        Remark = request.Form["Remark"],
                        Reporter = request.Form["Reporter"],
                        ReportPhone = request.Form["ReportPhone"],
                        UserID = user.UserID,
                        CommunityID = user.communityID,
                        Status = EstateRepairStatus.ForDeal,
                    };
                    db.EstateRepairs.Add(repair);
                    db.SaveChanges();
                    // Only the new EstateRepairID is returned, filled in by SaveChanges.
                    return new { Code = 1, Message = "成功", Data = repair.EstateRepairID };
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
