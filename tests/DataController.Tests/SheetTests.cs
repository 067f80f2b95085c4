/*
 * Exercises the branch, sheet and stock routes against a seeded database with two branches (01 is
 * the default), two goods and 10 units of 000001 in branch 01. Tests post JSON through the
 * inherited Post and check the answer. They then read stock back through the QueryStockNumber
 * route, stored prices straight from sheet_detail, and the text files the server writes under
 * Cache, one folder per account id.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DataController.Tests
{
    public class SheetTests : ServiceTest
    {
        /// <summary>
        /// Holds one folder per account. A001 belongs to the default "all" token and B002 to
        /// "none".
        /// </summary>
        static readonly string Cache = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache");

        public SheetTests() : base("sheettest")
        {
            Exec("insert into branch(branch_no, branch_name, default_flag) values('01', '总店', '1')");
            Exec("insert into branch(branch_no, branch_name, default_flag) values('02', '分店', '0')");
            Exec("insert into goods(item_no, barcode, item_name) values('000001', '6901', '苹果')");
            Exec("insert into goods(item_no, barcode, item_name) values('000002', '6902', '梨')");
            Exec("insert into stock(branch_no, item_no, stock_qty) values('01', '000001', 10)");
        }

        /// <summary>
        /// Builds two detail rows: a fixed 6901 row (qty 4, price 2.5) and a second row whose price
        /// of 3 sits under priceName. Purchase sheets send in_price and return sheets send
        /// out_price.
        /// </summary>
        static JArray Detail(string barcode, decimal qty, string priceName = "in_price") => new JArray(
            new JObject { { "barcode", "6901" }, { "qty", 4 }, { "price", 2.5 } },
            new JObject { { "barcode", barcode }, { "qty", qty }, { priceName, 3 } });

        /// <summary>
        /// Orders by barcode, so the 6901 row comes first.
        /// </summary>
        static decimal[] Prices(string sheet_no) => Query("select price from sheet_detail where sheet_no = @p0 order by barcode", sheet_no).Rows.Cast<DataRow>().Select(row => Convert.ToDecimal(row[0])).ToArray();

        /// <summary>
        /// Stock of branch 01 in the order the server answers it. With only the seed this is a
        /// single value, 10.
        /// </summary>
        decimal[] Stock()
        {
            var rows = Post("DataServer/report/QueryStockNumber", new JObject { { "branch_no", "01" } })["resp_data"];
            return rows.Select(x => (decimal)x["stock_qty"]).ToArray();
        }

        [Fact]
        public void BranchesAndDefaultBranch()
        {
            // Branch 01 is the one seeded with default_flag '1'.
            Assert.Equal("01", (string)Post("DataServer/common/DefaultBranchNo", new JObject())["resp_data"]);
            var branches = Post("DataServer/common/GetBranchList", new JObject())["resp_data"];
            Assert.Equal(new[] { "01", "02" }, branches.Select(x => (string)x["branch_no"]));
        }

        [Fact]
        public void SheetsStoreAndChangeStock()
        {
            // Adds 4 of 6901 and 6 of 6902. Stock goes from 10 to 14, and 6902, which had no stock
            // row, shows 6.
            var sheet = new JObject { { "branch_no", "01" }, { "sup_no", "S1" }, { "oper_no", "1001" }, { "sheet_no", "PI0001" }, { "detail", Detail("6902", 6) } };
            var result = Post("DataServer/sheet/insheet", sheet);
            Assert.Equal(new[] { "SUCCESS", "SUCCESS", "PI0001" }, new[] { result["return_code"], result["result_code"], result["resp_data"] }.Select(x => (string)x));
            Assert.Equal(new[] { 14m, 6m }, Stock());
            Assert.Equal(new[] { 2.5m, 3m }, Prices("PI0001"));
            Assert.Equal("6901,4,2.5" + Environment.NewLine + "6902,6,3" + Environment.NewLine, File.ReadAllText(Path.Combine(Cache, "A001", "进货入库单detail.txt")));
            Assert.Contains("PI0001", File.ReadAllText(Path.Combine(Cache, "A001", "进货入库单.txt")));

            // With an empty sheet_no the server assigns a number with the RO prefix. The return
            // takes 4 and 1 back out, leaving 10 and 5, and the out_price of 3 is stored as the
            // price.
            sheet["sheet_no"] = "";
            sheet["detail"] = Detail("6902", 1, "out_price");
            string returned = (string)Post("DataServer/sheet/OutSheet", sheet)["resp_data"];
            Assert.StartsWith("RO", returned);
            Assert.Equal(new[] { 10m, 5m }, Stock());
            Assert.Equal(new[] { 2.5m, 3m }, Prices(returned));
            Assert.True(File.Exists(Path.Combine(Cache, "A001", "退货单Detail.txt")));

            // A stock check sets stock to the counted quantities instead of adding them, so 10 and
            // 5 become 4 and 1.
            sheet["sheet_no"] = "CR0001";
            Assert.Equal("CR0001", (string)Post("DataServer/sheet/CheckSheet", sheet)["resp_data"]);
            Assert.Equal(new[] { 4m, 1m }, Stock());
            Assert.True(File.Exists(Path.Combine(Cache, "A001", "盘点单detail.txt")));
        }

        [Fact]
        public void RefusedOrFailedSheetsLeaveStockAlone()
        {
            // Token "none" holds no permissions, so each sheet route must fail and no cache folder
            // may appear for B002.
            foreach (var route in new[] { "insheet", "OutSheet", "CheckSheet" })
            {
                var refused = Post("DataServer/sheet/" + route, new JObject { { "access_token", "none" }, { "branch_no", "01" }, { "detail", Detail("6902", 1) } });
                Assert.Equal("FAIL", (string)refused["return_code"]);
            }
            Assert.False(Directory.Exists(Path.Combine(Cache, "B002")));
            // Barcode 0000 is not in goods. The whole sheet fails, so even the valid 6901 row
            // leaves stock at 10.
            var unknown = Post("DataServer/sheet/insheet", new JObject { { "branch_no", "01" }, { "sheet_no", "PI0002" }, { "detail", Detail("0000", 1) } });
            Assert.Equal("FAIL", (string)unknown["result_code"]);
            Assert.Equal(new[] { 10m }, Stock());
        }

        [Fact]
        public void HandheldAndLabelSheetsAnswerTheirNumber()
        {
            // These routes answer an object holding the generated number and a state, not a bare
            // string.
            foreach (var (route, kind) in new[] { ("DataServer/sheet/SyncPDA", "PD"), ("DataServer/sheet/LabelSheet", "LP") })
            {
                var data = Post(route, new JObject { { "detail", Detail("6902", 1) } })["resp_data"];
                Assert.StartsWith(kind, (string)data["sheet_no"]);
                Assert.Equal("OK", (string)data["state"]);
            }
            var special = Post("DataServer/v1/Special/Generate", new JObject { { "detail", Detail("6902", 1) } });
            Assert.Equal("SUCCESS", (string)special["result_code"]);
            Assert.StartsWith("LP", (string)special["resp_data"]);
        }

        [Fact]
        public void StockNumberOfBranchOrBarcode()
        {
            // Adds a second stock row so the barcode filter has a row to exclude.
            Exec("insert into stock(branch_no, item_no, stock_qty) values('01', '000002', 3)");
            var one = Post("DataServer/report/QueryStockNumber", new JObject { { "branch_no", "01" }, { "barcode", "6902" } })["resp_data"];
            Assert.Equal("000002", (string)one.Single()["item_no"]);
            Assert.Equal(new[] { 10m, 3m }, Stock());
            // A body without branch_no is rejected with this message.
            Assert.Equal("仓库号不能为空", (string)Post("DataServer/report/QueryStockNumber", new JObject())["return_msg"]);
        }
    }
}
