/*
 * Manages forum posts for admins: a paged list, a filtered search, details, a recommend toggle and
 * delete. Every action uses the controller's single CommunityEntities context. The list and search
 * views get ViewBag.CraftBBSForumID, a forum drop-down that posts back under the same name Search
 * expects as its parameter, so the filter round-trips. The single-post pages load the post's Forum
 * and Poster references before rendering. A confirmed delete removes the row, then hands the
 * removed entity to CraftBBSPostImageTool.Delete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CommunityBackend.Models;
using Webdiyer.WebControls.Mvc;
using System.Net;
using CommunityBackend.Tool;

namespace CommunityBackend.Controllers
{
    public class CraftBBSPostsController : Controller
    {
        private CommunityEntities db = new CommunityEntities();

        // GET: CraftBBSPosts
        public ActionResult Index(int id=1)
        {
            ViewBag.CraftBBSForumID = new SelectList(db.CraftBBSForums, "CraftBBSForumID", "Title");
            // Both references are loaded in the same query so the paged list can show forum and
            // poster without extra queries.
            var craftBBSPosts = db.CraftBBSPosts.Include(c => c.Forum).Include(c => c.Poster);
            // Ten posts per page, newest key first; id is the page number.
            return View(craftBBSPosts.OrderByDescending(p => p.CraftBBSPostID).ToPagedList(id, 10));
        }

        /// <summary>
        /// Both filters are optional and are combined with AND; for example, kword="glue" with
        /// CraftBBSForumID=3 keeps only forum 3 posts whose Title contains "glue".
        /// </summary>
        public ActionResult Search(int id = 1,string kword = null,int? CraftBBSForumID = default(int?))
        {
            var craftBBSPosts = db.CraftBBSPosts.Include(c => c.Forum).Include(c => c.Poster);
            // A null, empty or whitespace keyword adds no title filter.
            if (!string.IsNullOrWhiteSpace(kword))
            {
                // Contains on the IQueryable is translated into a substring match in the database
                // query.
                craftBBSPosts = craftBBSPosts.Where(po => po.Title.Contains(kword));
            }
            if (CraftBBSForumID.HasValue)
            {
                craftBBSPosts = craftBBSPosts.Where(w => w.ForumID == CraftBBSForumID.Value);
            }
            // Rebuilt here so the search form's drop-down still renders on the results page.
            ViewBag.CraftBBSForumID = new SelectList(db.CraftBBSForums, "CraftBBSForumID", "Title");
            return View(craftBBSPosts.OrderByDescending(po=>po.CraftBBSPostID).ToPagedList(id,10));
        }

        // GET: CraftBBSPosts/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            CraftBBSPost craftBBSPost = db.CraftBBSPosts.Find(id);
            if (craftBBSPost == null)
            {
                return HttpNotFound();
            }
            db.Entry(craftBBSPost).Reference(p=>p.Forum).Load();
            db.Entry(craftBBSPost).Reference(p => p.Poster).Load();
            return View(craftBBSPost);
        }

        // GET: CraftBBSPosts/Recommend/5
        public ActionResult Recommend(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            CraftBBSPost craftBBSPost = db.CraftBBSPosts.Find(id);
            if (craftBBSPost == null)
            {
                return HttpNotFound();
            }
            db.Entry(craftBBSPost).Reference(p => p.Forum).Load();
            db.Entry(craftBBSPost).Reference(p => p.Poster).Load();
            return View(craftBBSPost);
        }

        // POST: CraftBBSPosts/Recommend/5
        // 为了防止“过多发布”攻击，请启用要绑定到的特定属性，有关 
        // 更多详细信息，请参阅 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Recommend([Bind(Include = "CraftBBSPostID,Recommended")] CraftBBSPost craftBBSPost)
        {
            // Only the id and the flag are bound; the tracked row is loaded and just the flag is
            // copied, so every other column keeps its stored value.
            CraftBBSPost post = db.CraftBBSPosts.Find(craftBBSPost.CraftBBSPostID);
            post.Recommended = craftBBSPost.Recommended;
            // RecommendTime is set only when the post is marked recommended; clearing the flag
            // leaves the earlier time in place.
            if (craftBBSPost.Recommended)
            {
                post.RecommendTime = DateTime.Now;
            }
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        // GET: CraftBBSPosts/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            CraftBBSPost craftBBSPost = db.CraftBBSPosts.Find(id);
            if (craftBBSPost == null)
            {
                return HttpNotFound();
            }
            db.Entry(craftBBSPost).Reference(p => p.Forum).Load();
            db.Entry(craftBBSPost).Reference(p => p.Poster).Load();
            return View(craftBBSPost);
        }

        // POST: CraftBBSPosts/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            CraftBBSPost craftBBSPost = db.CraftBBSPosts.Find(id);
            db.CraftBBSPosts.Remove(craftBBSPost);
            db.SaveChanges();
            // Runs after SaveChanges, so if the delete throws, this call is never made.
            CraftBBSPostImageTool.Delete(craftBBSPost);
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
