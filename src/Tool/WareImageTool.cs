/*
 * Stores and serves the images of a ware: one display image plus five rolling images. The display
 * image sits at folder/WareID.ext, and the rolling images sit in a per-ware subfolder as 0 to 4
 * with their own extensions. Each extension is recorded on the ware without its dot, so the URL
 * builders and HTML helpers can rebuild the same names later. SaveAs requires six posted files,
 * checks each by the MIME type mapped from its name, then writes them and fills the ware's
 * extension fields. Delete removes both the display file and the subfolder.
 */
using CommunityBackend.Models;
using System;
using System.Web;
using System.IO;
using System.Web.Hosting;

namespace CommunityBackend.Tool
{
    public class WareImageTool
    {
        //商品图片的后缀名为货号.后缀名
        private static string WareImagePath;
        private static string WareImageFolder;
        //可保存的图片类型(不含可带脚本的svg)
        private static readonly string[] ImageMimeTypes = { "image/jpeg", "image/png", "image/gif", "image/bmp" };
        static WareImageTool()
        {
            WareImageFolder = "/Content/Ware";
            WareImagePath = HostingEnvironment.MapPath(WareImageFolder);
        }

        public static void Delete(Ware ware)
        {
            // Both removals are guarded by existence checks, so a ware that never had images, or
            // was only partly saved, deletes without error.
            string ImgPath = GetWareImagePath(ware);
            if (File.Exists(ImgPath))
            {
                File.Delete(ImgPath);
            }
            string FolderPath = GetWarePath(ware);
            if (Directory.Exists(FolderPath))
            {
                //文件夹不为空时也能删除
                Directory.Delete(FolderPath,true);
            }
        }
        public static void SaveAs(HttpFileCollectionBase files,Ware ware)
        {
            // Slots are fixed by position: 0 is the display image and 1 to 5 are the rolling
            // images. An empty FileName marks a slot submitted with no file, and the first empty
            // slot in order decides which message is thrown.
            if (files[0].FileName == "")
            {
                throw new Exception("未提交展示图片");
            }
            else if (files[1].FileName == "")
            {
                throw new Exception("未提交轮播图片一");
            }
            else if (files[2].FileName == "")
            {
                throw new Exception("未提交轮播图片二");
            }
            else if (files[3].FileName == "")
            {
                throw new Exception("未提交轮播图片三");
            }
            else if (files[4].FileName == "")
            {
                throw new Exception("未提交轮播图片四");
            }
            else if (files[5].FileName == "")
            {
                throw new Exception("未提交轮播图片五");
            }

            else
            {
                // All six files are checked before any folder is created or file written, so a
                // non-image in any slot leaves the disk and the ware's extension fields untouched.
                for (int i = 0; i < 6; i++)
                {
                    CheckImageFile(files[i]);
                }

                string FolderPath = GetWarePath(ware);
                if (!Directory.Exists(FolderPath))
                    Directory.CreateDirectory(FolderPath);

                //图片展示用
                ware.ImgExtName = Path.GetExtension(files[0].FileName).Substring(1);
                files[0].SaveAs(GetWareImagePath(ware));

                //轮播图片依次
                ware.ImgExtName0 = Path.GetExtension(files[1].FileName).Substring(1);
                // Posted slot n is saved as rolling image n-1, so files[1] becomes 0.ext and
                // files[5] becomes 4.ext.
                files[1].SaveAs(FolderPath + "/0." + ware.ImgExtName0);

                ware.ImgExtName1 = Path.GetExtension(files[2].FileName).Substring(1);
                files[2].SaveAs(FolderPath + "/1." + ware.ImgExtName1);

                ware.ImgExtName2 = Path.GetExtension(files[3].FileName).Substring(1);
                files[3].SaveAs(FolderPath + "/2." + ware.ImgExtName2);

                ware.ImgExtName3 = Path.GetExtension(files[4].FileName).Substring(1);
                files[4].SaveAs(FolderPath + "/3." + ware.ImgExtName3);

                ware.ImgExtName4 = Path.GetExtension(files[5].FileName).Substring(1);
                files[5].SaveAs(FolderPath + "/4." + ware.ImgExtName4);
            }
        }
        private static void CheckImageFile(HttpPostedFileBase file)
        {
            // The MIME type comes only from the file name's extension, not from the file's
            // content.
            string mime = MimeMapping.GetMimeMapping(file.FileName);
            if (Array.IndexOf(ImageMimeTypes, mime) < 0)
            {
                throw new Exception("提交的文件不是图片:" + Path.GetFileName(file.FileName));
            }
        }
        public static string GetWarePath(Ware ware)
        {
            // The subfolder shares the WareID with the display image, e.g. folder .../5 sits
            // beside .../5.jpg.
            return WareImagePath + "/" + ware.WareID.ToString();
        }
        public static string GetWareImagePath(Ware ware)
        {
            return WareImagePath + "/"
                + ware.WareID.ToString() + "." + ware.ImgExtName;
        }

        public static System.Web.Mvc.MvcHtmlString GetWareImage(Ware ware)
        {
            // Returns empty markup when no display extension is recorded, so a view can call this
            // for a ware without images.
            if (string.IsNullOrEmpty(ware.ImgExtName))
            {
                return new System.Web.Mvc.MvcHtmlString("");
            }
            return new System.Web.Mvc.MvcHtmlString("<img src=" +
                GetImageURL(ware) +
                " />");
        }
        public static System.Web.Mvc.MvcHtmlString GetWareRollingImage(Ware ware,int idxImage)
        {
            // Values 1 to 4 pick that rolling image. Any other value, such as 0 or 7, falls to the
            // default and shows rolling image 0.
            switch(idxImage)
            {
                case 1:
                    if (string.IsNullOrEmpty(ware.ImgExtName1))
                    {
                        return new System.Web.Mvc.MvcHtmlString("");
                    }
                    return new System.Web.Mvc.MvcHtmlString("<img src=" +
                        GetRollingURL(ware, 1) +
                        " />");
                case 2:
                    if (string.IsNullOrEmpty(ware.ImgExtName2))
                    {
                        return new System.Web.Mvc.MvcHtmlString("");
                    }
                    return new System.Web.Mvc.MvcHtmlString("<img src=" +
                        GetRollingURL(ware, 2) +
                        " />");
                case 3:
                    if (string.IsNullOrEmpty(ware.ImgExtName3))
                    {
                        return new System.Web.Mvc.MvcHtmlString("");
                    }
                    return new System.Web.Mvc.MvcHtmlString("<img src=" +
                        GetRollingURL(ware, 3) +
                        " />");
                case 4:
                    if (string.IsNullOrEmpty(ware.ImgExtName4))
                    {
                        return new System.Web.Mvc.MvcHtmlString("");
                    }
                    return new System.Web.Mvc.MvcHtmlString("<img src=" +
                        GetRollingURL(ware, 4) +
                        " />");
                default:
                    if (string.IsNullOrEmpty(ware.ImgExtName0))
                    {
                        return new System.Web.Mvc.MvcHtmlString("");
                    }
                    return new System.Web.Mvc.MvcHtmlString("<img src=" +
                        GetRollingURL(ware, 0) +
                        " />");
            }
        }

        public static string GetImageURL(Ware ware)
        {
            return WareImageFolder + "/" 
                + ware.WareID.ToString() + "." + ware.ImgExtName;
        }
        public static string GetRollingURL(Ware ware,int idxImage)
        {
            // Uses the same index mapping as GetWareRollingImage, e.g. WareID 5, index 2 and
            // ImgExtName2 "png" give /Content/Ware/5/2.png.
            switch (idxImage)
            {
                case 1:
                    return WareImageFolder + "/"
                + ware.WareID.ToString() + "/1." + ware.ImgExtName1;
                case 2:
                    return WareImageFolder + "/"
                + ware.WareID.ToString() + "/2." + ware.ImgExtName2;
                case 3:
                    return WareImageFolder + "/"
                + ware.WareID.ToString() + "/3." + ware.ImgExtName3;
                case 4:
                    return WareImageFolder + "/"
                + ware.WareID.ToString() + "/4." + ware.ImgExtName4;
                default:
                    return WareImageFolder + "/"
                + ware.WareID.ToString() + "/0." + ware.ImgExtName0;
            }
        }
    }
}
