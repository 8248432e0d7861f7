/*
 * Exposes a discussion board over Web API. Two form-posting actions create top-level posts and
 * replies, a GET action raises a post's agree counter, and the remaining GET actions read post
 * lists, search results, replies, recommended posts and single posts. Each action opens its own
 * CommunityEntities context and disposes it before returning, so calls share no in-memory state.
 * Reads join posts to their authors and mask the author fields of anonymous posts. Exceptions
 * raised inside each try block are caught and returned in the response body as an error object.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using CommunityBackend.Models;
using CommunityBackend.Tool;

namespace CommunityBackend.Controllers
{
    public class BBSController : ApiController
    {
        [HttpPost]
        public Object Post(string phonenum)
        {
            // Form fields and uploaded files are read from the underlying ASP.NET HttpContextBase
            // stored under this key. This line sits outside the try, so a host without that entry
            // fails the request with an unhandled exception rather than a ReturnMsg.
            HttpRequestBase request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;

            try
            {
                BBSPost bp = new BBSPost();
                bp.Title = request.Form["Title"];
                bp.Content = request.Form["Content"];
                // ForumID is required. A missing or non-numeric value makes int.Parse throw, and
                // the general catch returns it as a ReturnMsg before the database is touched.
                bp.BBSForumID = int.Parse(request.Form["ForumID"]);
                // IsAnonymous is optional, and the property keeps its default when the field is
                // absent. bool.Parse accepts only "true" or "false" in any letter case, so a value
                // such as "1" fails the whole request.
                if (request.Form["IsAnonymous"] != null)
                {
                    bp.IsAnonymous = bool.Parse(request.Form["IsAnonymous"]);
                }
                using (CommunityEntities db = new CommunityEntities())
                {
                    // The community and the author come from the user looked up by phonenum, not
                    // from the form. A new post therefore always lands in its author's community.
                    User user = db.GetUser(phonenum);
                    bp.CommunityID = user.communityID;
                    bp.UserID = user.UserID;
                    db.BBSPosts.Add(bp);
                    // Saving before bp is handed to BBSPostImageTool.SaveAs means the row already
                    // exists, with any store-generated key filled in, while the images are
                    // processed.
                    db.SaveChanges();
                    BBSPostImageTool.SaveAs(request.Files, bp);
                    // bp is still tracked by db, so this second save writes any property changes
                    // SaveAs made to it. If SaveAs throws, the post stays saved without those
                    // changes.
                    db.SaveChanges();
                }

                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException ghe)
            {
                // For QuameRioException, write actions return the exception's own Code and
                // message. Any other failure is wrapped in ReturnMsg, while the read actions
                // return Code 0 with the message instead.
                return new{Code=ghe.Code,Info=ghe.Message};
            }

            catch (Exception e)
            {
                return new ReturnMsg(e);
            }

        }
        [HttpPost]
        public Object Reply(string phonenum, int PostID)
        {
            HttpRequestBase request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;

            try
            {
                BBSPost bp = new BBSPost();
                bp.Title = request.Form["Title"];
                bp.Content = request.Form["Content"];
                // A reply is linked to its parent only by ParentID. Its community and forum are
                // copied from the parent below, and uploaded files are not read for replies.
                bp.ParentID = PostID;
                if (request.Form["IsAnonymous"] != null)
                {
                    bp.IsAnonymous = bool.Parse(request.Form["IsAnonymous"]);
                }
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Any existing post id is accepted as the parent, including a reply's id, so
                    // replies can nest. GetReplys returns only the direct children of one id.
                    BBSPost p=db.GetBBSPost(PostID);
                    p.ReplyCnt++;
                    bp.CommunityID = p.CommunityID;
                    bp.BBSForumID = p.BBSForumID;
                    bp.UserID = db.GetUser(phonenum).UserID;
                    db.BBSPosts.Add(bp);
                    // The parent's ReplyCnt increment and the new reply row are written by this
                    // single SaveChanges call, so they are committed together.
                    db.SaveChanges();
                }

                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException ghe)
            {
                return new{Code=ghe.Code,Info=ghe.Message};
            }
            
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }

        }
        [HttpGet]
        public Object Agree(string phonenum,int PostID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    BBSPost p = db.GetBBSPost(PostID);
                    // Only the most recent agreer is stored, so this blocks only consecutive
                    // agrees by the same phonenum. For example, if A agrees, then B, then A again,
                    // the third call succeeds and AgreeCnt rises by 3. The thrown exception
                    // reaches the general catch and comes back as a ReturnMsg.
                    if(p.LastAgreeMan==phonenum)
                        throw new Exception("不能重复顶贴！");
                    p.AgreeCnt++;
                    p.LastAgreeMan = phonenum;
                    db.SaveChanges();
                }
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException ghe)
            {
                return new{Code=ghe.Code,Info=ghe.Message};
            }
            
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }
        [HttpGet]
        public Object GetPosts(int ForumID, int CommunityID, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Only top-level posts (ParentID 0) of the given forum and community are
                    // selected. The inner join with Users drops any post whose UserID has no
                    // matching user, from both the count and the page. For anonymous posts, UserID
                    // becomes 0, the phone number and head image extension become null, and a
                    // fixed label replaces the nickname.
                    var BBSPosts = db.BBSPosts.Where(po => po.BBSForumID == ForumID && po.ParentID == 0 && po.CommunityID == CommunityID).
                    Join(db.Users,
                       po => po.UserID,
                       u => u.UserID,
                       (po, u) => new
                       {
                           po.BBSPostID,
                           po.BBSForumID,
                           po.Title,
                           po.Content,
                           po.PostTime,
                           UserID = po.IsAnonymous==false?po.UserID:0,
                           po.IsAnonymous,
                           po.CommunityID,
                           po.AgreeCnt,
                           po.LastAgreeMan,
                           po.Recommended,
                           po.RecommendTime,
                           po.ReplyCnt,
                           po.ParentID,
                           po.Img0FileName,
                           po.Img1FileName,
                           po.Img2FileName,
                           po.Img3FileName,
                           po.Img4FileName,
                           po.Img5FileName,
                           po.Img6FileName,
                           po.Img7FileName,
                           po.Img8FileName,

                           Postor = po.IsAnonymous==false?u.phonenumber:null,
                           UserHeadExt=po.IsAnonymous==false?u.HeadImgExtName:null,
                           UserName=po.IsAnonymous==false?u.nickname:"匿名",
                       });
                    // The query is deferred. Count runs one SQL statement over the whole filtered
                    // set, and ToList below runs a second one for the page, so Count is the total
                    // available for paging, not the page length.
                    int c = BBSPosts.Count();
                    // pageIndex is 1-based. For example, pageSize 10 and pageIndex 3 skip 20 rows
                    // and return rows 21 to 30, highest BBSPostID first. The ordering must come
                    // before Skip, because LINQ to Entities rejects Skip on an unordered query.
                    var posts = BBSPosts.OrderByDescending(r => r.BBSPostID).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    // ToList materializes the page here, inside the using block. Returning the
                    // bare query would fail once db is disposed.
                    return new { Code = 1, Info = "成功", Count = c, Posts = posts.ToList() };
                }
            }
            catch (QuameRioException ghe)
            {
                return new { Code = ghe.Code, Info = ghe.Message };
            }
            

            catch (Exception e)
            {
                return new { Code = 0, Info = e.Message };
            }
        }
        [HttpGet]
        public Object Search(string Keyword, int CommunityID, int pageSize, int pageIndex)
        {

            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Contains is translated into a SQL LIKE match on Content or Title. The extra
                    // join with BBSForums supplies ForumName and also drops matches whose forum
                    // row is missing. Unlike GetPosts, matches from every forum of the community
                    // are returned.
                    var BBSPosts = db.BBSPosts.Where(po => (po.Content.Contains(Keyword) || po.Title.Contains(Keyword)) && po.ParentID == 0 && po.CommunityID == CommunityID).
                    Join(db.BBSForums,
                       po => po.BBSForumID,
                       f => f.BBSForumID,
                       (po, f) => new
                       {
                           po, f
                       })
                       .Join(db.Users,
                       po => po.po.UserID,
                       u => u.UserID,
                       (h, u) => new
                       {
                           h.po.BBSPostID,
                           h.po.BBSForumID,
                           ForumName = h.f.Title,
                           h.po.Title,
                           h.po.Content,
                           h.po.PostTime,
                           UserID = h.po.IsAnonymous==false?h.po.UserID:0,
                           h.po.IsAnonymous,
                           h.po.CommunityID,
                           h.po.AgreeCnt,
                           h.po.LastAgreeMan,
                           h.po.Recommended,
                           h.po.RecommendTime,
                           h.po.ReplyCnt,
                           h.po.ParentID,
                           h.po.Img0FileName,
                           h.po.Img1FileName,
                           h.po.Img2FileName,
                           h.po.Img3FileName,
                           h.po.Img4FileName,
                           h.po.Img5FileName,
                           h.po.Img6FileName,
                           h.po.Img7FileName,
                           h.po.Img8FileName,
                           Postor = h.po.IsAnonymous==false?u.phonenumber:null,
                           UserHeadExt=h.po.IsAnonymous==false?u.HeadImgExtName:null,
                           UserName=h.po.IsAnonymous==false?u.nickname:"匿名",
                       });
                    int c = BBSPosts.Count();
                    // Uses the same 1-based paging and newest-first order as GetPosts, with Count
                    // taken over all matches before paging.
                    var posts = BBSPosts.OrderByDescending(r => r.BBSPostID).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    return new { Code = 1, Info = "成功", Count = c, Posts = posts.ToList() };
                }
            }
            catch (QuameRioException ghe)
            {
                return new { Code = ghe.Code, Info = ghe.Message };
            }
            
            catch (Exception e)
            {
                return new { Code = 0, Info = e.Message };
            }
        }

        [HttpGet]
        public Object GetReplys(int PostID, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Selects the direct replies of PostID with no community filter. Anonymous
                    // authors are masked as in GetPosts.
                    var BBSPosts = db.BBSPosts.Where(po => po.ParentID == PostID).
                    Join(db.Users,
                       po => po.UserID,
                       u => u.UserID,
                       (po, u) => new
                       {
                           po.BBSPostID,
                           po.BBSForumID,
                           po.Title,
                           po.Content,
                           po.PostTime,
                           UserID = po.IsAnonymous==false?po.UserID:0,
                           po.IsAnonymous,
                           po.CommunityID,
                           po.AgreeCnt,
                           po.LastAgreeMan,
                           po.Recommended,
                           po.RecommendTime,
                           po.ReplyCnt,
                           po.ParentID,
                           po.Img0FileName,
                           po.Img1FileName,
                           po.Img2FileName,
                           po.Img3FileName,
                           po.Img4FileName,
                           po.Img5FileName,
                           po.Img6FileName,
                           po.Img7FileName,
                           po.Img8FileName,
                           Postor = po.IsAnonymous==false?u.phonenumber:null,
                           UserHeadExt=po.IsAnonymous==false?u.HeadImgExtName:null,
                           UserName=po.IsAnonymous==false?u.nickname:"匿名"
                       });
                    int c = BBSPosts.Count();
                    // Replies are ordered oldest first by PostTime, so page 1 holds the earliest
                    // replies.
                    var posts = BBSPosts.OrderBy(r =>r.PostTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    return new { Code = 1, Info = "成功", Count = c, Posts = posts.ToList() };
                }
            }
            catch (QuameRioException ghe)
            {
                return new { Code = ghe.Code, Info = ghe.Message };
            }
            
            catch (Exception e)
            {
                return new { Code = 0, Info = e.Message };
            }
        }

        [HttpGet]
        public Object GetRecommended(int CommunityID, int Count)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // There is no ParentID filter here, so a recommended reply is returned
                    // alongside recommended top-level posts.
                    var BBSPosts = db.BBSPosts.Where(po => po.Recommended && po.CommunityID == CommunityID).
                    Join(db.Users,
                       po => po.UserID,
                       u => u.UserID,
                       (po, u) => new
                       {
                           po.BBSPostID,
                           po.BBSForumID,
                           po.Title,
                           po.Content,
                           po.PostTime,
                           UserID = po.IsAnonymous==false?po.UserID:0,
                           po.IsAnonymous,
                           po.CommunityID,
                           po.AgreeCnt,
                           po.LastAgreeMan,
                           po.Recommended,
                           po.RecommendTime,
                           po.ReplyCnt,
                           po.ParentID,
                           po.Img0FileName,
                           po.Img1FileName,
                           po.Img2FileName,
                           po.Img3FileName,
                           po.Img4FileName,
                           po.Img5FileName,
                           po.Img6FileName,
                           po.Img7FileName,
                           po.Img8FileName,
                           Postor = po.IsAnonymous==false?u.phonenumber:null,
                           UserHeadExt=po.IsAnonymous==false?u.HeadImgExtName:null,
                           UserName=po.IsAnonymous==false?u.nickname:"匿名"
                       });
                    // Count only caps the result, and no total is returned. The most recently
                    // recommended posts come first.
                    var posts = BBSPosts.OrderByDescending(r => r.RecommendTime).Take(Count);
                    return new { Code = 1, Info = "成功", Posts = posts.ToList() };
                }
            }
            catch (QuameRioException ghe)
            {
                return new { Code = ghe.Code, Info = ghe.Message };
            }
            catch (Exception e)
            {
                return new { Code = 0, Info = e.Message };
            }
        }

        [HttpGet]
        public Object GetPost(int PostID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    var BBSPost = db.BBSPosts.Where(po => po.BBSPostID == PostID).
                    Join(db.Users,
                       po => po.UserID,
                       u => u.UserID,
                       (po, u) => new
                       {
                           po.BBSPostID,
                           po.BBSForumID,
                           po.Title,
                           po.Content,
                           po.PostTime,
                           UserID = po.IsAnonymous==false?po.UserID:0,
                           po.IsAnonymous,
                           po.CommunityID,
                           po.AgreeCnt,
                           po.LastAgreeMan,
                           po.Recommended,
                           po.RecommendTime,
                           po.ReplyCnt,
                           po.ParentID,
                           po.Img0FileName,
                           po.Img1FileName,
                           po.Img2FileName,
                           po.Img3FileName,
                           po.Img4FileName,
                           po.Img5FileName,
                           po.Img6FileName,
                           po.Img7FileName,
                           po.Img8FileName,
                           Postor = po.IsAnonymous==false?u.phonenumber:null,
                           UserHeadExt=po.IsAnonymous==false?u.HeadImgExtName:null,
                           UserName=po.IsAnonymous==false?u.nickname:"匿名"
                       });
                    // FirstOrDefault yields null both when PostID does not exist and when the
                    // post's author has no user row, because of the inner join.
                    var p = BBSPost.FirstOrDefault();
                    if (p == null)
                    {
                        // Caught by the general handler below and returned with Code 0 and this
                        // message.
                        throw new Exception("帖子不存在!");
                    }
                    return new{Code=1,Info="成功",BBSPost=p};
                }
            }
            catch (QuameRioException ghe)
            {
                return new{Code=ghe.Code,Info=ghe.Message};
            }
            catch (Exception e)
            {
                return new { Code = 0, Info = e.Message };
            }
        }
    }
}
