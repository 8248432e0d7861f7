using System.Globalization;
using Newtonsoft.Json.Converters;

namespace CommunityBackend.Tool
{
    /// <summary>
    /// 日期时间的JSON格式: "yyyy-MM-dd HH:mm:ss" (本地时间, 无时区), 写出和读入都用此格式.
    /// </summary>
    public class ChinaDateTimeConverter : IsoDateTimeConverter
    {
        public ChinaDateTimeConverter()
        {
            DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            Culture = CultureInfo.InvariantCulture;
        }
    }
}
