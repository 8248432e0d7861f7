/*
 * Exposes the phone verification-code API over the IdentifyService singleton. Query creates a
 * code, sends it to the phone number and keeps it for later comparison, and Check compares a
 * submitted code with the kept one. Both actions answer with a Code/Message object instead of an
 * HTTP error.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace CommunityBackend.Controllers
{
    public class IdentifyController : ApiController
    {
        [HttpGet]
        public object Query(string phonenum, bool CheckForUser = false)
        {
            IdentifyService inst = IdentifyService.Instance();
            try
            {
                // With CheckForUser set, a phone number that already belongs to a user fails with
                // the already-registered error before any code is made or sent.
                if (CheckForUser)
                {
                    using (CommunityEntities entity = new CommunityEntities())
                    {
                        var user = entity.Users.Where(u => u.phonenumber == phonenum).FirstOrDefault();
                        if (user != null)
                            throw QuameRioException.PhoneNumberAlreadyRegException;
                    }
                }
                string ident = inst.GenIdenCode();
                // The code is held only after Send returns, so a failed send leaves nothing to
                // check against.
                inst.Send(phonenum, ident);
                inst.HoldForCheck(phonenum, ident);
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException ex)
            {
                return new
                {
                    Code = ex.Code,
                    Message = ex.Message
                };
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }

        [HttpGet]
        public ReturnMsg Check(string phonenum, string IdentifyCode)
        {
            IdentifyService inst = IdentifyService.Instance();
            try
            {
                if (inst.Check(phonenum, IdentifyCode))
                    return ReturnMsg.OKMsg;
                else
                    return new ReturnMsg() { Code = 0, Message = "验证未通过!" };
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }
    }
}
