/*
 * Manages PreInfo posts, each linked to a PreInfoType through TypeID and each able to carry one
 * uploaded image. Lists show the newest PreInfoID first, ten per page. Create and edit take the
 * request's first uploaded file and pass it, with the entity it belongs to, to PreInfoImageTool.
 * The type drop-down for the create and edit forms travels in ViewBag.TypeID, so it is built again
 * on every path that returns a form view, failed validation included.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Transactions;
using System.Web;
using System.Web.Mvc;
using CommunityBackend.Models;
using CommunityBackend.Tool;
using Webdiyer.WebControls.Mvc;

namespace CommunityBackend.Controllers
{
    public class PreInfoesController : Controller
    {
        private CommunityEntities db = new CommunityEntities();

        // GET: PreInfoes
        public ActionResult Index(int id = 1)
        {
            // Include eager-loads the type so the list view can show type names without one query
            // per row.
            var preInfoes = db.PreInfoes.Include(p => p.type);
            // id is the 1-based page number: with 10 per page, id = 3 shows rows 21 to 30 in
            // descending PreInfoID order. The ordering comes first because LINQ to Entities needs
            // an ordered query before paging can skip rows.
            return View(preInfoes.OrderByDescending(i => i.PreInfoID).ToPagedList(id, 10));
        }

        // GET: PreInfoes/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            PreInfo preInfo = db.PreInfoes.Find(id);
            if (preInfo == null)
            {
                return HttpNotFound();
            }
            // Find does not load navigation properties, so the type is loaded explicitly for the
            // view.
            db.Entry(preInfo).Reference(pi => pi.type).Load();
            return View(preInfo);
        }

        // GET: PreInfoes/Create
        public ActionResult Create()
        {
            // The list uses the key TypeID, the same name as the bound property, and shows
            // PreInfoTypeName for each PreInfoTypeID value.
            ViewBag.TypeID = new SelectList(db.PreInfoTypes, "PreInfoTypeID", "PreInfoTypeName");
            return View();
        }

        // POST: PreInfoes/Create
        // 为了防止“过多发布”攻击，请启用要绑定到的具体属性，有关 
        // 更多详细信息，请参阅 https://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "PreInfoID,Title,Content,phonenumber,TypeID")] PreInfo preInfo)
        {
            if (ModelState.IsValid)
            {
                // PostTime is not in the Bind list, so it is set here to the server's local time.
                preInfo.PostTime = DateTime.Now;
                // Both SaveChanges calls run inside one transaction. If anything throws before
                // Complete, the scope rolls back the insert as well.
                using (TransactionScope ts = new TransactionScope())
                {
                    db.PreInfoes.Add(preInfo);
                    // The first save inserts the row and fills in any store-generated PreInfoID
                    // before the image tool gets the entity. The second save writes ImgExtName.
                    db.SaveChanges();
                    // An empty file name means the file input was left blank. The extension is
                    // stored without its dot, so "photo.jpg" gives "jpg".
                    if (Request.Files[0].FileName != "")
                    {
                        preInfo.ImgExtName = System.IO.Path.GetExtension(Request.Files[0].FileName).TrimStart('.');
                        PreInfoImageTool.SaveAs(Request.Files[0], preInfo);
                    }
                    db.SaveChanges();
                    ts.Complete();
                }
                return RedirectToAction("Index");
            }

            ViewBag.TypeID = new SelectList(db.PreInfoTypes, "PreInfoTypeID", "PreInfoTypeName", preInfo.TypeID);
            return View(preInfo);
        }

        // GET: PreInfoes/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            PreInfo preInfo = db.PreInfoes.Find(id);
            if (preInfo == null)
            {
                return HttpNotFound();
            }
            ViewBag.TypeID = new SelectList(db.PreInfoTypes, "PreInfoTypeID", "PreInfoTypeName", preInfo.TypeID);
            return View(preInfo);
        }

        // POST: PreInfoes/Edit/5
        // 为了防止“过多发布”攻击，请启用要绑定到的具体属性，有关 
        // 更多详细信息，请参阅 https://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "PreInfoID,Title,Content,phonenumber,PostTime,TypeID,ImgExtName")] PreInfo preInfo)
        {
            // Unlike Create, PostTime and ImgExtName are bound from the form. Because Modified
            // writes every column, a value the form does not send is saved as that property's
            // default.
            if (ModelState.IsValid)
            {
                db.Entry(preInfo).State = EntityState.Modified;
                // ImgExtName is changed after the entity is marked Modified, and it is still saved
                // because every property is already flagged.
                if (Request.Files[0].FileName != "")
                {
                    preInfo.ImgExtName = System.IO.Path.GetExtension(Request.Files[0].FileName).TrimStart('.');
                    PreInfoImageTool.SaveAs(Request.Files[0], preInfo);
                }
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.TypeID = new SelectList(db.PreInfoTypes, "PreInfoTypeID", "PreInfoTypeName", preInfo.TypeID);
            return View(preInfo);
        }

        // GET: PreInfoes/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            PreInfo preInfo = db.PreInfoes.Find(id);
            if (preInfo == null)
            {
                return HttpNotFound();
            }
            db.Entry(preInfo).Reference(pi => pi.type).Load();
            return View(preInfo);
        }

        // POST: PreInfoes/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            PreInfo preInfo = db.PreInfoes.Find(id);
            if (preInfo == null)
            {
                return HttpNotFound();
            }
            // Remove only stages the delete. The image tool runs next, and SaveChanges then
            // commits the row removal.
            db.PreInfoes.Remove(preInfo);
            PreInfoImageTool.Delete(preInfo);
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
