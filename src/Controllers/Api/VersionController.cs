using System;
using System.Web.Http;

namespace CommunityBackend.Controllers.Api
{
    public class VersionController : ApiController
    {
        /// <summary>
        /// 苹果应用是否在审核中(设置 IosChecking)
        /// </summary>
        [HttpGet]
        public object GetIosChecking()
        {
            // The value comes from the IosChecking application setting and is False unless
            // Web.config sets it.
            return new { Code = 1, Message = "成功", IosChecking = Properties.Settings.Default.IosChecking };
        }
    }
}
