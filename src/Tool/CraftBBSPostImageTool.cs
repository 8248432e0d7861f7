/*
 * Stores a craft forum post's uploaded images on disk and records their file names on the post.
 * SaveAs checks every candidate file first. It then creates the post's folder and writes each file
 * under its position number, and SetImgFileName fills the matching Img field. Delete removes that
 * folder with everything in it. Both go through GetPostPath, which joins the physical base path
 * (resolved once in the static constructor) with the post's ID.
 */
using System;
using System.Web;
using CommunityBackend.Models;
using System.Web.Hosting;

namespace CommunityBackend.Tool
{
    /// <summary>
    /// 工匠论坛贴子图片, 保存在 /Content/CraftBBSImage/{CraftBBSPostID}/ 下, 第i张为 "i.后缀名",
    /// 文件名记在 Img0FileName..Img8FileName (同 BBSPostImageTool).
    /// </summary>
    public class CraftBBSPostImageTool
    {
        /// <summary>
        /// 每贴最多图片数(Img0FileName..Img8FileName)
        /// </summary>
        const int MaxImageCount = 9;

        static String PostImageBasePath;

        static String PostImageBaseFolder;
        static CraftBBSPostImageTool()
        {
            PostImageBaseFolder = "/Content/CraftBBSImage";
            // MapPath turns the virtual folder into a physical one once, and every later call
            // reuses it.
            PostImageBasePath = HostingEnvironment.MapPath(PostImageBaseFolder);
        }

        public static void Delete(CraftBBSPost post)
        {
            String PostPath = GetPostPath(post);
            if (System.IO.Directory.Exists(PostPath))
            {
                // The true argument deletes the images inside as well; a non-recursive delete
                // fails on a folder that is not empty.
                System.IO.Directory.Delete(PostPath, true);
            }
        }

        /// <summary>
        /// 保存上传的图片(前9个文件, 空文件跳过), 并设置贴子的图片文件名. 贴子须已保存(有标识).
        /// 其中有不是图片的文件时抛出异常, 不保存任何文件.
        /// </summary>
        public static void SaveAs(HttpFileCollectionBase files, CraftBBSPost post)
        {
            if (files.Count == 0)
            {
                return;
            }

            // This first pass only checks, so a bad file in any slot throws before the folder
            // exists or any file is written.
            for (int i = 0; i < files.Count && i < MaxImageCount; i++)
            {
                if (files[i].FileName != "")
                {
                    BBSPostImageTool.CheckImageFile(files[i]);
                }
            }

            String PostPath = GetPostPath(post);
            if (!System.IO.Directory.Exists(PostPath))
            {
                System.IO.Directory.CreateDirectory(PostPath);
            }

            for (int i = 0; i < files.Count && i < MaxImageCount; i++)
            {
                if (files[i].FileName == "")
                {
                    continue;
                }
                // The name keeps the upload's position, blank slots included: with files [a.jpg,
                // empty, b.png], a becomes 0.jpg, Img1FileName keeps its old value and b becomes
                // 2.png.
                String FileName = i.ToString() + System.IO.Path.GetExtension(files[i].FileName);
                files[i].SaveAs(PostPath + "/" + FileName);
                SetImgFileName(post, i, FileName);
            }
        }

        public static String GetPostPath(CraftBBSPost post)
        {
            return PostImageBasePath + "/" + post.CraftBBSPostID.ToString();
        }

        private static void SetImgFileName(CraftBBSPost post, int idxImage, String FileName)
        {
            switch (idxImage)
            {
                case 0: post.Img0FileName = FileName; break;
                case 1: post.Img1FileName = FileName; break;
                case 2: post.Img2FileName = FileName; break;
                case 3: post.Img3FileName = FileName; break;
                case 4: post.Img4FileName = FileName; break;
                case 5: post.Img5FileName = FileName; break;
                case 6: post.Img6FileName = FileName; break;
                case 7: post.Img7FileName = FileName; break;
                // Only index 8 reaches here, since SaveAs stops below MaxImageCount.
                default: post.Img8FileName = FileName; break;
            }
        }
    }
}
