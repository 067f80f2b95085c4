/*
 * Returns every product category, number and name, ordered by class number, as a DataTable read
 * through the given source.
 */
using System.Data;

namespace RENVILIN.Data.Handler
{
    public interface IClassifyHandler
    {
        DataTable List(IDataSource source);
    }

    public class ClassifyHandler : IClassifyHandler
    {
        public DataTable List(IDataSource source)
        {
            source.CommandText = "select class_no, class_name from classify order by class_no";
            return source.ExecuteDataTable();
        }
    }
}
