/*
 * Accepts one uploaded identification photo over Web API and stores it under the given phone
 * number through IdenPhotoTool. The checks run in order: exactly one file, then a phone number
 * usable as a file name, then an allowed extension. Any exception is wrapped in ReturnMsg instead
 * of surfacing as an error response.
 */
using System;
using System.IO;
using System.Web;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using CommunityBackend.Tool;
using CommunityBackend.Properties;
namespace CommunityBackend.Controllers
{
    //认证照片控制器
    public class IdenPhotoController : ApiController
    {
        private string TempFolder = Settings.Default.TempFolder;//临时照片保存文件夹

        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="phonenum">手机号</param>
        /// <param name="HeadType">认证类型 1普通用户 2个体雇主 3小区商家</param>
        /// <returns></returns>
        public async Task<object> Post(string phonenum, int HeadType = 1)
        {
            HttpRequest Request = HttpContext.Current.Request;
            var photoFormats = Settings.Default.HeadImgFormats;
            try
            {
                if (Request.Files.Count == 1)
                {
                    // The phone number becomes a file name when the photo is saved, so empty
                    // values, characters not allowed in file names and ".." are refused.
                    if (string.IsNullOrEmpty(phonenum)
                        || phonenum.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                        || phonenum.Contains(".."))
                    {
                        return new { Code = 0, Msg = "手机号格式不正确！" };
                    }
                    var file = Request.Files[0];
                    // The extension is lowercased before the format check, so photo.JPG is
                    // compared as .jpg.
                    string extension = Path.GetExtension(file.FileName).ToLower();
                    if (!photoFormats.Contains(extension))
                    {
                        return new { Code = 0, Msg = "此格式不支持！" };
                    }
                    IdenPhotoTool.Create().SaveAs(file, phonenum);
                    return ReturnMsg.OKMsg;
                }
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
            return new
            {
                Code = 0,
                Msg = "需要且只能传一个文件传上来！"
            };
        }
    }
}
