/*
 * Wraps the Top API OpenIM service to map app users to chat accounts and to manage one chat group
 * per community. A single client, built from the configured URL, app key and secret, is created on
 * first use and shared by every call. An admin OpenImUser is shared the same way.
 * QueryOrAddChatAccount looks up the mapped account and adds it if absent. CreateChatTribe must
 * run before JoinChatTribe, because joining reads the tribe ID stored on the community.
 */
using CommunityBackend.Models;
using System;
using System.Collections.Generic;
using sdl = CommunityBackend.Properties.Settings;

namespace CommunityBackend.Tool
{
    public class TopAPITool
    {
        static Top.Api.Domain.OpenImUser imUser;
        static Top.Api.ITopClient client;

        /// <summary>
        /// Returns the service's error text on failure and null on success, so callers test the
        /// result instead of catching an exception.
        /// </summary>
        public static String RemoveChatAccount(UmenChatAccMap ucam)
        {
            Top.Api.Request.OpenimUsersDeleteRequest req =
                new Top.Api.Request.OpenimUsersDeleteRequest();
            req.Userids = ucam.ChatAccount;

            var resp = GetTopClient().Execute(req);
            if (resp.IsError)
            {
                return resp.ErrMsg;
            }
            return null;
        }

        /// <summary>
        /// The account name comes from UmenChatAccMap.MakeMap. If the account already exists, its
        /// remote password replaces the map's password. Otherwise, the map's password is registered
        /// with the new account. The uri is passed on to build the avatar URL.
        /// </summary>
        public static UmenChatAccMap QueryOrAddChatAccount(User user, Uri uri)
        {
            UmenChatAccMap ret = UmenChatAccMap.MakeMap(user);
            Top.Api.Request.OpenimUsersGetRequest req =
                new Top.Api.Request.OpenimUsersGetRequest();
            req.Userids = ret.ChatAccount;
            var resp = GetTopClient().Execute(req);
            if (resp.Userinfos.Count > 0)
            {//在查询到这个用户记录时，用它已有的密码返回
                ret.ChatPassword = resp.Userinfos[0].Password;
                return ret;
            }
            Top.Api.Request.OpenimUsersAddRequest addReq =
                new Top.Api.Request.OpenimUsersAddRequest();
            var users = new List<Top.Api.Domain.Userinfos>();
            users.Add(Make(user, ret, uri));
            addReq.Userinfos_ = users;
            var addResp = GetTopClient().Execute(addReq);
            if (addResp.IsError)
            {
                throw new Exception("未能映射聊天账号" + addResp.ErrMsg);
            }

            return ret;
        }

        /// <summary>
        /// Does nothing when the community already has a tribe ID. Otherwise it creates a tribe
        /// with User_ set to the shared account from GetOpenImUser, and sets the new ID only on the
        /// community object passed in.
        /// </summary>
        public static void CreateChatTribe(UmenChatAccMap ucam, Models.Community community)
        {
            if (community.UmenChatTribeID == null)
            {
                Top.Api.Request.OpenimTribeCreateRequest rq =
                    new Top.Api.Request.OpenimTribeCreateRequest();                


                Top.Api.Domain.OpenImUser user = new Top.Api.Domain.OpenImUser();
                user.Uid = ucam.ChatAccount;
                user.TaobaoAccount = false;
                user.AppKey = CommunityBackend.Properties.Settings.Default.TopAPI_AppKey;
                
                rq.User_ = GetOpenImUser();
                rq.TribeName = QuameRio.UmenChatTribeName;
                rq.Notice = QuameRio.UmenChatTribeName;
                rq.TribeType = 0;
                var resp = GetTopClient().Execute(rq);
                if (resp.IsError)
                {
                    throw new Exception(resp.ErrMsg);
                }
                community.UmenChatTribeID = resp.TribeInfo.TribeId;
            }
        }
        public static void JoinChatTribe(UmenChatAccMap ucam, Models.Community community)
        {
            Top.Api.Request.OpenimTribeJoinRequest rq =
                new Top.Api.Request.OpenimTribeJoinRequest();
            Top.Api.Domain.OpenImUser user = new Top.Api.Domain.OpenImUser();
            user.Uid = ucam.ChatAccount;
            user.TaobaoAccount = false;
            user.AppKey = CommunityBackend.Properties.Settings.Default.TopAPI_AppKey;
            rq.User_ = user;
            // Value throws InvalidOperationException when the community has no tribe ID yet, so
            // CreateChatTribe must have run first.
            rq.TribeId = community.UmenChatTribeID.Value;
            var resp = GetTopClient().Execute(rq);
            if (resp.IsError)
            {
                // Only this sub-error code is passed over; every other error throws with the
                // service message.
                if (resp.SubErrCode == "6")
                {//忽略再次加入的异常
                    return;
                }
                throw new Exception(resp.ErrMsg);
            }
        }


        public static Top.Api.Domain.Userinfos Make(Models.User user, UmenChatAccMap ucam, Uri uri)
        {
            return new Top.Api.Domain.Userinfos()
            {
                Nick = user.nickname,
                IconUrl = user.GetfullIconURL(uri),
                Userid = ucam.ChatAccount,
                Password = ucam.ChatPassword
            };
        }

        /// <summary>
        /// Built on the first call from the configured app key and reused for every later tribe
        /// creation.
        /// </summary>
        public static Top.Api.Domain.OpenImUser GetOpenImUser()
        {
            if (imUser == null)
            {
                imUser = new Top.Api.Domain.OpenImUser();
                imUser.Uid = "im-admin@mail.example";
                imUser.TaobaoAccount = false;
                imUser.AppKey = sdl.Default.TopAPI_AppKey;
            }
            return imUser;
        }

        /// <summary>
        /// Built on the first call from the configured URL, app key and secret, then reused by
        /// every request in this class.
        /// </summary>
        public static Top.Api.ITopClient GetTopClient()
        {
            if (client == null)
            {
                client = new Top.Api.DefaultTopClient(sdl.Default.TopAPI_URL, sdl.Default.TopAPI_AppKey, sdl.Default.TopAPI_AppSecret);
            }
            return client;
        }
    }
}
