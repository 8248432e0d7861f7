/*
 * Administers trade areas, each tied to a city by CityID, through MVC list, details, create, edit
 * and delete pages that share one context per controller instance. Pages needing a city picker get
 * the full city list in ViewBag.CityList, while the details and delete pages get the matching
 * city's name in ViewBag.CityName. POST actions bind TradeAreaID, TradeAreaName and CityID, then
 * save and redirect to the list when validation passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CommunityBackend.Models;

namespace CommunityBackend.Controllers
{
    public class TradeAreasController : Controller
    {
        private CommunityEntities db = new CommunityEntities();

        // GET: TradeAreas
        public ActionResult Index()
        {
            // Every city and every trade area are loaded, with no filtering or paging on either.
            ViewBag.CityList = db.Cities.ToList();
            return View(db.TradeAreas.ToList());
        }

        // GET: TradeAreas/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            TradeArea tradeArea = db.TradeAreas.Find(id);
            if (tradeArea == null)
            {
                return HttpNotFound();
            }

            // First throws InvalidOperationException when no city has the area's CityID. An area
            // whose city row is gone therefore raises an exception here rather than returning 404.
            ViewBag.CityName = db.Cities.Where(c => c.CityID == tradeArea.CityID).First().CityName;

            return View(tradeArea);
        }

        // GET: TradeAreas/Create
        public ActionResult Create()
        {
            ViewBag.CityList = db.Cities.ToList();

            return View();
        }

        // POST: TradeAreas/Create
        // 为了防止“过多发布”攻击，请启用要绑定到的特定属性，有关 
        // 更多详细信息，请参阅 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "TradeAreaID,TradeAreaName,CityID")] TradeArea tradeArea)
        {
            if (ModelState.IsValid)
            {
                db.TradeAreas.Add(tradeArea);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            // The city list is refilled before an invalid form is redisplayed, because ViewBag
            // values do not carry over from the earlier GET request.
            ViewBag.CityList = db.Cities.ToList();


            return View(tradeArea);
        }

        // GET: TradeAreas/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            TradeArea tradeArea = db.TradeAreas.Find(id);
            if (tradeArea == null)
            {
                return HttpNotFound();
            }

            ViewBag.CityList = db.Cities.ToList();

            return View(tradeArea);
        }

        // POST: TradeAreas/Edit/5
        // 为了防止“过多发布”攻击，请启用要绑定到的特定属性，有关 
        // 更多详细信息，请参阅 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "TradeAreaID,TradeAreaName,CityID")] TradeArea tradeArea)
        {
            if (ModelState.IsValid)
            {
                // Attaching the entity as Modified writes every bound field back to the row keyed
                // by TradeAreaID. An area can therefore move to another city in the same save.
                db.Entry(tradeArea).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.CityList = db.Cities.ToList();

            return View(tradeArea);
        }

        // GET: TradeAreas/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            TradeArea tradeArea = db.TradeAreas.Find(id);
            if (tradeArea == null)
            {
                return HttpNotFound();
            }

            ViewBag.CityName = db.Cities.Where(c => c.CityID == tradeArea.CityID).First().CityName;

            return View(tradeArea);
        }

        // POST: TradeAreas/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            TradeArea tradeArea = db.TradeAreas.Find(id);
            // A missing id returns 404 before Remove is reached.
            if (tradeArea == null)
            {
                return HttpNotFound();
            }
            db.TradeAreas.Remove(tradeArea);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// When disposing is true, the shared context is released along with the controller.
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
