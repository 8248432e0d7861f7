/*
 * Serves the admin pages for coupons: a paged list, plus create, edit and delete, all going
 * through the one CommunityEntities context this controller holds. Form pages put the merchants
 * into ViewBag.MerchantID for a drop-down. Each POST that fails validation rebuilds that list and
 * shows the form again. Edit and delete look the coupon up by the route id and return 400 when the
 * id is missing or 404 when no row matches.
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
    public class CouponsController : Controller
    {
        /// <summary>
        /// Created with each controller instance, so it lasts for one request and is released in
        /// Dispose.
        /// </summary>
        private CommunityEntities db = new CommunityEntities();

        // GET: Coupons
        public ActionResult Index(int id=1)
        {
            // Include loads each coupon's Merchant in the same query, so the list view can show it
            // without a query per row.
            var coupons = db.Coupons.Include(c => c.Merchant);
                // id is the page number and each page holds ten coupons, newest key first; for
                // example, id=3 gives the 21st to 30th coupons in descending CouponID order.
                return View(coupons.OrderByDescending(c => c.CouponID).ToPagedList(id, 10));
        }

        // GET: Coupons/Create
        public ActionResult Create()
        {
            // The ViewBag key matches the Coupon property name, so the drop-down's selected value
            // posts back into MerchantID.
            ViewBag.MerchantID = new SelectList(db.Merchants, "MerchantID", "nickname");
            return View();
        }

        // POST: Coupons/Create
        // 为了防止“过多发布”攻击，请启用要绑定到的特定属性，有关 
        // 更多详细信息，请参阅 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "CouponID,MerchantID,Sum,Count,UntilDate,category")] Coupon coupon)
        {
            if (ModelState.IsValid)
            {
                // CreateDate is not in the Bind list, so the server sets it here before the
                // insert.
                coupon.CreateDate = DateTime.Now;
                db.Coupons.Add(coupon);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            ViewBag.MerchantID = new SelectList(db.Merchants, "MerchantID", "nickname", coupon.MerchantID);
            return View(coupon);
        }

        // GET: Coupons/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Coupon coupon = db.Coupons.Find(id);
            if (coupon == null)
            {
                return HttpNotFound();
            }
            ViewBag.MerchantID = new SelectList(db.Merchants, "MerchantID", "nickname", coupon.MerchantID);
            return View(coupon);
        }

        // POST: Coupons/Edit/5
        // 为了防止“过多发布”攻击，请启用要绑定到的特定属性，有关 
        // 更多详细信息，请参阅 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "CouponID,MerchantID,Sum,Count,UntilDate,CreateDate,category")] Coupon coupon)
        {
            if (ModelState.IsValid)
            {
                // Marking the entity Modified writes every mapped column from the posted values,
                // so the form must send back CreateDate or the stored date is overwritten.
                db.Entry(coupon).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.MerchantID = new SelectList(db.Merchants, "MerchantID", "nickname", coupon.MerchantID);
            return View(coupon);
        }

        // GET: Coupons/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Coupon coupon = db.Coupons.Find(id);
            if (coupon == null)
            {
                return HttpNotFound();
            }
            // Loads the Merchant reference explicitly so the confirmation view can show it.
            db.Entry(coupon).Reference(mc => mc.Merchant).Load();
            return View(coupon);
        }

        // POST: Coupons/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // ActionName lets this POST share the Delete URL with the GET page; the coupon is
            // looked up again and a vanished row gives 404.
            Coupon coupon = db.Coupons.Find(id);
            if (coupon == null)
            {
                return HttpNotFound();
            }
            db.Coupons.Remove(coupon);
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
