// Stands in for the Taobao TOP SDK's chat-account (OpenIM) calls (namespaces Top.Api.*), which no
// registry here serves. Instead of calling the service, DefaultTopClient is the service: it keeps
// the chat users and tribes in the JSON file App_Data/openim.json of the web application (read on
// the first request, written on each change, so a restart keeps them) and answers each request
// from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using Newtonsoft.Json;
using Top.Api.Domain;
using Top.Api.Request;
using Top.Api.Response;

namespace Top.Api
{
    /// <summary>
    /// Answer to a request; on failure IsError is set with ErrMsg and SubErrCode.
    /// </summary>
    public class TopResponse
    {
        public bool IsError { get; set; }

        public string ErrMsg { get; set; }

        public string SubErrCode { get; set; }
    }

    /// <summary>
    /// A request answered by a T.
    /// </summary>
    public interface ITopRequest<T> where T : TopResponse
    {
    }

    public interface ITopClient
    {
        T Execute<T>(ITopRequest<T> request) where T : TopResponse;
    }

    /// <summary>
    /// Answers the chat-account requests from the users and tribes kept in App_Data/openim.json.
    /// </summary>
    public class DefaultTopClient : ITopClient
    {
        /// <summary>
        /// SubErrCode of a join by a user who already is a member of the tribe.
        /// </summary>
        private const string AlreadyMemberCode = "6";

        private static readonly object sync = new object();

        /// <summary>
        /// The users and tribes; null until read from the file.
        /// </summary>
        private static Store store;

        /// <summary>
        /// The file's content.
        /// </summary>
        private class Store
        {
            public Dictionary<string, Userinfos> Users = new Dictionary<string, Userinfos>();

            public Dictionary<long, HashSet<string>> TribeMembers = new Dictionary<long, HashSet<string>>();

            /// <summary>
            /// Last tribe id handed out; a new file begins at its time in milliseconds.
            /// </summary>
            public long LastTribeId = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// App_Data/openim.json of the web application (openim.json in the base directory when not hosted).
        /// </summary>
        private static string StorePath
        {
            get
            {
                return HostingEnvironment.IsHosted
                    ? HostingEnvironment.MapPath("~/App_Data/openim.json")
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "openim.json");
            }
        }

        /// <summary>
        /// The arguments are not used: no server is called.
        /// </summary>
        public DefaultTopClient(string serverUrl, string appKey, string appSecret)
        {
        }

        public T Execute<T>(ITopRequest<T> request) where T : TopResponse
        {
            lock (sync)
            {
                if (store == null)
                {
                    store = File.Exists(StorePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(StorePath)) : new Store();
                }
                TopResponse response;
                if (request is OpenimUsersAddRequest)
                {
                    response = AddUsers((OpenimUsersAddRequest)request);
                }
                else if (request is OpenimUsersGetRequest)
                {
                    response = GetUsers((OpenimUsersGetRequest)request);
                }
                else if (request is OpenimUsersDeleteRequest)
                {
                    response = DeleteUsers((OpenimUsersDeleteRequest)request);
                }
                else if (request is OpenimTribeCreateRequest)
                {
                    response = CreateTribe((OpenimTribeCreateRequest)request);
                }
                else if (request is OpenimTribeJoinRequest)
                {
                    response = JoinTribe((OpenimTribeJoinRequest)request);
                }
                else
                {
                    throw new NotSupportedException(request.GetType().Name);
                }
                if (!response.IsError && !(request is OpenimUsersGetRequest))
                {
                    File.WriteAllText(StorePath, JsonConvert.SerializeObject(store));
                }
                return (T)response;
            }
        }

        /// <summary>
        /// Adds all the users, or none when one of them exists.
        /// </summary>
        private static OpenimUsersAddResponse AddUsers(OpenimUsersAddRequest request)
        {
            var response = new OpenimUsersAddResponse();
            var existing = request.Userinfos_.Where(u => store.Users.ContainsKey(u.Userid)).Select(u => u.Userid);
            if (existing.Any())
            {
                Fail(response, "1", "用户已存在:" + string.Join(",", existing));
                return response;
            }
            foreach (Userinfos user in request.Userinfos_)
            {
                store.Users.Add(user.Userid, user);
            }
            return response;
        }

        private static OpenimUsersGetResponse GetUsers(OpenimUsersGetRequest request)
        {
            return new OpenimUsersGetResponse
            {
                Userinfos = SplitIds(request.Userids).Where(store.Users.ContainsKey).Select(id => store.Users[id]).ToList()
            };
        }

        /// <summary>
        /// Deletes all the users (and their tribe memberships), or none when one of them is missing.
        /// </summary>
        private static OpenimUsersDeleteResponse DeleteUsers(OpenimUsersDeleteRequest request)
        {
            var response = new OpenimUsersDeleteResponse();
            List<string> ids = SplitIds(request.Userids);
            var missing = ids.Where(id => !store.Users.ContainsKey(id));
            if (missing.Any())
            {
                Fail(response, "1", "用户不存在:" + string.Join(",", missing));
                return response;
            }
            foreach (string id in ids)
            {
                store.Users.Remove(id);
                foreach (HashSet<string> members in store.TribeMembers.Values)
                {
                    members.Remove(id);
                }
            }
            return response;
        }

        /// <summary>
        /// A new tribe with a new id, its creator the first member.
        /// </summary>
        private static OpenimTribeCreateResponse CreateTribe(OpenimTribeCreateRequest request)
        {
            long id = ++store.LastTribeId;
            store.TribeMembers.Add(id, new HashSet<string> { request.User_.Uid });
            return new OpenimTribeCreateResponse { TribeInfo = new TribeInfo { TribeId = id } };
        }

        private static OpenimTribeJoinResponse JoinTribe(OpenimTribeJoinRequest request)
        {
            var response = new OpenimTribeJoinResponse();
            HashSet<string> members;
            if (!store.TribeMembers.TryGetValue(request.TribeId, out members))
            {
                Fail(response, "1", "群不存在:" + request.TribeId);
            }
            else if (!members.Add(request.User_.Uid))
            {
                Fail(response, AlreadyMemberCode, "用户已在群中:" + request.User_.Uid);
            }
            return response;
        }

        /// <summary>
        /// The comma-separated ids of userids.
        /// </summary>
        private static List<string> SplitIds(string userids)
        {
            return userids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => id.Trim()).ToList();
        }

        private static void Fail(TopResponse response, string subErrCode, string errMsg)
        {
            response.IsError = true;
            response.SubErrCode = subErrCode;
            response.ErrMsg = errMsg;
        }
    }
}

namespace Top.Api.Domain
{
    /// <summary>
    /// A chat user named in a tribe request.
    /// </summary>
    public class OpenImUser
    {
        public string Uid { get; set; }

        public bool? TaobaoAccount { get; set; }

        public string AppKey { get; set; }
    }

    /// <summary>
    /// A chat user's account.
    /// </summary>
    public class Userinfos
    {
        public string Userid { get; set; }

        public string Password { get; set; }

        public string Nick { get; set; }

        public string IconUrl { get; set; }
    }

    public class TribeInfo
    {
        public long TribeId { get; set; }
    }
}

namespace Top.Api.Request
{
    /// <summary>
    /// Adds chat users; an error when one of them exists.
    /// </summary>
    public class OpenimUsersAddRequest : ITopRequest<OpenimUsersAddResponse>
    {
        public List<Userinfos> Userinfos_ { get; set; }
    }

    /// <summary>
    /// Finds chat users by comma-separated ids.
    /// </summary>
    public class OpenimUsersGetRequest : ITopRequest<OpenimUsersGetResponse>
    {
        public string Userids { get; set; }
    }

    /// <summary>
    /// Deletes chat users by comma-separated ids; an error when one of them is missing.
    /// </summary>
    public class OpenimUsersDeleteRequest : ITopRequest<OpenimUsersDeleteResponse>
    {
        public string Userids { get; set; }
    }

    /// <summary>
    /// Creates a tribe with User_ as its creator.
    /// </summary>
    public class OpenimTribeCreateRequest : ITopRequest<OpenimTribeCreateResponse>
    {
        public OpenImUser User_ { get; set; }

        public string TribeName { get; set; }

        public string Notice { get; set; }

        public long? TribeType { get; set; }
    }

    /// <summary>
    /// Puts User_ in the tribe; SubErrCode "6" when already a member, an error when there is no
    /// such tribe.
    /// </summary>
    public class OpenimTribeJoinRequest : ITopRequest<OpenimTribeJoinResponse>
    {
        public OpenImUser User_ { get; set; }

        public long TribeId { get; set; }
    }
}

namespace Top.Api.Response
{
    public class OpenimUsersAddResponse : TopResponse
    {
    }

    public class OpenimUsersGetResponse : TopResponse
    {
        /// <summary>
        /// The users found; empty when none.
        /// </summary>
        public List<Userinfos> Userinfos { get; set; }
    }

    public class OpenimUsersDeleteResponse : TopResponse
    {
    }

    public class OpenimTribeCreateResponse : TopResponse
    {
        public TribeInfo TribeInfo { get; set; }
    }

    public class OpenimTribeJoinResponse : TopResponse
    {
    }
}
