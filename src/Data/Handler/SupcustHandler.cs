/*
 * Reads supplier rows with all columns, either one supplier by number or all suppliers ordered by
 * number.
 */
using System.Data;

namespace RENVILIN.Data.Handler
{
    public interface ISupcustHandler
    {
        DataTable Query(IDataSource source, string supplier_no);
        DataTable List(IDataSource source);
    }

    public class SupcustHandler : ISupcustHandler
    {
        public DataTable Query(IDataSource source, string supplier_no)
        {
            // An unknown supplier number gives an empty table rather than an error.
            source.CommandText = "select * from supplier where sup_no = @sup_no";
            source.AddParameter("@sup_no", supplier_no);
            return source.ExecuteDataTable();
        }

        public DataTable List(IDataSource source)
        {
            source.CommandText = "select * from supplier order by sup_no";
            return source.ExecuteDataTable();
        }
    }
}
