/*
 * Sales report tests over a fixed set of sale and payment rows. Every call defaults to branch 01
 * and a one-month range. Each test checks rows flattened to chosen fields, so the expected strings
 * are sums traced from the seed data: the November sale T3 and branch 02's sale T4 always fall
 * outside.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DataController.Tests
{
    public class ReportTests : ServiceTest
    {
        public ReportTests() : base("reporttest")
        {
            Exec("insert into classify(class_no, class_name) values('01', '水果'), ('02', '蔬菜')");
            // 000003 is never sold; it exists so unsold items can be checked.
            Exec("insert into goods(item_no, barcode, item_name, class_no, sup_no) values('000001', '6901', '苹果', '01', 'S1'), ('000002', '6902', '白菜', '02', 'S2'), ('000003', '6903', '桃', '01', 'S1')");
            // Each tuple is flow, branch, time, item, quantity, amount and cost. Flow T1 holds two
            // lines.
            foreach (var (flow, branch, date, item, qty, amount, cost) in new[]
            {
                ("T1", "01", new DateTime(2026, 12, 1, 10, 0, 0), "000001", 2, 10, 6),
                ("T1", "01", new DateTime(2026, 12, 1, 10, 0, 0), "000002", 1, 8, 5),
                ("T2", "01", new DateTime(2026, 12, 2, 11, 0, 0), "000001", 3, 15, 9),
                ("T5", "01", new DateTime(2026, 12, 2, 18, 0, 0), "000002", 1, 5, 3),
                ("T3", "01", new DateTime(2026, 11, 20, 9, 0, 0), "000002", 9, 72, 45),
                ("T4", "02", new DateTime(2026, 12, 1, 9, 0, 0), "000002", 5, 40, 25),
            })
            {
                // amount / qty is integer division, and every seeded pair divides exactly: for
                // example, 10 / 2 gives price 5.
                Exec("insert into sale_flow(flow_no, branch_no, oper_date, item_no, qty, price, amount, cost) values(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", flow, branch, date, item, qty, amount / qty, amount, cost);
                // One pay row is written per sale line, so T1 gets two cash rows, 10 and 8. T5 is
                // the only row for cashier 1002, paid by WeChat.
                Exec("insert into pay_flow(flow_no, branch_no, oper_date, cashier, pay_way, amount) values(@p0, @p1, @p2, @p3, @p4, @p5)", flow, branch, date, flow == "T5" ? "1002" : "1001", flow == "T5" ? "微信" : "现金", amount);
            }
        }

        JToken Report(string route, JObject body = null)
        {
            var request = new JObject { { "branch_no", "01" }, { "start_time", "2026-12-01" }, { "expire_time", "2026-12-31" } };
            // The test's own fields are merged over the defaults, so a body can replace branch or
            // range or add filters.
            request.Merge(body);
            var result = Post("DataServer/report/" + route, request);
            Assert.Equal("SUCCESS", (string)result["result_code"]);
            return result["resp_data"];
        }

        /// <summary>
        /// Numbers are formatted with "0.##", so 10.00 prints as "10".
        /// </summary>
        static string[] Rows(JToken rows, params string[] fields) => rows.Select(x => string.Join(",", fields.Select(f => x[f].Type == JTokenType.String ? (string)x[f] : ((decimal)x[f]).ToString("0.##")))).ToArray();

        [Fact]
        public void SaleCostReportSumsEachItemInRange()
        {
            // 000001: T1 gives 2/10/6 and T2 gives 3/15/9, totalling 5, 25 and 15, with profit 10.
            // 000002: T1 gives 1/8/5 and T5 gives 1/5/3, totalling 2, 13 and 8, with profit 5.
            Assert.Equal(new[] { "000001,5,25,15,10", "000002,2,13,8,5" }, Rows(Report("GetSaleCostReport"), "item_no", "qty", "amount", "cost", "profit"));
            Assert.Equal("开始时间不能为空", (string)Post("DataServer/report/GetSaleCostReport", new JObject { { "branch_no", "01" }, { "expire_time", "2026-12-31" } })["return_msg"]);
        }

        [Fact]
        public void CustomerSaleAnalysisCountsTicketsPerDay()
        {
            // On the first day only T1 sells, giving 10 + 8 = 18 from one ticket. On the second
            // day T2 and T5 give 15 + 5 = 20 over two tickets, averaging 10.
            Assert.Equal(new[] { "2026-12-01,1,18,18", "2026-12-02,2,20,10" }, Rows(Report("GetCustomerSaleAnalysis"), "day", "ticket_count", "amount", "average"));
        }

        [Fact]
        public void CashierReportSumsEachCashierAndPayWay()
        {
            // pay_count counts pay rows, not tickets: cashier 1001 has three rows (10, 8, 15)
            // totalling 33 from only two tickets.
            Assert.Equal(new[] { "1001,现金,3,33", "1002,微信,1,5" }, Rows(Report("GetCashierReport"), "cashier", "pay_way", "pay_count", "amount"));
        }

        [Fact]
        public void SalesOfAllOrOneBarcode()
        {
            Assert.Equal(new[] { "6901,5,25", "6902,2,13" }, Rows(Report("QuerySales"), "barcode", "qty", "amount"));
            Assert.Equal(new[] { "6902,2,13" }, Rows(Report("QuerySales", new JObject { { "barcode", "6902" } }), "barcode", "qty", "amount"));
        }

        [Fact]
        public void TopSalesByQtyLimitedToNumber()
        {
            Assert.Equal(new[] { "000001,5", "000002,2" }, Rows(Report("QueryTopSales"), "item_no", "qty"));
            // number limits the rows to the top sellers by quantity.
            Assert.Equal(new[] { "000001,5" }, Rows(Report("QueryTopSales", new JObject { { "number", "1" } }), "item_no", "qty"));
            // Supplier S2 supplies only 000002.
            Assert.Equal(new[] { "000002,2" }, Rows(Report("QueryTopSales", new JObject { { "sup_no", "S2" } }), "item_no", "qty"));
        }

        [Fact]
        public void ClassifySalesSumsEachCategory()
        {
            // Only 000001 sold in category 01, and only 000002 in category 02.
            Assert.Equal(new[] { "01,水果,5,25", "02,蔬菜,2,13" }, Rows(Report("QueryClassifySales"), "class_no", "class_name", "qty", "amount"));
        }

        [Fact]
        public void UnsalableCountsUnsoldItemsAsZero()
        {
            // Rows run from the lowest quantity up, with 000003 included at 0. number 2 stops
            // after 000002, and supplier S1 narrows the list to 000003 and 000001.
            Assert.Equal(new[] { "000003,0", "000002,2" }, Rows(Report("QueryDescSales", new JObject { { "number", "2" } }), "item_no", "qty"));
            Assert.Equal(new[] { "000003,0", "000001,5" }, Rows(Report("QueryDescSales", new JObject { { "sup_no", "S1" } }), "item_no", "qty"));
        }
    }
}
