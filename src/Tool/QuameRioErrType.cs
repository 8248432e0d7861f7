/*
 * Integer error codes with Unknown at zero, so a default value reads as unknown; no member takes
 * 1, and the rest run from 2 to 10.
 */
using CommunityBackend.Models;
using System.ComponentModel.DataAnnotations;
using System.Web;
namespace CommunityBackend.Tool
{
    public enum QuameRioErrType
    {
        Unknown = 0,
        IdentifyServiceFailed = 2,
        CraftManNotInWorking = 3,
        CraftManAlreadyInWorking = 4,
        MerchantNotOpenForPreorder = 5,
        RepairOrderNotInFair = 6,
        PhoneNumberAlreadyReg = 7,
        AlreadySignToday = 8,
        OnlyRemarkForFinishedOrder=9,
        MerchantNotPassed = 10,
    }
     
}
