/*
 * Gives the administration pages for info types: list, view, create, edit and delete. The pattern
 * is the same as for news items but has no file handling and no ViewBag data. Each action works
 * through one context owned by the controller instance, and Dispose releases it.
 */
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using CommunityBackend.Models;

namespace CommunityBackend.Controllers
{
    public class InfoTypesController : Controller
    {
        /// <summary>
        /// Owned by this controller instance and disposed with it.
        /// </summary>
        private CommunityEntities db = new CommunityEntities();

        public ActionResult Index()
        {
            // Every info type is loaded at once; the list has no paging.
            return View(db.InfoTypes.ToList());

        }

        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            InfoType infotype = db.InfoTypes.Find(id);
            if (infotype == null)
            {
                return HttpNotFound();
            }
            return View(infotype);
        }

        public ActionResult Create()
        {
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "InfoTypeID,InfoTypeName")] InfoType infoType)
        {
            if (ModelState.IsValid)
            {
                db.InfoTypes.Add(infoType);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            return View(infoType);
        }

        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            InfoType infotype = db.InfoTypes.Find(id);
            if (infotype == null)
            {
                return HttpNotFound();
            }
            return View(infotype);
        }

        //
        // POST: /InfoTypes/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "InfoTypeID,InfoTypeName")] InfoType infoType)
        {
            if (ModelState.IsValid)
            {
                // Marking the entity Modified updates both bound columns from the posted values;
                // the row is matched by the posted InfoTypeID.
                db.Entry(infoType).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(infoType);
        }

        //
        // GET: /InfoTypes/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest); ;
            }
            InfoType infotype = db.InfoTypes.Find(id);
            if (infotype == null)
            {
                return HttpNotFound();
            }
            return View(infotype);
        }


        /// <summary>
        /// ActionName lets this POST share the /InfoTypes/Delete URL with the GET confirmation
        /// page, which has the same parameter list.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            InfoType infotype = db.InfoTypes.Find(id);
            db.InfoTypes.Remove(infotype);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// disposing is true for an explicit Dispose call, and only then is the context released.
        /// </summary>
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
