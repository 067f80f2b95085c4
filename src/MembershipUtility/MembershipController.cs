/*
 * Exposes five HTTP POST endpoints under DataServer/membership/common that create, modify, issue,
 * list and hand out coupons. Each action has two phases. First it parses the raw JSON body,
 * requires token_type and access_token, checks the same permission code through
 * Permission.VerifyPermissionAsync and reads its own fields; any failure there sets return_code to
 * FAIL and returns at once. Only after return_code is SUCCESS does it open a source from
 * Global.MsSqlConnect and call into MembershipCoupons, and that phase reports through result_code
 * and result_msg, so a caller has to check both codes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IKsPayBasic;
using RENVILIN.Data;
using RENVILIN.Data.Handler.MembershipUtility;
using RENVILIN.Data.Source;

namespace RENVILIN.eProgram.Service.DataController.MembershipUtility
{
    /// <summary>
    /// 优惠券
    /// </summary>
    [RoutePrefix("DataServer/membership/common")]
    public class MembershipController : ApiController
    {
        /// <summary>
        /// 【准备格式】创建优惠
        /// <code>
        /// - coupons: {
        /// coupons_no: string = "AG000801"; - 优惠券编码
        /// coupons_name: string = "AG000801"; - 优惠券名称
        /// coupons_desp: string = "AG000801"; - 优惠券描述
        /// coupons_type: int = "AG000801"; - 优惠类型
        /// amount: int = "80"; - 优惠数量
        /// credence: int = "80"; - 优惠凭证
        /// credence_info: List&lt;string&gt; = "AG000801"; - 凭证信息
        /// condition: int = "AG000801"; - 使用条件
        /// condition_desp: string = "AG000801"; - 使用条件描述
        /// condition_info: List&lt;string&gt; = "AG000801"; - 使用条件信息
        /// oper_id: string = ""; - 操作员
        /// remark: string = "AG000801"; - 备注
        /// }
        /// </code>
        /// </summary>
        [HttpPost]
        [Route("Generate")]
        public async Task<CommonResult> Generate()
        {
            // The result is filled in two stages: return_code and return_msg describe reading the
            // request, while result_code, result_msg and resp_data describe the database work.
            CommonResult result = new CommonResult();

            MembershipCoupons coupons;

            // 读取提交参数
            try
            {
                // The body is read synchronously through .Result and parsed as a single JSON
                // object; a body that is not a JSON object throws here and comes back as
                // return_code FAIL with the parser's message.
                var body = JObject.Parse(this.Request.Content.ReadAsStringAsync().Result);
                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");
                if (string.IsNullOrEmpty(token_type)) throw new ArgumentNullException("token_type");
                if (string.IsNullOrEmpty(access_token)) throw new ArgumentNullException("access_token");

                // A false permission check is turned into an exception so that the shared catch
                // reports it like any other request error.
                if (!await RENVILIN.eProgram.Settings.Permission.VerifyPermissionAsync(access_token, "040502")) throw new Exception("请联系管理员授权");


                // coupons comes back from JsonString as text, which is then deserialized into
                // MembershipCoupons using the field names shown in the summary format.
                var coupons_json = CommonHandler.JsonString(body, "coupons");
                coupons = JsonConvert.DeserializeObject<MembershipCoupons>(coupons_json);

                // The creator id depends on the token: an account token is resolved to its account
                // id and a merchant token uses the configured merchant number; for any other
                // token_type, the create_id from the posted JSON is kept.
                switch (token_type)
                {
                    case "account":
                        coupons.create_id = await RENVILIN.eProgram.Settings.Permission.GetAccountIdAsync(access_token);
                        break;
                    case "merchant":
                        coupons.create_id = Settings.Configure.mch_no;
                        break;
                }

                // The operator is set to the creator, and both timestamps take one DateTime.Now
                // value, so create_time and oper_time are identical on creation.
                coupons.oper_id = coupons.create_id;
                coupons.create_time = coupons.oper_time = DateTime.Now;
            }
            catch (Exception e)
            {
                result.return_code = "FAIL";
                result.return_msg = e.Message;
                return result;
            }
            // SUCCESS here only means the request was accepted; the save below reports its outcome
            // separately through result_code.
            result.return_code = "SUCCESS";

            // 保存数据
            try
            {
                // The using block disposes the source as soon as Generate returns or throws,
                // before the response object is built.
                using (var Source = Global.MsSqlConnect())
                {
                    coupons.Generate(Source);
                }

                // The response echoes coupons_no and coupons_name as they stand on the object
                // after Generate has run.
                result.resp_data = new JObject
                {
                    { "state", "OK" },
                    { "message", "创建优惠券成功" },
                    { "coupons_no", coupons.coupons_no },
                    { "coupons_name", coupons.coupons_name }
                };
            }
            catch (Exception e)
            {
                result.result_code = "FAIL";
                // The inner exception's message, if there is one, is appended directly with no
                // separator; when there is none, the null-conditional adds nothing.
                result.result_msg = e.Message + e.InnerException?.Message;
                return result;
            }
            result.result_code = "SUCCESS";

            return result;
        }

        /// <summary>
        /// 【准备格式】修改优惠
        /// <code>
        /// - coupons: {
        /// coupons_no: string = "AG000801"; - 优惠券编码
        /// coupons_name: string = "AG000801"; - 优惠券名称
        /// coupons_desp: string = "AG000801"; - 优惠券描述
        /// coupons_type: int = "AG000801"; - 优惠类型
        /// amount: int = "80"; - 优惠数量
        /// credence: int = "80"; - 优惠凭证
        /// credence_info: List&lt;string&gt; = "AG000801"; - 凭证信息
        /// condition: int = "AG000801"; - 使用条件
        /// condition_desp: string = "AG000801"; - 使用条件描述
        /// condition_info: List&lt;string&gt; = "AG000801"; - 使用条件信息
        /// oper_id: string = ""; - 操作员
        /// remark: string = "AG000801"; - 备注
        /// }
        /// </code>
        /// </summary>
        [HttpPost]
        [Route("Modify")]
        public async Task<CommonResult> Modify()
        {
            CommonResult result = new CommonResult();

            // 读取提交参数
            MembershipCoupons coupons;
            try
            {
                var body = JObject.Parse(this.Request.Content.ReadAsStringAsync().Result);
                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");
                if (string.IsNullOrEmpty(token_type)) throw new ArgumentNullException("token_type");
                if (string.IsNullOrEmpty(access_token)) throw new ArgumentNullException("access_token");

                if (!await RENVILIN.eProgram.Settings.Permission.VerifyPermissionAsync(access_token, "040502")) throw new Exception("请联系管理员授权");

                var coupons_json = CommonHandler.JsonString(body, "coupons");
                // Unlike Generate, this endpoint passes the deserialized object to Modify as
                // posted, leaving create_id, oper_id and the timestamps untouched.
                coupons = JsonConvert.DeserializeObject<MembershipCoupons>(coupons_json);
            }
            catch (Exception e)
            {
                result.return_code = "FAIL";
                result.return_msg = e.Message;
                return result;
            }
            result.return_code = "SUCCESS";

            // 保存数据
            try
            {
                using (var Source = Global.MsSqlConnect())
                {
                    coupons.Modify(Source);
                }

                result.resp_data = new JObject
                {
                    { "state", "OK" },
                    { "message", "修改电子券成功" }
                };
            }
            catch (Exception e)
            {
                result.result_code = "FAIL";
                // This message carries only the outer exception, unlike the other endpoints, which
                // also append the inner exception's message.
                result.result_msg = e.Message;
                return result;
            }
            result.result_code = "SUCCESS";

            return result;
        }

        /// <summary>
        /// 【准备格式】发行优惠券
        /// <code>
        /// - access_token: string - 平台应用令牌
        /// - token_type: string - 令牌类型（account - 商户账户令牌; merchant - 商户令牌）
        /// - coupons_no: string - 优惠券编号
        /// - count: int - 数量
        /// </code>
        /// </summary>
        [HttpPost]
        [Route("IssuseAsync")]
        public async Task<CommonResult> IssuseAsync()
        {
            CommonResult result = new CommonResult();

            int count = 0;
            string coupons_no;
            string oper_id;

            // 读取提交参数
            try
            {
                var body = JObject.Parse(this.Request.Content.ReadAsStringAsync().Result);
                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");
                if (string.IsNullOrEmpty(token_type)) throw new ArgumentNullException("token_type");
                if (string.IsNullOrEmpty(access_token)) throw new ArgumentNullException("access_token");

                if (!await RENVILIN.eProgram.Settings.Permission.VerifyPermissionAsync(access_token, "040502")) throw new Exception("请联系管理员授权");

                coupons_no = CommonHandler.JsonString(body, "coupons_no");
                // count is read as text and converted; text that is not a whole number throws
                // FormatException and ends as return_code FAIL.
                count = Convert.ToInt32(CommonHandler.JsonString(body, "count"));
                // oper_id is the first letter of token_type followed by the account id looked up
                // from the token, so token_type "merchant" with account id "1001" gives "m1001".
                // Substring(0, 1) cannot fail because an empty token_type was already rejected
                // above, and the account lookup runs for every token type.
                oper_id = token_type.Substring(0, 1) + await RENVILIN.eProgram.Settings.Permission.GetAccountIdAsync(access_token);
            }
            catch (Exception e)
            {
                result.return_code = "FAIL";
                result.return_msg = e.Message;
                return result;
            }
            result.return_code = "SUCCESS";

            // 保存数据
            try
            {
                using (var Source = Global.MsSqlConnect())
                {
                    // Issue receives the operator, coupon number and count; this endpoint always
                    // passes an empty string as the last argument.
                    MembershipCoupons.Issue(Source, oper_id, coupons_no, count, "");
                }

                result.resp_data = new JObject
                {
                    { "state", "OK" },
                    { "message", "成功发行电子优惠券" },
                    { "coupons_no", coupons_no },
                    { "count", count }
                };
            }
            catch (Exception e)
            {
                result.result_code = "FAIL";
                result.result_msg = e.Message + e.InnerException?.Message;
                return result;
            }
            result.result_code = "SUCCESS";

            return result;
        }

        /// <summary>
        /// 【准备格式】优惠券列表
        /// <code>
        /// - access_token: string - 平台应用令牌
        /// - token_type: string - 令牌类型（account - 商户账户令牌; merchant - 商户令牌）
        /// - start_date: string("yyyy-MM-dd") = "Y2019M12D12" - 查询起始时间
        /// - end_date: string("yyyy-MM-dd") = "Y2019M12D12" - 查询结束时间
        /// </code>
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("List")]
        public async Task<CommonResult> List()
        {
            CommonResult result = new CommonResult();

            DateTime start;
            DateTime end;
            try
            {
                var body = JObject.Parse(this.Request.Content.ReadAsStringAsync().Result);
                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");
                if (string.IsNullOrEmpty(token_type)) throw new ArgumentNullException("token_type");
                if (string.IsNullOrEmpty(access_token)) throw new ArgumentNullException("access_token");

                if (!await RENVILIN.eProgram.Settings.Permission.VerifyPermissionAsync(access_token, "040502")) throw new Exception("请联系管理员授权");

                // Both dates go through DateTime.Parse with the server's current culture, so
                // yyyy-MM-dd text is accepted, and unparseable text fails with return_code FAIL.
                start = DateTime.Parse(CommonHandler.JsonString(body, "start_date"));
                end = DateTime.Parse(CommonHandler.JsonString(body, "end_date"));
            }
            catch (Exception e)
            {
                result.return_code = "FAIL";
                result.return_msg = e.Message;
                return result;
            }
            result.return_code = "SUCCESS";

            try
            {
                using (var Source = Global.MsSqlConnect())
                {
                    // resp_data is whatever ListCoupons returns for the range; token_type is only
                    // checked for presence here and does not narrow the list.
                    result.resp_data = MembershipCoupons.ListCoupons(Source, start, end);
                }
            }
            catch (Exception e)
            {
                result.result_code = "FAIL";
                result.result_msg = e.Message + e.InnerException?.Message;
                return result;
            }
            result.result_code = "SUCCESS";

            return result;
        }

        /// <summary>
        /// 批量领取优惠券
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("obtain")]
        public async Task<CommonResult> obtain()
        {
            CommonResult result = new CommonResult();
            string account;
            string flow_id;
            string coupons_no;
            string access_token;
            string obtain_json;
            try
            {
                var body = JObject.Parse(this.Request.Content.ReadAsStringAsync().Result);
                access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");
                if (string.IsNullOrEmpty(token_type)) throw new ArgumentNullException("token_type");
                if (string.IsNullOrEmpty(access_token)) throw new ArgumentNullException("access_token");

                if (!await RENVILIN.eProgram.Settings.Permission.VerifyPermissionAsync(access_token, "040502")) throw new Exception("请联系管理员授权");

                // Unlike Generate, this endpoint rejects any token_type other than account or
                // merchant.
                switch (token_type)
                {
                    case "account":
                        account = await RENVILIN.eProgram.Settings.Permission.GetAccountIdAsync(access_token);
                        break;
                    case "merchant":
                        account = Settings.Configure.mch_no;
                        break;
                    default:
                        throw new Exception("非法的令牌类型");
                }

                // The claiming account gets the token type's first letter as a prefix, the same
                // scheme IssuseAsync uses for oper_id: a merchant token with merchant number M01
                // yields "mM01".
                account = token_type.Substring(0, 1) + account;
                coupons_no = CommonHandler.JsonString(body, "coupons_no");
                // The request field flow_no feeds flow_id, and the field named account carries the
                // JSON list of recipients, not the caller's account.
                flow_id = CommonHandler.JsonString(body, "flow_no");
                obtain_json = CommonHandler.JsonString(body, "account");//领取人
            }
            catch (Exception e)
            {
                result.return_code = "FAIL";
                result.return_msg = e.Message;
                return result;
            }
            result.return_code = "SUCCESS";

            try
            {
                // The recipient list is deserialized inside the database phase, so malformed
                // recipient JSON produces return_code SUCCESS together with result_code FAIL.
                var json = JsonConvert.DeserializeObject<List<ObtainTicket>>(obtain_json);
                using (var Source = Global.MsSqlConnect())
                {
                    result.resp_data = MembershipCoupons.BatchObtain(Source, account, coupons_no, flow_id, json);
                }
            }
            catch (Exception e)
            {
                result.result_code = "FAIL";
                result.result_msg = e.Message + e.InnerException?.Message;
                return result;
            }
            result.result_code = "SUCCESS";

            return result;
        }
    }
}
