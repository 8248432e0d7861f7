/*
 * Implements the merchant-facing Web API: registration and login with form-posted passwords,
 * profile reads and edits, merchant search, and the preorder workflow. Preorder state lives in two
 * places, the database through CommunityEntities and the in-memory ServiceFair singleton.
 * EnablePreorder loads a merchant's waiting preorders into ServiceFair, and GetPreorder and
 * GetPreorderByPage read them from there. DisablePreorder removes the merchant from ServiceFair,
 * and AcceptPreorder saves to the database before dropping the preorder from memory. Each action
 * catches exceptions and returns Code 0 with the message, while QuameRioException errors keep
 * their own Code.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace CommunityBackend.Controllers
{
    public class MerchantController : ApiController
    {
        [HttpGet]
        public object SearchMerchant(string keyword, int ServiceTypeID, double lon, double lat, string sortby, string sortpara)
        {
            try
            {
                List<Merchant> merchants;
                // int.Parse turns a value such as "3" into 3000 metres, and a non-numeric value
                // throws so the caller gets Code 0. Results are then ordered nearest first by each
                // merchant's distance field.
                if(sortby == "Distance")
                {
                    //sortpara为半径，单位KM
                    int range = int.Parse(sortpara) * 1000;
                    merchants = ServiceFair.Instance().SerchNearServices(keyword, ServiceTypeID, lon, lat, range);
                    merchants.Sort((x, y) => x.distance.CompareTo(y.distance));
                }else
                {
                    // Other modes search with a range of 0 and then reorder: sortpara "UP" sorts
                    // ascending and any other value descending, while an unknown sortby keeps the
                    // order SerchNearServices returned.
                    merchants = ServiceFair.Instance().SerchNearServices(keyword, ServiceTypeID, lon, lat, 0);
                    switch (sortby)
                    {
                        case "Remark":
                            if (sortpara == "UP")
                                merchants.Sort((x, y) => x.Rate.CompareTo(y.Rate));
                            else
                                merchants.Sort((x, y) => y.Rate.CompareTo(x.Rate));
                            break;
                        case "Order":
                            if (sortpara == "UP")
                                merchants.Sort((x, y) => x.OrderCnt.CompareTo(y.OrderCnt));
                            else
                                merchants.Sort((x, y) => y.OrderCnt.CompareTo(x.OrderCnt));
                            break;
                    }
                }
                // Sort has already reordered the list in place, so ToList hands back a new list in
                // that same order.
                return new
                {
                    Code = 1,
                    Message = "成功",
                    Merchants = merchants.ToList()
                };
            }
            catch (Exception e)
            {
                return new { Code = 0, Message = e.Message };
            }
        }

        /// <summary>
        /// The password comes in the form (pwd), not in the URL.
        /// </summary>
        [HttpPost]
        public object Register(string phonenum, string nickname, int ServiceTypeID)
        {
            // Web API binds only the URL parameters here, so the password is read from the form of
            // the underlying ASP.NET request through the MS_HttpContext property.
            string pwd = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request.Form["pwd"];
            try
            {
                using (CommunityEntities entity = new CommunityEntities())
                {
                    // A phone number can register only one merchant; a second attempt fails with
                    // the already-registered error before anything is created.
                    Merchant old = entity.Merchants.Where(m => m.phonenumber == phonenum).FirstOrDefault();
                    if (old != null)
                        throw QuameRioException.PhoneNumberAlreadyRegException;
                    // The default head image is made before the row is added, and HeadImgExtName
                    // comes from the same tool for that phone number; only the hash of the
                    // password is stored.
                    HeadImageTool headTool = HeadImageTool.Create(HeadImageType.ForMerchant);
                    headTool.MakeDefaultImage(phonenum);
                    entity.Merchants.Add(new Merchant()
                    {
                        phonenumber = phonenum,
                        password = PasswordTool.Hash(pwd),
                        nickname = nickname,
                        ServiceTypeID = ServiceTypeID,
                        HeadImgExtName = headTool.GetExtionName(phonenum),
                    });
                    entity.SaveChanges();
                }
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException e)
            {
                return new
                {
                    Code = e.Code,
                    Message = e.Message
                };
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }

        /// <summary>
        /// The password comes in the form (pwd), not in the URL.
        /// </summary>
        [HttpPost]
        public ReturnMsg Login(string phonenum, int PhoneType)
        {
            string pwd = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request.Form["pwd"];
            try
            {
                using (CommunityEntities entity = new CommunityEntities())
                {
                    var merchant = entity.Merchants.Where(m => m.phonenumber == phonenum).FirstOrDefault();
                    // A missing merchant and a wrong password get the same reply, so the caller
                    // cannot tell which one failed.
                    if (merchant != null && PasswordTool.Check(merchant.password, pwd))
                    {
                        // The int is cast straight to OSType and saved as the phone type of this
                        // login; C# accepts any int in that cast.
                        merchant.PhoneTypeByLogin = (OSType)PhoneType;
                        entity.SaveChanges();
                        return ReturnMsg.OKMsg;
                    }
                    else
                        return new ReturnMsg() { Code = 0, Message = "商家不存在或密码不正确!" };
                }
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }

        [HttpGet]
        public object GetMerchant(string phonenum)
        {
            try
            {
                using (CommunityEntities entity = new CommunityEntities())
                {
                    var merchant = entity.GetMerchant(phonenum);
                    // PreorderRanges are loaded here while the context is still open, so they are
                    // present when the merchant is serialized after the using block has disposed
                    // the context.
                    entity.Entry(merchant).Collection(m => m.PreorderRanges).Load();
                    return new
                    {
                        Code = 1,
                        Message = "成功",
                        Merchant = merchant
                    };
                }
            }
            catch (QuameRioException e)
            {
                return new
                {
                    Code = e.Code,
                    Message = e.Message
                };
            }
            catch (Exception e)
            {
                return new { Code = 0, Message = e.Message };
            }
        }


        [HttpGet]
        public ReturnMsg Logout(string phonenum)
        {
            // Nothing is changed on logout, and the call always answers success.
            return ReturnMsg.OKMsg;
        }

        [HttpGet]
        public object Update(string phonenum, string item, string value)
        {
            try
            {
                using (CommunityEntities entity = new CommunityEntities())
                {
                    var merchant = entity.GetMerchant(phonenum);
                    // Each supported item sets one field from the string value, and an unknown
                    // item returns Code 0 before anything is saved.
                    switch(item)
                    {
                        case "pwd":
                            // A new password needs the old one: ChangePwd.
                            return new ReturnMsg() { Code = 0, Message = "请用修改密码接口修改密码" };
                        case "nickname":
                            merchant.nickname = value;
                            break;
                        case "gender":
                            // Only the exact string "男" gives true, and any other value gives
                            // false.
                            merchant.gender = (value == "男" ? true : false);
                            break;
                        case "address":
                            merchant.address = value;
                            break;
                        case "neednotify":
                            // bool.Parse accepts only "true" or "false" in any letter case; other
                            // text throws and returns Code 0 with the parse error.
                            merchant.NeedNotify = bool.Parse(value);
                            break;
                        default:
                            return new ReturnMsg() { Code = 0, Message = "不支持的修改项" };
                    }
                    entity.SaveChanges();
                    // The save comes first, so ReplaceMerchantInMemory only receives a merchant
                    // whose changes are already stored in the database.
                    entity.ReplaceMerchantInMemory(merchant);
                }
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException e)
            {
                return new
                {
                    Code = e.Code,
                    Message = e.Message
                };
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }

        [HttpGet]
        public object EnablePreorder(string phonenum)
        {
            try
            {
                using (CommunityEntities entity = new CommunityEntities())
                {
                    var merchant = entity.GetMerchant(phonenum, true);
                    // Only a merchant with Checked set may take preorders; any other merchant gets
                    // the not-passed error.
                    if (!merchant.Checked)
                        throw QuameRioException.MerchantNotPassedException;
                    // The merchant's waiting preorders are taken from the database and handed with
                    // the merchant to ServiceFair, where GetPreorder reads them and AcceptPreorder
                    // later removes them.
                    List<Preorder> ps = entity.TakeWaitedPreordersForMerchant(merchant.MerchantID);
                    ServiceFair.Instance().AddToWait(merchant, ps);
                    return new
                    {
                        Code = 1,
                        Message = "成功"
                    };
                }
            }
            catch (QuameRioException e)
            {
                return new
                {
                    Code = e.Code,
                    Message = e.Message
                };
            }
            catch (Exception e)
            {
                return new
                {
                    Code = 0,
                    Message = e.Message
                };
            }
        }

        [HttpGet]
        public object DisablePreorder(string phonenum)
        {
            try
            {
                // Only the ServiceFair entry for this phone number is touched, and no database
                // change is made here.
                ServiceFair.Instance().ExitFromWait(phonenum);
                return new
                {
                    Code = 1,
                    Message = "成功"
                };
            }
            catch (QuameRioException e)
            {
                return new
                {
                    Code = e.Code,
                    Message = e.Message
                };
            }
            catch (Exception e)
            {
                return new
                {
                    Code = 0,
                    Message = e.Message
                };
            }
        }

        [HttpGet]
        public object GetPreorder(string phonenum)
        {
            try
            {
                List<Preorder> ret = ServiceFair.Instance().GetWaitedPreorders(phonenum);
                // Sorted by PostTime ascending, oldest first, unlike GetPreorderByPage, which
                // lists the newest first.
                ret.Sort((x, y) => x.PostTime.CompareTo(y.PostTime));
                return new
                {
                    Code = 1,
                    Message = "成功",
                    Preorders = ret
                };
            }
            catch (QuameRioException e)
            {
                return new
                {
                    Code = e.Code,
                    Message = e.Message
                };
            }
            catch (Exception e)
            {
                return new
                {
                    Code = 0,
                    Message = e.Message
                };
            }
        }

        [HttpGet]
        public object GetPreorderByPage(string phonenum, int pageSize, int pageIndex)
        {
            try
            {
                IEnumerable<Preorder> ret = ServiceFair.Instance().GetWaitedPreorders(phonenum);
                // TotalCount is taken before paging so the client can work out the number of
                // pages.
                int totalCount = ret.Count();
                // pageIndex starts at 1. With pageSize 10 and pageIndex 3, 20 preorders are
                // skipped and the 21st to 30th newest are returned, while pageIndex 1 skips none.
                var presult = ret.OrderByDescending(po => po.PostTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                return new
                {
                    Code = 1,
                    Message = "成功",
                    TotalCount = totalCount,
                    Preorders = presult.ToList()
                };
            }
            catch (QuameRioException e)
            {
                return new
                {
                    Code = e.Code,
                    Message = e.Message
                };
            }
            catch (Exception e)
            {
                return new
                {
                    Code = 0,
                    Message = e.Message
                };
            }
        }

        [HttpGet]
        public object AcceptPreorder(string phonenum, int PreorderID)
        {
            try
            {
                using (CommunityEntities entity = new CommunityEntities())
                {
                    // The preorder, the merchant and the ordering user are all loaded before Deal,
                    // because the push message below is built from all three.
                    Preorder pre = entity.GetPreorder(PreorderID);
                    Merchant merchant = entity.GetMerchant(phonenum);
                    User user = entity.Users.Find(pre.UserID);
                    // Deal is applied and SaveChanges stores it before the preorder leaves the
                    // merchant's waiting list in ServiceFair and before the push is sent, so a
                    // failed save leaves that list untouched and sends no push.
                    pre.Deal(merchant);
                    entity.SaveChanges();
                    ServiceFair.Instance().RemoveWaitedPreorder(phonenum, PreorderID);
                    UMengPushTool.PushPreorderOKMsg(pre, merchant, user);
               }
                return new
                {
                    Code = 1,
                    Message = "成功"
                };
            }
            catch (QuameRioException e)
            {
                return new
                {
                    Code = e.Code,
                    Message = e.Message
                };
            }
            catch (Exception e)
            {
                return new
                {
                    Code = 0,
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// The passwords come in the form (OldPwd, NewPwd), not in the URL.
        /// </summary>
        [HttpPost]
        public ReturnMsg ChangePwd(string phonenum)
        {
            HttpRequestBase request = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request;
            string OldPwd = request.Form["OldPwd"], NewPwd = request.Form["NewPwd"];
            try
            {
                using (CommunityEntities entity = new CommunityEntities())
                {
                    Merchant m = entity.GetMerchant(phonenum);
                    // The old password must verify against the stored hash before the new one is
                    // hashed and saved; a mismatch throws and comes back as Code 0 with the
                    // wrong-old-password message.
                    if (!PasswordTool.Check(m.password, OldPwd))
                        throw new Exception("旧密码不对！");
                    m.password = PasswordTool.Hash(NewPwd);
                    entity.SaveChanges();
                    return ReturnMsg.OKMsg;
                }
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }
    }
}
