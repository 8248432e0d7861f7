/*
 * Defines the reply objects that the API controllers return to clients. Code 1 means success and
 * Code 0 failure, and ReturnMsg(Exception) uses the exception text as the failure message. The
 * generic forms let the code be an error-type enum and add a content or data payload.
 */
using CommunityBackend.Models;
using System;
using System.Web;

namespace CommunityBackend.Controllers
{
    public class ReturnMsg
    {
        public int Code;
        public string Message;

        public ReturnMsg()
        {
            Code = 0;
            Message = "";
        }

        public ReturnMsg(Exception e)
        {
            Code = 0;
            Message = e.Message;
        }

        /// <summary>
        /// OKMsg and FailMsg are single static instances that actions return directly instead of
        /// building a new reply.
        /// </summary>
        public static ReturnMsg FailMsg = new ReturnMsg() { Code = 0, Message = "未实现" };
        public static ReturnMsg OKMsg = new ReturnMsg() { Code = 1, Message = "成功" };
    }

    /// <summary>
    /// These typed replies pair the usual Code and Message with one entity to send back.
    /// </summary>
    public class ReturnMsgWithUser
    {
        public int Code;
        public string Message;
        public User User;
    }

    public class ReturnMsgWithAddedPoint
    {
        public int Code;
        public string Message;
        public int AddedPoint;
    }

    public class ReturnMsgWithMerchant
    {
        public int Code;
        public string Message;
        public Merchant Merchant;
    }

    public class ReturnMsgWithCraftman
    {
        public int Code;
        public string Message;
        public Craftman Craftman;
    }

    /// <summary>
    /// 返回码和消息, 码的类型可以是 int 或 QuameRioErrType (序列化为数字)
    /// </summary>
    public class ReturnMsg<T1, T2>
    {
        public T1 Code;
        public T2 Message;

        public ReturnMsg(T1 code, T2 message)
        {
            Code = code;
            Message = message;
        }
    }

    /// <summary>
    /// 返回码, 消息和内容(如协议内容)
    /// </summary>
    public class ReturnMsg<T1, T2, T3> : ReturnMsg<T1, T2>
    {
        public T3 Content;

        public ReturnMsg(T1 code, T2 message, T3 content)
            : base(code, message)
        {
            Content = content;
        }
    }

    /// <summary>
    /// 返回码, 消息和数据
    /// </summary>
    public class ReturnJSon<T1, T2, T3> : ReturnMsg<T1, T2>
    {
        /// <summary>
        /// Works like ReturnMsg with three type arguments, except that the payload is serialized
        /// under the name Data instead of Content.
        /// </summary>
        public T3 Data;

        public ReturnJSon(T1 code, T2 message, T3 data)
            : base(code, message)
        {
            Data = data;
        }
    }
}
