/*
 * Checks the supplier, classify and scale routes against a seeded scaletest database. Scales 1 and
 * 2 belong to branch 01 and scale 3 to branch 02. The goods carry weight_flag 1, 2 and 0, which
 * makes the scale filtering and price conversion visible. Transfers are checked through the
 * Scales/{scale_no}.json files the server writes.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RENVILIN.eProgram.Service.DataController;
using Xunit;

namespace DataController.Tests
{
    public class SupplierScaleTests : ServiceTest
    {
        public SupplierScaleTests() : base("scaletest")
        {
            Exec("insert into supplier(sup_no, sup_name) values('S1', '鲜果行'), ('S2', '菜园')");
            Exec("insert into classify(class_no, class_name) values('01', '水果'), ('02', '蔬菜')");
            Exec("insert into scale(scale_no, scale_name, scale_ip, scale_port, scale_type, branch_no) values('1', '一号秤', '127.0.0.1', '3001', 'TM', '01'), ('2', '二号秤', '127.0.0.2', '3001', 'TM', '01'), ('3', '分店秤', '127.0.0.3', '3001', 'TM', '02')");
            Exec("insert into goods(item_no, barcode, item_name, sale_price, weight_flag, life_day, open_price) values('000001', '6901', '苹果', 12.5, '1', 7, '0'), ('000002', '6902', '面包', 4, '2', 3, '1'), ('000003', '6903', '可乐', 3, '0', 365, '0')");
        }

        [Fact]
        public void SupplierQueryAndList()
        {
            Assert.Equal("菜园", (string)Post("DataServer/supplier/query", new JObject { { "supplier_no", "S2" } })["resp_data"].Single()["sup_name"]);
            Assert.Equal(new[] { "S1", "S2" }, Post("DataServer/supplier/List", new JObject())["resp_data"].Select(x => (string)x["sup_no"]));
        }

        [Fact]
        public void ClassifyList()
        {
            Assert.Equal(new[] { "01:水果", "02:蔬菜" }, Post("DataServer/classify/List", new JObject())["resp_data"].Select(x => x["class_no"] + ":" + x["class_name"]));
        }

        [Fact]
        public void ScalesAndScaleGoodsOfBranch()
        {
            // Scale 3 belongs to branch 02 and is not listed.
            Assert.Equal(new[] { "1", "2" }, Post("Scale/GetScaleList", new JObject { { "branch_no", "01" } })["resp_data"].Select(x => (string)x["scale_no"]));
            // 6903, with weight_flag 0, is left out. 6901 and 6902 keep sale_price, weight_flag,
            // life_day and open_price as seeded.
            var goods = Post("Scale/GetScaleItem", new JObject { { "branch_no", "01" } })["resp_data"];
            Assert.Equal(new[] { "6901,12.5,1,7,0", "6902,4,2,3,1" }, goods.Select(x => string.Join(",", x["barcode"], x["sale_price"], x["weight_flag"], x["life_day"], x["open_price"])));
            Assert.Equal("仓库号不能为空", (string)Post("Scale/GetScaleItem", new JObject { { "branch_no", "" } })["return_msg"]);
        }

        [Fact]
        public void TransferSendsScaleGoodsToEachScale()
        {
            // This setting is static and outlives the test. Tests in the assembly run one at a
            // time.
            Configure.TranferSacleUnit = true;
            var scales = Post("Scale/GetScaleList", new JObject { { "branch_no", "01" } })["resp_data"];
            // The list answer is passed back as the scales to load, and each of them reports state
            // Succeed.
            var result = Post("Scale/TransferScaleAsync", new JObject { { "branch_no", "01" }, { "scales", scales } })["resp_data"];
            Assert.Equal(new[] { "1,一号秤,127.0.0.1", "2,二号秤,127.0.0.2" }, result.Select(x => string.Join(",", x["scale_no"], x["scale_name"], x["scale_ip"])));
            Assert.All(result, x => Assert.Equal("Succeed", (string)x["state"]));
            foreach (var scale_no in new[] { "1", "2" })
            {
                // With the setting on, weighed 6901 (weight_flag 1) goes out at 25.0, twice its
                // 12.5 sale_price, with by_count 0. Counted 6902 (weight_flag 2) keeps 4 with
                // by_count 1.
                var plus = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scales", scale_no + ".json")));
                Assert.Equal(new[] { "6901,25.0,0,苹果", "6902,4,1,面包" }, plus.Select(x => string.Join(",", x["plu_no"], x["unit_price"], x["by_count"], x["plu_description"])));
            }
            // With the setting off, 6901 goes out at its sale_price of 12.5 unchanged.
            Configure.TranferSacleUnit = false;
            Post("Scale/TransferScaleAsync", new JObject { { "branch_no", "01" }, { "scales", scales } });
            Assert.Equal("12.5", (string)JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scales", "1.json")))[0]["unit_price"]);
            // An empty scales array is rejected with this message.
            Assert.Equal("秤数据不能为空", (string)Post("Scale/TransferScaleAsync", new JObject { { "branch_no", "01" }, { "scales", new JArray() } })["return_msg"]);
        }
    }
}
