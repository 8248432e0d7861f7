/*
 * Tests the resident-facing HTTP routes end to end through WebHost. Each test seeds rows through a
 * fresh context from WebHost.Db(), calls routes with WebHost.Get, Post or SendMultipart, and then
 * checks the parsed JSON reply together with the rows or files left under WebHost.Root. NewUser
 * adds a user in the first community without going through registration. Upload sends a one-file
 * multipart body whose bytes spell "image " plus the file name, so a saved file can be matched to
 * its upload by content. Tests that add rows use their own 136100001xx phone numbers or
 * "8a"-prefixed titles, so their rows can be picked out from seeded data and from other tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using CommunityBackend.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// A resident's profile (items, password, daily sign-in, head image, identity photo, feedback,
    /// chat account, QQ sign-up and login), and the static data and news the apps read.
    /// </summary>
    public class ProfileAndNewsTests
    {
        /// <summary>
        /// Stores the password exactly as passed, so a later ChangePwd call is checked against that
        /// raw value; the nickname doubles as the phone number.
        /// </summary>
        static void NewUser(string phone, string password)
        {
            using (var db = WebHost.Db())
            {
                db.Users.Add(new User { phonenumber = phone, password = password, nickname = phone, communityID = db.Communities.First().CommunityID });
                db.SaveChanges();
            }
        }

        static JObject Upload(string path, string fileName)
        {
            // The file bytes are the ASCII text "image " plus the name, e.g. "image me.JPG", which
            // later assertions read back to prove which upload reached the disk.
            var files = new Dictionary<string, KeyValuePair<string, byte[]>> { { "file", new KeyValuePair<string, byte[]>(fileName, Encoding.ASCII.GetBytes("image " + fileName)) } };
            // The form collection is empty, so only the route path and the single "file" part
            // carry data.
            return JObject.Parse(WebHost.SendMultipart(path, new NameValueCollection(), files, null).Body);
        }

        [Fact]
        public void ProfileItemsAndPasswordAreChanged()
        {
            NewUser("13610000101", "old");
            // Uses the highest existing community ID, so the community update names a row that
            // exists.
            int community = WebHost.Db().Communities.Max(c => c.CommunityID);
            // Each entry is "field/value" appended to the Update route, one request per field; "男"
            // is read back as gender true, so the route turns that value into a boolean.
            foreach (var item in new[] { "recphonenumber/13800000123", "nickname/阿明", "gender/男", "address/一号楼", "community/" + community, "neednotify/false", "qqopenid/QQ101" })
            {
                Assert.Equal(1, (int)WebHost.Get("api/User/Update/13610000101/" + item)["Code"]);
            }

            var user = WebHost.Get("api/User/13610000101")["User"];
            // All seven fields are compared as one array in the same order as the update list, so
            // a failure shows every value at once.
            Assert.Equal(new object[] { "13800000123", "阿明", true, "一号楼", community, false, "QQ101" },
                new object[] { (string)user["Recphonenumber"], (string)user["nickname"], (bool)user["gender"], (string)user["address"], (int)user["communityID"], (bool)user["NeedNotify"], (string)user["QQopenid"] });
            // "point" is not an updatable field; the reply carries the unsupported-item message
            // instead of changing the user's points.
            Assert.Equal("不支持的修改项", (string)WebHost.Get("api/User/Update/13610000101/point/99")["Message"]);

            Assert.Equal("旧密码不对！", (string)WebHost.Post("api/User/ChangePwd/13610000101", new NameValueCollection { { "OldPwd", "wrong" }, { "NewPwd", "new1" } })["Message"]);
            Assert.Equal(1, (int)WebHost.Post("api/User/ChangePwd/13610000101", new NameValueCollection { { "OldPwd", "old" }, { "NewPwd", "new1" } })["Code"]);
            // The stored value must differ from "new1" yet pass PasswordTool.Check, so ChangePwd
            // saves an encoded form that the tool verifies rather than the plain text.
            string stored = WebHost.Db().GetUser("13610000101").password;
            Assert.NotEqual("new1", stored);
            Assert.True(CommunityBackend.Tool.PasswordTool.Check(stored, "new1"));
        }

        [Fact]
        public void SignAddsTheRulesPointsOnceADayAndKeepsTheStreak()
        {
            NewUser("13610000102", "pw");
            // Maps streak length to points. The test assumes the keys run from 1 to rules.Count
            // because it indexes rules[1], rules[2] and rules[rules.Count]; ToDictionary throws on
            // a repeated day count.
            var rules = WebHost.Get("api/User/PointRules")["Rules"].ToDictionary(r => (int)r["ContinuedSignDays"], r => (int)r["GettedPoints"]);

            Assert.Equal(rules[1], (int)WebHost.Get("api/User/Sign/13610000102")["Point"]);
            var again = WebHost.Get("api/User/Sign/13610000102");
            // A second sign-in on the same day gets code 8 and leaves the stored point total at
            // rules[1].
            Assert.Equal(8, (int)again["Code"]);
            Assert.Equal("今天已签到!", (string)again["Message"]);
            Assert.Equal(rules[1], WebHost.Db().GetUser("13610000102").point);

            // Moving the last sign-in back one day makes the next one consecutive: with rules 1→a
            // and 2→b, the reply gives Point b, TotalPoint a+b and a streak of 2.
            SetLastSign("13610000102", -1);
            var second = WebHost.Get("api/User/Sign/13610000102");
            Assert.Equal(new[] { rules[2], rules[1] + rules[2], 2 }, new[] { (int)second["Point"], (int)second["TotalPoint"], (int)second["ContinuedSigh"] });

            // A three-day gap breaks the streak, so it restarts at 1.
            SetLastSign("13610000102", -3);
            Assert.Equal(1, (int)WebHost.Get("api/User/Sign/13610000102")["ContinuedSigh"]);

            // A streak of twice the rules' count earns the last rule's points.
            using (var db = WebHost.Db())
            {
                // Worked example: with 7 rules, the streak is set to 13 and the last sign-in to
                // yesterday, so the next sign-in makes the streak 14 = 2×7 and must pay rules[7].
                db.GetUser("13610000102").ContinuedSigh = rules.Count * 2 - 1;
                db.SaveChanges();
            }
            SetLastSign("13610000102", -1);
            var wrapped = WebHost.Get("api/User/Sign/13610000102");
            Assert.Equal(new[] { rules[rules.Count], rules.Count * 2 }, new[] { (int)wrapped["Point"], (int)wrapped["ContinuedSigh"] });
        }

        /// <summary>
        /// Writes LastSigh as the current time shifted by days (negative means the past) in its own
        /// context and saves, so the next Sign request reads the changed date.
        /// </summary>
        static void SetLastSign(string phone, int days)
        {
            using (var db = WebHost.Db())
            {
                db.GetUser(phone).LastSigh = DateTime.Now.AddDays(days);
                db.SaveChanges();
            }
        }

        [Fact]
        public void HeadImageIsKeptUnderItsPhoneNumberAndOtherFormatsRefused()
        {
            NewUser("13610000103", "pw");
            string folder = Path.Combine(WebHost.Root, "Content/UserHead");

            // Head type 0 with "me.JPG" is saved under the phone number with a lower-cased
            // extension; both the returned URL and HeadImgExtName use ".jpg".
            Assert.Equal("/Content/UserHead/13610000103.jpg", (string)Upload("api/HeadImage/13610000103/0", "me.JPG")["URL"]);
            Assert.Equal(".jpg", WebHost.Db().GetUser("13610000103").HeadImgExtName);
            Assert.Equal("image me.JPG", File.ReadAllText(Path.Combine(folder, "13610000103.jpg")));

            Assert.Equal(1, (int)Upload("api/HeadImage/13610000103/0", "me.png")["Code"]);
            // After the png upload only one file for this phone remains, so a new extension
            // replaces the old .jpg rather than sitting beside it.
            Assert.Equal(new[] { "13610000103.png" }, Directory.GetFiles(folder, "13610000103.*").Select(Path.GetFileName).ToArray());
            Assert.Equal(".png", WebHost.Db().GetUser("13610000103").HeadImgExtName);

            // Refusals put their text under different keys (Info here, Message for an unknown head
            // type such as 7, Msg elsewhere), so each assertion reads the key its route uses.
            Assert.Equal("此格式不支持！", (string)Upload("api/HeadImage/13610000103/0", "me.bmp")["Info"]);
            Assert.Equal("未知头像类型", (string)Upload("api/HeadImage/13610000103/7", "me.jpg")["Message"]);
        }

        [Fact]
        public void IdentityPhotoIsSavedByPhoneNumberAtItsRoute()
        {
            // No user row is created for this phone, yet the photo is saved under the number taken
            // from the route.
            Assert.Equal(1, (int)Upload("api/IdenPhoto/13610000104", "card.jpg")["Code"]);
            Assert.Equal("image card.jpg", File.ReadAllText(Path.Combine(WebHost.Root, "Content/IdenPhoto/13610000104.jpg")));
            Assert.Equal("此格式不支持！", (string)Upload("api/IdenPhoto/13610000104", "card.txt")["Msg"]);
        }

        [Fact]
        public void FeedbackNamesItsSenderKind()
        {
            NewUser("13610000105", "pw");
            // The merchant registers through its route, while the craftsman below is inserted
            // directly with the first community.
            WebHost.Post("api/Merchant/Reg/13610000106/反馈店/1", new NameValueCollection { { "pwd", "pw" } });
            using (var db = WebHost.Db())
            {
                db.Craftmen.Add(new Craftman { phonenumber = "13610000107", CommunityID = db.Communities.First().CommunityID });
                db.SaveChanges();
            }

            // The route suffix is phone/kind, with 0 for a user, 1 for a craftsman and 2 for a
            // merchant. The content embeds that suffix so each feedback row can be found with
            // Single below.
            foreach (var sender in new[] { "13610000105/0", "13610000107/1", "13610000106/2" })
            {
                Assert.Equal(1, (int)WebHost.Post("api/Feedback/" + sender, new NameValueCollection { { "Content", "意见" + sender } })["Code"]);
            }
            // Kind 3 is refused with the wrong-user-type message.
            Assert.Equal("用户类型不正确!", (string)WebHost.Post("api/Feedback/13610000105/3", new NameValueCollection { { "Content", "x" } })["Message"]);

            using (var db = WebHost.Db())
            {
                Assert.Equal(db.GetUser("13610000105").UserID, db.Feedbacks.Single(f => f.Content == "意见13610000105/0").UserID);
                Assert.Equal(db.GetCraftman("13610000107").CraftmanID, db.Feedbacks.Single(f => f.Content == "意见13610000107/1").CraftmanID);
                Assert.Equal(db.GetMerchant("13610000106").MerchantID, db.Feedbacks.Single(f => f.Content == "意见13610000106/2").MerchantID);
            }
        }

        [Fact]
        public void ChatInfoMapsOneAccountAndJoinsTheCommunitysTribe()
        {
            const string login = "a login password of 30 letters";
            NewUser("13610000108", login);
            var first = WebHost.Get("api/User/ChatInfo/13610000108/1");
            // Asking twice proves that repeat calls reuse one account and password; the map count
            // of 1 checked below shows no second mapping is made.
            var second = WebHost.Get("api/User/ChatInfo/13610000108/1");

            // The chat account has its own password, the one the chat service was given.
            string chat = (string)first["ChatPassword"];
            Assert.Equal(1, (int)first["Code"]);
            Assert.NotEqual(login, chat);
            Assert.Equal(chat, (string)second["ChatPassword"]);
            // App_Data/openim.json holds chat users keyed by account name, and the password stored
            // there must equal the one in the reply.
            var openim = JObject.Parse(File.ReadAllText(Path.Combine(WebHost.Root, "App_Data/openim.json")));
            Assert.Equal(chat, (string)openim["Users"][(string)first["ChatAccount"]]["Password"]);

            using (var db = WebHost.Db())
            {
                var user = db.GetUser("13610000108");
                // The account name is "QuameRio-" plus the UserID, e.g. "QuameRio-42" for user 42.
                Assert.Equal("QuameRio-" + user.UserID, (string)first["ChatAccount"]);
                // The tribe ID in the reply is the UmenChatTribeID of the user's own community.
                Assert.Equal(db.Communities.Find(user.communityID).UmenChatTribeID, (long)second["ChatTribeID"]);
                Assert.Equal(1, db.UmenChatAccMaps.Count(m => m.UserID == user.UserID));
            }
            Assert.Equal((string)first["ChatAccount"], (string)second["ChatAccount"]);
        }

        [Fact]
        public void QQUserRegistersWithItsDownloadedHeadImageAndLogsIn()
        {
            // The head image URL is a file URI to the site's default image, so the download needs
            // no network; the copy is saved under the phone number with .png.
            string image = new Uri(Path.Combine(WebHost.Root, "Content/UserHead/DefaultHeadImage.png")).AbsoluteUri;
            var form = new NameValueCollection { { "openid", "QQ8A109" }, { "nickname", "企鹅" }, { "phonenum", "13610000109" }, { "CommunityID", "1" }, { "Address", "二号楼" }, { "HeadImgURL", image } };

            Assert.Equal(1, (int)WebHost.Post("api/User/RegForQQ", form)["Code"]);
            Assert.True(File.Exists(Path.Combine(WebHost.Root, "Content/UserHead/13610000109.png")));
            // Registering the same openid a second time is refused.
            Assert.Equal("此OpenID已注册", (string)WebHost.Post("api/User/RegForQQ", form)["Message"]);
            // This URI points at Global.asax, which is not an image, so registration is refused
            // and no head file for 13610000110 is left behind.
            var page = new NameValueCollection { { "openid", "QQ8A110" }, { "nickname", "页面" }, { "phonenum", "13610000110" }, { "CommunityID", "1" }, { "Address", "二号楼" }, { "HeadImgURL", new Uri(Path.Combine(WebHost.Root, "Global.asax")).AbsoluteUri } };
            Assert.Equal("此格式不支持！", (string)WebHost.Post("api/User/RegForQQ", page)["Message"]);
            Assert.Empty(Directory.GetFiles(Path.Combine(WebHost.Root, "Content/UserHead"), "13610000110*"));

            // The trailing 1 in the login route is recorded on the user as OSType.Android; an
            // unknown openid gets code 2.
            var login = WebHost.Get("api/User/LoginByQQ/QQ8A109/1");
            Assert.Equal(new[] { "13610000109", "企鹅", ".png" }, new[] { (string)login["User"]["phonenumber"], (string)login["User"]["nickname"], (string)login["User"]["HeadImgExtName"] });
            Assert.Equal(OSType.Android, WebHost.Db().GetUser("13610000109").PhoneTypeByLogin);
            Assert.NotEqual("13610000109", WebHost.Db().GetUser("13610000109").password);
            Assert.Equal(2, (int)WebHost.Get("api/User/LoginByQQ/QQ8A-none/1")["Code"]);
        }

        [Fact]
        public void StaticDataComesFromTheDatabase()
        {
            using (var db = WebHost.Db())
            {
                // The first city's ID filters communities and trade areas; every other list is
                // compared with its full table count.
                int city = db.Cities.First().CityID;
                Assert.Equal(db.Cities.Count(), WebHost.Get("api/StaticData/City")["Cities"].Count());
                Assert.Equal(db.Communities.Count(c => c.CityID == city), WebHost.Get("api/StaticData/Community/" + city)["Communities"].Count());
                Assert.Equal(db.TradeAreas.Count(t => t.CityID == city), WebHost.Get("api/StaticData/TradeArea/" + city)["TradeAreas"].Count());
                Assert.Equal(db.ServiceTypes.Count(), WebHost.Get("api/StaticData/ServiceType")["ServiceTypes"].Count());
                Assert.Equal(db.WorkTypes.Count(), WebHost.Get("api/StaticData/WorkType")["WorkTypes"].Count());
                Assert.Equal(db.WareTypes.Count(), WebHost.Get("api/StaticData/WareType")["WareTypes"].Count());
                Assert.Equal(db.BBSForums.Count(), WebHost.Get("api/StaticData/Forum")["Forums"].Count());
                Assert.Equal(db.CraftBBSForums.Count(), WebHost.Get("api/StaticData/CraftForum")["Forums"].Count());
                Assert.Equal(db.InfoTypes.Count(), WebHost.Get("api/StaticData/InfoType")["InfoTypes"].Count());
                Assert.Equal(db.PreInfoTypes.Count(), WebHost.Get("api/StaticData/PreInfoType")["PreInfoTypes"].Count());
                // The Version route returns the row with the highest VersionID.
                Assert.Equal(db.StaticDataVersions.Max(v => v.VersionID), (int)WebHost.Get("api/StaticData/Version")["Version"]["VersionID"]);
            }
        }

        [Fact]
        public void NewsComePageByPageAndOneByOne()
        {
            // The IDs are copied out inside the context so they can still be used after it is
            // disposed.
            int local, info, pre;
            using (var db = WebHost.Db())
            {
                var infoType = db.InfoTypes.Add(new InfoType { InfoTypeName = "8a资讯" });
                var preType = db.PreInfoTypes.Add(new PreInfoType { PreInfoTypeName = "8a预告" });
                db.SaveChanges();
                // Saving inside the loop gives each item its own insert; the info news PostTime
                // rises by one minute per item, while local news and previews share roughly the
                // current time.
                for (int i = 1; i <= 3; i++)
                {
                    db.LocalNewses.Add(new LocalNews { Title = "8a本地" + i, PostTime = DateTime.Now });
                    db.InfoNewses.Add(new InfoNews { Title = "8a资讯" + i, PostTime = DateTime.Now.AddMinutes(i), InfoTypeID = infoType.InfoTypeID, communityID = 1 });
                    db.PreInfoes.Add(new PreInfo { Title = "8a预告" + i, PostTime = DateTime.Now, TypeID = preType.PreInfoTypeID });
                    db.SaveChanges();
                }
                // The highest local news ID is the "8a本地3" row. Using local - 1 for "8a本地2" relies
                // on the three rows getting consecutive IDs.
                local = db.LocalNewses.Max(n => n.LocalNewsID);
                info = infoType.InfoTypeID;
                pre = preType.PreInfoTypeID;
                // TotalCount counts every local news row, not just the three added here.
                Assert.Equal(db.LocalNewses.Count(), (int)WebHost.Get("api/LocalNews/2/1")["TotalCount"]);
            }

            // The most recently added local news comes first in the paged list.
            Assert.Equal("8a本地3", (string)WebHost.Get("api/LocalNews/1/1")["LocalNewses"][0]["Title"]);
            Assert.Equal("8a本地2", (string)WebHost.Get("api/LocalNews/" + (local - 1))["LocalNews"]["Title"]);
            // An ID 1000 past the highest gets the not-found message under Msg.
            Assert.Equal("失败，未找到指定的新消息", (string)WebHost.Get("api/LocalNews/" + (local + 1000))["Msg"]);

            var infoPage = WebHost.Get("api/InfoNews/1/" + info + "/2/2");
            // With three items of the new type, TotalCount is 3, and the requested page holds only
            // the item titled "8a资讯3".
            Assert.Equal(3, (int)infoPage["TotalCount"]);
            Assert.Equal("8a资讯3", (string)infoPage["InfoNewses"].Single()["Title"]);
            Assert.Equal("8a资讯3", (string)WebHost.Get("api/InfoNews/" + (int)infoPage["InfoNewses"][0]["InfoNewsID"])["InfoNews"]["Title"]);
            Assert.Equal("信息不存在!", (string)WebHost.Get("api/InfoNews/" + int.MaxValue)["Msg"]);

            var prePage = WebHost.Get("api/PreInfo/" + pre + "/2/1");
            // The two previews come back newest-added first.
            Assert.Equal(new[] { "8a预告3", "8a预告2" }, prePage["PreInfoes"].Select(p => (string)p["Title"]).ToArray());
            Assert.Equal("8a预告3", (string)WebHost.Get("api/PreInfo/" + (int)prePage["PreInfoes"][0]["PreInfoID"])["PreInfo"]["Title"]);
            Assert.Equal("信息不存在!", (string)WebHost.Get("api/PreInfo/" + int.MaxValue)["Msg"]);
        }

        [Fact]
        public void RollingMessagesAndAgreementsAreRead()
        {
            using (var db = WebHost.Db())
            {
                // UpdateTime a year ahead puts this message first. TotalCaption joins the returned
                // captions with a space, e.g. "8a轮播 " followed by the second caption.
                db.RollingMsgs.Add(new RollingMsg { Caption = "8a轮播", UpdateTime = DateTime.Now.AddYears(1) });
                db.SaveChanges();
                var top = WebHost.Get("api/RollingMsg/2");
                Assert.Equal(2, top["Data"].Count());
                Assert.Equal("8a轮播 " + (string)top["Data"][1]["Caption"], (string)top["TotalCaption"]);

                // "Craftman" maps to the AgreementType.ForCraftman row, while an unknown name such
                // as "Staff" gets the unknown-agreement message.
                Assert.Equal(db.Agreements.Find(AgreementType.ForCraftman).Content, (string)WebHost.Get("api/Agreement/Craftman")["Content"]);
            }
            Assert.Equal("未知协议!", (string)WebHost.Get("api/Agreement/Staff")["Message"]);
        }
    }
}
