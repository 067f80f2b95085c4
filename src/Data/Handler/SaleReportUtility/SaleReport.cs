/*
 * Sales reports over sale_flow for one branch and an inclusive oper_date range: per-item cost and
 * profit, per-barcode totals, best sellers, slow movers and per-category totals. Every query
 * embeds Range and runs through Query, which always binds the same five parameters. The ranked
 * reports trim their ordered result in memory with Cut.
 */
using System;
using System.Data;

namespace RENVILIN.Data.Handler.SaleReportUtility
{
    public interface ISaleReport
    {
        DataTable SalesCostSummary(IDataSource source, DateTime start, DateTime expire, string branch_no);
        DataTable QueryBarcodeSalesSum(IDataSource source, DateTime start, DateTime expire, string barcode, string branch_no);
        DataTable TopSales(IDataSource source, DateTime start, DateTime expire, string sup_no, string branch_no, int number);
        DataTable UnSalable(IDataSource source, DateTime start, DateTime expire, string sup_no, string branch_no, int number);
        DataTable QueryClassifySaleSum(IDataSource source, DateTime start, DateTime expire, string branch_no);
    }

    public class SaleReport : ISaleReport
    {
        /// <summary>
        /// Expects sale_flow to be aliased f. ConsumerAnalysisReport reuses it with the same
        /// parameter names.
        /// </summary>
        internal const string Range = "f.branch_no = @branch_no and f.oper_date >= @start and f.oper_date <= @expire";

        /// <summary>
        /// 按仓库与时间范围（@branch_no、@start、@expire）查询
        /// </summary>
        internal static DataTable Query(IDataSource source, string sql, DateTime start, DateTime expire, string branch_no, string barcode = null, string sup_no = null)
        {
            source.CommandText = sql;
            source.AddParameter("@branch_no", branch_no);
            source.AddParameter("@start", start);
            source.AddParameter("@expire", expire);
            // barcode and sup_no are bound even when null or when the SQL has no placeholder for
            // them. Callers add the matching condition only when the value is non-empty.
            source.AddParameter("@barcode", barcode);
            source.AddParameter("@sup_no", sup_no);
            return source.ExecuteDataTable();
        }

        static DataTable Cut(DataTable table, int number)
        {
            // Removes rows from the end until at most number remain. A negative number counts as 0
            // and empties the table. With 10 rows and number 3, the last 7 rows are removed.
            while (table.Rows.Count > Math.Max(number, 0))
            {
                table.Rows.RemoveAt(table.Rows.Count - 1);
            }
            return table;
        }

        public DataTable SalesCostSummary(IDataSource source, DateTime start, DateTime expire, string branch_no)
        {
            // Profit is summed amount minus summed cost. The left join keeps sales whose item is
            // missing from goods, with a null barcode and name.
            return Query(source, "select f.item_no, g.barcode, g.item_name, sum(f.qty) as qty, sum(f.amount) as amount, sum(f.cost) as cost, sum(f.amount) - sum(f.cost) as profit from sale_flow f left join goods g on g.item_no = f.item_no where "
                + Range + " group by f.item_no, g.barcode, g.item_name order by f.item_no", start, expire, branch_no);
        }

        public DataTable QueryBarcodeSalesSum(IDataSource source, DateTime start, DateTime expire, string barcode, string branch_no)
        {
            // An empty barcode drops the filter and totals every barcode. The inner join drops
            // sales whose item is not in goods.
            return Query(source, "select g.barcode, g.item_name, sum(f.qty) as qty, sum(f.amount) as amount from sale_flow f join goods g on g.item_no = f.item_no where "
                + Range + (string.IsNullOrEmpty(barcode) ? "" : " and g.barcode = @barcode") + " group by g.barcode, g.item_name order by g.barcode", start, expire, branch_no, barcode);
        }

        public DataTable TopSales(IDataSource source, DateTime start, DateTime expire, string sup_no, string branch_no, int number)
        {
            // Ranked by total quantity descending, with item number breaking ties, before the cut
            // keeps the first number rows.
            return Cut(Query(source, "select f.item_no, g.barcode, g.item_name, sum(f.qty) as qty, sum(f.amount) as amount from sale_flow f join goods g on g.item_no = f.item_no where "
                + Range + (string.IsNullOrEmpty(sup_no) ? "" : " and g.sup_no = @sup_no") + " group by f.item_no, g.barcode, g.item_name order by sum(f.qty) desc, f.item_no", start, expire, branch_no, null, sup_no), number);
        }

        public DataTable UnSalable(IDataSource source, DateTime start, DateTime expire, string sup_no, string branch_no, int number)
        {
            // Starts from goods, so items with no sales in the range appear with quantity and
            // amount 0. They sort first, ascending, before the cut. The supplier filter applies to
            // goods, not to the sales subquery.
            return Cut(Query(source, "select g.item_no, g.barcode, g.item_name, COALESCE(s.qty, 0) as qty, COALESCE(s.amount, 0) as amount from goods g left join (select f.item_no, sum(f.qty) as qty, sum(f.amount) as amount from sale_flow f where "
                + Range + " group by f.item_no) s on s.item_no = g.item_no" + (string.IsNullOrEmpty(sup_no) ? "" : " where g.sup_no = @sup_no") + " order by COALESCE(s.qty, 0), g.item_no", start, expire, branch_no, null, sup_no), number);
        }

        public DataTable QueryClassifySaleSum(IDataSource source, DateTime start, DateTime expire, string branch_no)
        {
            // A class_no missing from classify still forms a group, with a null class_name.
            return Query(source, "select g.class_no, c.class_name, sum(f.qty) as qty, sum(f.amount) as amount from sale_flow f join goods g on g.item_no = f.item_no left join classify c on c.class_no = g.class_no where "
                + Range + " group by g.class_no, c.class_name order by g.class_no", start, expire, branch_no);
        }
    }
}
