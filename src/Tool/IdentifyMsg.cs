/*
 * Sends and checks phone verification codes, and also holds small image helpers for estate
 * services, ad banners and member cards. Callers get the shared IdentifyService from Instance()
 * and call GenIdenCode, then Send. They then call HoldForCheck, which caches the code in
 * MemoryCache.Default keyed by phone number, and Check later compares user input against that
 * entry. Identifycl2009Service implements Send as an HTTP form POST to the configured SMS
 * endpoint, while IdentifyTestService uses a fixed code and sends nothing. Each image helper maps
 * its site folder once in a static constructor and keeps one file per record ID.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.Caching;
using System.Web.Hosting;
using CommunityBackend.Properties;

namespace CommunityBackend.Tool
{


    /// <summary>
    /// 发送验证码的服务。
    /// 使用单例和模板模式
    /// </summary>
    public abstract class IdentifyService
    {
        /// <summary>
        /// 验证码的长度
        /// </summary>
        private const int IdenCodeLen = 6;

        /// <summary>
        /// Set lazily by Instance() and then shared by all callers for the lifetime of the app
        /// domain.
        /// </summary>
        private static IdentifyService _Instance;        

        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <param name="phonenum">手机号</param>
        /// <param name="IdenCode">验证码</param>
        public abstract void Send(String phonenum, String IdenCode);

        /// <summary>
        /// 生成验证码
        /// </summary>
        /// <returns>验证码</returns>
        /// 默认生成6位随机数字作为验证码
        public virtual String GenIdenCode()
        {
            byte[] bytes = new byte[4];
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            // Four bytes from the cryptographic generator form an unsigned integer. It is reduced
            // to 0..999999 and zero-padded to IdenCodeLen digits; for example, 4321 becomes
            // "004321". The modulus is written out and does not follow IdenCodeLen, so changing
            // the code length means editing both.
            uint value = BitConverter.ToUInt32(bytes, 0) % 1000000;
            return value.ToString("D" + IdenCodeLen);
        }
        /// <summary>
        /// 检查验证码是否合法
        /// </summary>
        /// <param name="phonenum">手机号</param>
        /// <param name="IdenCode">验证码</param>
        /// <returns>验证码</returns>
        public virtual bool Check(String phonenum, String IdenCode)
        {
            // A missing entry means the code has expired or was never held. This case throws
            // rather than returning false, so callers must handle the exception. A held code that
            // does not match returns false and stays cached for another try.
            if (!IdenCodeCache.Contains(phonenum))
            {                
                throw new Exception("已过期！");
            }
            return IdenCodeCache[phonenum].ToString() == IdenCode;
        }

        /// <summary>
        /// 把验证码放到缓存中备查
        /// </summary>
        /// <param name="phonenum">手机号</param>
        /// <param name="IdenCode">验证码</param>
        /// <returns>验证码</returns>
        public void HoldForCheck(String phonenum, String IdenCode)
        {
            // IdenCodeAlive is read as minutes. Removing first is needed because MemoryCache.Add
            // does not replace an existing key, so a resend would otherwise keep the old code and
            // its expiry.
            TimeSpan duration = TimeSpan.FromMinutes(Settings.Default.IdenCodeAlive);
            IdenCodeCache.Remove(phonenum);
            IdenCodeCache.Add(phonenum, IdenCode, new DateTimeOffset(DateTime.UtcNow + duration));
        }

        /// <summary>
        /// 缓存
        /// </summary>
        private ObjectCache IdenCodeCache = MemoryCache.Default;

        /// <summary>
        /// 得到验证码发送工具的实例
        /// </summary>
        /// <returns>验证码发送工具的实例</returns>
        public static IdentifyService Instance()
        {
            // Always creates the SMS-backed service; using IdentifyTestService instead means
            // changing this line.
            if (_Instance == null)
            {
                _Instance = new Identifycl2009Service();
            }
            return _Instance;
        }
    }

    /// <summary>
    /// 测试用的验证码发送，不会真正的发送验证码，验证码为确定的值
    /// </summary>
    public class IdentifyTestService : IdentifyService
    {
        /// <summary>
        /// Fixed code that GenIdenCode returns and Check accepts for any phone number.
        /// </summary>
        private const string testIdenCode = "666666";

        /// <summary>
        /// Ignores the cache entirely, so HoldForCheck has no effect on checking with this service.
        /// </summary>
        public override bool Check(String phonenum, String IdenCode)
        {
            return IdenCode == testIdenCode;
        }
        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <param name="phonenum">手机号</param>
        /// <param name="IdenCode">验证码</param>
        public override void Send(string phonenum, string IdenCode)
        {
            
        }

        /// <summary>
        /// 生成验证码
        /// </summary>
        /// <returns>验证码</returns>
        public override String GenIdenCode()
        {
            return testIdenCode;
        }
    }

    /// <summary>
    /// 使用互亿无线公司的短信服务
    /// </summary>
    public class Identifycl2009Service : IdentifyService
    {
        /// <summary>
        /// 发送接口URL
        /// </summary>
        static string PostUrl = Settings.Default.SMSURL;

        //用户账号
        static string account = Settings.Default.SMSAccount;

        //用户密码
        static string password = Settings.Default.SMSPassword;

        /// <summary>
        /// Composite format string; Send places the code into its {0} placeholder.
        /// </summary>
        static string SMSTemplate = Properties.Settings.Default.SMSTemplate;

      
        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <param name="phonenum">手机号</param>
        /// <param name="IdenCode">验证码</param>
        /// 
        //这部分代码参考互亿无线公司提供的SDK
        public override void Send(string phonenum, string IdenCode)
        {
            //组建请求
            string strSms = String.Format(SMSTemplate, IdenCode);
            // Builds the form body by plain concatenation, with needstatus fixed to true and
            // product and extno left empty.
            string strPost = "account=" + account + "&pswd=" + password + "&mobile=" + phonenum + "&msg=" + strSms + "&needstatus=true&product=&extno=";

            Encoding encoding = new UTF8Encoding();
            byte[] postData = encoding.GetBytes(strPost);

            // 设置HttpWebRequest基本信息
            HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(PostUrl);
            myRequest.Method = "POST";
            myRequest.ContentType = "application/x-www-form-urlencoded";
            // ContentLength is the UTF-8 byte count rather than the character count, so multibyte
            // message text is measured correctly.
            myRequest.ContentLength = postData.Length;

            // 填充POST数据
            Stream requestStream = myRequest.GetRequestStream();
            requestStream.Write(postData, 0, postData.Length);
            requestStream.Flush();
            requestStream.Close();

            // 发送POST数据请求服务器
            string returnStr;
            // GetResponse throws WebException for many error statuses before this check runs. A
            // non-OK status that does come back raises
            // QuameRioException.IdentifyServFailException.
            using (HttpWebResponse HttpWResp = (HttpWebResponse)myRequest.GetResponse())
            {
                if (HttpWResp.StatusCode != HttpStatusCode.OK)
                {
                    throw QuameRioException.IdentifyServFailException;
                }

                Stream myResponseStream = HttpWResp.GetResponseStream();
                returnStr = new StreamReader(myResponseStream, Encoding.UTF8).ReadToEnd();
            }
            // The reply is split on commas and newlines, and the second field is parsed as the
            // status; for example, a reply "a,0" yields status 0. A reply with fewer than two
            // fields, or a non-numeric second field, throws from the indexing or from int.Parse.
            String[] reqInfo = returnStr.Split(new char[]{',', '\n'});
            int status = int.Parse(reqInfo[1]);
            // 0 is success. 101, 102 and 103 map to specific messages, and any other code maps to
            // a general service error.
            switch (status)
            {
                case 0:
                    break;
                case 101:
                    throw new Exception("验证码服务：无此用户");
                case 102:
                    throw new Exception("验证码服务：密码错");                   
                case 103:
                    throw new Exception("验证码服务：查询过快");                    
                default:
                    throw new Exception("验证码服务：服务出错");
                    
            }
        }
    }

    /// <summary>
    /// Keeps one .jpg per EstateServ record, named by its ID, whatever type the uploaded file is.
    /// No extension check is done here.
    /// </summary>
    public class EstateServImageTool
    {
        static String ImagePath;

        const String ImgExtName = ".jpg";

        const String ImageFolder = "/Content/EstateServ";
        /// <summary>
        /// Maps the folder once; the directory itself is created by SaveAs when needed, not here.
        /// </summary>
        static EstateServImageTool()
        {
            ImagePath = HostingEnvironment.MapPath(ImageFolder);
        }

        public static void Delete(Models.EstateServ serv)
        {
            String fullFileName = GetPath(serv);
            if (System.IO.File.Exists(fullFileName))
                System.IO.File.Delete(fullFileName);
        }

        public static void SaveAs(System.Web.HttpPostedFileBase file, Models.EstateServ serv)
        {
            if (!System.IO.Directory.Exists(ImagePath))
            {
                System.IO.Directory.CreateDirectory(ImagePath);
            }
            String fullFileName = GetPath(serv);
            if (System.IO.File.Exists(fullFileName))
            {
                System.IO.File.Delete(fullFileName);
            }

            file.SaveAs(fullFileName);
        }

        public static String GetPath(Models.EstateServ serv)
        {
            return ImagePath + "/" + serv.EstateServID.ToString() + ImgExtName;
        }

        public static String GetURL(Models.EstateServ serv)
        {
            // Repeats the folder literal instead of using ImageFolder, so the two must be changed
            // together.
            return "/Content/EstateServ/" + serv.EstateServID.ToString() + ImgExtName;

        }

        public static System.Web.Mvc.MvcHtmlString GetImage(Models.EstateServ serv)
        {
            // Decides by whether the disk file exists rather than by a stored name, and returns a
            // fixed text instead of an img tag when it is absent.
            if (System.IO.File.Exists(GetPath(serv)))
            {
                return new System.Web.Mvc.MvcHtmlString("<img src=\"" + GetURL(serv) + "\" />");
            }
            else
            {
                return new System.Web.Mvc.MvcHtmlString("未上传");
            }
        }
    }

    /// <summary>
    /// Stores one banner per Advart, named by AdvartID plus the record's BannerExtName. The
    /// uploaded file's own extension is used only for the image check.
    /// </summary>
    public class ADBannerTool
    {
        static String ImagePath;

        static String ImageFolder;
        static ADBannerTool()
        {
            ImageFolder = "/Content/Advart";
            ImagePath  =  HostingEnvironment.MapPath(ImageFolder);

        }

        public static void Delete(Models.Advart ad)
        {
            String FileName = GetPath(ad);
            if(System.IO.File.Exists(FileName))
                System.IO.File.Delete(FileName);
        }

        public static void SaveAs(System.Web.HttpPostedFileBase file, Models.Advart ad)
        {
            // 有后缀名时只保存图片
            if (System.IO.Path.GetExtension(file.FileName) != "") BBSPostImageTool.CheckImageFile(file);
            if (!System.IO.Directory.Exists(ImagePath))
            {
                System.IO.Directory.CreateDirectory(ImagePath);
            }
            // GetPath uses ad.BannerExtName, so it must already be set to the intended extension
            // before saving; otherwise the saved file and later URLs will not match.
            String fullFileName = GetPath(ad);
            if (System.IO.File.Exists(fullFileName))
            {
                System.IO.File.Delete(fullFileName);
            }
            
            file.SaveAs(fullFileName);
        }

        public static String GetPath(Models.Advart ad)
        {
            // BannerExtName is joined after a dot, so it is expected without one; for example, ID
            // 7 with "png" gives 7.png.
            return ImagePath + "/" + ad.AdvartID.ToString() + "." + ad.BannerExtName;
        }

        public static String GetURL(Models.Advart ad)
        {
            return ImageFolder +  "/" + ad.AdvartID.ToString() + "." + ad.BannerExtName;

        }

        public static System.Web.Mvc.MvcHtmlString GetImage(Models.Advart ad)
        {
            if (System.IO.File.Exists(GetPath(ad)))
            {
                return new System.Web.Mvc.MvcHtmlString("<img src=\"" + GetURL(ad) + "\" />");
            }
            else
            {
                return new System.Web.Mvc.MvcHtmlString("未上传");
            }
        }
    }

    /// <summary>
    /// Same one-file-per-record scheme as EstateServImageTool, with a fixed .jpg extension named by
    /// MemberCardID.
    /// </summary>
    public class MemberCardImageTool
    {
        static String MemberCardPath;
        static String MemberCardFolder;
        static MemberCardImageTool()
        {
            MemberCardFolder = "/Content/MemberCard";
            MemberCardPath = HostingEnvironment.MapPath(MemberCardFolder);
        }

        public static void Delete(Models.MemberCard mc)
        {
            String fullFileName = GetPath(mc);
            if (System.IO.File.Exists(fullFileName))
                System.IO.File.Delete(fullFileName);
        }

        public static void SaveAs(System.Web.HttpPostedFileBase file, Models.MemberCard mc)
        {
            if (!System.IO.Directory.Exists(MemberCardPath))
            {
                System.IO.Directory.CreateDirectory(MemberCardPath);
            }
            String fullFileName = GetPath(mc);
            if (System.IO.File.Exists(fullFileName))
            {
                System.IO.File.Delete(fullFileName);
            }

            file.SaveAs(fullFileName);
        }

        public static String GetPath(Models.MemberCard mc)
        {
            return MemberCardPath + "/" + mc.MemberCardID.ToString() + ".jpg";
        }

        public static String GetURL(Models.MemberCard mc)
        {
            return MemberCardFolder + "/" + mc.MemberCardID.ToString() + ".jpg";

        }

        public static System.Web.Mvc.MvcHtmlString GetImage(Models.MemberCard mc)
        {
            // Returns an empty string rather than placeholder text when no card image exists on
            // disk.
            if (System.IO.File.Exists(GetPath(mc)))
            {
                return new System.Web.Mvc.MvcHtmlString("<img src=" + GetURL(mc) + " />");
            }
            else
            {
                return new System.Web.Mvc.MvcHtmlString("");
            }
        }
    }

}
