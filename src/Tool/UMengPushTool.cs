/*
 * Builds and sends push notifications through the UMeng client library to users, craftsmen and
 * merchants about repair orders, preorders and system messages. Most public Push methods first
 * check the recipient's NeedNotify flag. Each then fills a post addressed by an alias type plus
 * the recipient's numeric ID and asks a private MakePayload helper for a body shaped for the
 * recipient's login OS. The helpers return an Android notification or an iOS alert and throw for
 * any other OS, and that happens before the send call. Sending is asynchronous, and the shared
 * callback does nothing with the result.
 */
using CommunityBackend.Models;
using NSTool.UMengPush.Core;
using System;


namespace CommunityBackend.Tool
{
    public static class UMengPushTool
    {
        #region push 常量
        /// <summary>
        /// Each alias type pairs with a recipient's numeric ID in alias, so a user, a craftsman and
        /// a merchant that share an ID number are still addressed separately.
        /// </summary>
        private const string User_alias_type = "QuameRio.USER_ID";
        private const string Craftman_alias_type = "QuameRio.CRAFTMAN_ID";
        private const string Merchant_alias_type = "QuameRio.MERCHANT_ID";
        
        #endregion

        /// <summary>
        /// push功能 - 通知用户你的维修预定被接受
        /// </summary>
        /// <param name="ro"></param>
        /// <param name="user"></param>
        /// <param name="Repairer"></param>
        /// <param name="YesOrNo"></param>
        public static void PushRepairOrderAcceptMsgToUser(RepairOrder ro,User user,Craftman Repairer,bool YesOrNo)
        {
            //如果不需要推送消息
            if (!user.NeedNotify)
                return;

            // Notifies the customer whether a craftsman accepted the repair booking. YesOrNo picks
            // success or failure wording both in the description and in the payload, and the
            // payload follows user.PhoneTypeByLogin.
            PostUMengJson uMengPost = new PostUMengJson();
            // customizedcast sends to the devices registered under alias within alias_type instead
            // of to every device.
            uMengPost.type = "customizedcast";
            uMengPost.alias_type = User_alias_type;
            //值为"QuameRio.USER_ID"
            uMengPost.alias = user.UserID.ToString();
            //NotificationOpenType在此方法内进行了处理，区分了Android和iOS
            uMengPost.payload = MakePayloadForRepairOrderAccept(ro,user,Repairer,YesOrNo);
            
            //自定义参数，可以为空
            uMengPost.thirdparty_id = "RepairOrder";

            //推送描述
            uMengPost.description = (YesOrNo ? "预定成功:" : "预定失败:") + Repairer.nickname;
            //是否正式环境
            uMengPost.production_mode = "false";

            //去推送
            UMengMessagePushFactory.GetUMengPushTool(user).AsynSendMessage(uMengPost, PushCallBack);
        }
        /// <summary>
        /// push功能 - 通知维修者最新的系统消息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="craftman"></param>
        public static void PushSystemMsgToCraftman(SystemMsg msg, Craftman craftman)
        {
            // System messages go to the craftsman without a NeedNotify check, and the description
            // is whatever SystemMsg.ToString returns.
            PostUMengJson uMengPost = new PostUMengJson();
            uMengPost.type = "customizedcast";
            uMengPost.alias_type = Craftman_alias_type;
            uMengPost.alias = craftman.CraftmanID.ToString();
            //NotificationOpenType在此方法内进行了处理，区分了Android和iOS
            uMengPost.payload = MakePayloadForSystemMsg(msg, craftman.PhoneTypeByLogin);

            //自定义参数，可以为空
            uMengPost.thirdparty_id = "SystemMsg";

            //推送描述
            uMengPost.description = msg.ToString();
            //是否正式环境
            uMengPost.production_mode = "false";

            //去推送
            UMengMessagePushFactory.GetUMengPushTool(craftman).AsynSendMessage(uMengPost, PushCallBack);
        }
        /// <summary>
        /// push功能 - 通知商家系统消息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="mer"></param>
        public static void PushSystemMsgToMerchant(SystemMsg msg, Merchant mer)
        {
            PostUMengJson uMengPost = new PostUMengJson();
            uMengPost.type = "customizedcast";
            uMengPost.alias_type = Merchant_alias_type;
            // Same shape as the craftsman version, addressed by merchant ID under the merchant
            // alias type.
            uMengPost.alias = mer.MerchantID.ToString();
            //NotificationOpenType在此方法内进行了处理，区分了Android和iOS
            uMengPost.payload = MakePayloadForSystemMsg(msg, mer.PhoneTypeByLogin);

            //自定义参数，可以为空
            uMengPost.thirdparty_id = "SystemMsg";

            //推送描述
            uMengPost.description = msg.ToString();
            //是否正式环境
            uMengPost.production_mode = "false";

            //去推送
            UMengMessagePushFactory.GetUMengPushTool(mer).AsynSendMessage(uMengPost, PushCallBack);
        }
        /// <summary>
        /// push功能 - 通知用户最新的系统消息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="user"></param>
        public static void PushSystemMsgToUser(SystemMsg msg, User user)
        {
            // This skips the NeedNotify check that the repair and preorder notices to users make.
            PostUMengJson uMengPost = new PostUMengJson();
            uMengPost.type = "customizedcast";
            uMengPost.alias_type = User_alias_type;
            //值为"QuameRio.USER_ID"
            uMengPost.alias = user.UserID.ToString();
            //NotificationOpenType在此方法内进行了处理，区分了Android和iOS
            uMengPost.payload = MakePayloadForSystemMsg(msg, user.PhoneTypeByLogin);

            //自定义参数，可以为空
            uMengPost.thirdparty_id = "SystemMsg";

            //推送描述
            uMengPost.description = msg.ToString();
            //是否正式环境
            uMengPost.production_mode = "false";

            //去推送
            UMengMessagePushFactory.GetUMengPushTool(user).AsynSendMessage(uMengPost, PushCallBack);
        }
        /// <summary>
        /// push功能 - 你的预定被接收通知消息
        /// </summary>
        /// <param name="po"></param>
        /// <param name="mer"></param>
        /// <param name="Preorderer"></param>
        public static void PushPreorderOKMsg(Preorder po, Merchant mer, User Preorderer)
        {
            // Only the customer who placed the preorder is told, and only if that customer wants
            // notices. The wording is fixed to success.
            if (!Preorderer.NeedNotify)
                return;

            PostUMengJson uMengPost = new PostUMengJson();
            uMengPost.type = "customizedcast";
            uMengPost.alias_type = User_alias_type;
            uMengPost.alias = Preorderer.UserID.ToString();
            uMengPost.payload = MakePayloadForPreorderOK(po, mer, Preorderer.PhoneTypeByLogin);

            uMengPost.thirdparty_id = "Preorder";

            uMengPost.description = "预定成功:" + mer.nickname;
            // Every push here sets production_mode to the string "false", which asks the push
            // service for its test mode rather than production delivery.
            uMengPost.production_mode = "false";

            UMengMessagePushFactory.GetUMengPushTool(Preorderer).AsynSendMessage(uMengPost, PushCallBack);
        }
        /// <summary>
        /// push功能 - 通知商家有客户发送了预定单
        /// </summary>
        /// <param name="po"></param>
        /// <param name="mer"></param>
        /// <param name="Preorderer"></param>
        public static void PushNewPreorderMsg(Preorder po, Merchant mer, User Preorderer)
        {
            // This is gated on the merchant's NeedNotify, since the merchant is the recipient. The
            // preorderer only supplies the name, phone and comment for the payload.
            if (!mer.NeedNotify)
                return;

            PostUMengJson uMengPost = new PostUMengJson();
            uMengPost.type = "customizedcast";
            uMengPost.alias_type = Merchant_alias_type;
            uMengPost.alias = mer.MerchantID.ToString();
            uMengPost.payload = MakePayloadForNewPreorder(po, Preorderer, mer.PhoneTypeByLogin);

            uMengPost.thirdparty_id = "Preorder";

            // The description carries the preorder ID, e.g. 预定单:42.
            uMengPost.description = "预定单:" + po.PreorderID.ToString();
            uMengPost.production_mode = "false";

            UMengMessagePushFactory.GetUMengPushTool(mer).AsynSendMessage(uMengPost, PushCallBack);
        }
        /// <summary>
        /// push功能 - 通知用户有Craftman可接此单了
        /// </summary>
        /// <param name="ro"></param>
        /// <param name="poster"></param>
        /// <param name="ApplyMan"></param>
        public static void PushRepairOrderApplyMsg(RepairOrder ro, User poster, Craftman ApplyMan)
        {
            // The user who posted the repair order hears that a craftsman applied for it.
            if (!poster.NeedNotify)
                return;

            PostUMengJson uMengPost = new PostUMengJson();
            uMengPost.type = "customizedcast";
            uMengPost.alias_type = User_alias_type;
            uMengPost.alias = poster.UserID.ToString();
            uMengPost.payload = MakePayloadForRepairOrderApply(ro,ApplyMan, poster.PhoneTypeByLogin);
            
            // Tagged ApplyMan rather than RepairOrder, which the other repair-order pushes use.
            uMengPost.thirdparty_id = "ApplyMan";

            // The description shows the applicant's numeric ID, not the nickname that the Android
            // payload uses.
            uMengPost.description = "维修工:" + ApplyMan.CraftmanID.ToString();
            uMengPost.production_mode = "false";

            UMengMessagePushFactory.GetUMengPushTool(poster).AsynSendMessage(uMengPost, PushCallBack);
        }
        /// <summary>
        /// 通知维修单已接手师傅与落选师傅
        /// </summary>
        /// <param name="ro"></param>
        /// <param name="SelectedMan"></param>
        public static void PushRepairOrderPassOrFail(RepairOrder ro, Craftman SelectedMan)
        {
            // Each applicant in ro.Applcants is told the outcome: the one whose CraftmanID equals
            // SelectedMan's gets the pass notice, and every other one gets the fail notice. With
            // applicants 3, 7 and 9 and SelectedMan 7, craftsman 7 passes while 3 and 9 fail; if
            // SelectedMan is not among them, all fail. Matching is by ID, so SelectedMan need not
            // be the same object. Each applicant's own NeedNotify still decides whether anything
            // is sent, and an unsupported OS on one applicant throws and skips the applicants
            // after it.
            foreach (Craftman appMan in ro.Applcants.Values)
            {
                if (appMan.CraftmanID == SelectedMan.CraftmanID)
                {
                    PushRepairOrderPassMsg(ro, appMan);
                }
                else
                {
                    PushRepairOrderFailMsg(ro, appMan);
                }
            }
        }
        /// <summary>
        /// push功能 - 通知Craftman接到单了
        /// </summary>
        /// <param name="ro"></param>
        /// <param name="c"></param>
        public static void PushRepairOrderPassMsg(RepairOrder ro, Craftman c)
        {
            // The craftsman is told only if they want notices. The payload gives the order's
            // address and detail.
            if (!c.NeedNotify)
                return;

            PostUMengJson uMengPost = new PostUMengJson();
            uMengPost.type = "customizedcast";
            uMengPost.alias_type = Craftman_alias_type;
            uMengPost.alias = c.CraftmanID.ToString();
            uMengPost.payload = MakePayloadForRepairOrderPass(ro, c.PhoneTypeByLogin);
            uMengPost.thirdparty_id = "RepairOrder";
            uMengPost.description = "维修单:" + ro.RepairOrderID.ToString();
            uMengPost.production_mode = "false";

            UMengMessagePushFactory.GetUMengPushTool(c).AsynSendMessage(uMengPost, PushCallBack);
        }
        /// <summary>
        /// push功能 - 通知Craftman没有接到单
        /// </summary>
        /// <param name="ro"></param>
        /// <param name="c"></param>
        public static void PushRepairOrderFailMsg(RepairOrder ro, Craftman c)
        {
            // Mirror of the pass notice with failure wording. It has the same tag and description,
            // so only the payload text tells the two apart.
            if (!c.NeedNotify)
                return;

            PostUMengJson uMengPost = new PostUMengJson();
            uMengPost.type = "customizedcast";
            uMengPost.alias_type = Craftman_alias_type;
            uMengPost.alias = c.CraftmanID.ToString();
            uMengPost.payload = MakePayloadForRepairOrderFail(ro, c.PhoneTypeByLogin);
            uMengPost.thirdparty_id = "RepairOrder";
            uMengPost.description = "维修单:" + ro.RepairOrderID.ToString();
            uMengPost.production_mode = "false";

            UMengMessagePushFactory.GetUMengPushTool(c).AsynSendMessage(uMengPost, PushCallBack);
        }
        /// <summary>
        /// push功能 - 通知可抢单的维修者维修单新上线
        /// </summary>
        /// <param name="ro"></param>
        public static void PushRepairOrderToNearCraftman(RepairOrder ro)
        {
            // Asks the RepairFair singleton for craftsmen near the order's longitude and latitude,
            // in that argument order. Each one goes to PushRepairOrderToCraftman, which applies
            // the notify and work-type filters. An exception for one craftsman, such as one with
            // an unsupported OS, ends the loop, and the later craftsmen get nothing.
            RepairFair.Instance().TakeNearCraftman(ro.longitude, ro.latitude).ForEach((c) => 
                {
                    PushRepairOrderToCraftman(ro, c);
                });
        }
        /// <summary>
        /// push功能 - 直接通知一个确定的Craftman
        /// </summary>
        /// <param name="ro"></param>
        /// <param name="c"></param>
        public static void PushRepairOrderToCraftman(RepairOrder ro,Craftman c)
        {
            //如果Craftman不想要消息，那么直接返回
            if (!c.NeedNotify)
                return;
            //筛选工种
            if (ro.WorkTypeID != null)
                if (ro.WorkTypeID.Value != c.WorkType)
                    return;

            //以下为通知Craftman具体的代码
            PostUMengJson uMengPost = new PostUMengJson();
            // Reaching here means the craftsman wants notices and, when the order names a
            // WorkTypeID, works that type. An order with a null WorkTypeID goes to craftsmen of
            // any type.
            uMengPost.type = "customizedcast";
            uMengPost.alias_type = Craftman_alias_type;
            uMengPost.alias = c.CraftmanID.ToString();
            //NotificationOpenType在此方法内进行了处理，区分了Android和iOS
            uMengPost.payload = MakePayloadForPushRepairOrder(ro, c);
            //自定义参数，可以为空
            uMengPost.thirdparty_id = "RepairOrder";

            //推送描述
            uMengPost.description = "维修单:" + ro.RepairOrderID.ToString();
            //是否正式环境
            uMengPost.production_mode = "false";

            //去推送
            UMengMessagePushFactory.GetUMengPushTool(c).AsynSendMessage(uMengPost, PushCallBack);
        }

        #region 回调

        //推送回调函数
        private static void PushCallBack(ReturnJsonClass result)
        {
        }

        #endregion

        #region (现货商城用)
        /// <summary>
        /// Android gets a full notification naming the craftsman, while iOS gets only a short alert
        /// with no details. Any other login OS falls through to the throw. No caller in this class
        /// catches it, so the push call fails before AsynSendMessage runs.
        /// </summary>
        private static object MakePayloadForRepairOrderAccept(RepairOrder ro, User user, Craftman Repairer,bool YesOrNo)
        {
            if (user.PhoneTypeByLogin == OSType.Android)
            {
                PayloadForAndroid pfa = new PayloadForAndroid()
                {
                    display_type = "notification",
                    body = new ContentBody()
                };
                // The text parts are appended with no separator, so nickname N, brief B and phone
                // P read as 维修工:N详情:B电话:P.
                pfa.body.ticker = YesOrNo ? "维修预定成功" : "维修预定失败";
                pfa.body.title = YesOrNo ? "维修工接受了你的预定。" : "维修工拒绝了你的预定。";
                pfa.body.text = "维修工:" + Repairer.nickname;
                pfa.body.text += "详情:" + Repairer.Brief;
                pfa.body.text += "电话:"+ Repairer.phonenumber;
                //打开应用
                pfa.body.after_open = "go_app";
                return pfa;
            }
            else if (user.PhoneTypeByLogin == OSType.iOS)
            {
                PayloadForiOS pfi = new PayloadForiOS() { aps = new ApsContent() };
                pfi.aps.alert = YesOrNo ? "维修预定成功" : "维修预定失败";
                return pfi;
            }
            throw new Exception("不支付推送的机型");
        }

        /// <summary>
        /// Used for the selected applicant. The Android body carries the order's address and
        /// detail.
        /// </summary>
        private static object MakePayloadForRepairOrderPass(RepairOrder ro, OSType PhoneTypeByLogin)
        {
            if(PhoneTypeByLogin == OSType.Android)
            {
                PayloadForAndroid pfa = new PayloadForAndroid()
                {
                    display_type = "notification",
                    body = new ContentBody()
                };
                pfa.body.ticker = "维修单抢单成功";
                pfa.body.title = "维修单抢单成功";
                pfa.body.text = "地址:" + ro.Address;
                pfa.body.text += "详情:" + ro.Detail;
                //打开应用
                pfa.body.after_open = "go_app"; 
                return pfa;
            }
            else if(PhoneTypeByLogin == OSType.iOS)
            {
                PayloadForiOS pfi = new PayloadForiOS()
                {
                    aps = new ApsContent()
                };
                // Like every iOS branch here, only aps.alert is set, so no order data reaches iOS
                // devices.
                pfi.aps.alert = "功夫人 - 维修单抢单成功！";
                return pfi;
            }
            throw new Exception("不支付推送的机型");
        }

        /// <summary>
        /// Tells the merchant who booked, when, how to call back, and any comment.
        /// </summary>
        private static object MakePayloadForNewPreorder(Preorder po, User Preorderer,OSType PhoneTypeByLogin)
        {
            if(PhoneTypeByLogin == OSType.Android)
            {
                PayloadForAndroid pfa  = new PayloadForAndroid()
                {
                    display_type = "notification",
                    body = new ContentBody()
                };
                pfa.body.ticker = "有人预定服务";
                pfa.body.title = "有人给你发预定单了";
                pfa.body.text = "预约人:" + Preorderer.nickname;
                // ToShortDateString formats PostTime by the server's current culture and drops the
                // time of day.
                pfa.body.text += "时间:" + po.PostTime.ToShortDateString();
                pfa.body.text += "电话:" + Preorderer.phonenumber;
                pfa.body.text += "备注:" + po.Comment;
                //打开应用
                pfa.body.after_open = "go_app"; 
                return pfa;
            }
            else if(PhoneTypeByLogin == OSType.iOS)
            {
                PayloadForiOS pfi = new PayloadForiOS()
                {
                    aps = new ApsContent()
                };
                pfi.aps.alert = "功夫人 - 有人预定服务";
                return pfi;
            }
            throw new Exception("不支付推送的机型");
        }

        /// <summary>
        /// Tells the order's poster who applied, with the craftsman's nickname, brief and phone.
        /// </summary>
        private static object MakePayloadForRepairOrderApply(RepairOrder ro, Craftman ApplyMan, OSType PhoneTypeByLogin)
        {
            if(PhoneTypeByLogin == OSType.Android)
            {
                PayloadForAndroid pfa = new PayloadForAndroid()
                {
                    display_type = "notification",
                    body = new ContentBody()
                };
                pfa.body.ticker = "有人接单了";
                pfa.body.title = "有人接你发送的维护单了";
                pfa.body.text = "维修工:" + ApplyMan.nickname;
                pfa.body.text += "详情:" + ApplyMan.Brief;
                pfa.body.text += "电话:" + ApplyMan.phonenumber;
                //打开应用
                pfa.body.after_open = "go_app";
                // Only this payload and the preorder-success payload also name an Android activity
                // class to open, and both use the same class.
                pfa.body.activity = "com.example.huijiaba1208.Mine_DingdanActivity";
                return pfa;
            }
            else if(PhoneTypeByLogin == OSType.iOS)
            {
                PayloadForiOS pfi = new PayloadForiOS()
                {
                    aps = new ApsContent()
                };
                pfi.aps.alert = "功夫人 - 有人接单了！";
                return pfi;
            }
            throw new Exception("不支付推送的机型");
        }

        /// <summary>
        /// Tells the customer which merchant accepted, with the merchant's phone, the post date and
        /// the comment.
        /// </summary>
        private static object MakePayloadForPreorderOK(Preorder po, Merchant mer, OSType PhoneTypeByLogin)
        {
            if(PhoneTypeByLogin == OSType.Android)
            {
                PayloadForAndroid pfa = new PayloadForAndroid()
                {
                    display_type = "notification",
                    body = new ContentBody()
                };
                pfa.body.ticker = "功夫人 - 预定成功了！";
                pfa.body.title = "你的预定成功了！";
                pfa.body.text = "商家:" + mer.nickname;
                pfa.body.text += "电话:" + mer.phonenumber;
                pfa.body.text += "时间:" + po.PostTime.ToShortDateString();
                pfa.body.text += "备注:" + po.Comment;
                //打开应用
                pfa.body.after_open = "go_app"; 
                pfa.body.activity = "com.example.huijiaba1208.Mine_DingdanActivity";
                return pfa;
            }
            else if(PhoneTypeByLogin == OSType.iOS)
            {
                PayloadForiOS pfi = new PayloadForiOS()
                {
                    aps = new ApsContent()
                };
                pfi.aps.alert = "功夫人 - 预定成功了！";
                return pfi;
            }
            throw new Exception("不支付推送的机型");
        }
        /// <summary>
        /// Android shows the message's own Title and Content, while iOS gets a generic alert
        /// instead of the message text.
        /// </summary>
        private static object MakePayloadForSystemMsg(SystemMsg msg,OSType PhoneTypeByLogin)
        {
            if (PhoneTypeByLogin == OSType.Android)
            {
                PayloadForAndroid pfa = new PayloadForAndroid()
                {
                    display_type = "notification",
                    body = new ContentBody()
                };
                pfa.body.ticker = "功夫人消息";
                pfa.body.title = msg.Title;
                pfa.body.text = msg.Content;
                //打开应用
                pfa.body.after_open = "go_app";
                return pfa;
            }
            else if (PhoneTypeByLogin == OSType.iOS)
            {
                PayloadForiOS pfi = new PayloadForiOS()
                {
                    aps = new ApsContent()
                };
                pfi.aps.alert = "功夫人 - 系统消息";
                return pfi;
            }
            throw new Exception("不支付推送的机型");
        }
        /// <summary>
        /// Sent to applicants who were not chosen. It uses the same body fields as the pass
        /// payload, with failure wording.
        /// </summary>
        private static object MakePayloadForRepairOrderFail(RepairOrder ro, OSType PhoneTypeByLogin)
        {
            if (PhoneTypeByLogin == OSType.Android)
            {
                PayloadForAndroid pfa = new PayloadForAndroid();
                pfa.display_type = "notification";
                pfa.body = new ContentBody();
                pfa.body.ticker = "维修单抢单失败";
                pfa.body.title = "维修单抢单失败";
                pfa.body.text = "地址:" + ro.Address;
                pfa.body.text += "详情:" + ro.Detail;
                //打开应用
                pfa.body.after_open = "go_app";
                return pfa;
            }
            else if (PhoneTypeByLogin == OSType.iOS)
            {
                PayloadForiOS pfi = new PayloadForiOS()
                {
                    aps = new ApsContent()
                };
                pfi.aps.alert = "功夫人 - 维修单抢单失败！";
                return pfi;
            }
            throw new Exception("不支付推送的机型");
        }
        /// <summary>
        /// Reads the OS from the craftsman itself rather than taking an OSType, unlike most helpers
        /// here.
        /// </summary>
        private static object MakePayloadForPushRepairOrder(RepairOrder ro, Craftman c)
        {
            if (c.PhoneTypeByLogin == OSType.Android)
            {
                PayloadForAndroid pfa = new PayloadForAndroid();
                pfa.display_type = "notification";
                pfa.body = new ContentBody();
                pfa.body.ticker = "有新的维修单";
                pfa.body.title = "新维修单";
                // Sent to nearby craftsmen, so the Android body shows where the job is and what it
                // involves.
                pfa.body.text = "地址:" + ro.Address;
                pfa.body.text += "详情:" + ro.Detail;
                //打开应用
                pfa.body.after_open = "go_app";
                return pfa;
            }
            else if (c.PhoneTypeByLogin == OSType.iOS)
            {
                PayloadForiOS pfi = new PayloadForiOS()
                {
                    aps = new ApsContent()
                };
                pfi.aps.alert = "功夫人 - 有新的维修单";
                return pfi;
            }
            throw new Exception("不支付推送的机型");
        }
        #endregion
    }
}
