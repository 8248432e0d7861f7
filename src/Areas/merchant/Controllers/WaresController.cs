/*
 * Lets a signed-in merchant list, search, view, create, edit and delete their own wares.
 * OnActionExecuting runs before each action and redirects anyone without the merchant claim to the
 * merchant login. Each action then finds the current merchant by matching the MobilePhone claim
 * against Merchants.phonenumber. Each ware lookup is also filtered by that MerchantID, so another
 * merchant's ware ID yields 404. All actions share one CommunityEntities context per controller
 * instance, and WareImageTool handles the uploaded or stored images around the database saves.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Transactions;
using System.Web;
using System.Web.Mvc;
using Webdiyer.WebControls.Mvc;

namespace CommunityBackend.Areas.merchant.Controllers
{
    public class WaresController : Controller
    {
        /// <summary>
        /// One context serves every query and save of this controller instance; Dispose releases
        /// it.
        /// </summary>
        private CommunityEntities db = new CommunityEntities();

        //
        // GET: /merchant/Wares/

        public ActionResult Index(int id=1)
        {
            // id is the page number, not a ware ID.
            Merchant CurMerchant = GetCurrentMerchant();
            ViewBag.WareTypeID = new SelectList(db.WareTypes, "WareTypeID", "WareTypeName");
            // Newest wares come first, and the ware type is loaded with each ware for the list
            // view.
            var source = db.Wares.Where(w => w.MerchantID == CurMerchant.MerchantID).Include(w => w.waretype)
                .OrderByDescending(w => w.WareID);
            // Ten per page, so page 3 shows wares 21 to 30 of this ordering.
            return View(
                source.ToPagedList(id,10)
                );
        }

        /// <summary>
        /// Filters are added only when given; with no keyword and no type, the result matches
        /// Index. A blank or whitespace-only keyword is ignored.
        /// </summary>
        public ActionResult Search(int id = 1, string kword = null, int? WareTypeID = null)
        {
            Merchant CurMerchant = GetCurrentMerchant();
            var source = db.Wares.Include("waretype").Where(w=>w.MerchantID == CurMerchant.MerchantID);
            if (!string.IsNullOrWhiteSpace(kword))
            {
                // Matches names containing the keyword anywhere in them.
                source = source.Where(w => w.WareName.Contains(kword));
            }

            if (WareTypeID.HasValue)
            {
                source = source.Where(w => w.WareTypeID == WareTypeID.Value);
            }

            ViewBag.WareTypeID = new SelectList(db.WareTypes, "WareTypeID", "WareTypeName");
            return View(
                source.OrderByDescending(w => w.WareID).ToPagedList(id, 10)
                );
        }

        //
        // GET: /merchant/Wares/Details/5

        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Merchant CurMerchant = GetCurrentMerchant();
            Ware ware = db.Wares.Include(w=>w.Merchant).Include(w=>w.waretype).Where(w=>w.WareID==id.Value && w.MerchantID == CurMerchant.MerchantID).FirstOrDefault();
            if (ware == null)
            {
                return HttpNotFound();
            }
            return View(ware);
        }

        //
        // GET: /merchant/Wares/Create

        public ActionResult Create()
        {
            ViewBag.WareTypeID = new SelectList(db.WareTypes, "WareTypeID", "WareTypeName");
            return View();
        }

        //
        // POST: /merchant/Wares/Create

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include="WareID,WareTypeID,Recommended,WareName,Brief,IsSpecialPrice,SpecialPrice,MarketPrice")]Ware ware)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // MerchantID, AddDate and RecommendDate are left out of Bind, so they are set
                    // here from the signed-in merchant and the server clock rather than from the
                    // form.
                    ware.MerchantID = GetCurrentMerchant().MerchantID;
                    ware.AddDate = DateTime.Now;
                    if (ware.Recommended)
                        ware.RecommendDate = ware.AddDate;
                    // The first SaveChanges inserts the ware before WareImageTool.SaveAs sees it.
                    // The second saves any changes SaveAs made to it. If anything throws before
                    // Complete, the database work in the scope is rolled back.
                    using (TransactionScope ts = new TransactionScope())
                    {
                        db.Wares.Add(ware);
                        db.SaveChanges();
                        WareImageTool.SaveAs(Request.Files, ware);
                        db.SaveChanges();
                        ts.Complete();
                    }
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown on the redisplayed form under the key "CustomError" instead
                // of an error page.
                ModelState.AddModelError("CustomError", ex.Message);
            }

            // The type dropdown is rebuilt with the posted type selected, because ViewBag does not
            // survive the post.
            ViewBag.WareTypeID = new SelectList(db.WareTypes, "WareTypeID", "WareTypeName", ware.WareTypeID);
            return View(ware);
        }

        //
        // GET: /merchant/Wares/Edit/5

        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Merchant CurMerchant = GetCurrentMerchant();
            Ware ware = db.Wares.Where(w => w.WareID == id.Value && w.MerchantID == CurMerchant.MerchantID).FirstOrDefault();
            if (ware == null)
            {
                return HttpNotFound();
            }

            ViewBag.WareTypeID = new SelectList(db.WareTypes, "WareTypeID", "WareTypeName", ware.WareTypeID);
            return View(ware);
        }

        //
        // POST: /merchant/Wares/Edit/5

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "WareID,WareTypeID,Recommended,WareName,Brief,IsSpecialPrice,SpecialPrice,MarketPrice")]Ware ware)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    Merchant CurMerchant = GetCurrentMerchant();
                    // The stored ware is reloaded, and only the form fields are copied onto it, so
                    // MerchantID and AddDate keep their stored values.
                    Ware dbWare = db.Wares.Where(w => w.WareID == ware.WareID && w.MerchantID == CurMerchant.MerchantID).FirstOrDefault();
                    dbWare.WareTypeID = ware.WareTypeID;
                    // A ware newly recommended takes the time as its recommendation date.
                    if (ware.Recommended && !dbWare.Recommended)
                        dbWare.RecommendDate = DateTime.Now;
                    // Unrecommending leaves RecommendDate unchanged; recommending it again later
                    // sets a new date.
                    dbWare.Recommended = ware.Recommended;
                    dbWare.WareName = ware.WareName;
                    dbWare.Brief = ware.Brief;
                    dbWare.IsSpecialPrice = ware.IsSpecialPrice;
                    dbWare.SpecialPrice = ware.SpecialPrice;
                    dbWare.MarketPrice = ware.MarketPrice;

                    // Images are applied to the stored ware, and both are saved by the one
                    // SaveChanges below, without a transaction scope.
                    WareImageTool.SaveAs(Request.Files, dbWare);

                    db.SaveChanges();
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("CustomError", ex.Message);
            }
            ViewBag.WareTypeID = new SelectList(db.WareTypes, "WareTypeID", "WareTypeName", ware.WareTypeID);
            return View(ware);
        }

        //
        // GET: /merchant/Wares/Delete/5

        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Merchant CurMerchant = GetCurrentMerchant();
            Ware ware = db.Wares.Include(w => w.Merchant).Include(w => w.waretype).Where(w => w.WareID == id.Value && w.MerchantID == CurMerchant.MerchantID).FirstOrDefault();
            if (ware == null)
            {
                return HttpNotFound();
            }
            return View(ware);
        }

        //
        // POST: /merchant/Wares/Delete/5

        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The POST shares the "Delete" URL with the confirmation page through ActionName. It
            // looks the ware up again by merchant so a posted ID cannot remove another merchant's
            // ware.
            Merchant CurMerchant = GetCurrentMerchant();
            Ware ware = db.Wares.Where(w => w.WareID == id && w.MerchantID == CurMerchant.MerchantID).FirstOrDefault();
            if (ware == null)
            {
                return HttpNotFound();
            }
            db.Wares.Remove(ware);
            db.SaveChanges();
            // Images are removed only after the row deletion is saved; if SaveChanges throws, they
            // are left alone.
            WareImageTool.Delete(ware);
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Every wares page is for a signed-in merchant; anyone else is sent to the merchant login.
        /// </summary>
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (!HttpContext.GetOwinContext().Authentication.User.HasClaim("UserType", "Merchant"))
            {
                // Setting Result stops the requested action from running.
                filterContext.Result = RedirectToAction("Login", "Account", new { area = "merchant" });
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Returns null when no merchant has the signed-in user's phone number, and queries the
        /// database on each call.
        /// </summary>
        private Merchant GetCurrentMerchant()
        {
            return db.Merchants.Where(m => m.phonenumber == Merphone).FirstOrDefault();
        }

        private string Merphone
        {
            get
            {
                // First throws if the signed-in user carries no MobilePhone claim; OnActionExecuting
                // lets only merchants, who carry it, reach the actions.
                return HttpContext.GetOwinContext().Authentication.User.Claims.Where(c => c.Type == System.Security.Claims.ClaimTypes.MobilePhone).First().Value;
            }
        }
    }
}
