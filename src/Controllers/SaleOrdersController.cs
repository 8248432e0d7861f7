/*
 * Backs the admin pages for browsing sale orders: a paged list, a filtered search, one order's
 * details, and the line items of an order. The list and search queries eager-load the Postor
 * navigation so their views can show the poster. Both order by SaleOrderID descending before
 * paging ten per page, with id as the 1-based page number.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Data;
using System.Linq;
using Webdiyer.WebControls.Mvc;
using System.Web.Mvc;
using System.Data.Entity;

namespace CommunityBackend.Controllers
{
    public class SaleOrdersController : Controller
    {
        private CommunityEntities db = new CommunityEntities();
        //
        // GET: /SaleOrders/
        public ActionResult Index(int id = 1)
        {
            var SaleOrders = db.SaleOrders.Include(so => so.Postor);

            // ToPagedList needs an ordered query. For example, id 3 shows the 21st to 30th orders
            // of the descending list.
            return View(SaleOrders.OrderByDescending(so => so.SaleOrderID).ToPagedList(id, 10));
        }

        public ActionResult Subs(int SaleOrderID)
        {
            var details = db.SaleOrderDetails.Include(d => d.Ware);
            // Each detail's Ware is included. An unknown SaleOrderID gives an empty list rather
            // than 404.
            return View(details.Where(d => d.SaleOrderID == SaleOrderID).ToList());
        }

        public ActionResult Search(int id = 1, string kword = null, int? SaleOrderStatus = null)
        {
            var SaleOrders = db.SaleOrders.Include(so => so.Postor);

            // A blank or whitespace-only kword skips the nickname filter. When both filters are
            // given, they combine with AND.
            if (!string.IsNullOrWhiteSpace(kword))
            {
                SaleOrders = SaleOrders.Where(so => so.Postor.nickname.Contains(kword));
            }
            if (SaleOrderStatus != null)
            {
                // The nullable int is cast to the SaleOrderStatus enum so it can be compared with
                // the Status column in the query.
                SaleOrders = SaleOrders.Where(so => so.Status == (Models.SaleOrderStatus)SaleOrderStatus.Value);
            }
            return View(SaleOrders.OrderByDescending(so => so.SaleOrderID).ToPagedList(id, 10));
        }

        //
        // GET: /SaleOrders/Details/5

        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            SaleOrder saleorder = db.SaleOrders.Find(id);
            if (saleorder == null)
            {
                return HttpNotFound();
            }
            // Find cannot take Include, so the Postor reference is loaded explicitly before the
            // view reads it.
            db.Entry(saleorder).Reference(so => so.Postor).Load();
            return View(saleorder);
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
