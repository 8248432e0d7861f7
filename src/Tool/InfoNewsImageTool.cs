/*
 * Keeps one image file per local news item in a single folder, named by the item's ID with the
 * extension held in ImgExtName. SaveAs first removes whatever file the ID already has, under any
 * extension, and then writes the upload to GetPath. GetURL gives the matching site-relative
 * address built from the same name.
 */
using CommunityBackend.Models;
using System;
using System.Web;
using System.Web.Hosting;

namespace CommunityBackend.Tool
{
    /// <summary>
    /// 同城信息图片, 保存为 /Content/InfoNews/{InfoNewsID}.{ImgExtName}.
    /// ImgExtName holds the extension without the dot; the callers set it before SaveAs.
    /// </summary>
    public class InfoNewsImageTool
    {
        static String ImagePath;

        static String ImageFolder;
        static InfoNewsImageTool()
        {
            ImageFolder = "/Content/InfoNews";
            ImagePath = HostingEnvironment.MapPath(ImageFolder);
        }

        /// <summary>
        /// 删除信息的图片(任何后缀名)
        /// </summary>
        public static void Delete(InfoNews n)
        {
            if (!System.IO.Directory.Exists(ImagePath))
            {
                return;
            }
            System.IO.DirectoryInfo dirinfo = new System.IO.DirectoryInfo(ImagePath);
            // The pattern is anchored at the start of the name, so for ID 5 it matches 5.jpg or
            // 5.png but not 15.jpg.
            foreach (System.IO.FileInfo file in dirinfo.GetFiles(n.InfoNewsID.ToString() + ".*", System.IO.SearchOption.TopDirectoryOnly))
            {
                file.Delete();
            }
        }

        /// <summary>
        /// 保存图片, 替换原有图片(原图片的后缀名可能不同)
        /// </summary>
        public static void SaveAs(HttpPostedFileBase file, InfoNews n)
        {
            // 有后缀名时只保存图片
            if (System.IO.Path.GetExtension(file.FileName) != "") BBSPostImageTool.CheckImageFile(file);
            if (System.IO.Directory.Exists(ImagePath))
            {
                // The old file must go first because the new one may carry another extension;
                // otherwise 7.png would stay beside a new 7.jpg.
                Delete(n);
            }
            else
            {
                System.IO.Directory.CreateDirectory(ImagePath);
            }
            file.SaveAs(GetPath(n));
        }

        public static String GetPath(InfoNews n)
        {
            return ImagePath + "/" + n.InfoNewsID.ToString() + "." + n.ImgExtName;
        }

        public static String GetURL(InfoNews n)
        {
            return ImageFolder + "/" + n.InfoNewsID.ToString() + "." + n.ImgExtName;
        }
    }
}
