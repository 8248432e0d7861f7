/*
 * Manages the single image of a preorder info entry, stored as {PreInfoID}.{ImgExtName} in one
 * shared folder whose physical path is resolved once in the static constructor. Saving clears any
 * earlier file with the same ID before writing, and creates the folder on first use. GetPath gives
 * the disk location and GetURL the site-relative address built from the same name.
 */
using CommunityBackend.Models;
using System;
using System.Web;
using System.Web.Hosting;

namespace CommunityBackend.Tool
{
    /// <summary>
    /// 预约信息图片, 保存为 /Content/PreInfo/{PreInfoID}.{ImgExtName}.
    /// ImgExtName holds the extension without the dot; the callers set it before SaveAs.
    /// </summary>
    public class PreInfoImageTool
    {
        static String ImagePath;

        static String ImageFolder;
        static PreInfoImageTool()
        {
            ImageFolder = "/Content/PreInfo";
            ImagePath = HostingEnvironment.MapPath(ImageFolder);
        }

        /// <summary>
        /// 删除信息的图片(任何后缀名)
        /// </summary>
        public static void Delete(PreInfo p)
        {
            if (!System.IO.Directory.Exists(ImagePath))
            {
                return;
            }
            System.IO.DirectoryInfo dirinfo = new System.IO.DirectoryInfo(ImagePath);
            // Only the top folder is searched; with ID 12 the pattern 12.* catches 12.gif but not
            // 112.gif or 12a.gif.
            foreach (System.IO.FileInfo file in dirinfo.GetFiles(p.PreInfoID.ToString() + ".*", System.IO.SearchOption.TopDirectoryOnly))
            {
                file.Delete();
            }
        }

        /// <summary>
        /// 保存图片, 替换原有图片(原图片的后缀名可能不同)
        /// </summary>
        public static void SaveAs(HttpPostedFileBase file, PreInfo p)
        {
            // 有后缀名时只保存图片
            if (System.IO.Path.GetExtension(file.FileName) != "") BBSPostImageTool.CheckImageFile(file);
            if (System.IO.Directory.Exists(ImagePath))
            {
                Delete(p);
            }
            else
            {
                System.IO.Directory.CreateDirectory(ImagePath);
            }
            // ImgExtName must already hold the new extension here, since GetURL later builds the
            // address from the same field.
            file.SaveAs(GetPath(p));
        }

        public static String GetPath(PreInfo p)
        {
            return ImagePath + "/" + p.PreInfoID.ToString() + "." + p.ImgExtName;
        }

        public static String GetURL(PreInfo p)
        {
            return ImageFolder + "/" + p.PreInfoID.ToString() + "." + p.ImgExtName;
        }
    }
}
