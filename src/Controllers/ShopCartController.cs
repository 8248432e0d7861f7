using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using CommunityBackend.Models;
using CommunityBackend.Tool;

namespace CommunityBackend.Controllers
{
    public class ShopCartController : ApiController
    {

        [HttpGet]
        public Object Add(string phonenum, int WareID, int Count)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User user = db.GetUser(phonenum, false, false, false);
                    ShopCart sc = db.ShopCarts.Where(s => s.UserID == user.UserID && s.WareID == WareID).FirstOrDefault();
                    if (sc == null)
                    {
                        ShopCart newsc = new ShopCart() { UserID = user.UserID, WareID = WareID, Count = Count };
                        db.ShopCarts.Add(newsc);
                    }
                    else
                    {
                        sc.Count += Count;
                    }
                    db.SaveChanges();
                }
            }
            catch (QuameRioException ge)
            {
                return new ReturnMsg<QuameRioErrType, string>(ge.Code, ge.Message);
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
            return new ReturnMsg<int, string>(1, "成功");
        }
        [HttpGet]
        public Object Remove(string phonenum, int WareID, int Count)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    User user = db.GetUser(phonenum, false, false, false);
                    ShopCart sc = db.ShopCarts.Where(s => s.UserID == user.UserID && s.WareID == WareID).FirstOrDefault();

                    if (sc == null)
                    {
                        throw new Exception("未找到购物车项");
                    }
                    else
                    {
                        if (sc.Count > Count)
                        {
                            sc.Count -= Count;
                        }
                        else
                        {
                            //全部移除
                            db.ShopCarts.Remove(sc);
                        }
                    }
                    db.SaveChanges();
                }
            }
            catch (QuameRioException ge)
            {
                return new ReturnMsg<QuameRioErrType, string>(ge.Code, ge.Message);
            }
            catch (Exception ex)
            {
                return new ReturnMsg(ex);
            }
            return new ReturnMsg<int, string>(1, "成功");
        }






    }
}
