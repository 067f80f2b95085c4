/*
 * Summarizes pay_flow for one branch per cashier and payment method: number of payments and summed
 * amount, ordered by cashier and then method.
 */
using System.Data;

namespace RENVILIN.Data.Handler.PayReportUtility
{
    public interface IPayReport
    {
        DataTable GetCashierReport(IDataSource source, string start, string expire, string branch_no);
    }

    public class PayReport : IPayReport
    {
        /// <summary>
        /// 收银员收款汇总：每个收银员、每种付款方式的笔数与金额
        /// </summary>
        public DataTable GetCashierReport(IDataSource source, string start, string expire, string branch_no)
        {
            source.CommandText = "select cashier, pay_way, count(*) as pay_count, sum(amount) as amount from pay_flow where branch_no = @branch_no and oper_date >= @start and oper_date <= @expire group by cashier, pay_way order by cashier, pay_way";
            source.AddParameter("@branch_no", branch_no);
            // start and expire are strings bound as given, and both ends are inclusive, so their
            // format must compare correctly against oper_date.
            source.AddParameter("@start", start);
            source.AddParameter("@expire", expire);
            return source.ExecuteDataTable();
        }
    }
}
