/*
 * Manages system messages for administrators and, after each successful create or edit, pushes the
 * saved message to whichever user, craftsman and merchant it references. Forms bind to
 * SystemMsgViewModal, and CreateSystemMsg turns the view model into an entity using the
 * controller's context. An exception from that step or from saving is shown on the form under
 * CustomErrorKey instead of propagating. Lists are paged ten at a time with the newest first, and
 * the details and delete pages load the three recipient references before rendering.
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
using CommunityBackend.Tool;
using Webdiyer.WebControls.Mvc;

namespace CommunityBackend.Controllers
{
    public class SystemMsgsController : Controller
    {
        private CommunityEntities db = new CommunityEntities();

        // GET: SystemMsgs
        public ActionResult Index(int id = 1)
        {
            // The id parameter is a page number, not a record key. Ordering by descending
            // SystemMsgID puts the highest IDs on page 1, and ToPagedList takes ten rows per page,
            // so id 3 shows rows 21 to 30.
            return View(db.SystemMsgs.OrderByDescending(sm => sm.SystemMsgID).ToPagedList(id, 10));
        }

        // GET: SystemMsgs/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            SystemMsg systemMsg = db.SystemMsgs.Find(id);
            if (systemMsg == null)
            {
                return HttpNotFound();
            }
            // The three references are loaded explicitly so the view can reach recipient data. Any
            // reference whose key is not set stays null.
            db.Entry(systemMsg).Reference(sm => sm.User).Load();
            db.Entry(systemMsg).Reference(sm => sm.Merchant).Load();
            db.Entry(systemMsg).Reference(sm => sm.Craftman).Load();
            return View(systemMsg);
        }

        // GET: SystemMsgs/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: SystemMsgs/Create
        // 为了防止“过多发布”攻击，请启用要绑定到的特定属性，有关 
        // 更多详细信息，请参阅 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "Title,Content,CraftPhonenum,MerPhonenum,UserPhonenum")] SystemMsgViewModal smvm)
        {

            try
            {
                if (ModelState.IsValid)
                {

                    SystemMsg systemMsg = smvm.CreateSystemMsg(db);

                    db.SystemMsgs.Add(systemMsg);
                    db.SaveChanges();

                    // The push runs only after the row is saved, so a failed save sends nothing.
                    // An exception thrown by the push itself is also caught below and shown on the
                    // form, although the message is already stored.
                    DoTheSystemMsgPush(systemMsg);
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError(SystemMsgViewModal.CustomErrorKey, ex.Message);
            }

            return View(smvm);
        }

        // GET: SystemMsgs/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            SystemMsg systemMsg = db.SystemMsgs.Find(id);
            if (systemMsg == null)
            {
                return HttpNotFound();
            }
            SystemMsgViewModal smvm = SystemMsgViewModal.CreateViewModal(systemMsg, db);
            return View(smvm);
        }

        // POST: SystemMsgs/Edit/5
        // 为了防止“过多发布”攻击，请启用要绑定到的特定属性，有关 
        // 更多详细信息，请参阅 http://go.microsoft.com/fwlink/?LinkId=317598。
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "SystemMsgID,Title,Content,CraftPhonenum,MerPhonenum,UserPhonenum")] SystemMsgViewModal smvm)
        {

            try
            {
                if (ModelState.IsValid)
                {

                    SystemMsg systemMsg = smvm.CreateSystemMsg(db);

                    // The entity built from the form is attached as Modified, so saving overwrites
                    // the row with that SystemMsgID with every mapped property. The push below is
                    // sent again on each edit.
                    db.Entry(systemMsg).State = EntityState.Modified;
                    db.SaveChanges();

                    DoTheSystemMsgPush(systemMsg);
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError(SystemMsgViewModal.CustomErrorKey, ex.Message);
            }

            return View(smvm);
        }

        // GET: SystemMsgs/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            SystemMsg systemMsg = db.SystemMsgs.Find(id);
            if (systemMsg == null)
            {
                return HttpNotFound();
            }
            db.Entry(systemMsg).Reference(sm => sm.User).Load();
            db.Entry(systemMsg).Reference(sm => sm.Merchant).Load();
            db.Entry(systemMsg).Reference(sm => sm.Craftman).Load();
            return View(systemMsg);
        }

        // POST: SystemMsgs/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            SystemMsg systemMsg = db.SystemMsgs.Find(id);
            if (systemMsg == null)
            {
                return HttpNotFound();
            }
            db.SystemMsgs.Remove(systemMsg);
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

        /// <summary>
        /// Each recipient ID is checked separately, so one message can reach a user, a craftsman
        /// and a merchant in the same call. A message with none of them set sends nothing.
        /// </summary>
        private void DoTheSystemMsgPush(SystemMsg systemMsg)
        {
            //如果是一般用户
            if (systemMsg.UserID != null)
            {
                User user = db.Users.Find(systemMsg.UserID);
                UMengPushTool.PushSystemMsgToUser(systemMsg, user);
            }
            //如果是工匠
            if (systemMsg.CraftmanID != null)
            {
                Craftman craftman = db.Craftmen.Find(systemMsg.CraftmanID);
                UMengPushTool.PushSystemMsgToCraftman(systemMsg, craftman);
            }
            //如果是商户
            if (systemMsg.MerchantID != null)
            {
                Merchant merchant = db.Merchants.Find(systemMsg.MerchantID);
                UMengPushTool.PushSystemMsgToMerchant(systemMsg, merchant);
            }

        }
    }
}
