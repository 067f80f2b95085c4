/*
 * Contract for running SQL one command at a time: set CommandText, add that command's parameters,
 * then call one Execute method. Commands can optionally be wrapped in BeginTransaction and then
 * Commit or Rollback.
 */
using System.Data;
using System.Data.Common;

namespace RENVILIN.Data
{
    /// <summary>
    /// 数据源：设置 CommandText 会清空上一条命令的参数
    /// </summary>
    public interface IDataSource
    {
        string CommandText { get; set; }

        void AddParameter(string name, object value);

        DbDataReader ExecuteReader(bool closeConnection);

        DataTable ExecuteDataTable();

        int ExecuteNonQuery();

        object ExecuteScalar();

        void BeginTransaction();

        void Commit();

        void Rollback();
    }
}
