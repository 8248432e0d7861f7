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

        public static ReturnMsg FailMsg = new ReturnMsg() { Code = 0, Message = "未实现" };
        public static ReturnMsg OKMsg = new ReturnMsg() { Code = 1, Message = "成功" };
    }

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
}
