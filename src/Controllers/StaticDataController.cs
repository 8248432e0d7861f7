/*
 * Read-only lookup endpoints for reference data. They return the latest data version; work,
 * service, ware, info and pre-info types; cities; trade areas and communities filtered by city;
 * and both forum lists. Each action opens its own CommunityEntities context and loads the rows. It
 * answers with Status 1, Info and the result under a named property, or with Status 0 and the
 * exception message. The list queries use AsNoTracking because nothing here is modified, so the
 * context keeps no change-tracking entries for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using CommunityBackend.Models;
using System.Data.Entity;

namespace CommunityBackend.Controllers
{
    public class StaticDataController : ApiController
    {
        [HttpGet]
        public object GetVersion()
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // The row with the highest VersionID is returned. First, not FirstOrDefault,
                    // is used, so an empty StaticDataVersions table throws and the reply becomes
                    // Status 0 with the exception message.
                    StaticDataVersion version = (from dv in db.StaticDataVersions
                                                 orderby dv.VersionID descending
                                                 select dv).First();

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        Version = version
                    };
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a connection error, is reported in the body with Status 0;
                // the method still returns normally rather than raising an HTTP error.
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

        [HttpGet]
        public object GetWorkTypes()
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Every work type comes back unfiltered and in whatever order the database
                    // yields, because no orderby is applied; the same holds for service, ware,
                    // info and pre-info types.
                    List<WorkType> wts = db.WorkTypes.AsNoTracking().ToList();

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        WorkTypes = wts
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

        [HttpGet]
        public object GetServiceTypes()
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    List<ServiceType> wts = db.ServiceTypes.AsNoTracking().ToList();

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        ServiceTypes = wts
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

        [HttpGet]
        public object GetTradeAreas(int CityID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Only trade areas whose CityID equals the argument are returned; an unmatched
                    // CityID yields an empty list with Status 1, not an error.
                    List<TradeArea> wts = db.TradeAreas.AsNoTracking().Where(ta => ta.CityID == CityID).ToList();

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        TradeAreas = wts,
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

        [HttpGet]
        public object GetCities()
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // All cities in a single list, with no paging; an empty table gives an empty
                    // list rather than an error.
                    List<City> wts = db.Cities.AsNoTracking().ToList();

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        Cities = wts
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

        [HttpGet]
        public object GetCommunities(int CityID)
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Same CityID filter as GetTradeAreas, applied to communities; no match gives
                    // an empty list with Status 1.
                    List<Community> wts = db.Communities.AsNoTracking().Where(c => c.CityID == CityID).ToList();

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        Communities = wts
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

        [HttpGet]
        public object GetWareTypes()
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    List<WareType> wts = db.WareTypes.AsNoTracking().ToList();

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        WareTypes = wts
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

        [HttpGet]
        public object GetForums()
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Forums and craft forums come from separate sets but are both returned under
                    // the property name Forums, so a client can tell them apart only by which
                    // action it called.
                    List<BBSForum> wts = db.BBSForums.AsNoTracking().ToList();

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        Forums = wts
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }
        [HttpGet]
        public object GetCraftForums()
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Craft forums are read from CraftBBSForums, separately from the BBSForums
                    // list above.
                    List<CraftBBSForum> forums = db.CraftBBSForums.AsNoTracking().ToList();

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        Forums = forums
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }
        /// <summary>
        /// The attribute applies to GetInfoTypes even though a blank line separates them.
        /// </summary>
        [HttpGet]

        public object GetInfoTypes()
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    List<InfoType> wts = db.InfoTypes.AsNoTracking().ToList();

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        InfoTypes = wts
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }




        [HttpGet]
        public object GetPreInfoTypes()
        {
            try
            {
                using (CommunityEntities db = new CommunityEntities())
                {
                    // Pre-info types come from their own PreInfoTypes set and are returned under
                    // PreInfoTypes, separately from the InfoTypes list.
                    List<PreInfoType> wts = db.PreInfoTypes.AsNoTracking().ToList();

                    return new
                    {
                        Status = 1,
                        Info = "成功",
                        PreInfoTypes = wts
                    };
                }
            }
            catch (Exception e)
            {
                return new
                {
                    Status = 0,
                    Info = e.Message
                };
            }
        }

    }
}
