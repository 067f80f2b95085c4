using System;
using System.Data.Common;
using System.Globalization;

namespace RENVILIN.Data
{
    public static class ExFunction
    {
        /// <summary>
        /// 读取字段文本，空值返回空字符串
        /// </summary>
        public static string GetReaderString(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? "" : Convert.ToString(reader.GetValue(index), CultureInfo.InvariantCulture).Trim();
        }
    }
}
