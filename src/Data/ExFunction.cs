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

        /// <summary>
        /// 在一个事务中执行，出错时回滚并抛出
        /// </summary>
        public static void Transaction(IDataSource source, Action work)
        {
            source.BeginTransaction();
            try
            {
                work();
                source.Commit();
            }
            catch
            {
                source.Rollback();
                throw;
            }
        }
    }
}
