/*
 * Serves admin pages that list, show, create, edit and delete member cards, plus a page that lists
 * the members holding one card. Every action works through one CommunityEntities context, which
 * the controller creates and disposes. Create and Edit store the card and then, when exactly one
 * file was uploaded, pass it with the card to MemberCardImageTool.SaveAs and save again. The
 * merchant drop-down is rebuilt each time a form is shown or shown again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CommunityBackend.Models;
using CommunityBackend.Tool;
using Webdiyer.WebControls.Mvc;

namespace CommunityBackend.Controllers
{
    public class MemberCardsController : Controller
    {
        /// <summary>
        /// One context per controller instance; Dispose releases it when the controller is
        /// disposed.
        /// </summary>
        private CommunityEntities db = new CommunityEntities();

        // GET: MemberCards
        public ActionResult Index(int id = 1)
        {
            // Here id is the page number, not a card id: cards are sorted newest first, ten per
            // page, so id=2 shows the 11th to 20th cards. Include loads each card's merchant in
            // the same query.
            return View(db.MemberCards.Include(m => m.Merchant).OrderByDescending(md => md.MemberCardID).ToPagedList(id, 10));
        }

        public ActionResult Subs(int? id)
        {
            // Lists the members on the given card, with their card and user loaded, newest member
            // first.
            return View(db.Members.Where(m => m.MemberCardID == id.Value).Include(m => m.MemberCard).Include(m => m.User).OrderByDescending(m => m.MemberID).ToList());
        }

        // GET: MemberCards/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            MemberCard memberCard = db.MemberCards.Find(id);
            if (memberCard == null)
            {
                return HttpNotFound();
            }
            // Find does not load the merchant, so the reference is loaded explicitly before the
            // view reads it.
            db.Entry(memberCard).Reference(mc => mc.Merchant).Load();
            return View(memberCard);
        }

        // GET: MemberCards/Create
        public ActionResult Create()
        {
            // Options show the merchant nickname and post MerchantID; the ViewBag key matches the
            // property name, so the view's drop-down binds to it.
            ViewBag.MerchantID = new SelectList(db.Merchants, "MerchantID", "nickname");
            return View();
        }

        // POST: MemberCards/Create
        // 為了防止“過多發布”攻擊，請啟用要繫結到的特定屬性，如需 
        // 詳細資訊，請參閱 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "MemberCardID,CardName,MerchantID,Eable,discount,SpecialService,OtherService,category")] MemberCard memberCard)
        {
            if (ModelState.IsValid)
            {
                // CreateDate is stamped on the server because the Bind list leaves it out.
                memberCard.CreateDate = DateTime.Now;
                
                db.MemberCards.Add(memberCard);
                // The card is stored before the upload is handled; the second SaveChanges then
                // persists what SaveAs changed on the card.
                db.SaveChanges();

                // No file, or more than one file, skips the image step entirely.
                if (Request.Files.Count == 1)
                {
                    MemberCardImageTool.SaveAs(Request.Files[0], memberCard);
                    db.SaveChanges();
                }

                return RedirectToAction("Index");
            }

            // On invalid input the form is redisplayed with the posted merchant preselected.
            ViewBag.MerchantID = new SelectList(db.Merchants, "MerchantID", "nickname", memberCard.MerchantID);
            return View(memberCard);
        }

        // GET: MemberCards/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            MemberCard memberCard = db.MemberCards.Find(id);
            if (memberCard == null)
            {
                return HttpNotFound();
            }
	        ViewBag.MerchantID = new SelectList(db.Merchants, "MerchantID", "nickname", memberCard.MerchantID);
            return View(memberCard);
        }

        // POST: MemberCards/Edit/5
        // 為了防止“過多發布”攻擊，請啟用要繫結到的特定屬性，如需 
        // 詳細資訊，請參閱 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "MemberCardID,CardName,MerchantID,CreateDate,Eable,discount,SpecialService,OtherService,category")] MemberCard memberCard)
        {
            if (ModelState.IsValid)
            {
                // The posted card is attached as modified, so all its properties are written from
                // the posted values, including CreateDate, which the Bind list accepts and the
                // edit form must send back.
                db.Entry(memberCard).State = EntityState.Modified;
                if (Request.Files.Count == 1)
                {
                    MemberCardImageTool.SaveAs(Request.Files[0], memberCard);
                    db.SaveChanges();
                }
                db.SaveChanges();
                return RedirectToAction("Index");
            }
	        ViewBag.MerchantID = new SelectList(db.Merchants, "MerchantID", "nickname", memberCard.MerchantID);
            return View(memberCard);
        }

        // GET: MemberCards/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            MemberCard memberCard = db.MemberCards.Find(id);
            if (memberCard == null)
            {
                return HttpNotFound();
            }
            // Loads the merchant for the confirmation view, as Details does.
            db.Entry(memberCard).Reference(mc => mc.Merchant).Load();
            return View(memberCard);
        }

        // POST: MemberCards/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // ActionName maps the POST Delete here, because a GET and a POST method with the same
            // int id parameter cannot share one C# name.
            MemberCard memberCard = db.MemberCards.Find(id);
            db.MemberCards.Remove(memberCard);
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
