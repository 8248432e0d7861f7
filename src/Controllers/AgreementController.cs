/*
 * Looks up the stored text of one agreement by a type name and returns it in a status-coded
 * message object. The name is mapped to an AgreementType value, and the first matching row is read
 * from a context opened for the call. Any exception comes back as a status-0 message carrying its
 * text instead of an HTTP error.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace CommunityBackend.Controllers
{
    public class AgreementController : ApiController
    {

        [HttpGet]
        public Object GetAgreement(string AgreementType)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    Models.AgreementType at;

                    // Only the exact, case-sensitive names User, Craftman and Merchant are
                    // accepted. Any other value, null included, returns status 0 before the
                    // database is queried.
                    switch(AgreementType)
                    {
                        case "User":
                            at = Models.AgreementType.ForUser;
                            break;
                        case "Craftman":
                            at = Models.AgreementType.ForCraftman;
                            break;
                        case "Merchant":
                            at = Models.AgreementType.ForMerchant;
                            break;
                        default:
                            return new ReturnMsg<int, string>(0, "未知协议!");
                    }


                    var Agreement = db.Agreements.Where(a => a.AgreementType == at).FirstOrDefault();

                    if (Agreement == null)
                    {
                        return new ReturnMsg<int, string>(0, "协议未设置!");
                    }

                    return new ReturnMsg<int, string, String>(1, "成功", Agreement.Content);
                }
            }
            catch (Exception ex)
            {
                return new ReturnMsg<int, string>(0, ex.Message);
            }
        }
    }
}
