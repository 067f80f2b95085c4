/*
 * Exposes POST endpoints under DataServer/report that read a JSON body holding an access token and
 * filter fields, check the caller through Permission, and then run one report or stock query from
 * the Handler classes on a SQL Server connection from Global.MsSqlConnect. Every action works in
 * two stages. The first stage parses, authorizes and validates the request, and records any
 * failure in return_code and return_msg. The second stage opens a connection, calls the handler
 * and stores its output in resp_data, recording any failure in result_code and result_msg. Every
 * exception is caught and turned into a CommonResult, so a client gets a result object rather than
 * an HTTP error.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Data.SqlClient;

using System.Web.Http;
using System.Web.Http.Routing;
using RENVILIN.Data.Source;
using RENVILIN.Data.Handler;
using IKsPayBasic;
using static IKsPayBasic.CommonHandler;
using RENVILIN.eProgram.Settings;

namespace RENVILIN.eProgram.Service.DataController
{
    /// <summary>
    /// Clients must read both codes. When return_code is FAIL, the request was rejected before any
    /// query ran and result_code is left unset. When return_code is SUCCESS and result_code is
    /// FAIL, the connection or the handler threw.
    /// </summary>
    [RoutePrefix("DataServer/report")]
    public class DataServerReportController : ApiController
    {
        /// <summary>
        /// 接受交易小票数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("TransactionReport")]
        public async Task<IKsPayBasic.CommonResult> TransactionReport()
        {
            // Only checks the ticket. The body must have a non-empty ticket_no and an access_token
            // that Permission resolves to a non-empty account ID. No handler or database call is
            // made, and resp_data stays unset.
            IKsPayBasic.CommonResult caTicket= new IKsPayBasic.CommonResult();
            try
            {
                var access_token = string.Empty;
                // The body is read by blocking on .Result and parsed with ToJObject, while the
                // other actions call JObject.Parse directly.
                JObject RequestBody = ToJObject(Request.Content.ReadAsStringAsync().Result);
                access_token = JsonString(RequestBody, "access_token");
                JsonString(RequestBody, "token_type");
                var ticket_no = JsonString(RequestBody, "ticket_no");
                // The ticket number is checked before the token lookup, so a missing ticket_no
                // fails without any call to Permission.
                if (string.IsNullOrEmpty(ticket_no))
                {
                    throw new ArgumentNullException("TicketNo");
                }
                var user = await Permission.GetAccountIdAsync(access_token);
                if (string.IsNullOrEmpty(user))
                {
                    throw new Exception("无法获取用户ID");
                }
            }
            catch(Exception ex)
            {
                // Only return_code and return_msg are set here, so result_code stays unset, as in
                // the first stage of the other actions.
                caTicket.return_code = "FAIL";
                caTicket.return_msg = ex.Message;
                return caTicket;
            }
            // Both codes are set together because this action has no separate query stage.
            caTicket.return_code = "SUCCESS";
            caTicket.result_code= "SUCCESS";
            return caTicket;
        }


        /// <summary>
        /// 获取销售成本统计表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetSaleCostReport")]
        public async Task<IKsPayBasic.CommonResult> GetSaleCostReport()
        {
            IKsPayBasic.CommonResult caTicket = new IKsPayBasic.CommonResult();
            // These are declared outside the try so the query stage can read them. The compiler
            // accepts those reads because every path through the first try either assigns them or
            // returns from the catch.
            string branch_no; DateTime start_time, expire_time;
            try
            {
                var ss = Request.Content.ReadAsStringAsync().Result;
                var RequestBody = JObject.Parse(ss);
                var access_token = JsonString(RequestBody, "access_token");
                JsonString(RequestBody, "token_type");

                //校验权限
                var isPer = await Permission.VerifyPermissionAsync(access_token, "040201");
                if (!isPer)
                {
                    throw new Exception("未授权查询收银日报表");
                }

                var startTime = JsonString(RequestBody, "start_time");
                var expireTime = JsonString(RequestBody, "expire_time");
                branch_no = JsonString(RequestBody, "branch_no");
                // The checks run in the order start, end, branch and stop at the first empty one.
                // A body missing all three fields therefore reports only the start-time message.
                if (string.IsNullOrEmpty(startTime))
                {
                    throw new Exception("开始时间不能为空");
                }
                else if (string.IsNullOrEmpty(expireTime))
                {
                    throw new Exception("截至日期不能为空");
                }
                else if (string.IsNullOrEmpty(branch_no))
                {
                    throw new Exception("仓库不能为空");
                }
                // DateTime.Parse uses the server's current culture here, so the date formats it
                // accepts depend on that setting. A value it cannot parse throws FormatException,
                // which the catch reports with return_code FAIL.
                start_time = DateTime.Parse(startTime);
                expire_time = DateTime.Parse(expireTime);
                

            }
            catch (Exception ex)
            {
                // ex.Message goes to the client as it stands, so both the validation texts above
                // and the parser's own messages reach the caller unchanged.
                caTicket.return_code = "FAIL"; caTicket.return_msg = ex.Message;
                return caTicket;
            }

            // return_code is set before the query stage, so a later database failure changes only
            // result_code.
            caTicket.return_code = "SUCCESS"; 

            try
            {
                // The using block disposes the connection as soon as the handler call finishes,
                // whether it returns or throws.
                using (MSsqlSource source = Global.MsSqlConnect())
                {
                    caTicket.resp_data = Handler.SaleReportHandler.SalesCostSummary(source, start_time, expire_time, branch_no);
                }
            }
            catch (Exception ex)
            {
                // Errors from the connection or the handler are reported here, and return_code
                // stays SUCCESS.
                caTicket.result_code = "FAIL"; caTicket.result_msg = ex.Message;
                return caTicket;
            }

            caTicket.result_code = "SUCCESS"; 
            return caTicket;
            
        }

        /// <summary>
        /// 获取客流分析表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetCustomerSaleAnalysis")]
        public async Task<IKsPayBasic.CommonResult> GetCustomerSaleAnalysis()
        {
            // Follows the same two stages as the sales cost report, but passes the parsed dates
            // and branch to consumerAnalysisReport.GetTransactionSummary.
            CommonResult caTicket = new CommonResult();
            DateTime startTime, expireTime;
            string branch_no;
            try
            {
                var ss = Request.Content.ReadAsStringAsync().Result;
                var RequestBody = JObject.Parse(ss);
                var access_token = JsonString(RequestBody, "access_token");
                JsonString(RequestBody, "token_type");

                //校验权限
                var isPer = await Permission.VerifyPermissionAsync(access_token, "040201");
                if (!isPer)
                {
                    throw new Exception("未授权查询收银日报表");
                }

                var startTimeString = JsonString(RequestBody, "start_time");
                var expireTimeString = JsonString(RequestBody, "expire_time");
                branch_no = JsonString(RequestBody, "branch_no");
                if (string.IsNullOrEmpty(startTimeString))
                {
                    throw new Exception("开始时间不能为空");
                }
                else if (string.IsNullOrEmpty(expireTimeString))
                {
                    throw new Exception("截至日期不能为空");
                }
                // The branch check is a separate if rather than an else-if. The date checks above
                // throw, so the messages still come in the order start, end, branch.
                if (string.IsNullOrEmpty(branch_no))
                {
                    throw new Exception("仓库不能为空");
                }
                // The dates are parsed with the current culture. On a FormatException the catch
                // returns before any connection is opened.
                startTime = DateTime.Parse(startTimeString);
                expireTime = DateTime.Parse(expireTimeString);
            }
            catch (Exception ex)
            {
                caTicket.return_code = "FAIL"; caTicket.return_msg = ex.Message;
                return caTicket;
            }

            // From here on a failure can change only result_code.
            caTicket.return_code = "SUCCESS";

            try
            {
                using (MSsqlSource source = Global.MsSqlConnect())
                {
                    // The branch and both dates reach the handler already validated as non-empty
                    // and, for the dates, parseable.
                    caTicket.resp_data = Handler.consumerAnalysisReport.GetTransactionSummary(source,startTime,expireTime,branch_no);
                }
            }
            catch (Exception ex)
            {
                caTicket.result_code = "FAIL"; caTicket.result_msg = ex.Message;
                return caTicket;
            }

            caTicket.result_code = "SUCCESS";
            return caTicket;
        }

        [HttpPost]
        [Route("GetCashierReport")]
        public async Task<IKsPayBasic.CommonResult> GetCashierReport()
        {
            // Unlike the other report actions, this one keeps the dates as raw strings. It checks
            // only that they are non-empty and leaves their format to PayReport.GetCashierReport.
            CommonResult caTicket = new CommonResult();
            string startTime, expireTime,branch_no;
            try
            {
                var ss = Request.Content.ReadAsStringAsync().Result;
                var RequestBody = JObject.Parse(ss);
                var access_token = JsonString(RequestBody, "access_token");
                JsonString(RequestBody, "token_type");

                //校验权限
                var isPer = await Permission.VerifyPermissionAsync(access_token, "040201");
                if (!isPer)
                {
                    throw new Exception("未授权查询收银日报表");
                }

                startTime = JsonString(RequestBody, "start_time");
                expireTime = JsonString(RequestBody, "expire_time");
                branch_no = JsonString(RequestBody, "branch_no");
                if (string.IsNullOrEmpty(startTime))
                {
                    throw new Exception("开始时间不能为空");
                }
                else if (string.IsNullOrEmpty(expireTime))
                {
                    throw new Exception("截至日期不能为空");
                }
                else if (string.IsNullOrEmpty(branch_no))
                {
                    throw new Exception("仓库不能为空");
                }
            }
            catch (Exception ex)
            {
                caTicket.return_code = "FAIL"; caTicket.return_msg = ex.Message;
                return caTicket;
            }

            caTicket.return_code = "SUCCESS";

            try
            {
                using (MSsqlSource source = Global.MsSqlConnect())
                {
                    // Whatever the handler returns is stored in resp_data unchanged.
                    var dt = Handler.PayReport.GetCashierReport(source,startTime,expireTime,branch_no);
                    caTicket.resp_data = dt;
                }
            }
            catch (Exception ex)
            {
                // A date string the handler cannot use surfaces here as result_code FAIL, not as a
                // validation failure.
                caTicket.result_code = "FAIL"; caTicket.result_msg = ex.Message;
                return caTicket;
            }

            caTicket.result_code = "SUCCESS";
            return caTicket;
        }


        /// <summary>
        /// 查询商品库存
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("QueryStockNumber")]
        public async Task<IKsPayBasic.CommonResult> QueryStockNumber()
        {
            // Stock lookup is guarded by its own permission code, separate from the sales reports.
            IKsPayBasic.CommonResult caTicket = new IKsPayBasic.CommonResult();
            string barcode, branch_no;
            try
            {
                JObject RequestBody = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                var access_token = JsonString(RequestBody, "access_token");
                JsonString(RequestBody, "token_type");

                //鉴权
                var isPer = await Permission.VerifyPermissionAsync(access_token, "030201");
                if (!isPer)
                {
                    throw new Exception("未授权查询商品库存");
                }
                // branch_no is required, but barcode is not checked, so an empty or missing
                // barcode is passed to SocketHandler.GetStockQty as it stands.
                branch_no = JsonString(RequestBody, "branch_no");
                barcode = JsonString(RequestBody, "barcode");

                if (string.IsNullOrEmpty(branch_no))
                {
                    throw new Exception("仓库号不能为空");
                }
            }
            catch (Exception ex)
            {
                caTicket.return_code = "FAIL"; caTicket.return_msg = ex.Message;
                return caTicket;
            }

            caTicket.return_code = "SUCCESS";

            try
            {
                using (MSsqlSource source = Global.MsSqlConnect())
                {
                    // The stock result is stored as the handler returns it.
                    caTicket.resp_data = Handler.SocketHandler.GetStockQty(source, barcode, branch_no);
                }
            }
            catch (Exception ex)
            {
                caTicket.result_code = "FAIL"; caTicket.result_msg = ex.Message;
                return caTicket;
            }

            caTicket.result_code = "SUCCESS";
            return caTicket;
        }

        /// <summary>
        /// 查询商品销量
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("QuerySales")]
        public async Task<IKsPayBasic.CommonResult> QuerySales()
        {
            // This action has no explicit empty checks for its filters. branch_no and barcode are
            // passed on unchecked.
            IKsPayBasic.CommonResult caTicket = new IKsPayBasic.CommonResult();
            string branch_no, barcode;
            DateTime start_time, expire_time;
            try
            {
                var RequestBody = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                var access_token = JsonString(RequestBody, "access_token");
                JsonString(RequestBody, "token_type");

                //鉴权
                var isPer = await Permission.VerifyPermissionAsync(access_token, "040301");
                if (!isPer)
                {
                    throw new Exception("未授权查询商品销量");
                }
                branch_no = JsonString(RequestBody, "branch_no");
                // The dates go straight to DateTime.Parse with the current culture. An empty or
                // malformed start_time or expire_time therefore shows the parser's exception
                // message rather than a field-specific one. start_time is parsed first, so when
                // both are bad, only its error is reported.
                start_time = DateTime.Parse(JsonString(RequestBody, "start_time"));
                expire_time = DateTime.Parse(JsonString(RequestBody, "expire_time"));
                barcode = JsonString(RequestBody, "barcode");

            }
            catch (Exception ex)
            {
                caTicket.return_code = "FAIL"; caTicket.return_msg = ex.Message;
                return caTicket;
            }

            caTicket.return_code = "SUCCESS";

            try
            {
                using (MSsqlSource source = Global.MsSqlConnect())
                {
                    // The dates, barcode and branch are forwarded in the order the handler
                    // expects: start, end, barcode, branch.
                    caTicket.resp_data = Handler.SaleReportHandler.QueryBarcodeSalesSum(source, start_time, expire_time, barcode, branch_no);
                }
            }
            catch (Exception ex)
            {
                caTicket.result_code = "FAIL"; caTicket.result_msg = ex.Message;
                return caTicket;
            }

            caTicket.result_code = "SUCCESS";
            return caTicket;
        }

        /// <summary>
        /// 查询商品销量TOP
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("QueryTopSales")]
        public async Task<IKsPayBasic.CommonResult> QueryTopSales()
        {
            IKsPayBasic.CommonResult caTicket = new IKsPayBasic.CommonResult();
            string branch_no,  sup_no;
            DateTime start_time, expire_time;
            // This default of 100 holds unless the request supplies a non-empty number.
            int number = 100;
            try
            {
                var RequestBody = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                var access_token = JsonString(RequestBody, "access_token");
                var token_type = JsonString(RequestBody, "token_type");

                // This is the only action here that rejects an empty access_token or token_type
                // before calling Permission. Each ArgumentNullException's message includes the
                // parameter name.
                if (string.IsNullOrEmpty(access_token)) {
                    throw new ArgumentNullException("access_token");
                } else if (string.IsNullOrEmpty(token_type)){
                    throw new ArgumentNullException("token_type");
                }

                //鉴权
                var isPer = await Permission.VerifyPermissionAsync(access_token, "040301");
                if (!isPer)
                {
                    throw new Exception("未授权查询商品销量TOP报表");
                }
                branch_no = JsonString(RequestBody, "branch_no");

                var ss = JsonString(RequestBody, "start_time");
                var se= JsonString(RequestBody, "expire_time");
                sup_no = JsonString(RequestBody, "sup_no");
                var num = JsonString(RequestBody, "number");

                if (string.IsNullOrEmpty(branch_no))
                {
                    throw new Exception("仓库号不能为空");
                } else if (string.IsNullOrEmpty(ss))
                {
                    throw new Exception("开始时间不能为空");
                }else if(string.IsNullOrEmpty(se))
                {
                    throw new Exception("截至时间不能为空");
                }
                // If number is absent or empty, the result is 100; "20" gives 20. "abc" throws
                // FormatException, and a value outside the int range throws OverflowException.
                // Both are reported as return_code FAIL.
                number = string.IsNullOrEmpty(num) ? 100 : Convert.ToInt32(num);

                // The dates are parsed with the invariant culture here, so the accepted format
                // does not depend on server settings, unlike the other actions in this class.
                start_time = DateTime.Parse(ss, System.Globalization.CultureInfo.InvariantCulture);
                expire_time = DateTime.Parse(se, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // Any inner exception's message is appended directly, with no separator. When
                // there is no inner exception, the null-conditional yields null and only
                // ex.Message remains.
                caTicket.return_code = "FAIL"; caTicket.return_msg = ex.Message + ex.InnerException?.Message;
                return caTicket;
            }

            caTicket.return_code = "SUCCESS";

            try
            {
                using (MSsqlSource source = Global.MsSqlConnect())
                {
                    // sup_no is not validated and is passed as read, empty or not, together with
                    // the row limit in number.
                    caTicket.resp_data = Handler.SaleReportHandler.TopSales(source, start_time, expire_time, sup_no, branch_no, number);
                }
            }
            catch (Exception ex)
            {
                caTicket.result_code = "FAIL";caTicket.result_msg = ex.Message;
                return caTicket;
            }

            caTicket.result_code = "SUCCESS";
            return caTicket;
        }


        /// <summary>
        /// 查询商品大类销量
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("QueryClassifySales")]
        public async Task<IKsPayBasic.CommonResult> QueryClassifySales()
        {
            // Groups sales by class for one branch and date range. The branch and both dates are
            // required, and the dates are parsed with the current culture.
            IKsPayBasic.CommonResult caTicket = new IKsPayBasic.CommonResult();
            string branch_no;
            DateTime start_time, expire_time;
            try
            {
                var RequestBody = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                var access_token = JsonString(RequestBody, "access_token");
                JsonString(RequestBody, "token_type");

                //鉴权
                var isPer = await Permission.VerifyPermissionAsync(access_token, "040301");
                if (!isPer)
                {
                    throw new Exception("未授权查询商品销量报表");
                }
                branch_no = JsonString(RequestBody, "branch_no");

                var ss = JsonString(RequestBody, "start_time");
                var se = JsonString(RequestBody, "expire_time");

                // The branch is checked before the dates here, unlike the report actions above, so
                // a body missing everything reports the branch message.
                if (string.IsNullOrEmpty(branch_no))
                {
                    throw new Exception("仓库号不能为空");
                }
                else if (string.IsNullOrEmpty(ss))
                {
                    throw new Exception("开始时间不能为空");
                }
                else if (string.IsNullOrEmpty(se))
                {
                    throw new Exception("截至时间不能为空");
                }

                start_time = DateTime.Parse(ss);
                expire_time = DateTime.Parse(se);
            }
            catch (Exception ex)
            {
                caTicket.return_code = "FAIL"; caTicket.return_msg = ex.Message;
                return caTicket;
            }

            caTicket.return_code = "SUCCESS";

            try
            {
                using (MSsqlSource source = Global.MsSqlConnect())
                {
                    // Only the date range and branch reach the handler; no supplier or row limit
                    // applies to this query.
                    caTicket.resp_data = Handler.SaleReportHandler.QueryClassifySaleSum(source, start_time, expire_time, branch_no);
                }
            }
            catch (Exception ex)
            {
                caTicket.result_code = "FAIL"; caTicket.result_msg = ex.Message;
                return caTicket;
            }

            caTicket.result_code = "SUCCESS";
            return caTicket;
        }

        /// <summary>
        /// 查询商品滞销TOP
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("QueryDescSales")]
        public async Task<IKsPayBasic.CommonResult> QueryDescSales()
        {
            IKsPayBasic.CommonResult caTicket = new IKsPayBasic.CommonResult();
            // The limit starts at 100 and is overwritten only when number is non-empty. This
            // matches QueryTopSales, so an empty value keeps 100 and a non-numeric one fails the
            // first stage.
            int number = 100;
            string branch_no, sup_no;
            DateTime start_time, expire_time;
            try
            {
                var RequestBody = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                var access_token = JsonString(RequestBody, "access_token");
                JsonString(RequestBody, "token_type");

                //鉴权
                var isPer = await Permission.VerifyPermissionAsync(access_token, "040301");
                if (!isPer)
                {
                    throw new Exception("未授权查询商品滞销TOP报表");
                }
                branch_no = JsonString(RequestBody, "branch_no");

                var ss = JsonString(RequestBody, "start_time");
                var se = JsonString(RequestBody, "expire_time");
                sup_no = JsonString(RequestBody, "sup_no");
                var num = JsonString(RequestBody, "number");

                if (string.IsNullOrEmpty(branch_no))
                {
                    throw new Exception("仓库号不能为空");
                }
                else if (string.IsNullOrEmpty(ss))
                {
                    throw new Exception("开始时间不能为空");
                }
                else if (string.IsNullOrEmpty(se))
                {
                    throw new Exception("截至时间不能为空");
                }
                if (!string.IsNullOrEmpty(num))
                {
                    number = Convert.ToInt32(num);
                }

                // Unlike QueryTopSales, these dates use the current culture rather than the
                // invariant one.
                start_time = DateTime.Parse(ss);
                expire_time = DateTime.Parse(se);
            }
            catch (Exception ex)
            {
                caTicket.return_code = "FAIL"; caTicket.return_msg = ex.Message;
                return caTicket;
            }

            caTicket.return_code = "SUCCESS";

            try
            {
                using (MSsqlSource source = Global.MsSqlConnect())
                {
                    // The arguments match those of TopSales (dates, supplier, branch, limit), but
                    // the UnSalable handler is called instead.
                    caTicket.resp_data = Handler.SaleReportHandler.UnSalable(source, start_time, expire_time, sup_no, branch_no, number);
                }
            }
            catch (Exception ex)
            {
                caTicket.result_code = "FAIL"; caTicket.result_msg = ex.Message;
                return caTicket;
            }

            caTicket.result_code = "SUCCESS";
            return caTicket;
        }
    }
}
