/*
 * Gives create, read, update and delete pages for Remark records, binding each listed field from
 * the form. The list is paged with the newest RemarkID first, ten per page. Create and edit
 * validate the model, save, and redirect to Index. Deleting needs the GET confirmation page and
 * then a POST to DeleteConfirmed, which returns 404 if the row is already gone. No related
 * entities are loaded, so views see only the remark's own columns.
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
using Webdiyer.WebControls.Mvc;

namespace CommunityBackend.Controllers
{
    public class RemarksController : Controller
    {
        /// <summary>
        /// One context per controller instance, released in Dispose.
        /// </summary>
        private CommunityEntities db = new CommunityEntities();

        // GET: Remarks
        public ActionResult Index(int id = 1)
        {
            // id is the page number, so id = 2 shows the 11th to 20th newest remarks.
            return View(db.Remarks.OrderByDescending(r => r.RemarkID).ToPagedList(id, 10));
        }

        // GET: Remarks/Details/5
        public ActionResult Details(int? id)
        {
            // A missing id gives 400; an id with no matching row gives 404 below.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Remark remark = db.Remarks.Find(id);
            if (remark == null)
            {
                return HttpNotFound();
            }
            return View(remark);
        }

        // GET: Remarks/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: Remarks/Create
        // 为了防止“过多发布”攻击，请启用要绑定到的具体属性，有关 
        // 更多详细信息，请参阅 https://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "RemarkID,Type,BillID,ItemID,WareID,StoreID,PostTime,ServPhonenum,UserPhonenum,Rate,Content")] Remark remark)
        {
            // All eleven listed properties, RemarkID and PostTime included, come from the form;
            // nothing is set on the server before saving.
            if (ModelState.IsValid)
            {
                db.Remarks.Add(remark);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            return View(remark);
        }

        // GET: Remarks/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Remark remark = db.Remarks.Find(id);
            if (remark == null)
            {
                return HttpNotFound();
            }
            return View(remark);
        }

        // POST: Remarks/Edit/5
        // 为了防止“过多发布”攻击，请启用要绑定到的具体属性，有关 
        // 更多详细信息，请参阅 https://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "RemarkID,Type,BillID,ItemID,WareID,StoreID,PostTime,ServPhonenum,UserPhonenum,Rate,Content")] Remark remark)
        {
            if (ModelState.IsValid)
            {
                // Every mapped column is overwritten from the posted values, so the edit form has
                // to send all of them.
                db.Entry(remark).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(remark);
        }

        // GET: Remarks/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Remark remark = db.Remarks.Find(id);
            if (remark == null)
            {
                return HttpNotFound();
            }
            return View(remark);
        }

        // POST: Remarks/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // If the row was deleted between the confirmation page and this post, Find returns
            // null and the action answers 404.
            Remark remark = db.Remarks.Find(id);
            if (remark == null)
            {
                return HttpNotFound();
            }
            db.Remarks.Remove(remark);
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
