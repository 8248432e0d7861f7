using System;

namespace CommunityBackend.Tool
{
    /// <summary>
    /// 业务异常: 带错误类型的异常, 控制器捕获后把 Code 和 Message 返回给应用.
    /// The static instances are shared and thrown as they are.
    /// </summary>
    public class QuameRioException : Exception
    {
        /// <summary>
        /// 错误类型
        /// </summary>
        public QuameRioErrType Code { get; private set; }

        public QuameRioException(QuameRioErrType code, string message)
            : base(message)
        {
            Code = code;
        }

        /// <summary>
        /// 验证码服务出错
        /// </summary>
        public static readonly QuameRioException IdentifyServFailException =
            new QuameRioException(QuameRioErrType.IdentifyServiceFailed, "验证码服务出错!");

        /// <summary>
        /// 手艺人不在工作状态
        /// </summary>
        public static readonly QuameRioException CraftManNotInWorkingException =
            new QuameRioException(QuameRioErrType.CraftManNotInWorking, "手艺人不在工作状态!");

        /// <summary>
        /// 商家未开启预约
        /// </summary>
        public static readonly QuameRioException MerchantNotOpenForPreorderException =
            new QuameRioException(QuameRioErrType.MerchantNotOpenForPreorder, "商家未开启预约!");

        /// <summary>
        /// 维修单不在维修大厅中(已被接单或已取消)
        /// </summary>
        public static readonly QuameRioException RepairOrderNotInFairException =
            new QuameRioException(QuameRioErrType.RepairOrderNotInFair, "维修单不在等待接单状态!");

        /// <summary>
        /// 手机号已注册
        /// </summary>
        public static readonly QuameRioException PhoneNumberAlreadyRegException =
            new QuameRioException(QuameRioErrType.PhoneNumberAlreadyReg, "手机号已注册!");

        /// <summary>
        /// 今天已签到
        /// </summary>
        public static readonly QuameRioException AlreadySignTodayException =
            new QuameRioException(QuameRioErrType.AlreadySignToday, "今天已签到!");

        /// <summary>
        /// 商家未通过审核
        /// </summary>
        public static readonly QuameRioException MerchantNotPassedException =
            new QuameRioException(QuameRioErrType.MerchantNotPassed, "商家未通过审核!");
    }
}
