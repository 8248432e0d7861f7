/*
 * Serves paged list, detail, create, edit and delete pages for advert records, each linked to a
 * merchant and carrying an uploaded banner whose file extension is stored on the record. Every
 * POST that receives a file checks it with IsImageFile before anything is written, and
 * ADBannerTool handles the banner file alongside each database change. One CommunityEntities
 * context serves all actions of a controller instance and is released in Dispose.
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
using System.IO;
using CommunityBackend.Tool;
using System.Transactions;
using Webdiyer.WebControls.Mvc;

namespace CommunityBackend.Controllers
{
    public class AdvartsController : Controller
    {
        private CommunityEntities db = new CommunityEntities();

        /// <summary>
        /// The id parameter is the page number, not a record key: adverts are sorted newest
        /// AdvartID first, ten per page, with Merchant loaded in the same query for the list view.
        /// </summary>
        public ActionResult Index(int id = 1)
        {
            return View(db.Advarts.Include(a => a.Merchant).OrderByDescending(ad=>ad.AdvartID).ToPagedList(id,10));
        }

        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Advart advart = db.Advarts.Find(id);
            if (advart == null)
            {
                return HttpNotFound();
            }
            // Loads the related Merchant explicitly so the view can show it; Find alone returns
            // only the advert row.
            db.Entry(advart).Reference(ad => ad.Merchant).Load();
            return View(advart);
        }

        public ActionResult Create()
        {
            ViewBag.MerchantID = new SelectList(db.Merchants, "MerchantID", "nickname");
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "AdvartID,Title,MerchantID")] Advart advart)
        {
            // Only the first posted file is examined; an empty file field gives ContentLength 0
            // and skips the check.
            if (Request.Files.Count > 0 && Request.Files[0].ContentLength > 0 && !IsImageFile(Request.Files[0]))
            {
                ModelState.AddModelError("", "Please upload an image file.");
            }
            // A post without a file is never saved here; it falls through and shows the form
            // again.
            if (ModelState.IsValid && Request.Files.Count>0 && Request.Files[0].ContentLength > 0)
            {
                // TrimStart drops the leading dot; a file name with no extension gives an empty
                // string here.
                advart.BannerExtName = Path.GetExtension(Request.Files[0].FileName).TrimStart('.');
               
                // If ADBannerTool.SaveAs throws, Complete is never reached, so the inserted row is
                // rolled back when the scope is disposed.
                using (TransactionScope ts = new TransactionScope())
                {
                    db.Advarts.Add(advart);
                    db.SaveChanges();
                    // Runs after SaveChanges, so advart already holds the values as saved when it
                    // reaches ADBannerTool.
                    ADBannerTool.SaveAs(Request.Files[0], advart);
                    ts.Complete();
                }
                return RedirectToAction("Index");
            }

            ViewBag.MerchantID = new SelectList(db.Merchants, "MerchantID", "nickname", advart.MerchantID);
            return View(advart);
        }

        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Advart advart = db.Advarts.Find(id);
            if (advart == null)
            {
                return HttpNotFound();
            }
            ViewBag.MerchantID = new SelectList(db.Merchants, "MerchantID", "nickname", advart.MerchantID);
            return View(advart);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "AdvartID,Title,MerchantID,BannerExtName")] Advart advart)
        {
            if (Request.Files.Count > 0 && Request.Files[0].ContentLength > 0 && !IsImageFile(Request.Files[0]))
            {
                ModelState.AddModelError("", "Please upload an image file.");
            }
            // BannerExtName is bound from the form, so with no new file the posted value is kept.
            if (ModelState.IsValid)
            {
                if (Request.Files.Count > 0 && Request.Files[0].ContentLength > 0)
                {
                    advart.BannerExtName = Path.GetExtension(Request.Files[0].FileName).TrimStart('.');
                    // The file is written before SaveChanges, outside any transaction.
                    ADBannerTool.SaveAs(Request.Files[0], advart);
                }
                // Marking the whole entity Modified writes every mapped column from the posted
                // values.
                db.Entry(advart).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.MerchantID = new SelectList(db.Merchants, "MerchantID", "nickname", advart.MerchantID);
            return View(advart);
        }

        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Advart advart = db.Advarts.Find(id);
            if (advart == null)
            {
                return HttpNotFound();
            }
            db.Entry(advart).Reference(ad => ad.Merchant).Load();
            return View(advart);
        }

        /// <summary>
        /// ActionName lets this POST share the Delete URL with the GET confirmation page.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            Advart advart = db.Advarts.Find(id);
            if (advart == null)
            {
                return HttpNotFound();
            }
            db.Advarts.Remove(advart);
            db.SaveChanges();
            // The file is removed only after the row is gone.
            ADBannerTool.Delete(advart);
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Judges by the file name's extension, not the bytes: "a.PNG" maps to image/png and
        /// passes, while an unknown extension maps to a non-image type and is rejected.
        /// </summary>
        private static bool IsImageFile(HttpPostedFileBase file)
        {
            return MimeMapping.GetMimeMapping(file.FileName).StartsWith("image/", StringComparison.OrdinalIgnoreCase);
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
