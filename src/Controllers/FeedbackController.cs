/*
 * Stores one feedback record per POST: it reads the Content form field, has
 * FeedbackExtend.SetFeedbackSenderID attach the sender from the phone number and user type, and
 * saves through a fresh CommunityEntities context. It returns ReturnMsg.OKMsg on success, or a
 * ReturnMsg built from any exception thrown.
 */
using CommunityBackend.Models;
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;

using CommunityBackend.Properties;
using System.Net.Http.Headers;

namespace CommunityBackend.Controllers
{
    public class FeedbackController : ApiController
    {

        private readonly string TempFolder = Settings.Default.TempFolder;

        public object Post(string phonenum, int UserType)
        {

            HttpRequest request = System.Web.HttpContext.Current.Request;


            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {

                    Feedback fb = new Feedback();

                    fb.Content = request.Form["Content"];

                    // If the sender lookup throws, the catch below turns the exception into the
                    // reply and no row is saved.
                    FeedbackExtend.SetFeedbackSenderID(db, fb, phonenum, UserType);
 

                    db.Feedbacks.Add(fb);
                    db.SaveChanges();
                }
                return ReturnMsg.OKMsg;
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }

        }


    }
}
