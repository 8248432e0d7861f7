/*
 * Gives administrators list, details, create, edit and delete pages for PreInfoType records
 * through one CommunityEntities context per controller instance. Each GET action that takes an id
 * checks it, loads the row with Find and renders a view. Each POST action validates the bound
 * model and writes through the context, then either redirects to Index or shows the form again
 * with its errors. Deleting takes two requests: the GET Delete page shows the record, and its form
 * posts to DeleteConfirmed.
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
    public class PreInfoTypesController : Controller
    {
        /// <summary>
        /// The context is created with the controller and released in Dispose, so every action in a
        /// request uses the same one.
        /// </summary>
        private CommunityEntities db = new CommunityEntities();

        // GET: PreInfoTypes
        public ActionResult Index()
        {
            // Loads every type with no paging or ordering, in whatever order the database returns
            // them.
            return View(db.PreInfoTypes.ToList());
        }

        // GET: PreInfoTypes/Details/5
        public ActionResult Details(int? id)
        {
            // A missing id, such as /PreInfoTypes/Details with no last segment, gives 400; an id
            // that matches no row gives 404 below.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            PreInfoType preInfoType = db.PreInfoTypes.Find(id);
            if (preInfoType == null)
            {
                return HttpNotFound();
            }
            return View(preInfoType);
        }

        // GET: PreInfoTypes/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: PreInfoTypes/Create
        // 为了防止“过多发布”攻击，请启用要绑定到的具体属性，有关 
        // 更多详细信息，请参阅 https://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "PreInfoTypeID,PreInfoTypeName")] PreInfoType preInfoType)
        {
            // Only PreInfoTypeID and PreInfoTypeName are bound. If validation fails, nothing is
            // saved and the posted values are shown again.
            if (ModelState.IsValid)
            {
                db.PreInfoTypes.Add(preInfoType);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            return View(preInfoType);
        }

        // GET: PreInfoTypes/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            PreInfoType preInfoType = db.PreInfoTypes.Find(id);
            if (preInfoType == null)
            {
                return HttpNotFound();
            }
            return View(preInfoType);
        }

        // POST: PreInfoTypes/Edit/5
        // 为了防止“过多发布”攻击，请启用要绑定到的具体属性，有关 
        // 更多详细信息，请参阅 https://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "PreInfoTypeID,PreInfoTypeName")] PreInfoType preInfoType)
        {
            if (ModelState.IsValid)
            {
                // Attaching the posted entity as Modified updates every mapped column from the
                // posted values without reading the row first.
                db.Entry(preInfoType).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(preInfoType);
        }

        // GET: PreInfoTypes/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            PreInfoType preInfoType = db.PreInfoTypes.Find(id);
            if (preInfoType == null)
            {
                return HttpNotFound();
            }
            return View(preInfoType);
        }

        // POST: PreInfoTypes/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // ActionName("Delete") lets the GET and POST share one URL while their C# signatures
            // differ.
            PreInfoType preInfoType = db.PreInfoTypes.Find(id);
            db.PreInfoTypes.Remove(preInfoType);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Disposes the context when MVC disposes the controller.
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
