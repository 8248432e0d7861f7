/*
 * Stores, finds and removes one image per service in a folder whose virtual path comes from
 * application settings. The static constructor maps that folder to a disk path once. GetPath and
 * GetURL both name the file as ServiceID followed directly by ImgExtName, so a file such as 12.jpg
 * needs ImgExtName to be .jpg, dot included.
 */
using CommunityBackend.Models;
using System.Web;
using System.IO;
using System.Web.Hosting;

namespace CommunityBackend.Tool
{
    public class ServiceImageTool
    {
        //商品图片的后缀名为货号.后缀名
        private static string ServiceImagePath;
        private static string ServiceImageFolder;
        static ServiceImageTool()
        {
            ServiceImageFolder = CommunityBackend.Properties.Settings.Default.ServiceImageFolder;
            ServiceImagePath = HostingEnvironment.MapPath(ServiceImageFolder);
        }
        public static void Delete(Service service)
        {
            string ImgPath = GetPath(service);
            if (File.Exists(ImgPath))
            {
                File.Delete(ImgPath);
            }
        }
        public static void SaveAs(HttpPostedFileBase file, Service service)
        {
            // The folder is created on the first save, and any existing image for the service is
            // deleted before the new one is written.
            if (!Directory.Exists(ServiceImagePath))
                Directory.CreateDirectory(ServiceImagePath);

            string ImgPath = GetPath(service);
            if (File.Exists(ImgPath))
            {
                File.Delete(ImgPath);
            }
            file.SaveAs(ImgPath);
        }
        public static string GetPath(Service service)
        {
            return ServiceImagePath + "/"
                + service.ServiceID.ToString() + service.ImgExtName;
        }
        public static string GetURL(Service service)
        {
            return ServiceImageFolder + "/"
                + service.ServiceID.ToString() + service.ImgExtName;
        }
    }
}
