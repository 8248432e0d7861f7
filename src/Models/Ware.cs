using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;

namespace CommunityBackend.Models
{
    /// <summary>
    /// A shop's goods with pricing, a running average rating and image extensions for the main
    /// picture and the carousel.
    /// </summary>
    public class Ware
    {
        public Ware()
        {


            //商品添加日期
            AddDate = DateTime.Now;

            //商品未被推荐标记
            Recommended = false;


            // Created here so favouriting works on a new ware before it is loaded from the
            // database.
            FarvouritedByUsers = new List<User>();
        }

        /// <summary>
        /// 标识
        /// </summary>
        [Display(Name = "标识")]
        public int WareID { get; set; }

        /// <summary>
        /// 所属注册企业
        /// </summary>
        [Required]
        [ForeignKey("Merchant")]
        [Display(Name = "所属店铺")]
        public int MerchantID { get; set; }

        /// <summary>
        /// 商品类型
        /// </summary>
        [Required]
        [ForeignKey("waretype")]
        [Display(Name = "商品类型")]
        public int WareTypeID { get; set; }

        /// <summary>
        /// 是否推荐
        /// </summary>
        [Display(Name = "是否推荐")]
        public bool Recommended { get; set; }

        /// <summary>
        /// 推荐日期
        /// </summary>
        [Display(Name = "推荐日期")]
        public DateTime? RecommendDate { get; set; }

        /// <summary>
        /// 添加日期
        /// </summary>
        [Display(Name = "添加日期")]
        public DateTime AddDate { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [Display(Name = "商品名称")]
        public string WareName { get; set; }

        /// <summary>
        /// 商品简介 
        /// </summary>
        [DataType(DataType.MultilineText)]
        [Display(Name = "商品简介")]
        public string Brief { get; set; }

        /// <summary>
        /// 优惠
        /// </summary>
        [Display(Name = "是否特价")]
        public bool IsSpecialPrice { get; set; }


        /// <summary>
        /// 特价
        /// </summary>
        [Display(Name = "特价")]
        public decimal SpecialPrice { get; set; }


        /// <summary>
        /// 市场价格
        /// </summary>
        [Display(Name = "市场价格")]
        public decimal MarketPrice { get; set; }

        /// <summary>
        /// 月销量
        /// </summary>
        [Display(Name = "月销量")]
        public int SaleCntByMonth { get; set; }


        /// <summary>
        /// 总评分
        /// </summary>
        [Display(Name = "评分")]
        public double Rate { get; set; }

        /// <summary>
        /// 评价数量
        /// </summary>
        [Display(Name = "评价数")]
        public int RateCnt { get; set; }


        /// <summary>
        /// 历史订单数
        /// </summary>
        [Display(Name = "订单数")]
        public int OrderCnt { get; set; }

        /// <summary>
        /// 展示图片1
        /// </summary>
        [Display(Name = "展示图片")]
        public string ImgExtName { get; set; }

        /// <summary>
        /// 展示图片0 
        /// </summary>
        [Display(Name = "轮播图片一")]
        public string ImgExtName0 { get; set; }

        /// <summary>
        /// 展示图片2  
        /// </summary>
        [Display(Name = "轮播图片二")]
        public string ImgExtName1 { get; set; }

        /// <summary>
        /// 展示图片3 
        /// </summary>
        [Display(Name = "轮播图片三")]
        public string ImgExtName2 { get; set; }

        /// <summary>
        /// 展示图片4  
        /// </summary>
        [Display(Name = "轮播图片四")]
        public string ImgExtName3 { get; set; }

        /// <summary>
        /// 展示图片5 
        /// </summary>
        [Display(Name = "轮播图片五")]
        public string ImgExtName4 { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public WareType waretype { get; set; }

        /// <summary>
        /// 店铺
        /// </summary>
        public Merchant Merchant { get; set; }

        /// <summary>
        /// 被收藏的用户
        /// </summary>
        [JsonIgnore]
        [Display(Name = "收藏本商品的用户")]
        public List<User> FarvouritedByUsers { get; set; }  // user -> ware many - many

        [JsonIgnore]
        [Display(Name = "本商品的销售明细")]
        public List<SaleOrderDetail> SaleOrderDetails { get; set; }




        /// <summary>
        /// 插入一个评价
        /// </summary>
        public void Take(Remark r)
        {
            //计算新的平均评分
            Rate = (r.Rate + Rate * RateCnt) / (RateCnt + 1);
            // The rounded value is what gets stored, so later averages build on it. For example,
            // Rate 4.0 over 3 reviews plus a 5 gives 4.25, which rounds to 4.2.
            Rate = Math.Round(Rate, 1);




            //增加单品的评价数
            RateCnt++;


        }

        /// <summary>
        /// 算个总价
        /// </summary>
        /// <param name="Count">数量</param>
        /// <returns>算个总价</returns>
        public decimal CalcSum(int Count)
        {
            // Only the flag chooses the price. SpecialPrice is used whenever IsSpecialPrice is
            // true, whatever its value.
            if (IsSpecialPrice)
                return SpecialPrice * Count;
            else
                return MarketPrice * Count;
        }



    }

    /// <summary>
    /// Query helpers on the database context for listing goods.
    /// </summary>
    public static class WareExtend
    {
        /// <summary>
        /// 获取销售量最大的几件商品
        /// </summary>
        /// <param name="content">数据库上下文</param>
        /// <param name="Count">推荐的商品个数</param>
        /// <param name="WareTypeID">商品的类型筛选</param>
        /// <returns>符合条件的商品序列</returns>
        public static List<Ware> GetBestSales(this CommunityEntities content, int Count, int? WareTypeID = null)
        {

            // Ordering before the optional Where is fine, because the filter keeps the descending
            // order.
            var query = content.Wares.OrderByDescending(w => w.OrderCnt).AsQueryable();
            if (WareTypeID != null)
                query = query.Where(w => w.WareTypeID == WareTypeID.Value);

            // Count at or below zero returns an empty list.
            return query.Take(Count)
                .ToList();


        }
        /// <summary>
        /// 获取商家的商品
        /// </summary>
        /// <param name="content">数据库上下文</param>
        /// <param name="MerchantID">商家标识</param>
        /// <param name="Recommend">是否推荐</param>
        /// <param name="SortByDate">
        /// 按时间排序
        /// 0 按时间升序
        /// 1 按时间降序
        /// </param>
        /// <param name="WareTypeID">商品的类型筛选</param>
        /// <param name="Count">商品的显示个数限制</param>
        /// <param name="SortByOrder">
        /// 按订单排序
        /// 0 按订单数升序
        /// 1 订单数降序
        /// </param>
        /// <returns>符合条件的商品序列</returns>
        public static List<Ware> GetWares(this CommunityEntities content, int MerchantID,
            bool Recommend = false, int? WareTypeID = null, int? SortByDate = null, int? Count = null, int? SortByOrder = null)
        {


            //获取该商家的商品
            var query = content.Wares.Where(w => w.MerchantID == MerchantID).AsQueryable();

            //排序
            if (SortByDate != null)
            {
                // Any value other than 0 sorts newest first.
                if (SortByDate.Value == 0)
                    query = query.OrderBy(s => s.AddDate);
                else
                    query = query.OrderByDescending(s => s.AddDate);
            }

            // A second OrderBy replaces the earlier ordering, so when both sort options are given,
            // order count decides and the date sort has no effect.
            if (SortByOrder != null)
            {
                if (SortByOrder.Value == 0)
                    query = query.OrderBy(s => s.OrderCnt);
                else
                    query = query.OrderByDescending(s => s.OrderCnt);
            }

            //按类型筛选
            if (WareTypeID != null)
            {

                query = query.Where(w => w.WareTypeID == WareTypeID.Value);
            }

            //如果是只是推荐的商品
            if (Recommend == true)
            {
                query = query.Where(w => w.Recommended == true);
                // This ordering comes last, so when Recommend is true it overrides both sort
                // options: the latest recommended first.
                query = query.OrderByDescending(s => s.RecommendDate);
            }

            // Take runs after the recommended filter, so with Recommend set it counts recommended
            // wares only.
            if (Count != null)
                query = query.Take(Count.Value);

            return query.ToList();
        }


    }




}
