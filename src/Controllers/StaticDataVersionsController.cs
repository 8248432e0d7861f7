/*
 * Administers StaticDataVersion records through MVC list, details, create, edit and delete pages
 * that share one context per controller instance. GET actions answer 400 when the id is absent and
 * 404 when no row matches. POST actions bind only VersionID and Comment, save and redirect to the
 * list when validation passes, and otherwise redisplay the form with the posted values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CommunityBackend.Models;

namespace CommunityBackend.Controllers
{
    public class StaticDataVersionsController : Controller
    {
        /// <summary>
        /// Entities found through this context stay tracked until Dispose releases it when the
        /// controller ends.
        /// </summary>
        private CommunityEntities db = new CommunityEntities();

        // GET: StaticDataVersions
        public ActionResult Index()
        {
            // The highest VersionID comes first, so the largest key appears at the top of the
            // list.
            return View(db.StaticDataVersions.OrderByDescending(sdv => sdv.VersionID).ToList());
        }

        // GET: StaticDataVersions/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            StaticDataVersion staticDataVersion = db.StaticDataVersions.Find(id);
            if (staticDataVersion == null)
            {
                return HttpNotFound();
            }
            return View(staticDataVersion);
        }

        // GET: StaticDataVersions/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: StaticDataVersions/Create
        // 为了防止“过多发布”攻击，请启用要绑定到的特定属性，有关 
        // 更多详细信息，请参阅 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "VersionID,Comment")] StaticDataVersion staticDataVersion)
        {
            if (ModelState.IsValid)
            {
                db.StaticDataVersions.Add(staticDataVersion);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            return View(staticDataVersion);
        }

        // GET: StaticDataVersions/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            StaticDataVersion staticDataVersion = db.StaticDataVersions.Find(id);
            if (staticDataVersion == null)
            {
                return HttpNotFound();
            }
            return View(staticDataVersion);
        }

        // POST: StaticDataVersions/Edit/5
        // 为了防止“过多发布”攻击，请启用要绑定到的特定属性，有关 
        // 更多详细信息，请参阅 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "VersionID,Comment")] StaticDataVersion staticDataVersion)
        {
            if (ModelState.IsValid)
            {
                // The posted object is attached as Modified without being loaded first.
                // SaveChanges therefore writes all of its mapped properties to the row with the
                // same VersionID, taking each value as the binder left it.
                db.Entry(staticDataVersion).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(staticDataVersion);
        }

        // GET: StaticDataVersions/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            StaticDataVersion staticDataVersion = db.StaticDataVersions.Find(id);
            if (staticDataVersion == null)
            {
                return HttpNotFound();
            }
            return View(staticDataVersion);
        }

        // POST: StaticDataVersions/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // This POST shares the Delete route with the GET confirmation page through ActionName.
            // The anti-forgery attribute requires the token that the confirmation form posts back.
            StaticDataVersion staticDataVersion = db.StaticDataVersions.Find(id);
            db.StaticDataVersions.Remove(staticDataVersion);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// When disposing is true, the shared context is freed before the base class cleans up.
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
