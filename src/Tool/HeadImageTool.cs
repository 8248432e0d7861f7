/*
 * Manages profile images stored as one file per phone number, in a folder chosen by account kind.
 * Create maps the kind to a site folder, and the constructor maps that folder to a disk path. Each
 * SaveAs overload checks the extension against the configured HeadImgFormats and removes any
 * existing image for that number, whatever its extension. It then writes the new image as phonenum
 * plus extension. The other methods find images by the same phonenum.* pattern to copy a default,
 * report the extension, rename on a number change or build the URL.
 */
using CommunityBackend.Properties;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Hosting;

namespace CommunityBackend.Tool
{
    public class HeadImageTool
    {
        /// <summary>
        /// Disk path mapped from HeadFolder in the constructor; all file operations use it.
        /// </summary>
        String HeadPath;
        /// <summary>
        /// Site-relative folder, used only by GetURL.
        /// </summary>
        String HeadFolder;
        /// <summary>
        /// Unknown enum values throw, so each new HeadImageType needs its own case here.
        /// </summary>
        public static HeadImageTool Create(HeadImageType hit)
        {
            switch (hit)
            {
                case HeadImageType.ForUser:
                    return new HeadImageTool("/Content/UserHead");
                case HeadImageType.ForCraftman:
                    return new HeadImageTool("/Content/CraftmanHead");
                case HeadImageType.ForMerchant:
                    return new HeadImageTool("/Content/MerchantHead");
                default:
                    throw new Exception("未知头像类型");
            }
        }

        /// <summary>
        /// Downloads the image from ImageUrl instead of taking an upload. Unlike the upload
        /// overloads, an empty extension is allowed here, so a URL without one saves a file named
        /// only by the phone number.
        /// </summary>
        public void SaveAs(String ImageUrl, String phonenum)
        {
            String ext = System.IO.Path.GetExtension(ImageUrl).ToLower();
            if (ext != "" && !Settings.Default.HeadImgFormats.Contains(ext))
            {
                throw new Exception("此格式不支持！");
            }
            // ClearHeadImage runs only when the folder exists, because DirectoryInfo.GetFiles on a
            // missing folder throws. Otherwise the folder is created and there is nothing to
            // clear.
            if (System.IO.Directory.Exists(HeadPath))
            {
                ClearHeadImage(phonenum);
            }
            else
            {
                System.IO.Directory.CreateDirectory(HeadPath);
            }
            String fnFullname = HeadPath + "/" + phonenum + ext;
            if (System.IO.File.Exists(fnFullname))
            {
                System.IO.File.Delete(fnFullname);
            }

            System.Net.WebClient webClient = new System.Net.WebClient();
            webClient.DownloadFile(ImageUrl, fnFullname);
           

        }

        /// <summary>
        /// Same steps as the URL overload, except that the extension must be in the list, so a file
        /// with no extension is rejected.
        /// </summary>
        public void SaveAs(HttpPostedFile file, String phonenum)
        {
            String ext = System.IO.Path.GetExtension(file.FileName).ToLower();
            if (!Settings.Default.HeadImgFormats.Contains(ext))
            {
                throw new Exception("此格式不支持！");
            }
            if (System.IO.Directory.Exists(HeadPath))
            {
                ClearHeadImage(phonenum);
            }
            else
            {
                System.IO.Directory.CreateDirectory(HeadPath);
            }
            String fnFullname = HeadPath + "/" + phonenum + ext;
            if (System.IO.File.Exists(fnFullname))
            {
                System.IO.File.Delete(fnFullname);
            }
            file.SaveAs(fnFullname);
        }

        /// <summary>
        /// Same as the HttpPostedFile overload, taking the MVC HttpPostedFileBase abstraction
        /// instead.
        /// </summary>
        public void SaveAs(HttpPostedFileBase file, String phonenum)
        {
            String ext = System.IO.Path.GetExtension(file.FileName).ToLower();
            if (!Settings.Default.HeadImgFormats.Contains(ext))
            {
                throw new Exception("此格式不支持！");
            }
            if (System.IO.Directory.Exists(HeadPath))
            {
                ClearHeadImage(phonenum);
            }
            else
            {
                System.IO.Directory.CreateDirectory(HeadPath);
            }
            String fnFullname = HeadPath + "/" + phonenum + ext;
            if (System.IO.File.Exists(fnFullname))
            {
                System.IO.File.Delete(fnFullname);
            }
            file.SaveAs(fnFullname);
        }

        public HeadImageTool(String Path)
        {
            HeadFolder = Path;
            HeadPath = HostingEnvironment.MapPath(HeadFolder);
        }

        /// <summary>
        /// Copies DefaultHeadImage.png from the same folder to phonenum.png. The existence check
        /// looks only for the .png name, so an image with another extension for that number does
        /// not prevent the copy.
        /// </summary>
        public void MakeDefaultImage(String phonenum)
        {
            System.IO.FileInfo sourcefile = new System.IO.FileInfo(HeadPath + "/DefaultHeadImage.png");
            string fullfilename = HeadPath + "/" + phonenum + ".png";
            if (!System.IO.File.Exists(fullfilename))
            {
                sourcefile.CopyTo(fullfilename);
            }
            
        }

        public void ClearHeadImage(String phonenum)
        {
            System.IO.DirectoryInfo dirinfo = new System.IO.DirectoryInfo(this.HeadPath);
            // The pattern matches every extension for the number; for example, "123.*" finds both
            // 123.jpg and 123.png.
            System.IO.FileInfo[] fileinfo = dirinfo.GetFiles(phonenum + ".*", System.IO.SearchOption.TopDirectoryOnly);
            foreach (System.IO.FileInfo file in fileinfo)
            {
                
                file.Delete();
            }
        }

        /// <summary>
        /// Returns the extension, including its leading dot, of the first file found for the
        /// number, and throws when there is none. With several matches, the one returned depends on
        /// the order GetFiles returns them in.
        /// </summary>
        public String GetExtionName(String phonenum)
        {
            System.IO.DirectoryInfo dirinfo = new System.IO.DirectoryInfo(this.HeadPath);
            System.IO.FileInfo[] fileinfo = dirinfo.GetFiles(phonenum + ".*", System.IO.SearchOption.TopDirectoryOnly);
            if (fileinfo.Length == 0)
                throw new System.Exception("头像不存在！");
            return fileinfo[0].Extension;
        }


        /// <summary>
        /// Moves every file for the old number to the new number and keeps each extension. Nothing
        /// happens when the old number has no image. File.Move throws if a file with the target
        /// name already exists.
        /// </summary>
        public void Rename(String NewPhonenum, String OldPhonenum)
        {
            System.IO.DirectoryInfo dirinfo = new System.IO.DirectoryInfo(this.HeadPath);
            System.IO.FileInfo[] fileinfo = dirinfo.GetFiles(OldPhonenum + ".*", System.IO.SearchOption.TopDirectoryOnly);
            if (fileinfo.Length == 0)
                return;
            foreach (var item in fileinfo)
            {
                System.IO.File.Move(item.FullName, HeadPath + "/" + NewPhonenum + item.Extension);
            }
        }

        /// <summary>
        /// ExtName is appended directly, so it should include its dot, as GetExtionName returns it.
        /// </summary>
        public String GetURL(String phonenum, String ExtName)
        {
            return this.HeadFolder + "/" + phonenum + "" + ExtName;
        }
    }
}
