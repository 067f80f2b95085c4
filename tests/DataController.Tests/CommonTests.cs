/*
 * Service tests for actions with no data step, the transaction report, ping, environment setup and
 * the settings window. Each test posts JSON bodies to the routes and checks the codes and messages
 * in the returned envelope. Passing an access_token of "none" or "unknown" exercises the refusal
 * paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using RENVILIN.Data.Handler.TigerHandler;
using RENVILIN.eProgram.Service.DataController;
using Xunit;

namespace DataController.Tests
{
    public class CommonTests : ServiceTest
    {
        public CommonTests() : base("commontest") { }

        [Fact]
        public void TestRouteAnswers()
        {
            // The action returns a JSON string, so the raw body includes the quotes.
            Assert.Equal("\"test is ok\"", Client.GetStringAsync("DataServer/Goods/test").Result);
        }

        [Fact]
        public void TransactionReportChecksTicketAndToken()
        {
            Assert.Equal("SUCCESS", (string)Post("DataServer/report/TransactionReport", new JObject { { "ticket_no", "T1" } })["result_code"]);
            // Without ticket_no the request is rejected at the return_code level, and the message
            // names the TicketNo field.
            var noTicket = Post("DataServer/report/TransactionReport", new JObject());
            Assert.Equal("FAIL", (string)noTicket["return_code"]);
            Assert.Contains("TicketNo", (string)noTicket["return_msg"]);
            // An unknown token yields no account id, so the request fails with the message that
            // the user id could not be obtained.
            Assert.Equal("无法获取用户ID", (string)Post("DataServer/report/TransactionReport", new JObject { { "ticket_no", "T1" }, { "access_token", "unknown" } })["return_msg"]);
        }

        [Fact]
        public void PingMapsEachAddress()
        {
            // ip is an array; resp_data maps each address to whether it answered, and the loopback
            // address must answer true.
            var result = Post("DataServer/common/ping", new JObject { { "ip", new JArray("127.0.0.1") } });
            Assert.Equal("SUCCESS", (string)result["result_code"]);
            Assert.True((bool)result["resp_data"]["127.0.0.1"]);
            Assert.Equal("未授权电子秤传送", (string)Post("DataServer/common/ping", new JObject { { "access_token", "none" }, { "ip", new JArray("127.0.0.1") } })["return_msg"]);
        }

        [Fact]
        public void ActionsWithoutDataStepCheckTheirFields()
        {
            // Each case gives a route, a body that succeeds, the field to spoil, the expected
            // start of the rejection message, and the refusal message for token "none". A null
            // field skips the spoiled-field check.
            var cases = new[]
            {
                ("DataServer/classify/SmartDiscern", new JObject { { "online_classify_name", "水果" } }, "online_classify_name", "线上分类名称不能为空", "未授权查询商品类别信息"),
                ("DataServer/classify/query", new JObject { { "classify_no", "01" } }, "classify_no", "类别号不能为空", "请联系系统管理员授权查询数据功能"),
                ("DataServer/classify/create", new JObject { { "classify_no", "01" }, { "classify_name", "水果" } }, "classify_name", "类别名称不能为空", "请联系系统管理员授权同步数据功能"),
                ("DataServer/classify/sync", new JObject { { "classify_no", "01" }, { "offline_classify_no", "02" } }, "offline_classify_no", "线下类别号不能为空", "请联系系统管理员授权同步数据功能"),
                ("DataServer/v1/Special/List", new JObject { { "special_type", "1" } }, "special_type", "Input string was not in a correct format", "未授权查询特价单"),
                ("DataServer/v1/Special/query", new JObject { { "sheet_no", "S1" } }, null, null, "未授权查询特价单"),
            };
            foreach (var (route, body, field, fieldMessage, refused) in cases)
            {
                var ok = Post(route, body);
                Assert.Equal("SUCCESS", (string)ok["return_code"]);
                Assert.Equal("SUCCESS", (string)ok["result_code"]);
                if (field != null)
                {
                    // The spoiled copy is cloned before access_token is added to body below, so
                    // that check runs without the token.
                    var bad = (JObject)body.DeepClone();
                    // special_type is spoiled with "x" rather than emptied, because the List
                    // action parses it as a number and reports the parse failure's message.
                    bad[field] = route.EndsWith("List") ? "x" : "";
                    Assert.StartsWith(fieldMessage, (string)Post(route, bad)["return_msg"]);
                }
                body["access_token"] = "none";
                Assert.Equal(refused, (string)Post(route, body)["return_msg"]);
            }
        }

        [Fact]
        public void InitEnvCreatesMissingTablesAndKeepsData()
        {
            // Seeds one branch row first, so the test checks that InitEnv on an existing database
            // leaves that data in place.
            Exec("insert into branch(branch_no, branch_name, default_flag) values(@p0, @p1, '1')", "01", "总店");
            new TigerHandler().InitEnv("127.0.0.1", "sa", "", "commontest");
            foreach (var table in new[] { "branch", "classify", "supplier", "goods", "stock", "sheet_master", "sheet_detail", "sale_flow", "pay_flow", "scale", "coupons", "coupon_ticket" })
            {
                // count(*) comes back as a boxed integer of the provider's type, so
                // Convert.ToInt32 is used rather than a cast. Only branch should hold a row; every
                // other table must exist and be empty.
                Assert.Equal(table == "branch" ? 1 : 0, Convert.ToInt32(Query("select count(*) from " + table).Rows[0][0]));
            }
        }

        [Fact]
        public void SettingsWindowListsDatabasesAndSaves()
        {
            using (var form = new wSettings())
            {
                // Show plus DoEvents lets the form finish loading before its controls are filled
                // in.
                form.Show();
                Application.DoEvents();
                // Searches nested controls by name; Single fails the test if the name is missing
                // or appears twice.
                T Find<T>(string name) where T : Control => (T)form.Controls.Find(name, true).Single();
                Find<TextBox>("dataBaseAddress").Text = "127.0.0.1";
                Find<TextBox>("account").Text = "sa";
                Find<TextBox>("Passwrod").Text = "secret";
                var databases = Find<ComboBox>("DatabaseList");
                // Calls the private drop-down handler directly, as opening the list would. With
                // the stub data source, master lists the .db files in the Databases folder, which
                // is why commontest is expected.
                typeof(wSettings).GetMethod("DatabaseList_DropDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { databases, EventArgs.Empty });
                Assert.Contains("commontest", databases.Items.Cast<string>());
                databases.SelectedItem = "commontest";
                Find<ComboBox>("StatisticsReportDay").SelectedItem = "三个月";
                Find<CheckBox>("EnableGoods").Checked = true;
                Find<ComboBox>("SyncModel").SelectedItem = "覆盖模式";
                Find<Button>("Save").PerformClick();
            }
            // Checks the file that Save writes in the program folder; the check box is stored as
            // "True".
            string saved = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.ini"));
            foreach (var line in new[] { "databaseServerIp=127.0.0.1", "databaseUser=sa", "databasePassword=secret", "databaseName=commontest", "DataServerStatisticsReportDay=三个月", "EnableSyncGoods=True", "GoodsSyncModel=覆盖模式" })
            {
                Assert.Contains(line, saved);
            }
        }
    }
}
