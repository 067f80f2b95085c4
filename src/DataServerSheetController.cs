/*
 * Exposes POST endpoints under DataServer/sheet that take a JSON body, check its access token
 * against a permission code, cache the raw request and its detail array under the caller's
 * account, and then hand the parsed sheet to a handler over a new SQL Server connection. Every
 * action reports in two stages: return_code and return_msg cover reading, permission and caching,
 * while result_code and result_msg cover the database work, which runs only after the first stage
 * succeeds. The five actions share this shape and differ in permission code, cache file names,
 * which master fields they build and which handler they call.
 */
using IKsPayBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;

namespace RENVILIN.eProgram.Service.DataController
{
    /// <summary>
    /// The controller holds no fields; each action builds its own CommonResult and opens and
    /// disposes its own connection, so the actions share no instance state.
    /// </summary>
    [RoutePrefix("DataServer/sheet")]
    public class DataServerSheetController : ApiController
    {
        [Route("insheet")]
        [HttpPost]
        public async Task<CommonResult> InSheet()
        {
            CommonResult result = new CommonResult();
            // body and sheets point to the same parsed object; sheets is assigned only after the
            // permission check passes, so the second stage reads it only when the first stage
            // finished.
            JObject body, sheets;
            string access_token;
            try
            {
                // The body is read by blocking on .Result inside the async action rather than
                // awaiting; a malformed body makes JObject.Parse throw, which the catch below
                // reports as return_code FAIL.
                string text = Request.Content.ReadAsStringAsync().Result;
                body = JObject.Parse(text);
                access_token = CommonHandler.JsonString(body, "access_token");
                CommonHandler.JsonString(body, "token_type");
                // The permission check comes before any caching, so a request whose token lacks
                // this code is neither cached nor processed, and the exception text reaches the
                // caller as return_msg.
                if (!await Settings.Permission.VerifyPermissionAsync(access_token, "020101"))
                {
                    throw new Exception("未授权进货入库单");
                }
                sheets = body;
                string accountId = await Settings.Permission.GetAccountIdAsync(access_token);
                // The raw request text and its detail array are cached before any database work,
                // so a request is recorded even if the second stage fails; the as cast yields null
                // when detail is missing or is not a JSON array.
                Global.WriteAccountCache(accountId, "进货入库单.txt", text);
                Global.WriteAccountSheetCache(accountId, "进货入库单detail.txt", body["detail"] as JArray);
            }
            catch (Exception ex)
            {
                result.return_code = "FAIL";
                result.return_msg = ex.Message;
                return result;
            }
            // From here return_code stays SUCCESS even if processing fails, so callers must also
            // check result_code to know whether the sheet was generated.
            result.return_code = "SUCCESS";
            try
            {
                using (Data.Source.MSsqlSource source = Global.MsSqlConnect())
                {
                    // oper_time comes from the server clock at processing time, not from the
                    // request; the other master fields are copied as strings from the top level of
                    // the body.
                    Data.Handler.StockUtility.SheetMaster sheetMaster = new Data.Handler.StockUtility.SheetMaster()
                    {
                        branch_no = CommonHandler.JsonString(sheets, "branch_no"),
                        sup_no = CommonHandler.JsonString(sheets, "sup_no"),
                        oper_no = CommonHandler.JsonString(sheets, "oper_no"),
                        sheet_no = CommonHandler.JsonString(sheets, "sheet_no"),
                        oper_time = DateTime.Now
                    };
                    // Detail is deserialized here in the second stage, so a detail that doesn't
                    // fit the SheetDetail shape gives return_code SUCCESS with result_code FAIL.
                    // SyncPDA and LabelSheet instead parse detail in the first stage.
                    List<Data.Handler.StockUtility.SheetDetail> sheetDetails = JsonConvert.DeserializeObject<List<Data.Handler.StockUtility.SheetDetail>>(CommonHandler.JsonString(sheets, "detail"));
                    // The handler's return value becomes resp_data as is, and the connection is
                    // disposed when the using block ends, after the handler has returned.
                    result.resp_data = Handler.SocketHandler.GenerateInSheet(source, sheetMaster, sheetDetails);
                }
            }
            catch (Exception ex)
            {
                // Any exception from connecting, deserializing or generating is reported by its
                // message only; resp_data is not assigned by this method on this path.
                result.result_code = "FAIL";
                result.result_msg = ex.Message;
                return result;
            }
            result.result_code = "SUCCESS";
            return result;
        }

        /// <summary>
        /// Uses the same permission code as LabelSheet and parses detail into PdaData items during
        /// the first stage.
        /// </summary>
        [HttpPost]
        [Route("SyncPDA")]
        public async Task<CommonResult> SyncPDA()
        {
            CommonResult result = new CommonResult();
            List<Data.Handler.PdaData> sheets;
            string access_token;
            try
            {
                string text = Request.Content.ReadAsStringAsync().Result;
                JObject json = JObject.Parse(text);
                access_token = CommonHandler.JsonString(json, "access_token");
                CommonHandler.JsonString(json, "token_type");
                if (!await Settings.Permission.VerifyPermissionAsync(access_token, "060101"))
                {
                    throw new Exception("未授权货架牌打印");
                }
                // Deserializing before the cache writes means a detail that doesn't fit
                // List<PdaData> ends the request with return_code FAIL before anything is cached.
                sheets = JsonConvert.DeserializeObject<List<Data.Handler.PdaData>>(CommonHandler.JsonString(json, "detail"));
                string text3 = await Settings.Permission.GetAccountIdAsync(access_token);
                Global.WriteAccountCache(text3, "盘点机数据.txt", text);
                Global.WriteAccountSheetCache(text3, "盘点机数据detail.txt", json["detail"] as JArray);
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
                using (Data.Source.MSsqlSource source = Global.MsSqlConnect())
                {
                    // resp_data is built only if SyncPDA returns without throwing: sheet_no holds
                    // the string the handler returned, and state and message are fixed values.
                    string value = Handler.otherHandler.SyncPDA(source, sheets);
                    result.resp_data = new JObject
                    {
                        { "sheet_no", value },
                        { "state", "OK" },
                        { "message", "同步盘点机数据成功" }
                    };
                }
            }
            catch (Exception ex2)
            {
                result.result_code = "FAIL";
                result.result_msg = ex2.Message;
                return result;
            }
            result.result_code = "SUCCESS";
            return result;
        }

        /// <summary>
        /// Mirrors SyncPDA step for step, with Label items, its own cache files and SyncPrintLable
        /// as the handler.
        /// </summary>
        [HttpPost]
        [Route("LabelSheet")]
        public async Task<CommonResult> LabelSheet()
        {
            CommonResult result = new CommonResult();
            List<Data.Handler.Label> sheets;
            string access_token;
            try
            {
                string text = Request.Content.ReadAsStringAsync().Result;
                JObject json = JObject.Parse(text);
                access_token = CommonHandler.JsonString(json, "access_token");
                CommonHandler.JsonString(json, "token_type");
                if (!await Settings.Permission.VerifyPermissionAsync(access_token, "060101"))
                {
                    throw new Exception("未授权货架牌打印");
                }
                // As in SyncPDA, a detail that doesn't fit List<Label> fails the first stage
                // before the cache writes.
                sheets = JsonConvert.DeserializeObject<List<Data.Handler.Label>>(CommonHandler.JsonString(json, "detail"));
                string text3 = await Settings.Permission.GetAccountIdAsync(access_token);
                Global.WriteAccountCache(text3, "标签打印.txt", text);
                Global.WriteAccountSheetCache(text3, "标签打印detail.txt", json["detail"] as JArray);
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
                using (Data.Source.MSsqlSource source = Global.MsSqlConnect())
                {
                    string value = Handler.otherHandler.SyncPrintLable(source, sheets);
                    result.resp_data = new JObject
                    {
                        { "sheet_no", value },
                        { "state", "OK" },
                        { "message", "同步打印标签数据成功" }
                    };
                }
            }
            catch (Exception ex2)
            {
                result.result_code = "FAIL";
                result.result_msg = ex2.Message;
                return result;
            }
            result.result_code = "SUCCESS";
            return result;
        }

        /// <summary>
        /// Builds a master with only branch_no, sheet_no and the server time, so GenerateCheckSheet
        /// receives it with the supplier and operator fields unset.
        /// </summary>
        [HttpPost]
        [Route("CheckSheet")]
        public async Task<CommonResult> CheckSheet()
        {
            CommonResult result = new CommonResult();
            JObject body, sheets;
            string access_token;
            try
            {
                string text = Request.Content.ReadAsStringAsync().Result;
                body = JObject.Parse(text);
                access_token = CommonHandler.JsonString(body, "access_token");
                CommonHandler.JsonString(body, "token_type");
                if (!await Settings.Permission.VerifyPermissionAsync(access_token, "030301"))
                {
                    throw new Exception("请联系管理员授权");
                }
                sheets = body;
                string accountId = await Settings.Permission.GetAccountIdAsync(access_token);
                Global.WriteAccountCache(accountId, "盘点单.txt", text);
                Global.WriteAccountSheetCache(accountId, "盘点单detail.txt", body["detail"] as JArray);
            }
            catch (Exception ex)
            {
                result.return_code = "FAIL";
                result.return_msg = ex.Message;
                return result;
            }
            result.return_code = "SUCCESS";
            try
            {
                // Unlike InSheet, the master and details are built before the connection is
                // opened, so a bad detail fails without connecting to the database.
                Data.Handler.StockUtility.SheetMaster value = new Data.Handler.StockUtility.SheetMaster()
                {
                    branch_no = CommonHandler.JsonString(sheets, "branch_no"),
                    sheet_no = CommonHandler.JsonString(sheets, "sheet_no"),
                    oper_time = DateTime.Now
                };
                List<Data.Handler.StockUtility.SheetDetail> valueSheetDetails = JsonConvert.DeserializeObject<List<Data.Handler.StockUtility.SheetDetail>>(CommonHandler.JsonString(sheets, "detail"));
                using (Data.Source.MSsqlSource source = Global.MsSqlConnect())
                {
                    result.resp_data = Handler.SocketHandler.GenerateCheckSheet(source, value, valueSheetDetails);
                }
            }
            catch (Exception ex)
            {
                result.result_code = "FAIL";
                result.result_msg = ex.Message;
                return result;
            }
            result.result_code = "SUCCESS";
            return result;
        }

        /// <summary>
        /// Reads the same master fields as InSheet and differs from it in permission code, cache
        /// file names, building the master before connecting, and calling GenerateOutSheet.
        /// </summary>
        [Route("OutSheet")]
        [HttpPost]
        public async Task<CommonResult> OutSheet()
        {
            CommonResult result = new CommonResult();
            JObject body, sheets;
            string access_token;
            try
            {
                string text = Request.Content.ReadAsStringAsync().Result;
                body = JObject.Parse(text);
                access_token = CommonHandler.JsonString(body, "access_token");
                CommonHandler.JsonString(body, "token_type");
                if (!await Settings.Permission.VerifyPermissionAsync(access_token, "030101"))
                {
                    throw new Exception("请联系管理员授权");
                }
                sheets = body;
                string accountId = await Settings.Permission.GetAccountIdAsync(access_token);
                Global.WriteAccountCache(accountId, "退货单.txt", text);
                Global.WriteAccountSheetCache(accountId, "退货单Detail.txt", body["detail"] as JArray);
            }
            catch (Exception ex)
            {
                result.return_code = "FAIL";
                result.return_msg = ex.Message;
                return result;
            }
            result.return_code = "SUCCESS";
            try
            {
                Data.Handler.StockUtility.SheetMaster value = new Data.Handler.StockUtility.SheetMaster()
                {
                    branch_no = CommonHandler.JsonString(sheets, "branch_no"),
                    sup_no = CommonHandler.JsonString(sheets, "sup_no"),
                    oper_no = CommonHandler.JsonString(sheets, "oper_no"),
                    sheet_no = CommonHandler.JsonString(sheets, "sheet_no"),
                    oper_time = DateTime.Now
                };
                List<Data.Handler.StockUtility.SheetDetail> valueSheetDetails = JsonConvert.DeserializeObject<List<Data.Handler.StockUtility.SheetDetail>>(CommonHandler.JsonString(sheets, "detail"));
                using (Data.Source.MSsqlSource source = Global.MsSqlConnect())
                {
                    // The value returned by GenerateOutSheet is passed through as resp_data;
                    // result_code becomes SUCCESS only after the connection has been disposed
                    // without an exception.
                    result.resp_data = Handler.SocketHandler.GenerateOutSheet(source, value, valueSheetDetails);
                }
            }
            catch (Exception ex)
            {
                result.result_code = "FAIL";
                result.result_msg = ex.Message;
                return result;
            }
            result.result_code = "SUCCESS";
            return result;
        }
    }
}
