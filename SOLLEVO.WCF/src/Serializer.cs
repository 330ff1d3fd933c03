/*
 * JSON helpers over Json.NET, used by the message types' ToString overrides. ToJson returns an
 * empty string for null and returns a string unchanged, without JSON quotes. ToObject is a direct
 * Json.NET deserialize.
 */
using Newtonsoft.Json;

namespace SOLLEVO.WCF
{
    /// <summary>
    /// 消息数据序列化类
    /// </summary>
    internal static class Serializer
    {
        /// <summary>
        /// 将Object转化为Json字符串
        /// </summary>
        /// <param name="obj">需要序列化的Object</param>
        /// <returns></returns>
        public static string ToJson(this object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            else
            {
                if (obj is string)
                {
                    return obj.ToString();
                }
                else
                {
                    return JsonConvert.SerializeObject(obj);
                }
            }
        }

        /// <summary>
        /// 将Json字符串转化为Object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="str">Json字符串</param>
        /// <returns></returns>
        public static T ToObject<T>(this string str)
        {
            // Has no null or error handling of its own, so Json.NET's exceptions reach the caller.
            return JsonConvert.DeserializeObject<T>(str);
        }
    }
}
