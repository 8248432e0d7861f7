/*
 * Provides the MVC admin pages to list, view, create, edit and delete rolling messages, using one
 * CommunityEntities context per controller instance. GET actions look up a record by id and render
 * its view. POST actions are guarded by anti-forgery tokens and bind only RollingMsgID and
 * Caption. They stamp UpdateTime with the server clock, save, and redirect to Index. Stamping
 * UpdateTime on every create and edit moves that message to the front of the newest-first order
 * used by GetRollingMsgs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using CommunityBackend.Models;
using System.Data.Entity;

namespace CommunityBackend.Controllers
{
    public class RollingMsgsController : Controller
    {
        /// <summary>
        /// Created with the controller and released in Dispose, so every action in the request
        /// works on this one context.
        /// </summary>
        private CommunityEntities db = new CommunityEntities();

        // GET: /RollingMsgs/

        public ActionResult Index()
        {
            // Sorts by highest ID first, which is creation order, so an edit does not move a
            // message in this list.
            return View(db.RollingMsgs.OrderByDescending(rm => rm.RollingMsgID).ToList());
        }

        // GET: /RollingMsgs/Details/5

        public ActionResult Details(int? id)
        {
            // A missing id gives 400 Bad Request, and an id with no row gives 404.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            RollingMsg rollingmsg = db.RollingMsgs.Find(id);
            if (rollingmsg == null)
            {
                return HttpNotFound();
            }
            return View(rollingmsg);
        }

        // GET: /RollingMsgs/Create

        public ActionResult Create()
        {
            return View();
        }

        // POST: /RollingMsgs/Create

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "RollingMsgID,Caption")] RollingMsg rollingMsg)
        {
            if (ModelState.IsValid)
            {
                // UpdateTime is not in the Bind list, so its value always comes from the server
                // clock here and never from the form.
                rollingMsg.UpdateTime = DateTime.Now;
                db.RollingMsgs.Add(rollingMsg);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            return View(rollingMsg);
        }

        // GET: /RollingMsgs/Edit/5

        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            RollingMsg rollingmsg = db.RollingMsgs.Find(id);
            if (rollingmsg == null)
            {
                return HttpNotFound();
            }
            return View(rollingmsg);
        }

        // POST: /RollingMsgs/Edit/5

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include="RollingMsgID,Caption")] RollingMsg rollingMsg)
        {
            if (ModelState.IsValid)
            {
                rollingMsg.UpdateTime = DateTime.Now;

                // Attaches the object built from the form and marks it Modified, so SaveChanges
                // issues an UPDATE keyed by RollingMsgID without reloading the row first.
                db.Entry(rollingMsg).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(rollingMsg);
        }

        // GET: /RollingMsgs/Delete/5

        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            RollingMsg rollingmsg = db.RollingMsgs.Find(id);
            if (rollingmsg == null)
            {
                return HttpNotFound();
            }
            return View(rollingmsg);
        }

        // POST: /RollingMsgs/Delete/5

        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // ActionName routes the POST for Delete here. The row is looked up again, so a message
            // removed in the meantime yields 404.
            RollingMsg rollingmsg = db.RollingMsgs.Find(id);
            if (rollingmsg == null)
            {
                return HttpNotFound();
            }
            db.RollingMsgs.Remove(rollingmsg);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // The context is disposed only on explicit disposal, not from a finalizer.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
