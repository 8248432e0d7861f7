/*
 * String result codes, kept as constants so callers compare by value.
 */
namespace Com.Alipay
{
    public class ResultCode
    {
        public const string SUCCESS = "10000";
        public const string INRROCESS = "10003";
        public const string FAIL = "40004";
    }
}
