/*
 * Stores one banner image per merchant under /Content/MerchantBanner, named by MerchantID plus the
 * merchant's BannerImgExtName. SaveAs follows the same steps as ADBannerTool: an image check when
 * the upload has an extension, folder creation, removal of any existing file, then saving.
 */
using CommunityBackend.Models;
using System;
using System.Web;
using System.Web.Hosting;

namespace CommunityBackend.Tool
{
    public class MerchantBannerTool
    {
        static String ImagePath;

        static String ImageFolder;
        static MerchantBannerTool()
        {
            ImageFolder = "/Content/MerchantBanner";
            ImagePath = HostingEnvironment.MapPath(ImageFolder);

        }

        public static void Delete(Merchant m)
        {
            String FileName = GetPath(m);
            if (System.IO.File.Exists(FileName))
                System.IO.File.Delete(FileName);
        }

        public static void SaveAs(System.Web.HttpPostedFileBase file, Merchant m)
        {
            // 有后缀名时只保存图片
            if (System.IO.Path.GetExtension(file.FileName) != "") BBSPostImageTool.CheckImageFile(file);
            if (!System.IO.Directory.Exists(ImagePath))
            {
                System.IO.Directory.CreateDirectory(ImagePath);
            }
            String fullFileName = GetPath(m);
            if (System.IO.File.Exists(fullFileName))
            {
                System.IO.File.Delete(fullFileName);
            }

            file.SaveAs(fullFileName);
        }

        public static String GetPath(Merchant m)
        {
            // BannerImgExtName is appended after a dot and must be set before SaveAs so that the
            // saved name and GetURL agree; for example, ID 5 with "jpg" gives 5.jpg.
            return ImagePath + "/" + m.MerchantID.ToString() + "." + m.BannerImgExtName;
        }

        public static String GetURL(Merchant m)
        {
            return ImageFolder + "/" + m.MerchantID.ToString() + "." + m.BannerImgExtName;

        }
    }
}
