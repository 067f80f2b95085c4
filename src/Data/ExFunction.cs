/*
 * Shared helpers used by the handlers. They read a reader column as trimmed text, count the rows
 * whose column equals a value, and run a delegate between BeginTransaction and Commit on the same
 * source, rolling back on failure.
 */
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
            // DBNull becomes an empty string. Other values are converted with the invariant
            // culture, so a decimal 12.5 reads as "12.5" on any machine locale, and then trimmed.
            return reader.IsDBNull(index) ? "" : Convert.ToString(reader.GetValue(index), CultureInfo.InvariantCulture).Trim();
        }

        /// <summary>
        /// 表中 column 等于 value 的行数
        /// </summary>
        public static int Count(IDataSource source, string table, string column, object value)
        {
            // Only the compared value is a parameter. Table and column are text placed into the
            // statement, and every caller shown passes literal names.
            source.CommandText = "select count(*) from " + table + " where " + column + " = @value";
            source.AddParameter("@value", value);
            return Convert.ToInt32(source.ExecuteScalar());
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
                // Any exception from work or Commit rolls back and is rethrown with its original
                // stack, so the caller sees the failure and nothing is committed.
                source.Rollback();
                throw;
            }
        }
    }
}
