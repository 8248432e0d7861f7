/*
 * Gives read-only admin views of RepairOrder records: a paged list, a search by the poster's
 * nickname and by status, and a details page. Each of these loads both Postor and Craftman.
 */
using System;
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
    public class RepairOrdersController : Controller
    {
        private CommunityEntities db = new CommunityEntities();

        // GET: RepairOrders
        public ActionResult Index(int id = 1)
        {
            // Both navigation properties are eager-loaded so the list can show them without extra
            // queries per row.
            var repairOrders = db.RepairOrders.Include(r => r.Postor).Include(r => r.Craftman);
            // id is the 1-based page number, with ten orders per page, newest RepairOrderID first.
            return View(repairOrders.OrderByDescending(ro => ro.RepairOrderID).ToPagedList(id, 10));
        }

        /// <summary>
        /// A blank kword and a null status leave the query unfiltered. Otherwise, kword "ab" with
        /// status 1 keeps orders whose Postor nickname contains "ab" and whose Status is enum value
        /// 1.
        /// </summary>
        public ActionResult Search(int id = 1, string kword = null, int? RepairOrderStatus = null)
        {
            var repairOrders = db.RepairOrders.Include(r => r.Postor).Include(r => r.Craftman);
            if (!string.IsNullOrWhiteSpace(kword))
            {
                repairOrders = repairOrders.Where(ro => ro.Postor.nickname.Contains(kword));
            }
            if (RepairOrderStatus != null)
            {
                repairOrders = repairOrders.Where(ro => ro.Status == (Models.RepairOrderStatus)RepairOrderStatus.Value);
            }
            return View(repairOrders.OrderByDescending(ro => ro.RepairOrderID).ToPagedList(id, 10));
        }

        // GET: RepairOrders/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            RepairOrder repairOrder = db.RepairOrders.Find(id);
            if (repairOrder == null)
            {
                return HttpNotFound();
            }
            // Find does not load navigation properties, so Postor and Craftman are loaded here
            // before the view uses them.
            db.Entry(repairOrder).Reference(ro => ro.Postor).Load();
            db.Entry(repairOrder).Reference(ro => ro.Craftman).Load();
            return View(repairOrder);
        }

        /// <summary>
        /// Disposes the controller's context along with the controller.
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
