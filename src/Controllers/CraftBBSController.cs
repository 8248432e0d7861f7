/*
 * Runs a craftsman forum over Web API with three write actions (new post, reply, agree) and five
 * read actions (forum page, keyword search, reply page, recommended list, single post). Top-level
 * posts and replies share one table: a reply is a row whose ParentID holds the post it answers,
 * and the read actions pick top-level posts by ParentID equal to 0. Each action opens its own
 * CommunityEntities context, and every read action joins posts to the Craftmen table, hiding the
 * author's ID, phone number and head-image extension when a post is anonymous. Exceptions raised
 * inside the try blocks are returned as response bodies: a QuameRioException keeps its own code,
 * and other exceptions become a ReturnMsg or a code-0 reply.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace CommunityBackend.Controllers
{
    /// <summary>
    /// 工匠论坛接口
    /// </summary>
    public class CraftBBSController : ApiController
    {
        /// <summary>
        /// 发帖
        /// </summary>
        /// <param name="phonenum">工匠手机号</param>
        /// <returns></returns>
        [HttpPost]
        public object Post(string phonenum)
        {
            // Web API hosted under ASP.NET stores the HttpContextBase under the "MS_HttpContext"
            // key, and it is used here to read the multipart form fields and uploaded files
            // directly. This line comes before the try, so a failure here is not turned into a
            // ReturnMsg.
            var request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;
            try
            {
                CraftBBSPost post = new CraftBBSPost();
                // Title and Content are stored as sent; a field missing from the form leaves the
                // property null.
                post.Title = request.Form["Title"];
                post.Content = request.Form["Content"];
                // ForumID is required: int.Parse throws on a missing or non-numeric value, and the
                // general catch below reports it.
                post.ForumID = int.Parse(request.Form["ForumID"]);
                // IsAnonymous is optional and keeps the new entity's starting value when absent.
                // bool.Parse accepts only "true" or "false" in any case, so a value such as "1"
                // fails the whole request.
                if (request.Form["IsAnonymous"] != null)
                    post.IsAnonymous = bool.Parse(request.Form["IsAnonymous"]);
                //formdata 上传
                using (CommunityEntities entities = new CommunityEntities())
                {
                    // If no craftsman is found for phonenum, reading CraftmanID on the next line
                    // throws, and the general catch reports it.
                    var craftman = entities.GetCraftman(phonenum);
                    post.CraftmanID = craftman.CraftmanID;
                    entities.CraftBBSPosts.Add(post);
                    // The post row is written before the uploaded files are handled, so SaveAs
                    // receives a post that already exists in the database.
                    entities.SaveChanges();
                    CraftBBSPostImageTool.SaveAs(request.Files, post);
                    // Persists any changes SaveAs made to the tracked post entity; without this
                    // second save they would be lost when the context is disposed.
                    entities.SaveChanges();
                }
                // Reached only after both saves succeed.
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException ex)
            {
                // Passes the exception's own code and message to the client, so callers can tell
                // these failures apart from the generic ones.
                return new { Code = ex.Code, Data = ex.Message };
            }
            catch(Exception ex)
            {
                // Any other failure, including bad form values and missing records, is wrapped in
                // a ReturnMsg built from the exception.
                return new ReturnMsg(ex);
            }
        }
        /// <summary>
        /// 回帖
        /// </summary>
        /// <param name="phonenum">工匠手机号</param>
        /// <param name="PostID">要回复的帖子ID</param>
        /// <returns></returns>
        [HttpPost]
        public object Reply(string phonenum, int PostID)
        {
            var request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;
            try
            {
                CraftBBSPost post = new CraftBBSPost();
                post.Title = request.Form["Title"];
                post.Content = request.Form["Content"];
                // Setting ParentID to the target post is what makes this row a reply: GetReplys
                // selects by it, while GetPosts and Search exclude it by requiring ParentID 0.
                post.ParentID = PostID;
                if (request.Form["IsAnonymous"] != null)
                    post.IsAnonymous = bool.Parse(request.Form["IsAnonymous"]);
                using (CommunityEntities entities = new CommunityEntities())
                {
                    // The parent is loaded before the reply is added because the reply inherits
                    // the parent's forum. If the parent is missing, the dereference below throws
                    // and the general catch reports it.
                    var parentpost = entities.GetCraftBBSPost(PostID);
                    // The incremented counter is tracked on the parent entity and written by the
                    // same SaveChanges that inserts the reply, so both changes go in one save.
                    parentpost.ReplyCnt++;
                    // No ForumID is read from the form here; a reply always lands in its parent's
                    // forum.
                    post.ForumID = parentpost.ForumID;
                    // The replying craftsman is resolved from phonenum in the same way Post does
                    // it.
                    post.CraftmanID = entities.GetCraftman(phonenum).CraftmanID;
                    entities.CraftBBSPosts.Add(post);
                    entities.SaveChanges();
                }
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Data = ex.Message };
            }
            catch(Exception ex)
            {
                return new ReturnMsg(ex); 
            }
        }
        /// <summary>
        /// 顶一下
        /// </summary>
        /// <param name="phonenum">工匠手机号</param>
        /// <param name="PostID">帖子ID</param>
        /// <returns></returns>
        [HttpGet]
        public object Agree(string phonenum, int PostID)
        {
            try
            {
                using (CommunityEntities entities = new CommunityEntities())
                {
                    // A missing post makes the next line throw, which ends in the general catch.
                    var post = entities.GetCraftBBSPost(PostID);
                    // Only the most recent agreeing phone number is stored, so this check blocks
                    // the same caller agreeing twice in a row. Example: A agrees (count 1), A
                    // again is rejected, B agrees (count 2), then A agrees again (count 3).
                    if(post.LastAgreeMan == phonenum)
                    {
                        // This is a plain Exception rather than a QuameRioException, so the
                        // rejection goes through the general catch and ReturnMsg.
                        throw new Exception("不能重复顶贴！");
                    }
                    post.AgreeCnt++;
                    // Must be updated together with the count, because the next Agree compares
                    // against it.
                    post.LastAgreeMan = phonenum;
                    entities.SaveChanges();
                }
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Data = ex.Message };
            }
            catch(Exception ex)
            {
                return new ReturnMsg(ex);
            }
        }

        /// <summary>
        /// 获取帖子列表
        /// </summary>
        /// <param name="ForumID">版块ID</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">当前页码</param>
        /// <returns></returns>
        [HttpGet]
        public object GetPosts(int ForumID, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities entities = new CommunityEntities())
                {
                    // ParentID 0 keeps only top-level posts in the chosen forum. The query is not
                    // executed yet and is reused by both the count and the page query.
                    var po = entities.CraftBBSPosts.Where(u=>u.ForumID == ForumID && u.ParentID==0);
                    // The count runs the same inner join as the page query, so posts whose
                    // CraftmanID matches no Craftmen row are left out of both, and TotalCount
                    // agrees with the rows that can be listed. The projected fields do not change
                    // the number.
                    int totalCnt = po.Join(
                        entities.Craftmen, p => p.CraftmanID, u => u.CraftmanID,
                        (p,u)=>new {
                            p.CraftBBSPostID,
p.ForumID,

p.Title,
p.Content,
p.PostTime,
p.CraftmanID,
p.IsAnonymous,
p.AgreeCnt,
p.LastAgreeMan,
p.Recommended,
p.RecommendTime,
p.ReplyCnt,
p.ParentID,

p.Img0FileName,
p.Img1FileName,
p.Img2FileName,
p.Img3FileName,
p.Img4FileName,
p.Img5FileName,
p.Img6FileName,
p.Img7FileName,
p.Img8FileName,
Postor = u.phonenumber,
CraftmanHeadExt = u.HeadImgExtName,
CraftmanName = p.IsAnonymous?"匿名":u.nickname
                        }).Count();
                    // Anonymous posts return CraftmanID 0, a null phone number, a null head-image
                    // extension and the fixed placeholder name in place of the nickname. pageIndex
                    // is 1-based: with pageSize 10 and pageIndex 3, Skip(10 * 2) drops 20 rows and
                    // returns rows 21 to 30 in newest-first ID order.
                    var list = po.Join(
                        entities.Craftmen, p => p.CraftmanID, u => u.CraftmanID,
                        (p,u)=>new {
                            p.CraftBBSPostID,
                            p.ForumID,

                            p.Title,
                            p.Content,
                            p.PostTime,
                            CraftmanID = p.IsAnonymous ? 0 : p.CraftmanID,
                            p.IsAnonymous,
                            p.AgreeCnt,
                            p.LastAgreeMan,
                            p.Recommended,
                            p.RecommendTime,
                            p.ReplyCnt,
                            p.ParentID,

                            p.Img0FileName,
                            p.Img1FileName,
                            p.Img2FileName,
                            p.Img3FileName,
                            p.Img4FileName,
                            p.Img5FileName,
                            p.Img6FileName,
                            p.Img7FileName,
                            p.Img8FileName,
                            Postor = p.IsAnonymous ? null : u.phonenumber,
                            CraftmanHeadExt = p.IsAnonymous ? null : u.HeadImgExtName,
                            CraftmanName = p.IsAnonymous ? "匿名" : u.nickname
                        })
                        .OrderByDescending(r=>r.CraftBBSPostID)
                        .Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    // ToList runs the page query while the context is still open; returning the
                    // deferred query instead would make serialization enumerate it after the using
                    // block has disposed the context.
                    return new
                    {
                        Code = 1,
                        Data = "成功",
                        TotalCount = totalCnt,
                        List = list.ToList()
                    };
                }
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Data = ex.Message };
            }
            catch(Exception ex)
            {
                // Unlike the write actions, read failures return a bare code 0 with the exception
                // message.
                return new {Code = 0, Data = ex.Message };
            }
        }

        /// <summary>
        /// 搜索帖子列表，title或者content包含keywords
        /// </summary>
        /// <param name="Keyword">关键字</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">当前页码</param>
        /// <returns></returns>
        [HttpGet]
        public object Search(string Keyword, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities entities = new CommunityEntities())
                {
                    // Contains on both fields becomes a substring match in the database query, and
                    // only top-level posts are searched. The inner join with forums adds the forum
                    // title and drops posts whose ForumID has no forum row. Each element pairs the
                    // post (po) with its forum (f).
                    var po = entities.CraftBBSPosts.Where(u => (u.Content.Contains(Keyword)||u.Title.Contains(Keyword)) && u.ParentID == 0)
                        .Join(entities.CraftBBSForums, p => p.ForumID, f => f.CraftBBSForumID, (p, f) => new { po = p, f });
                    // As in GetPosts, the count repeats the page query's joins so that TotalCount
                    // matches the rows that can be returned; the projection itself does not affect
                    // the count.
                    int totalCnt = po.Join(entities.Craftmen,
                        h => h.po.CraftmanID,
                    u => u.CraftmanID,
                      (h, u) => new
                      {
                          h.po.CraftBBSPostID,
                          h.po.ForumID,
                          ForumName = h.f.Title,
                          h.po.Title,
                          h.po.Content,
                          h.po.PostTime,
                          h.po.CraftmanID,
                          h.po.IsAnonymous,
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
                          Postor = u.phonenumber,
                          CraftmanHeadExt = u.HeadImgExtName,
                          CraftmanName = h.po.IsAnonymous ? "匿名" : u.nickname
                      }).Count();
                    // Applies the same hiding of anonymous authors as GetPosts, plus ForumName
                    // from the joined forum, since search results can span forums. Paging is
                    // 1-based and newest-first by post ID.
                    var list = po.Join(entities.Craftmen,
                        h => h.po.CraftmanID,
                    u => u.CraftmanID,
                      (h, u) => new
                      {
                          h.po.CraftBBSPostID,
                          h.po.ForumID,
                          ForumName = h.f.Title,
                          h.po.Title,
                          h.po.Content,
                          h.po.PostTime,
                          CraftmanID = h.po.IsAnonymous ? 0 : h.po.CraftmanID,
                          h.po.IsAnonymous,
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
                          Postor = h.po.IsAnonymous ? null : u.phonenumber,
                          CraftmanHeadExt = h.po.IsAnonymous ? null : u.HeadImgExtName,
                          CraftmanName = h.po.IsAnonymous ? "匿名" : u.nickname
                      })
                        .OrderByDescending(r => r.CraftBBSPostID)
                        .Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    return new
                    {
                        Code = 1,
                        Data = "成功",
                        TotalCount = totalCnt,
                        List = list.ToList()
                    };
                }
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Data = ex.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Data = ex.Message };
            }
        }
        /// <summary>
        /// 获取某个帖子的回复列表
        /// </summary>
        /// <param name="PostID">帖子ID</param>
        /// <param name="pageSize">页面大小</param>
        /// <param name="pageIndex">当前页码</param>
        /// <returns></returns>
        [HttpGet]
        public object GetReplys(int PostID, int pageSize, int pageIndex)
        {
            try
            {
                using (CommunityEntities entities = new CommunityEntities())
                {
                    // Selects every row whose ParentID is the given post, which are the rows Reply
                    // creates. Passing 0 would match all top-level posts instead.
                    var po = entities.CraftBBSPosts.Where(u => u.ParentID == PostID);
                    // The count uses the same Craftmen join as the page query, so replies without
                    // a matching craftsman row are excluded from both.
                    int totalCnt = po.Join(
                        entities.Craftmen, p => p.CraftmanID, u => u.CraftmanID,
                        (p, u) => new {
                            p.CraftBBSPostID,
                            p.ForumID,

                            p.Title,
                            p.Content,
                            p.PostTime,
                            p.CraftmanID,
                            p.IsAnonymous,
                            p.AgreeCnt,
                            p.LastAgreeMan,
                            p.Recommended,
                            p.RecommendTime,
                            p.ReplyCnt,
                            p.ParentID,

                            p.Img0FileName,
                            p.Img1FileName,
                            p.Img2FileName,
                            p.Img3FileName,
                            p.Img4FileName,
                            p.Img5FileName,
                            p.Img6FileName,
                            p.Img7FileName,
                            p.Img8FileName,
                            Postor = u.phonenumber,
                            CraftmanHeadExt = u.HeadImgExtName,
                            CraftmanName = p.IsAnonymous ? "匿名" : u.nickname
                        }).Count();
                    // Replies are ordered by PostTime ascending, so page 1 holds the oldest
                    // replies, unlike the newest-first order of GetPosts and Search.
                    var list = po.Join(
                        entities.Craftmen, p => p.CraftmanID, u => u.CraftmanID,
                        (p, u) => new {
                            p.CraftBBSPostID,
                            p.ForumID,

                            p.Title,
                            p.Content,
                            p.PostTime,
                            CraftmanID = p.IsAnonymous ? 0 : p.CraftmanID,
                            p.IsAnonymous,
                            p.AgreeCnt,
                            p.LastAgreeMan,
                            p.Recommended,
                            p.RecommendTime,
                            p.ReplyCnt,
                            p.ParentID,

                            p.Img0FileName,
                            p.Img1FileName,
                            p.Img2FileName,
                            p.Img3FileName,
                            p.Img4FileName,
                            p.Img5FileName,
                            p.Img6FileName,
                            p.Img7FileName,
                            p.Img8FileName,
                            Postor = p.IsAnonymous ? null : u.phonenumber,
                            CraftmanHeadExt = p.IsAnonymous ? null : u.HeadImgExtName,
                            CraftmanName = p.IsAnonymous ? "匿名" : u.nickname
                        })
                        .OrderBy(r => r.PostTime)
                        .Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    return new
                    {
                        Code = 1,
                        Data = "成功",
                        TotalCount = totalCnt,
                        List = list.ToList()
                    };
                }
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Data = ex.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Data = ex.Message };
            }
        }

        /// <summary>
        /// 获取推荐帖子, 最近推荐的在前
        /// </summary>
        /// <param name="Count">数量</param>
        /// <returns></returns>
        [HttpGet]
        public object GetRecommended(int Count)
        {
            try
            {
                using (CommunityEntities entities = new CommunityEntities())
                {
                    // Filters on the Recommended flag only, with no forum or ParentID condition,
                    // orders by RecommendTime with the newest first, and takes Count rows.
                    var list = entities.CraftBBSPosts.Where(u => u.Recommended).Join(
                        entities.Craftmen, p => p.CraftmanID, u => u.CraftmanID,
                        (p, u) => new {
                            p.CraftBBSPostID,
                            p.ForumID,

                            p.Title,
                            p.Content,
                            p.PostTime,
                            CraftmanID = p.IsAnonymous ? 0 : p.CraftmanID,
                            p.IsAnonymous,
                            p.AgreeCnt,
                            p.LastAgreeMan,
                            p.Recommended,
                            p.RecommendTime,
                            p.ReplyCnt,
                            p.ParentID,

                            p.Img0FileName,
                            p.Img1FileName,
                            p.Img2FileName,
                            p.Img3FileName,
                            p.Img4FileName,
                            p.Img5FileName,
                            p.Img6FileName,
                            p.Img7FileName,
                            p.Img8FileName,
                            Postor = p.IsAnonymous ? null : u.phonenumber,
                            CraftmanHeadExt = p.IsAnonymous ? null : u.HeadImgExtName,
                            CraftmanName = p.IsAnonymous ? "匿名" : u.nickname
                        })
                        .OrderByDescending(r => r.RecommendTime)
                        .Take(Count);
                    // There is no paging here, so the response has no TotalCount field.
                    return new
                    {
                        Code = 1,
                        Data = "成功",
                        List = list.ToList()
                    };
                }
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Data = ex.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Data = ex.Message };
            }
        }

        /// <summary>
        /// 获取帖子详情
        /// </summary>
        /// <param name="PostID">帖子ID</param>
        /// <returns></returns>
        [HttpGet]
        public object GetPost(int PostID)
        {
            try
            {
                using (CommunityEntities entities = new CommunityEntities())
                {
                    // Filters on the ID alone, so a reply's ID is accepted as well as a top-level
                    // post's.
                    var po = entities.CraftBBSPosts.Where(u => u.CraftBBSPostID == PostID);
                    // FirstOrDefault yields null both when the ID does not exist and when the
                    // post's CraftmanID has no Craftmen row, because the inner join drops such
                    // posts.
                    var detail = po.Join(entities.Craftmen,
                        p => p.CraftmanID,
                        u => u.CraftmanID,
                        (p, u) => new {
                            p.CraftBBSPostID,
                            p.ForumID,

                            p.Title,
                            p.Content,
                            p.PostTime,
                            CraftmanID = p.IsAnonymous ? 0 : p.CraftmanID,
                            p.IsAnonymous,
                            p.AgreeCnt,
                            p.LastAgreeMan,
                            p.Recommended,
                            p.RecommendTime,
                            p.ReplyCnt,
                            p.ParentID,

                            p.Img0FileName,
                            p.Img1FileName,
                            p.Img2FileName,
                            p.Img3FileName,
                            p.Img4FileName,
                            p.Img5FileName,
                            p.Img6FileName,
                            p.Img7FileName,
                            p.Img8FileName,
                            Postor = p.IsAnonymous ? null : u.phonenumber,
                            CraftmanHeadExt = p.IsAnonymous ? null : u.HeadImgExtName,
                            CraftmanName = p.IsAnonymous ? "匿名" : u.nickname
                        }).FirstOrDefault();
                    // This is a plain Exception, so the missing-post case reaches the general
                    // catch and comes back as code 0 with this message.
                    if (detail == null) throw new Exception("帖子不存在!");
                    // Detail carries the single post with the same anonymity handling as the list
                    // actions, which return List instead.
                    return new { Code = 1, Data = "成功", Detail = detail };
                }
            }
            catch (QuameRioException ex)
            {
                return new { Code = ex.Code, Data = ex.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, Data = ex.Message };
            }
        }
    }
}
