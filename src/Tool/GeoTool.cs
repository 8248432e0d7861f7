/*
 * Computes great-circle distances in meters between longitude/latitude pairs given in degrees, so
 * they can be compared with the radius settings. Each public GetDistance overload only picks the
 * two positions out of its arguments and passes them to Haversine.
 */
using System;
using CommunityBackend.Models;

namespace CommunityBackend.Tool
{
    /// <summary>
    /// 距离计算: 经纬度(度)之间的球面距离, 单位为米, 与半径设置(RepairRadius, StoreRadius等)比较.
    /// </summary>
    public static class GeoTool
    {
        /// <summary>
        /// 地球平均半径(米)
        /// </summary>
        private const double EarthRadius = 6371008.8;

        /// <summary>
        /// 两点间距离(米), haversine 公式
        /// </summary>
        private static double Haversine(double lon1, double lat1, double lon2, double lat2)
        {
            double radLat1 = ToRadian(lat1);
            double radLat2 = ToRadian(lat2);
            double sinDLat = Math.Sin((radLat2 - radLat1) / 2);
            double sinDLon = Math.Sin(ToRadian(lon2 - lon1) / 2);
            double h = sinDLat * sinDLat + Math.Cos(radLat1) * Math.Cos(radLat2) * sinDLon * sinDLon;
            // Min clamps rounding error so Asin never gets a value above 1, which would return
            // NaN. Example: two points 0.01 degree of latitude apart on one meridian give 2 ×
            // 6371008.8 × asin(sin(0.0000873)) ≈ 6371008.8 × 0.0001745 ≈ 1112 m.
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        /// <summary>
        /// 到手艺人工作位置的距离(米)
        /// </summary>
        public static double GetDistance(double lon, double lat, Craftman c)
        {
            return Haversine(lon, lat, c.Worklongitude, c.Worklatitude);
        }

        /// <summary>
        /// 到商家的距离(米)
        /// </summary>
        public static double GetDistance(double lon, double lat, Merchant m)
        {
            return Haversine(lon, lat, m.longitude, m.latitude);
        }

        /// <summary>
        /// 手艺人工作位置到维修单地址的距离(米)
        /// </summary>
        public static double GetDistance(Craftman c, RepairOrder ro)
        {
            return Haversine(c.Worklongitude, c.Worklatitude, ro.longitude, ro.latitude);
        }

        private static double ToRadian(double degree)
        {
            return degree * Math.PI / 180.0;
        }
    }
}
