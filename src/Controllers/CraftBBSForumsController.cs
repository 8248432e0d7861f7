/*
 * Provides the admin pages for forums: list, details, create, edit and delete, all through one
 * CommunityEntities context owned by the controller and disposed with it. The GET actions for
 * details, edit and delete share one pattern: a missing id gives 400, an id with no matching row
 * gives 404, and otherwise the forum is passed to its view. Each POST that passes validation saves
 * and then redirects to Index. When validation fails, the posted model goes back to the form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using CommunityBackend.Models;

namespace CommunityBackend.Controllers
{
    public class CraftBBSForumsController : Controller
    {
        private CommunityEntities db = new CommunityEntities();

        // GET: CraftBBSForums
        public ActionResult Index()
        {
            // Loads every forum in one unpaged list.
            return View(db.CraftBBSForums.ToList());
        }

        // GET: CraftBBSForums/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            CraftBBSForum craftBBSForum = db.CraftBBSForums.Find(id);
            if (craftBBSForum == null)
            {
                return HttpNotFound();
            }
            return View(craftBBSForum);
        }

        // GET: CraftBBSForums/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: CraftBBSForums/Create
        // 为了防止“过多发布”攻击，请启用要绑定到的特定属性，有关 
        // 更多详细信息，请参阅 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "CraftBBSForumID,Title,Brief")] CraftBBSForum craftBBSForum)
        {
            if (ModelState.IsValid)
            {
                db.CraftBBSForums.Add(craftBBSForum);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            return View(craftBBSForum);
        }

        // GET: CraftBBSForums/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            CraftBBSForum craftBBSForum = db.CraftBBSForums.Find(id);
            if (craftBBSForum == null)
            {
                return HttpNotFound();
            }
            return View(craftBBSForum);
        }

        // POST: CraftBBSForums/Edit/5
        // 为了防止“过多发布”攻击，请启用要绑定到的特定属性，有关 
        // 更多详细信息，请参阅 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "CraftBBSForumID,Title,Brief")] CraftBBSForum craftBBSForum)
        {
            if (ModelState.IsValid)
            {
                // Attaching as Modified updates every mapped column from the posted model, so
                // Title and Brief both overwrite the stored values and no read happens before the
                // update.
                db.Entry(craftBBSForum).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(craftBBSForum);
        }

        // GET: CraftBBSForums/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            CraftBBSForum craftBBSForum = db.CraftBBSForums.Find(id);
            if (craftBBSForum == null)
            {
                return HttpNotFound();
            }
            // Shows the forum on a confirmation page; the row is only removed by the POST below.
            return View(craftBBSForum);
        }

        // POST: CraftBBSForums/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // ActionName("Delete") routes this POST to the same URL as the GET confirmation page;
            // the C# name differs so both can exist side by side.
            CraftBBSForum craftBBSForum = db.CraftBBSForums.Find(id);
            db.CraftBBSForums.Remove(craftBBSForum);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the context and its connection when MVC disposes the controller after
                // the request.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
