/*
 * Helpers for reading request JSON. JsonString turns any field into text, and ToJObject parses a
 * whole request body.
 */
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IKsPayBasic
{
    public static class CommonHandler
    {
        /// <summary>
        /// 读取 JSON 字段文本：字段不存在或为 null 时返回 null；数组、对象返回其 JSON 文本，供调用方再次反序列化
        /// </summary>
        public static string JsonString(JToken token, string key)
        {
            JToken value = token[key];
            switch (value?.Type)
            {
                // A key absent from the token gives a null value, so a missing field and an
                // explicit JSON null both come back as null.
                case null:
                case JTokenType.Null:
                    return null;
                case JTokenType.Array:
                case JTokenType.Object:
                    return value.ToString(Formatting.None);
                case JTokenType.Date:
                    // JObject.Parse 会把日期样式的字符串读成日期，这里还原成统一的日期文本
                    return ((JValue)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                default:
                    // Numbers and booleans use the invariant culture, so 2.5 gives "2.5" and true
                    // gives "True" whatever the machine's locale.
                    return ((JValue)value).ToString(CultureInfo.InvariantCulture);
            }
        }

        public static JObject ToJObject(string text)
        {
            // JObject.Parse throws when the text is not valid JSON or its root is not an object,
            // such as an array.
            return JObject.Parse(text);
        }
    }
}
