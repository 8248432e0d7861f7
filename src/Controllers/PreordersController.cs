/*
 * Gives read-only admin views of Preorder records: a paged list, a search by user nickname and
 * status, and a details page. Each of these loads the related User and Mer.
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
    public class PreordersController : Controller
    {
        private CommunityEntities db = new CommunityEntities();

        // GET: Preorders
        public ActionResult Index(int id = 1)
        {
            var preorders = db.Preorders.Include(p => p.User).Include(p => p.Mer);
            return View(preorders.OrderByDescending(po => po.PreorderID).ToPagedList(id, 10));
        }

        /// <summary>
        /// Each filter is added to the query, which only runs when it is paged; a blank kword or a
        /// null status skips that filter. For example, kword "an" with PreorderStatus 2 lists
        /// orders whose user's nickname contains "an" and whose Status equals enum value 2, ten per
        /// page, newest first.
        /// </summary>
        public ActionResult Search(int id = 1, string kword = null, int? PreorderStatus = null)
        {
            var preorders = db.Preorders.Include(p => p.User).Include(p => p.Mer);
            if (!string.IsNullOrWhiteSpace(kword))
            {
                preorders = preorders.Where(po => po.User.nickname.Contains(kword));
            }
            if (PreorderStatus != null)
            {
                preorders = preorders.Where(po => po.Status == (Models.PreorderStatus)PreorderStatus.Value);
            }
            return View(preorders.OrderByDescending(po => po.PreorderID).ToPagedList(id, 10));
        }

        // GET: Preorders/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Preorder preorder = db.Preorders.Find(id);
            if (preorder == null)
            {
                return HttpNotFound();
            }
            // Find leaves navigation properties unloaded, so User and Mer are loaded explicitly
            // for the view.
            db.Entry(preorder).Reference(po => po.User).Load();
            db.Entry(preorder).Reference(po => po.Mer).Load();
            return View(preorder);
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
