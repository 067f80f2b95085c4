/*
 * Coupon service tests. A coupon is created, then changed, then tickets are issued for it, and
 * finally tickets are handed to accounts. After each step the List action's counts of issued and
 * obtained tickets are checked for coupons created within a date range.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DataController.Tests
{
    public class MembershipTests : ServiceTest
    {
        /// <summary>
        /// The route names below, including IssuseAsync, are used exactly as the service exposes
        /// them.
        /// </summary>
        const string Route = "DataServer/membership/common/";

        public MembershipTests() : base("membershiptest")
        {
            // Changes only the in-memory setting, without calling Save; merchant-created coupons
            // take this number as their creator.
            RENVILIN.eProgram.Settings.Configure.SaveSettings("mch_no", "M001", "商户号");
        }

        /// <summary>
        /// Coupon fields are nested under coupons; credence_info is an array.
        /// </summary>
        static JObject Coupon(string no, string name) => new JObject { { "coupons", new JObject { { "coupons_no", no }, { "coupons_name", name }, { "coupons_type", 1 }, { "amount", 5 }, { "credence_info", new JArray("vip") } } } };

        JToken List(DateTime start, DateTime end) => Post(Route + "List", new JObject { { "start_date", start.ToString("yyyy-MM-dd") }, { "end_date", end.ToString("yyyy-MM-dd") } })["resp_data"];

        /// <summary>
        /// Each row is flattened to coupon number, name, creator, issued count and obtained count.
        /// </summary>
        static string[] Rows(JToken rows) => rows.Select(x => string.Join(",", x["coupons_no"], x["coupons_name"], x["create_id"], x["issued"], x["obtained"])).ToArray();

        [Fact]
        public void GenerateStoresCouponWithItsCreator()
        {
            Assert.Equal("SUCCESS", (string)Post(Route + "Generate", Coupon("C1", "满减券"))["result_code"]);
            var merchant = Coupon("C2", "折扣券");
            merchant["token_type"] = "merchant";
            Assert.Equal("SUCCESS", (string)Post(Route + "Generate", merchant)["result_code"]);
            Assert.Equal("FAIL", (string)Post(Route + "Generate", Coupon("C1", "重复"))["result_code"]);
            // Without token_type the creator is A001; with merchant it is the configured M001. The
            // duplicate C1 was not stored.
            Assert.Equal(new[] { "C1,满减券,A001,0,0", "C2,折扣券,M001,0,0" }, Rows(List(DateTime.Today, DateTime.Today)));
            // A range ending the day before today excludes coupons created today.
            Assert.Empty(List(DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-1)));
        }

        [Fact]
        public void ModifyChangesTheCoupon()
        {
            Post(Route + "Generate", Coupon("C1", "满减券"));
            Assert.Equal("SUCCESS", (string)Post(Route + "Modify", Coupon("C1", "新名称"))["result_code"]);
            Assert.Equal("FAIL", (string)Post(Route + "Modify", Coupon("C9", "无此券"))["result_code"]);
            Assert.Equal(new[] { "C1,新名称,A001,0,0" }, Rows(List(DateTime.Today, DateTime.Today)));
        }

        [Fact]
        public void IssueMakesNumberedTickets()
        {
            Post(Route + "Generate", Coupon("C1", "满减券"));
            Assert.Equal("SUCCESS", (string)Post(Route + "IssuseAsync", new JObject { { "coupons_no", "C1" }, { "count", "3" } })["result_code"]);
            // A count that is not a number fails request checking (return_code). An unknown coupon
            // fails data processing instead (result_code).
            Assert.Equal("FAIL", (string)Post(Route + "IssuseAsync", new JObject { { "coupons_no", "C1" }, { "count", "x" } })["return_code"]);
            Assert.Equal("FAIL", (string)Post(Route + "IssuseAsync", new JObject { { "coupons_no", "C9" }, { "count", "1" } })["result_code"]);
            Assert.Equal(new[] { "C1,满减券,A001,3,0" }, Rows(List(DateTime.Today, DateTime.Today)));
        }

        [Fact]
        public void ObtainHandsOutIssuedTicketsOnly()
        {
            Post(Route + "Generate", Coupon("C1", "满减券"));
            Post(Route + "IssuseAsync", new JObject { { "coupons_no", "C1" }, { "count", "3" } });
            var receivers = new JArray(new JObject { { "account", "U1" }, { "count", 2 } }, new JObject { { "account", "U2" }, { "count", 2 } });
            // Three tickets exist while four are asked for, by U1 for two and U2 for two.
            var result = Post(Route + "obtain", new JObject { { "coupons_no", "C1" }, { "flow_no", "F1" }, { "account", receivers } });
            // Tickets are handed out in order, numbered as the coupon number plus a six-digit
            // sequence. U2's second request finds none left and fails with an empty ticket_no,
            // leaving obtained at 3.
            Assert.Equal(new[] { "U1,C1000001,SUCCESS", "U1,C1000002,SUCCESS", "U2,C1000003,SUCCESS", "U2,,FAIL" }, result["resp_data"].Select(x => string.Join(",", x["account"], x["ticket_no"], x["state"])));
            Assert.Equal(new[] { "C1,满减券,A001,3,3" }, Rows(List(DateTime.Today, DateTime.Today)));
            // A device token type is refused as an illegal token type.
            Assert.Equal("非法的令牌类型", (string)Post(Route + "obtain", new JObject { { "token_type", "device" }, { "coupons_no", "C1" }, { "account", receivers } })["return_msg"]);
        }
    }
}
