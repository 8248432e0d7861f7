/*
 * Serves admin pages over feedback records: a paged list, a detail view and a two-step delete. All
 * actions share the context in db, which lives as long as the controller and is released in
 * Dispose.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using CommunityBackend.Models;
using Webdiyer.WebControls.Mvc;

namespace CommunityBackend.Controllers
{
    public class FeedbacksController : Controller
    {
        private CommunityEntities db = new CommunityEntities();

        public ActionResult Index(int id = 1)
        {
            // Craftsman, merchant and user are eager-loaded for the view; ToList pulls every
            // feedback, so the ordering and paging on the next line run in memory.
            var feedbacks = db.Feedbacks.Include(f => f.Craftman).Include(f => f.Merchant).Include(f => f.User).ToList();
            // id is the 1-based page number, with ten rows per page: page 2 holds the 11th to 20th
            // feedbacks by descending FeedbackID.
            return View(feedbacks.OrderByDescending(f => f.FeedbackID).ToPagedList(id, 10));
        }

        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Feedback feedback = db.Feedbacks.Find(id);
            if (feedback == null)
            {
                return HttpNotFound();
            }
            return View(feedback);
        }
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Feedback feedback = db.Feedbacks.Find(id);
            if (feedback == null)
            {
                return HttpNotFound();
            }
            return View(feedback);
        }
        /// <summary>
        /// The GET Delete only shows the record. This POST shares its action name, requires an
        /// anti-forgery token, and removes the row before redirecting to the list.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            Feedback feedback = db.Feedbacks.Find(id);
            if (feedback == null)
            {
                return HttpNotFound();
            }
            db.Feedbacks.Remove(feedback);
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
