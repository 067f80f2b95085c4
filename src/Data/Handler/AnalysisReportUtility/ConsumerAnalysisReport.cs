/*
 * Builds a per-day customer traffic summary for one branch and time range. Sale flow lines are
 * fetched through SaleReport.Query with its shared Range filter and grouped by calendar date. Each
 * day becomes an object with ticket count, total amount and average per ticket, ordered by day.
 */
using System;
using System.Data;
using System.Linq;
using RENVILIN.Data.Handler.SaleReportUtility;

namespace RENVILIN.Data.Handler.AnalysisReportUtility
{
    public interface IConsumerAnalysisReport
    {
        object GetTransactionSummary(IDataSource source, DateTime start, DateTime expire, string branch_no);
    }

    public class ConsumerAnalysisReport : IConsumerAnalysisReport
    {
        /// <summary>
        /// 客流分析：按天统计小票数、销售金额与客单价
        /// </summary>
        public object GetTransactionSummary(IDataSource source, DateTime start, DateTime expire, string branch_no)
        {
            var lines = SaleReport.Query(source, "select f.flow_no, f.oper_date, f.amount from sale_flow f where " + SaleReport.Range, start, expire, branch_no).Rows.Cast<DataRow>();
            return lines.GroupBy(x => Convert.ToDateTime(x["oper_date"]).Date).OrderBy(x => x.Key).Select(day =>
            {
                // A ticket is a distinct flow_no, so three lines sharing one flow_no count once.
                // Each day group has at least one row, so tickets is never 0. For example, amount
                // 90 over 3 tickets gives an average of 30.00.
                int tickets = day.Select(x => x["flow_no"]).Distinct().Count();
                decimal amount = day.Sum(x => Convert.ToDecimal(x["amount"]));
                return new { day = day.Key.ToString("yyyy-MM-dd"), ticket_count = tickets, amount, average = Math.Round(amount / tickets, 2) };
            }).ToList();
        }
    }
}
