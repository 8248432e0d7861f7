/*
 * Drives the resident and craftsman forum routes through WebHost and checks each answer against
 * the rows and image folders the server leaves behind. Residents are added in community 2 and
 * craftsmen with the default work type straight into the database. Both get a nickname built from
 * the last four digits of the phone number, and later assertions expect that nickname back as the
 * poster's name. Posts are then made over HTTP and their IDs are looked up by title, so each title
 * used here must stay unique in the database. The resident and craftsman tests mirror each other,
 * but their JSON keys differ, such as Posts and Count against List and TotalCount.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using CommunityBackend.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// The residents' forum (api/BBS) and the craftsmen's forum (api/CraftBBS): posts with
    /// images, replies, agreeing, lists, details, search and the recommended posts.
    /// </summary>
    public class ForumTests
    {
        /// <summary>
        /// Contents of the two uploaded files; the tests read the saved copies back and compare
        /// them byte for byte with these arrays.
        /// </summary>
        static readonly byte[] png = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
        static readonly byte[] jpg = { 0xFF, 0xD8, 0xFF, 4, 5, 6 };

        /// <summary>
        /// Adds a resident in community 2, the community the list, search and recommended routes
        /// below ask for; Substring(7) keeps the tail of an 11-digit number, so 13660010001 gives
        /// the nickname 坛友0001.
        /// </summary>
        static void NewUser(string phonenum)
        {
            using (var db = WebHost.Db())
            {
                db.Users.Add(new User { phonenumber = phonenum, nickname = "坛友" + phonenum.Substring(7), communityID = 2 });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Adds a craftsman the same way, named 匠人 plus the last four digits, so 13660020001
        /// becomes 匠人0001.
        /// </summary>
        static void NewCraftman(string phonenum)
        {
            using (var db = WebHost.Db())
            {
                db.Craftmen.Add(new Craftman { phonenumber = phonenum, nickname = "匠人" + phonenum.Substring(7), WorkType = WorkType.DefaultType });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Posts Title, Content and ForumID with two files in the fields img0 and img1 and returns
        /// the parsed JSON answer; the first file is always a.png, and secondName lets a test give
        /// the second file a non-image extension while its bytes stay the same.
        /// </summary>
        static JObject PostWithImages(string path, string title, int forum, string secondName = "b.jpg")
        {
            var files = new Dictionary<string, KeyValuePair<string, byte[]>>
            {
                { "img0", new KeyValuePair<string, byte[]>("a.png", png) },
                { "img1", new KeyValuePair<string, byte[]>(secondName, jpg) }
            };
            return JObject.Parse(WebHost.SendMultipart(path, new NameValueCollection { { "Title", title }, { "Content", "正文" }, { "ForumID", forum.ToString() } }, files, null).Body);
        }

        [Fact]
        public void ResidentPostKeepsItsImagesAndIsListed()
        {
            NewUser("13660010001");
            // A Code of 1 marks the post as accepted.
            Assert.Equal(1, (int)PostWithImages("api/BBS/post/13660010001", "有图的贴", 3)["Code"]);

            using (var db = WebHost.Db())
            {
                var post = db.BBSPosts.Single(p => p.Title == "有图的贴");
                // Each upload is renamed after its slot and keeps its extension, so a.png sent as
                // img0 is stored as 0.png and b.jpg sent as img1 as 1.jpg.
                Assert.Equal(new[] { "0.png", "1.jpg" }, new[] { post.Img0FileName, post.Img1FileName });
                // Images are saved under Content/BBSImage/<post ID>/ in the site root, which the
                // test reads directly.
                Assert.Equal(jpg, File.ReadAllBytes(Path.Combine(WebHost.Root, "Content/BBSImage", post.BBSPostID.ToString(), "1.jpg")));
                var list = WebHost.Get("api/BBS/Forum/3/2/100/1");
                // Count must equal every top-level post (ParentID 0) of forum 3 in community 2, so
                // replies and posts of other forums or communities must stay out of it.
                Assert.Equal(db.BBSPosts.Count(p => p.BBSForumID == 3 && p.CommunityID == 2 && p.ParentID == 0), (int)list["Count"]);
                // The list reports the poster's nickname as UserName.
                Assert.Equal("坛友0001", (string)list["Posts"].Single(p => (int)p["BBSPostID"] == post.BBSPostID)["UserName"]);
                Assert.Equal("0.png", (string)WebHost.Get("api/BBS/Detail/" + post.BBSPostID)["BBSPost"]["Img0FileName"]);
            }
            // An unknown phone number is refused with a message instead of a post.
            Assert.Equal("用户不存在!", (string)PostWithImages("api/BBS/post/13660019999", "无人", 3)["Message"]);

            // A second file named with an .aspx extension is refused, and the message names that
            // file.
            Assert.Equal("提交的文件不是图片:b.aspx", (string)PostWithImages("api/BBS/post/13660010001", "页面贴", 3, "b.aspx")["Message"]);
            // The post row is still found by its title after the refusal.
            int id = WebHost.Db().BBSPosts.Single(p => p.Title == "页面贴").BBSPostID;
            // No image folder may be left for the refused post, not even one holding the valid
            // first file.
            Assert.False(Directory.Exists(Path.Combine(WebHost.Root, "Content/BBSImage", id.ToString())));
        }

        [Fact]
        public void CraftmanPostKeepsItsImagesAndIsListed()
        {
            NewCraftman("13660020001");
            // Craft forum 2 is used; the craftsman routes carry no community segment.
            Assert.Equal(1, (int)PostWithImages("api/CraftBBS/post/13660020001", "匠人有图", 2)["Code"]);

            using (var db = WebHost.Db())
            {
                var post = db.CraftBBSPosts.Single(p => p.Title == "匠人有图");
                Assert.Equal(new[] { "0.png", "1.jpg" }, new[] { post.Img0FileName, post.Img1FileName });
                // Craft images go under Content/CraftBBSImage/<post ID>/, named by slot as for
                // residents.
                Assert.Equal(png, File.ReadAllBytes(Path.Combine(WebHost.Root, "Content/CraftBBSImage", post.CraftBBSPostID.ToString(), "0.png")));
                var list = WebHost.Get("api/CraftBBS/Forum/2/100/1");
                // TotalCount covers all top-level posts of forum 2 whatever the community,
                // matching the route's lack of a community part.
                Assert.Equal(db.CraftBBSPosts.Count(p => p.ForumID == 2 && p.ParentID == 0), (int)list["TotalCount"]);
                // The craft list reports the poster's nickname as CraftmanName.
                Assert.Equal("匠人0001", (string)list["List"].Single(p => (int)p["CraftBBSPostID"] == post.CraftBBSPostID)["CraftmanName"]);
                Assert.Equal("1.jpg", (string)WebHost.Get("api/CraftBBS/Detail/" + post.CraftBBSPostID)["Detail"]["Img1FileName"]);
            }
            // An unknown craftsman phone number is refused with its own message.
            Assert.Equal("手艺人不存在!", (string)PostWithImages("api/CraftBBS/post/13660029999", "无人", 2)["Message"]);

            // The same refusal rule holds in the craft forum: the .aspx file is named in the
            // message and no image folder is kept.
            Assert.Equal("提交的文件不是图片:b.aspx", (string)PostWithImages("api/CraftBBS/post/13660020001", "匠人页面", 2, "b.aspx")["Message"]);
            int id = WebHost.Db().CraftBBSPosts.Single(p => p.Title == "匠人页面").CraftBBSPostID;
            Assert.False(Directory.Exists(Path.Combine(WebHost.Root, "Content/CraftBBSImage", id.ToString())));
        }

        [Fact]
        public void RepliesAndAgreesCountOnTheResidentPost()
        {
            NewUser("13660030001");
            NewUser("13660030002");
            // Posted without files as a plain form; the new post's ID is then read back from the
            // database by its title.
            WebHost.Post("api/BBS/post/13660030001", new NameValueCollection { { "Title", "求助贴" }, { "Content", "水管坏了" }, { "ForumID", "1" } });
            int id;
            using (var db = WebHost.Db())
            {
                id = db.BBSPosts.Single(p => p.Title == "求助贴").BBSPostID;
            }

            // The second resident replies twice, the second time asking to be anonymous.
            WebHost.Post("api/BBS/reply/13660030002/" + id, new NameValueCollection { { "Content", "我来修" } });
            WebHost.Post("api/BBS/reply/13660030002/" + id, new NameValueCollection { { "Content", "匿名回" }, { "IsAnonymous", "true" } });
            // Each resident may agree once: a repeat by the same phone number is refused with a
            // message, while the poster agreeing to the own post is accepted.
            Assert.Equal(1, (int)WebHost.Get("api/BBS/agree/13660030002/" + id)["Code"]);
            Assert.Equal("不能重复顶贴！", (string)WebHost.Get("api/BBS/agree/13660030002/" + id)["Message"]);
            Assert.Equal(1, (int)WebHost.Get("api/BBS/agree/13660030001/" + id)["Code"]);

            var post = WebHost.Get("api/BBS/Detail/" + id)["BBSPost"];
            // ReplyCnt 2 counts both replies, the anonymous one included; AgreeCnt 2 counts the
            // two accepted agrees and not the refused repeat.
            Assert.Equal(new[] { 2, 2 }, new[] { (int)post["ReplyCnt"], (int)post["AgreeCnt"] });
            var replys = WebHost.Get("api/BBS/Replys/" + id + "/10/1");
            // Replies come back oldest first, in the order they were posted.
            Assert.Equal(new[] { "我来修", "匿名回" }, replys["Posts"].Select(r => (string)r["Content"]));
            // The anonymous reply's UserName reads 匿名 instead of the nickname.
            Assert.Equal(new[] { "坛友0002", "匿名" }, replys["Posts"].Select(r => (string)r["UserName"]));
            // Replying to a missing post answers 贴子不存在! in Message, while the detail route below
            // answers 帖子不存在! in Info; each assertion pins its own wording and key.
            Assert.Equal("贴子不存在!", (string)WebHost.Post("api/BBS/reply/13660030002/999999", new NameValueCollection { { "Content", "x" } })["Message"]);
            Assert.Equal("帖子不存在!", (string)WebHost.Get("api/BBS/Detail/999999")["Info"]);
        }

        [Fact]
        public void RepliesAndAgreesCountOnTheCraftPost()
        {
            NewCraftman("13660040001");
            WebHost.Post("api/CraftBBS/post/13660040001", new NameValueCollection { { "Title", "电工问答" }, { "Content", "接地" }, { "ForumID", "2" } });
            int id;
            using (var db = WebHost.Db())
            {
                id = db.CraftBBSPosts.Single(p => p.Title == "电工问答").CraftBBSPostID;
            }

            // The craftsman replies to and agrees with the own post, and both are accepted.
            WebHost.Post("api/CraftBBS/reply/13660040001/" + id, new NameValueCollection { { "Content", "补充" } });
            Assert.Equal(1, (int)WebHost.Get("api/CraftBBS/agree/13660040001/" + id)["Code"]);
            Assert.Equal("不能重复顶贴！", (string)WebHost.Get("api/CraftBBS/agree/13660040001/" + id)["Message"]);

            var post = WebHost.Get("api/CraftBBS/Detail/" + id)["Detail"];
            // One reply and one agree; the refused repeat agree is not counted.
            Assert.Equal(new[] { 1, 1 }, new[] { (int)post["ReplyCnt"], (int)post["AgreeCnt"] });
            Assert.Equal("补充", (string)WebHost.Get("api/CraftBBS/Replys/" + id + "/10/1")["List"].Single()["Content"]);
            // An unknown craftsman cannot reply, and agreeing to a missing post answers in
            // Message.
            Assert.Equal("手艺人不存在!", (string)WebHost.Post("api/CraftBBS/reply/13660049999/" + id, new NameValueCollection { { "Content", "x" } })["Message"]);
            Assert.Equal("贴子不存在!", (string)WebHost.Get("api/CraftBBS/agree/13660040001/999999")["Message"]);
        }

        [Fact]
        public void AnonymousPostsDoNotShowWhoPostedThem()
        {
            // Both posters get a HeadImgExtName, so a null head extension in the answers shows it
            // was hidden and not merely unset.
            using (var db = WebHost.Db())
            {
                db.Users.Add(new User { phonenumber = "13660060001", nickname = "实名", HeadImgExtName = ".png", communityID = 2 });
                db.Craftmen.Add(new Craftman { phonenumber = "13660060002", nickname = "实名", HeadImgExtName = ".png", WorkType = WorkType.DefaultType });
                db.SaveChanges();
            }
            WebHost.Post("api/BBS/post/13660060001", new NameValueCollection { { "Title", "匿名居民贴" }, { "Content", "悄悄话" }, { "ForumID", "1" }, { "IsAnonymous", "true" } });
            WebHost.Post("api/CraftBBS/post/13660060002", new NameValueCollection { { "Title", "匿名匠人贴" }, { "Content", "悄悄话" }, { "ForumID", "1" }, { "IsAnonymous", "true" } });
            int id, craftId;
            using (var db = WebHost.Db())
            {
                id = db.BBSPosts.Single(p => p.Title == "匿名居民贴").BBSPostID;
                craftId = db.CraftBBSPosts.Single(p => p.Title == "匿名匠人贴").CraftBBSPostID;
            }

            foreach (var post in new[]
            {
                WebHost.Get("api/BBS/Forum/1/2/100/1")["Posts"].Single(p => (int)p["BBSPostID"] == id),
                WebHost.Get("api/BBS/Detail/" + id)["BBSPost"],
                WebHost.Get("api/CraftBBS/Forum/1/100/1")["List"].Single(p => (int)p["CraftBBSPostID"] == craftId),
                WebHost.Get("api/CraftBBS/Detail/" + craftId)["Detail"]
            })
            {
                // Resident answers use UserName, UserID and UserHeadExt, craftsman answers the
                // Craftman keys, so ?? picks whichever the answer has; an anonymous post must show
                // 匿名, an ID of 0 and null for Postor and the head extension.
                Assert.Equal("匿名", (string)(post["UserName"] ?? post["CraftmanName"]));
                Assert.Equal(0, (int)(post["UserID"] ?? post["CraftmanID"]));
                Assert.Equal(JTokenType.Null, post["Postor"].Type);
                Assert.Equal(JTokenType.Null, (post["UserHeadExt"] ?? post["CraftmanHeadExt"]).Type);
            }
        }

        [Fact]
        public void SearchFindsTitlesAndRecommendedComeLatestFirst()
        {
            NewUser("13660050001");
            NewCraftman("13660050002");
            WebHost.Post("api/BBS/post/13660050001", new NameValueCollection { { "Title", "独角兽甲" }, { "Content", "一" }, { "ForumID", "2" } });
            WebHost.Post("api/CraftBBS/post/13660050002", new NameValueCollection { { "Title", "独角兽乙" }, { "Content", "二" }, { "ForumID", "1" } });

            // Search matches part of the title: 独角兽 finds 独角兽甲 in resident forum 2, named 新鲜趣事,
            // and 独角兽乙 in craft forum 1, named 木匠; Single() fails if any other title holds that
            // word.
            Assert.Equal("新鲜趣事", (string)WebHost.Get("api/BBS/Search/独角兽/2/10/1")["Posts"].Single()["ForumName"]);
            Assert.Equal("木匠", (string)WebHost.Get("api/CraftBBS/Search/独角兽/10/1")["List"].Single()["ForumName"]);
            using (var db = WebHost.Db())
            {
                // A RecommendTime one day ahead puts both posts before any post recommended up to
                // now in a latest-first order.
                db.BBSPosts.Single(p => p.Title == "独角兽甲").Recommended = true;
                db.BBSPosts.Single(p => p.Title == "独角兽甲").RecommendTime = DateTime.Now.AddDays(1);
                db.CraftBBSPosts.Single(p => p.Title == "独角兽乙").Recommended = true;
                db.CraftBBSPosts.Single(p => p.Title == "独角兽乙").RecommendTime = DateTime.Now.AddDays(1);
                db.SaveChanges();

                // The expected list is built the same way from the database: recommended resident
                // posts of community 2, latest RecommendTime first, the first two, matching the
                // route's last segment.
                var expected = db.BBSPosts.Where(p => p.Recommended && p.CommunityID == 2).OrderByDescending(p => p.RecommendTime).Take(2).Select(p => p.BBSPostID).ToList();
                Assert.Equal(expected, WebHost.Get("api/BBS/Recommended/2/2")["Posts"].Select(p => (int)p["BBSPostID"]));
                // Recommended craft posts have no community filter; the route's segment 3 is the
                // count taken.
                var craft = db.CraftBBSPosts.Where(p => p.Recommended).OrderByDescending(p => p.RecommendTime).Take(3).Select(p => p.CraftBBSPostID).ToList();
                Assert.Equal(craft, WebHost.Get("api/CraftBBS/Recommended/3")["List"].Select(p => (int)p["CraftBBSPostID"]));
                // With its future RecommendTime the new craft post comes first.
                Assert.Equal(db.CraftBBSPosts.Single(p => p.Title == "独角兽乙").CraftBBSPostID, craft[0]);
            }
        }
    }
}
