/*
 * Lets the admin edit the one store identified by Merchant.SelfMerchantID. The GET shows that
 * merchant with a service-type dropdown. The POST copies chosen form fields onto the tracked
 * entity and, if a file was uploaded, saves a banner through MerchantBannerTool. It then saves and
 * passes the entity to db.ReplaceMerchantInMemory. Because that call comes after SaveChanges, the
 * in-memory copy is replaced only once the save has succeeded.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using System.Web.Mvc;


namespace CommunityBackend.Controllers
{
    public class SelfStoreController : Controller
    {
        private CommunityEntities db = new CommunityEntities();

        //
        // GET: /SelfStore/Edit
        public ActionResult Edit()
        {
            // The id comes from Merchant.SelfMerchantID, not the URL, so this page only ever edits
            // that one record.
            Merchant merchant = db.Merchants.Find(Merchant.SelfMerchantID);
            if (merchant == null)
            {
                return HttpNotFound();
            }
            ViewBag.ServiceTypeID = new SelectList(db.ServiceTypes, "ServiceTypeID", "ServiceTypeName", merchant.ServiceTypeID);
            return View(merchant);
        }

        //
        // POST: /SelfStore/Edit
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include="MerchantID,phonenumber,longitude,latitude,Brief,ServiceTypeID,StoreName,OpenRange,address")] Merchant merchant)
        {
            if (ModelState.IsValid)
            {
                // Loads the tracked row and copies fields onto it instead of attaching the posted
                // object. As a result, the posted MerchantID is ignored, and phonenumber is bound
                // but not copied.
                Merchant modifyingMch = db.Merchants.Find(Merchant.SelfMerchantID);
                modifyingMch.longitude = merchant.longitude;
                modifyingMch.latitude = merchant.latitude;
                modifyingMch.Brief = merchant.Brief;
                modifyingMch.ServiceTypeID = merchant.ServiceTypeID;
                modifyingMch.StoreName = merchant.StoreName;
                modifyingMch.OpenRange = merchant.OpenRange;
                modifyingMch.address = merchant.address;
                // Only the first uploaded file is used, and an empty upload leaves the banner
                // fields unchanged. The extension is stored without its dot, so banner.png gives
                // png.
                if (Request.Files.Count > 0 && Request.Files[0].ContentLength > 0)
                {
                    modifyingMch.BannerImgExtName = System.IO.Path.GetExtension(Request.Files[0].FileName).TrimStart('.');
                    MerchantBannerTool.SaveAs(Request.Files[0], modifyingMch);
                }
                db.SaveChanges();
                db.ReplaceMerchantInMemory(modifyingMch);
                return RedirectToAction("RunInfo", "Home");
            }
            // ViewBag does not persist between requests, so the dropdown must be rebuilt before
            // the form is shown again with its validation errors.
            ViewBag.ServiceTypeID = new SelectList(db.ServiceTypes, "ServiceTypeID", "ServiceTypeName", merchant.ServiceTypeID);
            return View(merchant);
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
