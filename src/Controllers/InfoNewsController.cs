/*
 * Serves the back-office list, detail, create, edit and delete pages for news items, each
 * optionally carrying one uploaded image. Every action uses the controller's single Entity
 * Framework context, which lives for one request and is released in Dispose. The GET actions load
 * a record or page and put lookup data for info types and communities in ViewBag. The POST actions
 * bind a restricted set of form fields, write through the context, and pass the first uploaded
 * file to InfoNewsImageTool, which works from the entity's values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using System.IO;
using System.Transactions;
using Webdiyer.WebControls.Mvc;
using CommunityBackend.Models;
using CommunityBackend.Tool;

namespace CommunityBackend.Controllers
{
    public class InfoNewsController : Controller
    {
        /// <summary>
        /// The context is owned by this controller instance; every action reads and writes through
        /// it, so entities found in one action stay tracked until SaveChanges or Dispose.
        /// </summary>
        private CommunityEntities db = new CommunityEntities();

        //
        // GET: /InfoNews/
        public ActionResult Index(int id = 1)
        {
            // Read without tracking because the list is only displayed.
            ViewBag.InfoTypes = db.InfoTypes.AsNoTracking().ToList();
            var infoNews = db.InfoNewses.Include(ins => ins.Community);
            return View(infoNews.OrderByDescending(i => i.InfoNewsID).ToPagedList(id, 10));
        }


        //
        // GET: /InfoNews/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            InfoNews infonews = db.InfoNewses.Find(id);
            if (infonews == null)
            {
                return HttpNotFound();
            }
            // The detail view shows names, not the raw foreign keys, so both are looked up here.
            ViewBag.InfoTypName = HtmlExtend.GetInfoTypeName(db,infonews.InfoTypeID);
            ViewBag.CommunityName = HtmlExtend.GetCommunityName(db, infonews.communityID);
            return View(infonews);
        }

        //
        // GET: /InfoNews/Create
        public ActionResult Create()
        {
            ViewBag.InfoTypes = HtmlExtend.GetInfoTypeList(db);
            ViewBag.Communities = HtmlExtend.GetCommunityList(db);
            return View();
        }

        //
        // POST: /InfoNews/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "InfoNewsID,Title,Content,phonenumber,InfoTypeID,communityID")] InfoNews infoNews)
        {
            if (ModelState.IsValid)
            {
                // PostTime is not in the Bind list, so the client cannot set it; the server clock
                // supplies it.
                infoNews.PostTime = DateTime.Now;
                // Both SaveChanges calls commit together only when Complete runs; an exception
                // before that leaves the scope uncompleted and the insert is rolled back.
                using (TransactionScope scope = new TransactionScope())
                {
                    db.InfoNewses.Add(infoNews);
                    // The row is saved before the image is handled, so the entity passed to the
                    // image tool already holds any values the store generated for it.
                    db.SaveChanges();
                    // An empty FileName means the form's file input was left blank; then
                    // ImgExtName stays unset and no image is saved.
                    if (Request.Files[0].FileName != "")
                    {
                        // The extension is kept without its dot, e.g. "photo.jpg" gives "jpg".
                        infoNews.ImgExtName = Path.GetExtension(Request.Files[0].FileName).TrimStart('.');
                        InfoNewsImageTool.SaveAs(Request.Files[0], infoNews);
                    }
                    // The second save writes the ImgExtName set above.
                    db.SaveChanges();
                    scope.Complete();
                }
                return RedirectToAction("Index");
            }

            // The dropdown data must be reloaded before the form is shown again, because ViewBag
            // does not survive the POST.
            ViewBag.InfoTypes = HtmlExtend.GetInfoTypeList(db);
            ViewBag.Communities = HtmlExtend.GetCommunityList(db);
            return View(infoNews);
        }

        //
        // GET: /InfoNews/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            InfoNews infoNews = db.InfoNewses.Find(id);
            if (infoNews == null)
            {
                return HttpNotFound();
            }
            ViewBag.InfoTypes = HtmlExtend.GetInfoTypeList(db);
            ViewBag.Communities = HtmlExtend.GetCommunityList(db);
            return View(infoNews);
        }

        //
        // POST: /InfoNews/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "InfoNewsID,Title,Content,phonenumber,PostTime,InfoTypeID,communityID,ImgExtName")] InfoNews infoNews)
        {
            if (ModelState.IsValid)
            {
                // Attaching as Modified writes every bound column, not only the changed ones.
                db.Entry(infoNews).State = EntityState.Modified;
                if (Request.Files[0].FileName != "")
                {
                    // A new upload replaces the stored extension; with no upload the posted
                    // ImgExtName is kept.
                    infoNews.ImgExtName = Path.GetExtension(Request.Files[0].FileName).TrimStart('.');
                    InfoNewsImageTool.SaveAs(Request.Files[0], infoNews);
                }
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.InfoTypes = HtmlExtend.GetInfoTypeList(db);
            ViewBag.Communities = HtmlExtend.GetCommunityList(db);
            return View(infoNews);
        }

        //
        // GET: /InfoNews/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            InfoNews infonews = db.InfoNewses.Find(id);
            if (infonews == null)
            {
                return HttpNotFound();
            }
            ViewBag.InfoTypName = HtmlExtend.GetInfoTypeName(db, infonews.InfoTypeID);
            ViewBag.CommunityName = HtmlExtend.GetCommunityName(db, infonews.communityID);
            return View(infonews);
        }

        //
        // POST: /InfoNews/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            InfoNews infonews = db.InfoNewses.Find(id);
            if (infonews == null)
            {
                return HttpNotFound();
            }
            // Remove only marks the row; the image tool runs next and the row is deleted at
            // SaveChanges.
            db.InfoNewses.Remove(infonews);
            InfoNewsImageTool.Delete(infonews);
            db.SaveChanges();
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
