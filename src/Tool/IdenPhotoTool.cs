using System;
using System.Web;
using System.Web.Hosting;

namespace CommunityBackend.Tool
{
    /// <summary>
    /// 认证照片, 保存为 /Content/IdenPhoto/{手机号}{后缀名} (后缀名小写, 带点), 同 HeadImageTool.
    /// </summary>
    public class IdenPhotoTool
    {
        String PhotoPath;
        String PhotoFolder;

        public static IdenPhotoTool Create()
        {
            return new IdenPhotoTool("/Content/IdenPhoto");
        }

        public IdenPhotoTool(String Path)
        {
            PhotoFolder = Path;
            PhotoPath = HostingEnvironment.MapPath(PhotoFolder);
        }

        /// <summary>
        /// 保存照片, 替换该手机号原有的照片(任何后缀名)
        /// </summary>
        public void SaveAs(HttpPostedFile file, String phonenum)
        {
            if (System.IO.Directory.Exists(PhotoPath))
            {
                System.IO.DirectoryInfo dirinfo = new System.IO.DirectoryInfo(PhotoPath);
                foreach (System.IO.FileInfo old in dirinfo.GetFiles(phonenum + ".*", System.IO.SearchOption.TopDirectoryOnly))
                {
                    old.Delete();
                }
            }
            else
            {
                System.IO.Directory.CreateDirectory(PhotoPath);
            }
            String ext = System.IO.Path.GetExtension(file.FileName).ToLower();
            file.SaveAs(PhotoPath + "/" + phonenum + ext);
        }
    }
}
