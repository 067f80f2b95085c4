/*
 * Manages electronic coupons. A MembershipCoupons instance defines a coupon kind and is inserted
 * or updated as one coupons row. Static methods issue serially numbered ticket rows for a kind,
 * list kinds with issued and claimed counts, and hand unclaimed tickets to accounts. Issuing and
 * batch claiming run their writes inside ExFunction.Transaction, so a failure partway leaves no
 * partial batch. Tickets start with no receiver and are claimed by setting receiver and the
 * related columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RENVILIN.Data.Handler.MembershipUtility
{
    /// <summary>
    /// 领取人及领取张数
    /// </summary>
    public class ObtainTicket
    {
        public string account;
        /// <summary>
        /// Number of tickets this account asks for; zero or a negative value requests none in
        /// BatchObtain.
        /// </summary>
        public int count;
    }

    /// <summary>
    /// 电子优惠券
    /// </summary>
    public class MembershipCoupons
    {
        public string coupons_no;
        public string coupons_name;
        public string coupons_desp;
        public int coupons_type;
        public int amount;
        public int credence;
        /// <summary>
        /// Stored as JSON text in a single column by AddParameters, as is condition_info.
        /// </summary>
        public List<string> credence_info;
        public int condition;
        public string condition_desp;
        public List<string> condition_info;
        public string oper_id;
        public string remark;
        public string create_id;
        public DateTime create_time;
        public DateTime oper_time;

        void AddParameters(IDataSource source)
        {
            // Binds every public field of this class as @fieldname, so adding a field adds a
            // parameter. List<string> values are serialized to JSON text; others are passed as
            // they are.
            foreach (var field in typeof(MembershipCoupons).GetFields())
            {
                object value = field.GetValue(this);
                source.AddParameter("@" + field.Name, value is List<string> ? JsonConvert.SerializeObject(value) : value);
            }
        }

        public void Generate(IDataSource source)
        {
            // A coupon number that already exists is rejected by throwing before any insert.
            if (ExFunction.Count(source, "coupons", "coupons_no", coupons_no) > 0)
            {
                throw new Exception("优惠券编码已经存在");
            }
            source.CommandText = "insert into coupons(coupons_no, coupons_name, coupons_desp, coupons_type, amount, credence, credence_info, condition, condition_desp, condition_info, oper_id, remark, create_id, create_time, oper_time) values(@coupons_no, @coupons_name, @coupons_desp, @coupons_type, @amount, @credence, @credence_info, @condition, @condition_desp, @condition_info, @oper_id, @remark, @create_id, @create_time, @oper_time)";
            AddParameters(source);
            source.ExecuteNonQuery();
        }

        public void Modify(IDataSource source)
        {
            source.CommandText = "update coupons set coupons_name = @coupons_name, coupons_desp = @coupons_desp, coupons_type = @coupons_type, amount = @amount, credence = @credence, credence_info = @credence_info, condition = @condition, condition_desp = @condition_desp, condition_info = @condition_info, oper_id = @oper_id, remark = @remark, oper_time = @oper_time where coupons_no = @coupons_no";
            AddParameters(source);
            // No updated row means no coupon has this coupons_no, which is raised as an exception.
            if (source.ExecuteNonQuery() == 0)
            {
                throw new Exception("优惠券不存在");
            }
        }

        /// <summary>
        /// 发行 count 张优惠券，券号为优惠券编码加 6 位流水号
        /// </summary>
        public static void Issue(IDataSource source, string oper_id, string coupons_no, int count, string remark)
        {
            if (ExFunction.Count(source, "coupons", "coupons_no", coupons_no) == 0)
            {
                throw new Exception("优惠券不存在");
            }
            // The serial continues from the count of tickets already present. With 5 issued and
            // count 3, the new numbers are coupons_no followed by 000006, 000007 and 000008.
            int issued = ExFunction.Count(source, "coupon_ticket", "coupons_no", coupons_no);
            ExFunction.Transaction(source, () =>
            {
                // A count of zero or less inserts nothing but still begins and commits a
                // transaction.
                for (int i = 1; i <= count; i++)
                {
                    source.CommandText = "insert into coupon_ticket(ticket_no, coupons_no, issue_id, issue_time, remark) values(@ticket_no, @coupons_no, @issue_id, @issue_time, @remark)";
                    source.AddParameter("@ticket_no", coupons_no + (issued + i).ToString("000000"));
                    source.AddParameter("@coupons_no", coupons_no);
                    source.AddParameter("@issue_id", oper_id);
                    // Each ticket reads DateTime.Now separately, so issue times within one batch
                    // can differ slightly.
                    source.AddParameter("@issue_time", DateTime.Now);
                    source.AddParameter("@remark", remark);
                    source.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// 创建日期在 start 至 end（含当天）之间的优惠券，带发行与领取张数
        /// </summary>
        public static DataTable ListCoupons(IDataSource source, DateTime start, DateTime end)
        {
            // issued counts all ticket rows of the coupon; obtained counts only those with a
            // receiver set.
            source.CommandText = "select c.coupons_no, c.coupons_name, c.coupons_desp, c.coupons_type, c.amount, c.condition_desp, c.create_id, c.create_time,"
                + " (select count(*) from coupon_ticket t where t.coupons_no = c.coupons_no) as issued,"
                + " (select count(*) from coupon_ticket t where t.coupons_no = c.coupons_no and t.receiver is not null) as obtained"
                + " from coupons c where c.create_time >= @start and c.create_time < @end order by c.create_time";
            source.AddParameter("@start", start.Date);
            // The end is made exclusive by adding one day to its date. Start day 1 and end day 3
            // therefore cover day 1 from midnight up to but not including day 4, whatever time of
            // day was passed.
            source.AddParameter("@end", end.Date.AddDays(1));
            return source.ExecuteDataTable();
        }

        /// <summary>
        /// 每个领取人按张数领取未被领取的券；券不够时该张记为 FAIL
        /// </summary>
        public static JArray BatchObtain(IDataSource source, string account, string coupons_no, string flow_id, List<ObtainTicket> tickets)
        {
            source.CommandText = "select ticket_no from coupon_ticket where coupons_no = @coupons_no and receiver is null order by ticket_no";
            source.AddParameter("@coupons_no", coupons_no);
            // Unclaimed ticket numbers are read once, before the transaction, in ticket_no order,
            // and handed out from this queue in that order.
            var free = new Queue<object>(source.ExecuteDataTable().Rows.Cast<DataRow>().Select(x => x[0]));
            var result = new JArray();
            ExFunction.Transaction(source, () =>
            {
                foreach (var ticket in tickets)
                {
                    for (int i = 0; i < ticket.count; i++)
                    {
                        // An empty queue adds a FAIL entry for each remaining requested ticket
                        // instead of stopping. An account asking for 3 when 1 is left gets one
                        // SUCCESS and two FAIL entries.
                        if (free.Count == 0)
                        {
                            result.Add(new JObject { { "account", ticket.account }, { "state", "FAIL" }, { "message", "优惠券已领完" } });
                            continue;
                        }
                        string ticket_no = (string)free.Dequeue();
                        // receiver is the account from the request list. obtain_account records
                        // the method's account argument, and flow_id records the same flow_id for
                        // every ticket in the batch.
                        source.CommandText = "update coupon_ticket set receiver = @receiver, obtain_account = @obtain_account, flow_id = @flow_id, obtain_time = @obtain_time where ticket_no = @ticket_no";
                        source.AddParameter("@receiver", ticket.account);
                        source.AddParameter("@obtain_account", account);
                        source.AddParameter("@flow_id", flow_id);
                        source.AddParameter("@obtain_time", DateTime.Now);
                        source.AddParameter("@ticket_no", ticket_no);
                        source.ExecuteNonQuery();
                        result.Add(new JObject { { "account", ticket.account }, { "ticket_no", ticket_no }, { "state", "SUCCESS" } });
                    }
                }
            });
            // Holds one entry per requested ticket, in request order. A database error rolls back
            // every claim and propagates, so no result is returned.
            return result;
        }
    }
}
