/*
 * Accepts a head-image upload for one phone number and records the image's extension on the
 * matching account. Post first checks that exactly one file came in and that its lowercased
 * extension is in the configured HeadImgFormats list. HeadImageTool then stores the file for the
 * chosen HeadImageType. Next, ht.GetExtionName is written onto the User, Craftman or Merchant row
 * with that phone number, and the image URL is returned. Any exception comes back as a ReturnMsg.
 */
using CommunityBackend.Models;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

using CommunityBackend.Properties;
using CommunityBackend.Tool;
using System.Threading.Tasks;
using System.Collections.Specialized;

namespace CommunityBackend.Controllers
{
    public class HeadImageController : ApiController
    {

        private readonly string TempFolder = Settings.Default.TempFolder;


        public async Task<object> Post(string phonenum, int HeadType)
        {
           
            HttpRequest request = System.Web.HttpContext.Current.Request;
            StringCollection HeadImgFormats = Settings.Default.HeadImgFormats;
 
            try
            {
                if (request.Files.Count != 1)
                {
                    return new
                    {
                        Status = 0,
                        Info = "需要且只能传一个文件传上来！"
                    };
                }

                HttpPostedFile file = request.Files[0];
                // Lowercasing turns "A.JPG" into ".jpg", so the format check only matches list
                // entries written in lowercase.
                string extension = Path.GetExtension(file.FileName).ToLower();
                if (!HeadImgFormats.Contains(extension))
                {
                    return new
                    {
                        Status = 0,
                        Info = "此格式不支持！"
                    };
                }
               
                //保存文件
                HeadImageTool ht=HeadImageTool.Create((HeadImageType)HeadType);
                // SaveAs runs before any database lookup, so a stored file is not removed when no
                // account matches or the type is unknown.
                ht.SaveAs(file, phonenum);

                using(CommunityEntities db=new CommunityEntities())
                {
                    switch((HeadImageType) HeadType){
                    case HeadImageType.ForUser:
                        User u = db.Users.Where(user => user.phonenumber == phonenum).FirstOrDefault();
                        // A phone number with no matching row is skipped silently; SaveChanges
                        // then has nothing to write, and the reply still reports success with a
                        // URL.
                        if (u!=null)
                        {
                            u.HeadImgExtName = ht.GetExtionName(phonenum);
                        }
                        break;
                    case HeadImageType.ForCraftman:
                        Craftman c = db.Craftmen.Where(craftman => craftman.phonenumber == phonenum).FirstOrDefault();
                        if (c != null)
                        {
                            c.HeadImgExtName = ht.GetExtionName(phonenum);
                        }
                        break;
                    case HeadImageType.ForMerchant:
                        Merchant m = db.Merchants.Where(merchant => merchant.phonenumber == phonenum).FirstOrDefault();
                        if (m != null)
                        {
                            m.HeadImgExtName = ht.GetExtionName(phonenum);
                        }
                        break;
                    default:
                        // An unrecognised HeadType that gets this far is thrown here and reported
                        // through the catch as a ReturnMsg.
                        throw new Exception("未知头像类型");
                }
                db.SaveChanges();

                }
                return new { Code = 1, Message = "成功", URL = ht.GetURL(phonenum, ht.GetExtionName(phonenum)) };
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }

        }
    }
}
