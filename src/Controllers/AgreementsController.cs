/*
 * Lists agreement texts and lets their content be viewed and edited; no action creates or deletes
 * them. Records are looked up by their AgreementType value, and one CommunityEntities context per
 * controller is disposed with it.
 */
using CommunityBackend.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CommunityBackend.Controllers
{
    public class AgreementsController : Controller
    {
        private CommunityEntities db = new CommunityEntities();


        public ActionResult Index()
        {
            // Loads every agreement at once with no paging.
            return View(db.Agreements.ToList());
        }

        public ActionResult Details(AgreementType id)
        {
            // The AgreementType value from the route is passed straight to Find as the key.
            Agreement Agreement = db.Agreements.Find(id);
            if (Agreement == null)
            {
                return HttpNotFound();
            }
            return View(Agreement);
        }

        public ActionResult Edit(AgreementType id)
        {
            Agreement Agreement = db.Agreements.Find(id);
            if (Agreement == null)
            {
                return HttpNotFound();
            }
            return View(Agreement);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "AgreementType,Content")] Agreement agreement)
        {
            if (ModelState.IsValid)
            {
                // Only AgreementType and Content are bound, and marking the entity Modified
                // updates it by that key.
                db.Entry(agreement).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(agreement);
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
