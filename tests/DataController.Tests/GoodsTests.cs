/*
 * Goods service tests on a database seeded with supplier S1, ware 000007 with barcode 6901 at sale
 * price 5 and cost 3, and 12 in stock at branch 01. The tests cover key number generation,
 * insertion with duplicate checks, stock listing, field hiding by permission and partial
 * modification. Each result is read back through the query action.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DataController.Tests
{
    public class GoodsTests : ServiceTest
    {
        public GoodsTests() : base("goodstest", "010103")
        {
            Exec("insert into supplier(sup_no, sup_name) values('S1', '鲜果行')");
            Exec("insert into goods(item_no, barcode, item_name, class_no, sup_no, in_price, sale_price) values('000007', '6901', '苹果', '01', 'S1', 3, 5)");
            Exec("insert into stock(branch_no, item_no, stock_qty) values('01', '000007', 12)");
        }

        /// <summary>
        /// Wraps the given wares in a JSON array for the items field.
        /// </summary>
        static JArray Wares(params JObject[] wares) => new JArray(wares.Cast<object>().ToArray());

        [Fact]
        public void GenerateKeyNoGivesDistinctNewNumbers()
        {
            // New numbers continue from the highest existing item_no, zero-padded to six digits:
            // after 000007, the two wares get 000008 and 000009.
            var result = Post("DataServer/Goods/GenerateKeyNo", new JObject { { "items", Wares(new JObject { { "barcode", "A" } }, new JObject { { "barcode", "B" } }) } });
            // items comes back as JSON text rather than an array, so it is parsed again.
            var items = JArray.Parse((string)result["resp_data"]["items"]);
            Assert.Equal(new[] { "000008", "000009" }, items.Select(x => (string)x["item_no"]));
            // An empty token_type is rejected, and the message names that field.
            var noType = Post("DataServer/Goods/GenerateKeyNo", new JObject { { "token_type", "" }, { "items", new JArray() } });
            Assert.Contains("token_type", (string)noType["return_msg"]);
        }

        [Fact]
        public void InsertItemStoresNewWaresAndRefusesDuplicates()
        {
            // Each ware gets its own result, in order. The first has no item_no and is given
            // 000008, the second keeps 100, the third reuses barcode 6901 and the fourth reuses
            // item_no 000007.
            var result = Post("DataServer/Goods/InsertItem", new JObject { { "items", Wares(
                new JObject { { "barcode", "6902" }, { "item_name", "梨" } },
                new JObject { { "item_no", "100" }, { "barcode", "6903" }, { "item_name", "桃" } },
                new JObject { { "item_no", "200" }, { "barcode", "6901" } },
                new JObject { { "item_no", "000007" }, { "barcode", "6909" } }) } });
            Assert.Equal(new[] { "SUCCESS", "SUCCESS", "FAIL", "FAIL" }, result["resp_data"].Select(x => (string)x["state"]));
            Assert.Equal("商品条码已经存在", (string)result["resp_data"][2]["message"]);
            Assert.Equal("商品货号已经存在", (string)result["resp_data"][3]["message"]);
            // The barcode filter matches part of a barcode, so "690" finds every stored ware. The
            // two failed wares are absent, and 000008 proves that the first ware was numbered.
            var found = Post("DataServer/Goods/query", new JObject { { "barcode", "690" }, { "branch_no", "01" } })["resp_data"];
            Assert.Equal(new[] { "000007", "000008", "100" }, found.Select(x => (string)x["item_no"]));
        }

        [Fact]
        public void ListAndItemCacheGiveStockOfTheBranch()
        {
            // 000008 has no stock row, so it must list with stock 0 rather than be left out.
            Exec("insert into goods(item_no, barcode, item_name) values('000008', '6902', '梨')");
            // Both routes share the same output but reject an empty branch with different
            // messages.
            foreach (var (route, emptyMessage) in new[] { ("DataServer/Goods/list", "仓库号不能为空"), ("DataServer/Goods/GetItemCache", "仓库不能为空") })
            {
                var rows = Post(route, new JObject { { "branch_no", "01" } })["resp_data"];
                Assert.Equal(new[] { "000007:12", "000008:0" }, rows.Select(x => x["item_no"] + ":" + (decimal)x["stock_qty"]));
                Assert.Equal(emptyMessage, (string)Post(route, new JObject { { "branch_no", "" } })["return_msg"]);
            }
        }

        [Fact]
        public void QueryHidesFieldsWithoutPermission()
        {
            // With full rights, cost, class, supplier, the supplier name from the supplier table
            // and branch stock are all filled in.
            var full = Post("DataServer/Goods/query", new JObject { { "barcode", "6901" }, { "branch_no", "01" } })["resp_data"][0];
            Assert.Equal(new[] { "3", "01", "S1", "鲜果行", "12" }, new[] { full["in_price"], full["class_no"], full["sup_no"], full["sup_name"], full["stock_qty"] }.Select(x => (string)x));
            // The limited token blanks cost, class, supplier and supplier name to empty strings
            // but keeps the name. With token_type merchant, cost, class and supplier are blanked
            // as well.
            var hidden = Post("DataServer/Goods/query", new JObject { { "access_token", "limited" }, { "barcode", "6901" }, { "branch_no", "01" } })["resp_data"][0];
            Assert.Equal(new[] { "", "", "", "", "苹果" }, new[] { hidden["in_price"], hidden["class_no"], hidden["sup_no"], hidden["sup_name"], hidden["item_name"] }.Select(x => (string)x));
            var merchant = Post("DataServer/Goods/query", new JObject { { "access_token", "limited" }, { "token_type", "merchant" }, { "barcode", "6901" }, { "branch_no", "01" } })["resp_data"][0];
            Assert.Equal(new[] { "", "", "" }, new[] { merchant["in_price"], merchant["class_no"], merchant["sup_no"] }.Select(x => (string)x));
        }

        [Fact]
        public void ModifyItemChangesSentFieldsOnly()
        {
            // Only sale_price is sent. The unknown ware 999 fails on its own without stopping the
            // first.
            var result = Post("DataServer/Goods/ModifyItem", new JObject { { "branch_no", "01" }, { "items", Wares(
                new JObject { { "item_no", "000007" }, { "sale_price", "6.5" } },
                new JObject { { "item_no", "999" }, { "sale_price", "1" } }) } });
            Assert.Equal(new[] { "SUCCESS", "FAIL" }, result["resp_data"].Select(x => (string)x["state"]));
            var ware = Post("DataServer/Goods/query", new JObject { { "barcode", "6901" }, { "branch_no", "01" } })["resp_data"][0];
            // item_name keeps its seeded value, showing that fields left out of the request are
            // not overwritten.
            Assert.Equal(new[] { "6.5", "苹果" }, new[] { (string)ware["sale_price"], (string)ware["item_name"] });
        }
    }
}
