/*
 * Serves membership actions for users identified by phone number: joining a member card, quitting
 * a membership, listing enabled cards the user has not joined, listing joined cards of one
 * category, and fetching a single card. Each action opens its own CommunityEntities context in a
 * using block and disposes it before returning. Each action catches any exception thrown inside it
 * and answers with an anonymous object, code 1 with data "成功" on success or code 0 with the
 * exception message on failure. The card queries left-join Merchants, so a card whose merchant row
 * is missing is still returned with null merchant fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using CommunityBackend.Models;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Data.Entity;

namespace CommunityBackend.Controllers
{
    public class MemberController : ApiController
    {
        /// <summary>
        /// Created with each controller instance and disposed in Dispose; the actions below declare
        /// their own local contexts, which shadow this field.
        /// </summary>
        CommunityEntities db = new CommunityEntities();


        [HttpGet]
        public object JoinAsMember(string phonenum, int MemberCardID)
        {
                    try
                    {
                        using (CommunityEntities db = new CommunityEntities())
                        {
                            // The card comes from db.GetMemberCard and the owner ID from
                            // db.GetUser; any exception from these lookups or from Member.Create
                            // lands in the catch below and is returned as code 0.
                            Member member = Member.Create(db.GetMemberCard(MemberCardID), db.GetUser(phonenum).UserID);
                            db.Members.Add(member);
                            // Nothing is persisted until this call; if it throws, the catch
                            // reports the failure with the exception's message.
                            db.SaveChanges();
                            return new
                            {
                                code = 1,
                                data = "成功"
                            };
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are reported in the response body rather than as an HTTP error
                        // status, so clients must check code.
                        return new
                        {
                            code = 0,
                            data = e.Message
                        };
                    }
        }


        [HttpGet]
        public object QuitFromMember(int MemberID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // The member is loaded through this same context because Remove only works on
                    // an entity tracked by the context that removes it.
                    Member member = db.GetMember(MemberID);
                    db.Members.Remove(member);
                    db.SaveChanges();
                    return new
                    {
                        code = 1,
                        data = "成功"
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    code = 0,
                    data = e.Message
                };
            }
        }

        /// <summary>
        /// This action has no [HttpGet] attribute; Web API's naming convention still maps a method
        /// whose name starts with Get to GET.
        /// </summary>
        public object GetAllMemberCards(string phonenum)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    int userID = db.GetUser(phonenum).UserID;
                    // The joined card IDs are pulled into a list first so the Contains in the next
                    // query can be translated to a SQL IN list; for example, a user who has joined
                    // cards 3 and 7 gets [3, 7], and those two cards are left out.
                    var memberCardIDs = (from m in db.Members where m.UserID == userID select m.MemberCardID).ToList();

                    // Keeps only cards with Eable set that the user has not joined, attaches the
                    // merchant through a left join, and sorts by MemberCardID descending, so
                    // higher IDs come first.
                    var cards =
                        (from m in db.MemberCards
                         where m.Eable == true && !memberCardIDs.Contains(m.MemberCardID)
                         join s in db.Merchants
                         on m.MerchantID equals s.MerchantID
                         into JoinedMemberCards
                         from s in JoinedMemberCards.DefaultIfEmpty()
                         select
                         new
                         {
                             MemberCardID = m.MemberCardID,
                             CardName = m.CardName,
                             MerchantID = m.MerchantID,
                             CreateDate = m.CreateDate,
                             Eable = m.Eable,
                             discount = m.discount,
                             SpecialService = m.SpecialService,
                             OtherService = m.OtherService,
                             category = m.category,
                             Merchant = s.phonenumber != null ?  s.phonenumber : null,
                             MerchantHeadExt = s.HeadImgExtName != null ?  s.HeadImgExtName : null,
                             MerchantBannerExt = s.BannerImgExtName != null ? s.BannerImgExtName: null,
                             MerchantName = s.nickname != null ? s.nickname : null,
                             StoreName = s.StoreName != null ? s.StoreName : null
                         }).OrderByDescending(m => m.MemberCardID);
                    return new
                    {
                        code = 1,
                        data = "成功",
                        cards = cards.ToList()
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    code = 0,
                    data = e.Message
                };
            }
        }



        /// <summary>
        /// 用户已加入的某类会员卡, with the MemberID to quit by
        /// </summary>
        public object GetMemberCardsByUser(string phonenum, int Category)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    // The phone number is resolved to a UserID first, and the query below filters
                    // memberships by it.
                    int userID = db.GetUser(phonenum).UserID;
                    // Memberships are inner-joined to their cards, so a membership without a
                    // matching card row is dropped. The int Category is cast to
                    // MemberCardCategory, so 2 selects whatever category has value 2. There is no
                    // Eable filter here, so disabled cards the user already holds still appear.
                    // The result is sorted by MemberID descending.
                    var cards =
                        (from mb in db.Members
                         where mb.UserID == userID
                         join m in db.MemberCards on mb.MemberCardID equals m.MemberCardID
                         where m.category == (MemberCardCategory)Category
                         join s in db.Merchants
                         on m.MerchantID equals s.MerchantID
                         into JoinedMemberCards
                         from s in JoinedMemberCards.DefaultIfEmpty()
                         select
                         new
                         {
                             // MemberID identifies the membership itself, which is the value
                             // QuitFromMember takes.
                             MemberID = mb.MemberID,
                             JoinDate = mb.JoinDate,
                             MemberCardID = m.MemberCardID,
                             CardName = m.CardName,
                             MerchantID = m.MerchantID,
                             Eable = m.Eable,
                             discount = m.discount,
                             SpecialService = m.SpecialService,
                             OtherService = m.OtherService,
                             category = m.category,
                             Merchant = s.phonenumber != null ? s.phonenumber : null,
                             MerchantHeadExt = s.HeadImgExtName != null ? s.HeadImgExtName : null,
                             MerchantBannerExt = s.BannerImgExtName != null ? s.BannerImgExtName : null,
                             MerchantName = s.nickname != null ? s.nickname : null,
                             StoreName = s.StoreName != null ? s.StoreName : null
                         }).OrderByDescending(m => m.MemberID);
                    return new
                    {
                        code = 1,
                        data = "成功",
                        cards = cards.ToList()
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    code = 0,
                    data = e.Message
                };
            }
        }

        public object GetMemberCard(int MemberCardID)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    // Uses the same merchant left join as the other card queries; FirstOrDefault
                    // yields null when no card has this ID.
                    var card =
                        (from m in db.MemberCards
                         where m.MemberCardID == MemberCardID
                         join s in db.Merchants
                         on m.MerchantID equals s.MerchantID
                         into JoinedMemberCards
                         from s in JoinedMemberCards.DefaultIfEmpty()
                         select
                         new
                         {
                             MemberCardID = m.MemberCardID,
                             CardName = m.CardName,
                             MerchantID = m.MerchantID,
                             CreateDate = m.CreateDate,
                             Eable = m.Eable,
                             discount = m.discount,
                             SpecialService = m.SpecialService,
                             OtherService = m.OtherService,
                             category = m.category,
                             Merchant = s.phonenumber != null ? s.phonenumber : null,
                             MerchantHeadExt = s.HeadImgExtName != null ? s.HeadImgExtName : null,
                             MerchantBannerExt = s.BannerImgExtName != null ? s.BannerImgExtName : null,
                             MerchantName = s.nickname != null ? s.nickname : null,
                             StoreName = s.StoreName != null ? s.StoreName : null
                         }).FirstOrDefault();
                    // This exception is caught by the handler below, so a missing card comes back
                    // as code 0 with this message.
                    if (card == null) { throw new Exception("卡不存在！"); }
                    return new
                    {
                        code = 1,
                        data = "成功",
                        card = card
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    code = 0,
                    data = e.Message
                };
            }
        }

        /// <summary>
        /// Only the shared field context is disposed here; each action's local context is already
        /// disposed by its own using block.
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
