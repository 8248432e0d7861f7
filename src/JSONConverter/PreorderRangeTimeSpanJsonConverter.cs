using System;
using System.Globalization;
using Newtonsoft.Json;

namespace CommunityBackend.JSONConverter
{
    /// <summary>
    /// 预约时间段的JSON格式: 时间写为 "HH:mm" (如 "08:00"), 读入 "HH:mm" 或 "HH:mm:ss".
    /// </summary>
    public class PreorderRangeTimeSpanJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // hh is the hours part only, so days and seconds are dropped: 1.02:30:15 is written as
            // "02:30".
            writer.WriteValue(((TimeSpan)value).ToString(@"hh\:mm", CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Parse also accepts forms like "8:00" and "1.02:30". A null token throws.
            return TimeSpan.Parse((string)reader.Value, CultureInfo.InvariantCulture);
        }
    }
}
