/*
 * Defines the Entity Framework context for the community backend, plus extension methods that
 * fetch single entities or short lists from it. Most single-entity getters share one pattern: they
 * query by key or phone number, throw an Exception with a Chinese message when nothing matches,
 * optionally load related collections, and then optionally detach the result. Extra loads have to
 * run while the entity is still tracked, so detaching always comes last. The context also passes
 * craftsmen, merchants and pending repair orders to the in-memory RepairFair, ServiceFair and Mall
 * singletons.
 */
namespace CommunityBackend.Models
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Collections.Generic;
    using System.Linq;
    /// <summary>
    /// Unit of work over the whole data model, with one DbSet per table and helpers that detach
    /// entities from change tracking.
    /// </summary>
    public class CommunityEntities : DbContext
    {
        /// <summary>
        /// The "name=" prefix makes Entity Framework look up a connection string called
        /// CommunityEntities in the application configuration.
        /// </summary>
        public CommunityEntities()
            : base("name=CommunityEntities")
        {
        }

        public DbSet<QuameRio> GoHomes { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<RepairOrder> RepairOrders { get; set; }
        public DbSet<Preorder> Preorders { get; set; }
        public DbSet<Merchant> Merchants { get; set; }
        public DbSet<Craftman> Craftmen { get; set; }
        public DbSet<Feedback> Feedbacks { get; set; }
        public DbSet<WorkType> WorkTypes { get; set; }
        public DbSet<ServiceType> ServiceTypes { get; set; }
        public DbSet<TradeArea> TradeAreas { get; set; }
        public DbSet<City> Cities { get; set; }
        public DbSet<Community> Communities { get; set; }
        public DbSet<Remark> Remarks { get; set; }
        public DbSet<SaleOrder> SaleOrders { get; set; }
        public DbSet<SaleOrderDetail> SaleOrderDetails { get; set; }
        public DbSet<StaticDataVersion> StaticDataVersions { get; set; }
        public DbSet<EstateServ> EstateServs { get; set; }
        public DbSet<InfoNews> InfoNewses { get; set; }
        public DbSet<Ware> Wares { get; set; }
        public DbSet<WareType> WareTypes { get; set; }
        public DbSet<InfoType> InfoTypes { get; set; }
        public DbSet<EstateNotice> EstateNotices { get; set; }
        public DbSet<EstateRepair> EstateRepairs { get; set; }
        public DbSet<BBSForum> BBSForums { get; set; }
        public DbSet<BBSPost> BBSPosts { get; set; }
        public DbSet<Payment> Payments { get; set; }
        public DbSet<Coupon> Coupons { get; set; }
        public DbSet<CouponTicket> CouponTickets { get; set; }
        public DbSet<Member> Members { get; set; }
        public DbSet<MemberCard> MemberCards { get; set; }
        public DbSet<Agreement> Agreements { get; set; }
        public DbSet<Service> Services { get; set; }
        public DbSet<ShopCart> ShopCarts { get; set; }
        public DbSet<Advart> Advarts { get; set; }
        public DbSet<RollingMsg> RollingMsgs { get; set; }
        public DbSet<DeliverInfo> DeliverInfoes { get; set; }
        public DbSet<UmenChatAccMap> UmenChatAccMaps { get; set; }
        public DbSet<PreorderRange> PreorderRanges { get; set; }
        public DbSet<SystemMsg> SystemMsgs { get; set; }
        public DbSet<PointRule> PointRules { get; set; }
        public DbSet<LocalNews> LocalNewses { get; set; }
        public DbSet<CraftBBSForum> CraftBBSForums { get; set; }
        public DbSet<CraftBBSPost> CraftBBSPosts { get; set; }
        public DbSet<PreInfo> PreInfoes { get; set; }
        public DbSet<PreInfoType> PreInfoTypes { get; set; }
        public DbSet<WithdrawRequest> WithdrawRequests { get; set; }

        /// <summary>
        /// Runs once per context type when the model is first built. The removed conventions and
        /// the join tables configured here shape the generated schema and delete behaviour.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // With these conventions removed, deleting a principal no longer cascades to
            // dependents by default, so related rows must be handled explicitly before a delete.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.OneToOneConstraintIntroductionConvention>();
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.OneToManyCascadeDeleteConvention>();
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.ManyToManyCascadeDeleteConvention>();

            // Many-to-many between users and their favourite merchants, stored in a
            // FarvouritedStores join table. The left key is the user side and StoreID points at
            // the merchant.
            modelBuilder.Entity<User>()
                        .HasMany(u => u.FarvouriteMerchants)
                        .WithMany(s => s.FarvouritedByUsers)
                        .Map(m =>
                            {
                                m.ToTable("FarvouritedStores");
                                m.MapLeftKey("UserID");
                                m.MapRightKey("StoreID");
                            });
            // Same pattern for favourite wares: the join table FarvouritedWares pairs UserID with
            // WareID.
            modelBuilder.Entity<User>()
                        .HasMany(u => u.FarvouriteWares)
                        .WithMany(w => w.FarvouritedByUsers)
                        .Map(m =>
                            {
                                m.ToTable("FarvouritedWares");
                                m.MapLeftKey("UserID");
                                m.MapRightKey("WareID");
                            });
        }

        /// <summary>
        /// Enumerating the query runs it against the database, and each row it returns is then
        /// detached one by one.
        /// </summary>
        public void Detach(IQueryable query)
        {
            foreach (var item in query)
            {
                Detach(item);
            }
        }

        /// <summary>
        /// A detached entity is no longer tracked, so later changes to it are ignored by
        /// SaveChanges on this context.
        /// </summary>
        public void Detach(object entity)
        {
            this.Entry(entity).State = EntityState.Detached;
        }

        /// <summary>
        /// Detaches first so the object handed to the RepairFair singleton is no longer tied to
        /// this context's change tracking.
        /// </summary>
        public void ReplaceCraftmanInMemory(Craftman man)
        {
            this.Entry(man).State = EntityState.Detached;
            RepairFair.Instance().ReplaceCraftman(man);
        }

        public void ReplaceMerchantInMemory(Merchant mer)
        {
            this.Entry(mer).State = EntityState.Detached;
            // The same detached merchant instance is passed to both ServiceFair and Mall.
            ServiceFair.Instance().ReplaceMerchant(mer);
            Mall.Instance().ReplaceMerchant(mer);
        }

        /// <summary>
        /// The static constructor runs once, before the type is first used, so CommuntyInitializer
        /// is registered before any CommunityEntities instance reaches the database.
        /// </summary>
        static CommunityEntities()
        {
            Database.SetInitializer(new CommuntyInitializer());
        }
    }

    /// <summary>
    /// Lookup helpers called as methods on a CommunityEntities instance. Unless a method detaches
    /// its result, returned entities stay tracked and edits to them are saved by the caller's
    /// SaveChanges.
    /// </summary>
    public static class CommunityEntitiesExtend
    {
        /// <summary>
        /// 获取会员.
        /// </summary>
        public static Member GetMember(this CommunityEntities content, int MemberID, bool isDetach = false)
        {
            // FirstOrDefault yields null for an unknown ID, which becomes an Exception instead of
            // a null return.
            var mem = content.Members.Where(mc => mc.MemberID == MemberID).FirstOrDefault();
            if (mem == null)
            {
                throw new Exception("会员不存在!");
            }
            // Detaching is opt-in, so by default the member remains attached to the caller's
            // context.
            if (isDetach) { content.Detach(mem); }
            return mem;
        }

        /// <summary>
        /// 获取会员卡.
        /// </summary>
        public static MemberCard GetMemberCard(this CommunityEntities content, int MemberCardID, bool isDetach = false)
        {
            // Same lookup pattern as GetMember, applied to member cards.
            var mc = content.MemberCards.Where(mcs => mcs.MemberCardID == MemberCardID).FirstOrDefault();
            if (mc == null) { throw new Exception("会员卡不存在!"); }
            if (isDetach) { content.Detach(mc); }
            return mc;
        }

 
        /// <summary>
        /// 获取用户销售单.
        /// </summary>
        public static List<SaleOrder> GetSaleOrders(this CommunityEntities content, int UserID, int Cnt,
                                                    bool NeedDetail = false)
        {
            // There is no OrderBy, so which Cnt orders come back is left to the database. A Cnt of
            // 0 returns an empty list.
            var ssos = content.SaleOrders.Where(so => so.UserID == UserID).Take(Cnt).ToList();
            if (NeedDetail)
            {
                foreach (var so in ssos)
                {
                    // Explicit loading issues one query per sale order, so with NeedDetail a
                    // request for 10 orders costs 11 queries.
                    content.Entry(so).Collection(s => s.SaleOrderDetails).Load();
                }
            }
            return ssos;
        }

        /// <summary>
        /// 根据ID获取销售单.
        /// </summary>
        public static SaleOrder GetSaleOrder(this CommunityEntities content, int SaleOrderID,
                                             bool NeedDetail = false, bool isDetach = false)
        {
            // Throws instead of returning null when the ID is unknown.
            var so = content.SaleOrders.Where(s=>s.SaleOrderID == SaleOrderID).FirstOrDefault();
            if (so == null)
            {
                throw new Exception("销售单不存在!");
            }

            // Details must be loaded before the optional detach, because Load on a detached
            // entity's collection throws in Entity Framework.
            if (NeedDetail)
            {
                content.Entry(so).Collection(sd => sd.SaleOrderDetails).Load();
            }

            if (isDetach)
            {
                content.Detach(so);
            }

            return so;
        }

        /// <summary>
        /// 根据ID获取商品.
        /// </summary>
        public static Ware GetWare(this CommunityEntities content, int WareID, bool isDetach = false)
        {
            // Same pattern for wares: an unknown ID throws, and detaching is optional.
            var w = content.Wares.Where(wd => wd.WareID == WareID).FirstOrDefault();
            if (w == null)
            {
                throw new Exception("商品不存在!");
            }

            if (isDetach)
            {
                content.Detach(w);
            }

            return w;
        }

        /// <summary>
        /// 根据用户ID，获取其Count条评论.
        /// </summary>
        public static List<Remark> GetRemarkByUser(this CommunityEntities content, int UserID, int Count,
                                                    bool isDetach = false)
        {
            // Ascending PostTime means the user's oldest Count remarks are returned, not the
            // newest.
            var rem = content.Remarks.Where(r => r.UserID == UserID)
                                     .OrderBy(r => r.PostTime)
                                     .Take(Count).ToList();
            // Each remark is detached individually. An empty result simply skips the loop.
            if (isDetach)
            {
                foreach (var r in rem)
                {
                    content.Detach(r);
                }
            }

            return rem;
        }

        /// <summary>
        /// 根据销售单明细ID，获得商品评论.
        /// </summary>
        public static Remark GetRemarkBySaleOrderDetail(this CommunityEntities content, int SaleOrderDetailID,
                                                        bool isDetach = false)
        {
            // Unlike the other remark getters this one matches on ItemID only, with no RemarkType
            // filter, and returns null when nothing matches.
            var rem = content.Remarks.Where(r => r.ItemID == SaleOrderDetailID).FirstOrDefault();

            // The null check is needed here because a missing remark does not throw.
            if (isDetach && rem != null)
            {
                content.Detach(rem);
            }
            return rem;
        }

        /// <summary>
        /// 根据预定单ID，寻找预定单的评论.
        /// </summary>
        public static Remark GetRemarkByPreorder(this CommunityEntities content, int PreorderID,
                                                  bool isDetach = false)
        {
            // BillID alone is ambiguous across bill kinds, so the Type filter limits the match to
            // preorder remarks.
            var rem = content.Remarks.Where(r => r.Type == RemarkType.Preorder && r.BillID == PreorderID).FirstOrDefault();
            if (rem == null) { throw new Exception("此预约单的评论不存在!"); }
            if(isDetach){ content.Detach(rem); }
            return rem;
        }

        /// <summary>
        /// 根据修理单ID，寻找修理单的评论.
        /// </summary>
        public static Remark GetRemarkByRepairOrder(this CommunityEntities content, int RepairOrderID,
                                                  bool isDetach = false)
        {
            // Same as GetRemarkByPreorder, but restricted to remarks of type Repair.
            var rem = content.Remarks.Where(r => r.Type == RemarkType.Repair && r.BillID == RepairOrderID).FirstOrDefault();
            if (rem == null) { throw new Exception("此修理单的评论不存在!"); }
            if (isDetach) { content.Detach(rem); }
            return rem;
        }

        /// <summary>
        /// 根据评论ID，寻找该评论.
        /// </summary>
        public static Remark GetRemark(this CommunityEntities content, int RemarkID, bool isDetach = false)
        {
            // Plain primary-key lookup that throws when the remark is missing.
            var rem = content.Remarks.Where(r=>r.RemarkID == RemarkID).FirstOrDefault();
            if (rem == null)
            {
                throw new Exception("评论不存在!");
            }

            if (isDetach)
            {
                content.Detach(rem);
            }

            return rem;
        }

        public static List<Ware> SearchWares(this CommunityEntities content, int mid, string keyword, bool Recommend = false)
        {
            // Filters are added to the IQueryable step by step and sent to the database as one
            // query when ToList runs.
            var ww = content.Wares.AsQueryable();
            ww = ww.Where(w => w.MerchantID == mid);
            // Contains on a string column becomes a SQL LIKE '%keyword%' match, so for example
            // "tea" matches "Green tea pack".
            ww = ww.Where(w => w.WareName.Contains(keyword));
            // When Recommend is false no filter is added, so recommended and ordinary wares are
            // both returned.
            if(Recommend)
            {
                ww = ww.Where(w => w.Recommended == true);
            }
            return ww.ToList();
        }

        /// <summary>
        /// 获取用户.
        /// </summary>
        public static User GetUser(this CommunityEntities content, string phonenum,
                                   bool favourMerchants = false, bool favourWares = false, bool isDetach = false)
        {
            User user;

            // Users are looked up by phone number rather than ID, and the first match is taken.
            user = content.Users.Where(u => u.phonenumber == phonenum).FirstOrDefault();
            if (user == null)
            {
                throw new Exception("用户不存在!");
            }

            // Each favourites collection is loaded through the join tables configured in
            // OnModelCreating, and only when requested. Both loads happen before the optional
            // detach.
            if (favourMerchants)
            {
                content.Entry(user).Collection(u => u.FarvouriteMerchants).Load();
            }

            if (favourWares)
            {
                content.Entry(user).Collection(u => u.FarvouriteWares).Load();
            }

            if (isDetach)
            {
                content.Detach(user);
            }
            
            return user;
        }

        /// <summary>
        /// 获取商家.
        /// </summary>
        public static Merchant GetMerchant(this CommunityEntities content, string phonenum, bool isDetach = false)
        {
            // Merchants are also looked up by phone number, and the first match is taken.
            var mer = content.Merchants.Where(m => m.phonenumber == phonenum).FirstOrDefault();
            
            if (mer == null)
            {
                throw new Exception("商家不存在!");
            }
            if (isDetach)
            {
                content.Detach(mer);
            }

            return mer;
        }

        /// <summary>
        /// 获取手艺人.
        /// </summary>
        public static Craftman GetCraftman(this CommunityEntities content, string phonenum, bool isDetach = false)
        {
            // Craftsmen are looked up by phone number, following the same throw-if-missing
            // pattern.
            var man = content.Craftmen.Where(c => c.phonenumber == phonenum).FirstOrDefault();

            if (man == null)
            {
                throw new Exception("手艺人不存在!");
            }

            if (isDetach)
            {
                content.Detach(man);
            }

            return man;
        }

        /// <summary>
        /// 获取修理单.
        /// </summary>
        public static RepairOrder GetRepairOrder(this CommunityEntities content, int RepairOrderID, bool isDetach = false)
        {
            // Repair orders are fetched by ID, and an unknown ID throws.
            var ro = content.RepairOrders.Where(ros => ros.RepairOrderID == RepairOrderID).FirstOrDefault();

            if (ro == null)
            {
                throw new Exception("修理单不存在!");
            }

            if(isDetach)
            {
                content.Detach(ro);
            }

            return ro;
        }
        

        /// <summary>
        /// 获取预定单.
        /// </summary>
        public static Preorder GetPreorder(this CommunityEntities content, int PreorderID, bool isDetach = false)
        {
            // Preorders are fetched by ID, and an unknown ID throws.
            var po = content.Preorders.Where(pos => pos.PreorderID == PreorderID).FirstOrDefault();

            if (po == null)
            {
                throw new Exception("预定单不存在!");
            }

            if (isDetach)
            {
                content.Detach(po);
            }

            return po;
        }

        public static List<Preorder> TakeWaitedPreordersForMerchant(this CommunityEntities content, int MerchantID)
        {
            // AsNoTracking returns read-only snapshots, ordered oldest first, of the merchant's
            // preorders still waiting to be accepted.
            return content.Preorders.AsNoTracking().Where(po => po.Status == PreorderStatus.ForAccept
                                                                    && po.MerchantID == MerchantID)
                                    .OrderBy(po => po.PostTime).ToList();
        }

        /// <summary>
        /// 读取待申请的修理请求.
        /// </summary>
        public static List<RepairOrder> TakeRepairOrderWaitForApply(this CommunityEntities content)
        {
            // Returns untracked orders in either the ForApply or the ForConfirm state, in no
            // particular order.
            return content.RepairOrders.AsNoTracking().Where(ro => ro.Status == RepairOrderStatus.ForApply
                                                        || ro.Status == RepairOrderStatus.ForConfirm)
                                       .ToList();
        }

        /// <summary>
        /// 将待申请的修理请求导入并放入修理单大厅.
        /// </summary>
        public static void TakeRepairOrderToFair(this CommunityEntities content)
        {
            // Only ForApply orders are loaded, and without tracking, so the Reporter and Repairer
            // values set below are never written back by SaveChanges.
            List<RepairOrder> ros = content.RepairOrders.AsNoTracking().Where(ro => ro.Status == RepairOrderStatus.ForApply)
                                     .ToList();
            foreach (var ro in ros)
            {
                // A UserID of 0 is treated as no reporter, and Reporter is left unchanged.
                if (ro.UserID != 0)
                {
                    // Find checks the context's cache first and queries the database only when the
                    // user is not already loaded.
                    ro.Reporter = content.Users.Find(ro.UserID).phonenumber;
                }
                // Both a null and a zero CraftmanID mean no craftsman has been assigned yet.
                if (ro.CraftmanID.HasValue && ro.CraftmanID != 0)
                {
                    ro.Repairer = content.Craftmen.Find(ro.CraftmanID).phonenumber;
                }

                // Each prepared order is added to the RepairFair singleton's waiting list.
                RepairFair.Instance().AddForApply(ro);
            }
        }
    }
}
