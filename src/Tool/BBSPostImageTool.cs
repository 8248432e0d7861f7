/*
 * Stores up to nine images uploaded with a forum post and renders them back as URLs and img tags.
 * A static constructor maps the site folder /Content/BBSImage to a disk path once and creates it
 * if it is absent. Each post then gets a subfolder named by its BBSPostID. SaveAs first validates
 * the extension of every supplied file, so one bad file aborts the upload before anything is
 * written. It then saves slot n as "n" plus the original extension and records that name in the
 * post's matching ImgNFileName property. GetImageURL and GetImage read those properties back, and
 * Delete removes the whole subfolder.
 */
using System;
using System.Web;
using CommunityBackend.Models;
using System.Web.Mvc;
using System.Web.Hosting;


namespace CommunityBackend.Tool
{
    public class BBSPostImageTool
    {
        /// <summary>
        /// Physical disk path mapped from PostImageBaseFolder; GetPostPath builds on it for file
        /// operations.
        /// </summary>
        static String PostImageBasePath;

        /// <summary>
        /// Site-relative folder used only for building URLs in GetImageURL.
        /// </summary>
        static String PostImageBaseFolder;

        /// <summary>
        /// 可保存的图片后缀名
        /// </summary>
        static readonly String[] ImageExtNames = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        /// <summary>
        /// Runs once before any member is first used, so every method shares the same mapped paths
        /// and the base folder already exists when SaveAs only has to create the per-post
        /// subfolder.
        /// </summary>
        static BBSPostImageTool()
        {
            PostImageBaseFolder = "/Content/BBSImage";
            PostImageBasePath = HostingEnvironment.MapPath(PostImageBaseFolder);
            if (!System.IO.Directory.Exists(PostImageBasePath))
            {
                System.IO.Directory.CreateDirectory(PostImageBasePath);
            }
        }

        /// <summary>
        /// Removes the post's whole subfolder recursively, taking every saved image with it. A post
        /// that never had images is a no-op. The ImgNFileName properties on the post object are
        /// left as they are.
        /// </summary>
        public static void Delete(BBSPost post)
        {
            String PostPath = GetPostPath(post);
            if (System.IO.Directory.Exists(PostPath))
            {
                System.IO.Directory.Delete(PostPath, true);
            }
        }

        /// <summary>
        /// Files are matched to slots by position: files[i] goes to slot i and sets ImgiFileName.
        /// An empty file input (FileName == "") keeps its slot number but saves nothing and leaves
        /// that property unchanged. For example, inputs "a.jpg", "", "c.png" give 0.jpg and 2.png,
        /// with slot 1 untouched. Entries past index 8 are neither checked nor saved.
        /// </summary>
        public static void SaveAs(HttpFileCollectionBase files, BBSPost post)
        {

            // With no files, no folder is created and the post object is not modified.
            if (files.Count == 0)
            {
                return;
            }

            // This validation pass runs over all slots before any write, so a non-image file
            // throws from CheckImageFile while nothing for this post has been saved or renamed
            // yet.
            for (int i = 0; i < files.Count && i < 9; i++)
            {
                if (files[i].FileName != "")
                {
                    CheckImageFile(files[i]);
                }
            }

            // The post's BBSPostID names the subfolder, so it must already hold its final value
            // before this call.
            String PostPath = GetPostPath(post); 
 
            if (!System.IO.Directory.Exists(PostPath))
            {
                System.IO.Directory.CreateDirectory(PostPath);
            }

            // The stored name is the slot digit plus the extension exactly as uploaded. For
            // example, "photo.PNG" becomes "0.PNG"; the case is not lowered here, unlike in
            // CheckImageFile.
            if (files[0].FileName != "")
            {

                post.Img0FileName = "0" + System.IO.Path.GetExtension(files[0].FileName);
                files[0].SaveAs(PostPath + "/" + post.Img0FileName);
            }

            // Each Count check stops before indexing past the end of the collection; the same
            // check-then-save pattern repeats for slots 1 to 8.
            if (files.Count == 1)
            {
                return;
            }
            if (files[1].FileName != "")
            {

                post.Img1FileName = "1" + System.IO.Path.GetExtension(files[1].FileName);
                files[1].SaveAs(PostPath + "/" + post.Img1FileName);
            }

            if (files.Count == 2)
            {
                return;
            }
            if (files[2].FileName != "")
            {
                post.Img2FileName = "2" + System.IO.Path.GetExtension(files[2].FileName);
                files[2].SaveAs(PostPath + "/" + post.Img2FileName);
                
            }

            if (files.Count == 3)
            {
                return;
            }
            if (files[3].FileName != "")
            {
                post.Img3FileName = "3" + System.IO.Path.GetExtension(files[3].FileName);
                files[3].SaveAs(PostPath + "/" + post.Img3FileName);
            }

            if (files.Count == 4)
            {
                return;
            }
            if (files[4].FileName != "")
            {
                post.Img4FileName = "4" + System.IO.Path.GetExtension(files[4].FileName);
                files[4].SaveAs(PostPath + "/" + post.Img4FileName);
            }

            if (files.Count == 5)
            {
                return;
            }
            if (files[5].FileName != "")
            {
                post.Img5FileName = "5" + System.IO.Path.GetExtension(files[5].FileName);
                files[5].SaveAs(PostPath + "/" + post.Img5FileName);
            }

            if (files.Count == 6)
            {
                return;
            }
            if (files[6].FileName != "")
            {
                post.Img6FileName = "6" + System.IO.Path.GetExtension(files[6].FileName);
                files[6].SaveAs(PostPath + "/" + post.Img6FileName);
            }

            if (files.Count == 7)
            {
                return;
            }
            if (files[7].FileName != "")
            {
                post.Img7FileName = "7" + System.IO.Path.GetExtension(files[7].FileName);
                files[7].SaveAs(PostPath + "/" + post.Img7FileName);
            }

            if (files.Count == 8)
            {
                return;
            }
            if (files[8].FileName != "")
            {
                post.Img8FileName = "8" + System.IO.Path.GetExtension(files[8].FileName);
                files[8].SaveAs(PostPath + "/" + post.Img8FileName);
            }
            
        }

        /// <summary>
        /// 后缀名不是图片的后缀名时抛出异常
        /// </summary>
        public static void CheckImageFile(HttpPostedFileBase file)
        {
            // The extension is lower-cased before the lookup, so "A.JPG" passes. A name with no
            // extension yields "" and is rejected. The message carries only the file name part of
            // the client path.
            if (Array.IndexOf(ImageExtNames, System.IO.Path.GetExtension(file.FileName).ToLower()) < 0)
            {
                throw new Exception("提交的文件不是图片:" + System.IO.Path.GetFileName(file.FileName));
            }
        }

        public static String GetPostPath(BBSPost post)
        {
            // Disk path of the post's subfolder. For example, post 42 gives the mapped base path
            // followed by "/42".
            return PostImageBasePath + "/" + post.BBSPostID.ToString();
        }

        public static String GetImageURL(BBSPost post, int idxImage)
        {
            // Indexes 1 to 8 pick the matching property. Index 0 and any other value, including
            // negatives or 9, fall to slot 0. A slot with no stored name is concatenated as empty,
            // so the URL then ends in the folder slash.
            switch (idxImage)
            {
                case 1:
                    return PostImageBaseFolder + "/" + post.BBSPostID + "/" + post.Img1FileName;
                    
                case 2:
                    return PostImageBaseFolder + "/" + post.BBSPostID + "/" + post.Img2FileName;
                    
                case 3:
                    return PostImageBaseFolder + "/" + post.BBSPostID + "/" + post.Img3FileName;
                    
                case 4:
                    return PostImageBaseFolder + "/" + post.BBSPostID + "/" + post.Img4FileName;
                    
                case 5:
                    return PostImageBaseFolder + "/" + post.BBSPostID + "/" + post.Img5FileName;
                    
                case 6:
                    return PostImageBaseFolder + "/" + post.BBSPostID + "/" + post.Img6FileName;
                    
                case 7:
                    return PostImageBaseFolder + "/" + post.BBSPostID + "/" + post.Img7FileName;
                    
                case 8:
                    return PostImageBaseFolder + "/" + post.BBSPostID + "/" + post.Img8FileName;
                    
                default:
                    return PostImageBaseFolder + "/" + post.BBSPostID + "/" + post.Img0FileName;
                    
            }
        }

        /// <summary>
        /// Returns an img tag for the slot, or an empty string when that slot has no stored name,
        /// so a view can call it for every slot unconditionally. The URL is attribute-encoded
        /// before it is placed inside the src quotes. As in GetImageURL, unknown indexes fall back
        /// to slot 0.
        /// </summary>
        public static MvcHtmlString GetImage(BBSPost post, int idxImage)
        {
            switch (idxImage)
            {
                case 1:
                    if (String.IsNullOrEmpty(post.Img1FileName))
                    {
                        return new MvcHtmlString(""); ;
                    }
                    else
                    {
                        return new MvcHtmlString("<img src=\"" + HttpUtility.HtmlAttributeEncode(GetImageURL(post, 1)) + "\" />");
                    }
                    
                case 2:
                    if (String.IsNullOrEmpty(post.Img2FileName))
                    {
                        return new MvcHtmlString("");
                    }
                    else
                    {
                        return new MvcHtmlString("<img src=\"" + HttpUtility.HtmlAttributeEncode(GetImageURL(post, 2)) + "\" />");
                    }
                    
                case 3:
                    if (String.IsNullOrEmpty(post.Img3FileName))
                    {
                        return new MvcHtmlString("");
                    }
                    else
                    {
                        return new MvcHtmlString("<img src=\"" + HttpUtility.HtmlAttributeEncode(GetImageURL(post, 3)) + "\" />");
                    }
                    
                case 4:
                    if (String.IsNullOrEmpty(post.Img4FileName))
                    {
                        return new MvcHtmlString("");
                    }
                    else
                    {
                        return new MvcHtmlString("<img src=\"" + HttpUtility.HtmlAttributeEncode(GetImageURL(post, 4)) + "\" />");
                    }
                    
                case 5:
                    if (String.IsNullOrEmpty(post.Img5FileName))
                    {
                        return new MvcHtmlString("");
                    }
                    else
                    {
                        return new MvcHtmlString("<img src=\"" + HttpUtility.HtmlAttributeEncode(GetImageURL(post, 5)) + "\" />");
                    } 
                    
                case 6:
                    if (String.IsNullOrEmpty(post.Img6FileName))
                    {
                        return new MvcHtmlString("");
                    }
                    else
                    {
                        return new MvcHtmlString("<img src=\"" + HttpUtility.HtmlAttributeEncode(GetImageURL(post, 6)) + "\" />");
                    }  
                    
                case 7:
                    if (String.IsNullOrEmpty(post.Img7FileName))
                    {
                        return new MvcHtmlString("");
                    }
                    else
                    {
                        return new MvcHtmlString("<img src=\"" + HttpUtility.HtmlAttributeEncode(GetImageURL(post, 7)) + "\" />");
                    } 
                    
                case 8:
                    if (String.IsNullOrEmpty(post.Img8FileName))
                    {
                        return new MvcHtmlString("");
                    }
                    else
                    {
                        return new MvcHtmlString("<img src=\"" + HttpUtility.HtmlAttributeEncode(GetImageURL(post, 8)) + "\" />");
                    }
                    
                default:
                    if (String.IsNullOrEmpty(post.Img0FileName))
                    {
                        return new MvcHtmlString("");
                    }
                    else
                    {
                        return new MvcHtmlString("<img src=\"" + HttpUtility.HtmlAttributeEncode(GetImageURL(post, 0)) + "\" />");
                    }
                    
            }
        }
    }
}
