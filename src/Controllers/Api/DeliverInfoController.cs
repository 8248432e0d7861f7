using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Linq;
using System.Web.Http;

namespace CommunityBackend.Controllers.Api
{
    /// <summary>
    /// 用户的配送地址
    /// </summary>
    public class DeliverInfoController : ApiController
    {
        [HttpGet]
        public object GetDeliverInfos(string phonenum)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    User user = db.GetUser(phonenum);
                    // Lists all of the user's addresses, default or not. No order is applied.
                    var infos = db.DeliverInfoes.Where(d => d.UserID == user.UserID).ToList();
                    return new { Code = 1, Message = "成功", Data = infos };
                }
            }
            catch (QuameRioException ex_Quamerio)
            {
                return new { ex_Quamerio.Code, ex_Quamerio.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, ex.Message };
            }
        }

        /// <summary>
        /// The address is the detail within the user's community; city and community go before it.
        /// </summary>
        [HttpGet]
        public object Add(string Phonenum, string Address, string ReceiverPhone, string Receiver)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    User user = db.GetUser(Phonenum);
                    // DeliverAddress stores the full text built from the user's community plus the
                    // given detail, not the detail alone. Update rebuilds it the same way.
                    DeliverInfo info = new DeliverInfo
                    {
                        UserID = user.UserID,
                        DeliverAddress = db.MakeDeliverAddress(user.communityID, Address),
                        ReceiverPhone = ReceiverPhone,
                        Receiver = Receiver,
                    };
                    db.DeliverInfoes.Add(info);
                    db.SaveChanges();
                    // Data returns the stored entity, including the DeliverInfoID filled in by
                    // SaveChanges.
                    return new { Code = 1, Message = "成功", Data = info };
                }
            }
            catch (QuameRioException ex_Quamerio)
            {
                return new { ex_Quamerio.Code, ex_Quamerio.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, ex.Message };
            }
        }

        [HttpGet]
        public object Update(int DeliverInfoID, string Address, string ReceiverPhone, string Receiver)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    // An unknown ID throws a plain Exception, which is answered as Code 0 with its
                    // message.
                    DeliverInfo info = GetDeliverInfo(db, DeliverInfoID);
                    // The address is rebuilt from the owner's current community, which may differ
                    // from the one it had when added.
                    User user = db.Users.Find(info.UserID);
                    info.DeliverAddress = db.MakeDeliverAddress(user.communityID, Address);
                    info.ReceiverPhone = ReceiverPhone;
                    info.Receiver = Receiver;
                    db.SaveChanges();
                    return new { Code = 1, Message = "成功", Data = info };
                }
            }
            catch (QuameRioException ex_Quamerio)
            {
                return new { ex_Quamerio.Code, ex_Quamerio.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, ex.Message };
            }
        }

        [HttpGet]
        public object Remove(int DeliverInfoID)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    // Removing the default address leaves the user with no default until
                    // SetDefault is called again. GetDefault then answers Code 0.
                    db.DeliverInfoes.Remove(GetDeliverInfo(db, DeliverInfoID));
                    db.SaveChanges();
                    return new { Code = 1, Message = "成功" };
                }
            }
            catch (QuameRioException ex_Quamerio)
            {
                return new { ex_Quamerio.Code, ex_Quamerio.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, ex.Message };
            }
        }

        /// <summary>
        /// The address becomes the user's one default; the user's other addresses stop being it.
        /// </summary>
        [HttpGet]
        public object SetDefault(int DeliverInfoID)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    DeliverInfo info = GetDeliverInfo(db, DeliverInfoID);
                    // Flags change while the query is enumerated. All changes are written together
                    // by the single SaveChanges.
                    foreach (var d in db.DeliverInfoes.Where(d => d.UserID == info.UserID))
                    {
                        // Every row of the user is set, not just the new default, so at most one
                        // default remains even if several were set before.
                        d.IsDefalut = d.DeliverInfoID == DeliverInfoID;
                    }
                    db.SaveChanges();
                    return new { Code = 1, Message = "成功" };
                }
            }
            catch (QuameRioException ex_Quamerio)
            {
                return new { ex_Quamerio.Code, ex_Quamerio.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, ex.Message };
            }
        }

        [HttpGet]
        public object GetDefault(string Phonenum)
        {
            try
            {
                using (var db = new CommunityEntities())
                {
                    User user = db.GetUser(Phonenum);
                    // FirstOrDefault copes with more than one default row. Having none is answered
                    // below with its own message, not with an exception.
                    var info = db.DeliverInfoes.Where(d => d.UserID == user.UserID && d.IsDefalut).FirstOrDefault();
                    if (info == null)
                    {
                        return new { Code = 0, Message = "未设置默认地址!" };
                    }
                    return new { Code = 1, Message = "成功", Data = info };
                }
            }
            catch (QuameRioException ex_Quamerio)
            {
                return new { ex_Quamerio.Code, ex_Quamerio.Message };
            }
            catch (Exception ex)
            {
                return new { Code = 0, ex.Message };
            }
        }

        /// <summary>
        /// Shared by Update, Remove and SetDefault, so an unknown ID gives the same message
        /// everywhere.
        /// </summary>
        private static DeliverInfo GetDeliverInfo(CommunityEntities db, int DeliverInfoID)
        {
            DeliverInfo info = db.DeliverInfoes.Find(DeliverInfoID);
            if (info == null)
            {
                throw new Exception("配送信息不存在!");
            }
            return info;
        }
    }
}
