/*
 * Exposes three POST actions under DataServer/v1/Special, and each one parses a JSON body, reads
 * access_token and requires permission 020101 before going further. Parsing and authorization
 * failures are reported through return_code and return_msg. Generate also reports its database
 * stage through result_code and result_msg, so callers check return_code first and result_code
 * second. Only Generate uses the database: it turns the detail array into Label objects and passes
 * them, with a connection from Global.MsSqlConnect, to SyncPrintLable.
 */
using RENVILIN.Data.Handler;
using RENVILIN.eProgram.Service.DataController;
using RENVILIN.eProgram.Settings;
using IKsPayBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace RENVILIN.eProgram.Service.DataController.DataHandlerSpecialController
{
    [RoutePrefix("DataServer/v1/Special")]
    public class DataHandlerSpecialController : ApiController
    {
        [HttpPost]
        [Route("Generate")]
        public async Task<CommonResult> Generate()
        {
            var result = new CommonResult();
            // Declared outside the try so the labels are still available to the second,
            // database-stage try block.
            List<Label> body_json;
            try
            {
                // The body is read synchronously through Result, and an empty or non-JSON body
                // makes JObject.Parse throw, which the catch reports as return_code FAIL.
                var content = Request.Content.ReadAsStringAsync().Result;
                var body = JObject.Parse(content);

                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");

                // The permission check runs before the label list is read from "detail", so a
                // caller without permission never reaches the database step.
                if (!await Permission.VerifyPermissionAsync(access_token, "020101"))
                {
                    throw new Exception("未授权特价单");
                }

                // A detail value that is not a JSON array of labels fails here and is reported
                // like a permission failure, with the exception message in return_msg.
                body_json = JsonConvert.DeserializeObject<List<Label>>(CommonHandler.JsonString(body, "detail"));
            }
            catch (Exception e)
            {
                result.return_code = "FAIL";
                result.return_msg = e.Message;
                return result;
            }

            // From this point the request counts as accepted, and return_code stays SUCCESS even
            // if the database step fails.
            result.return_code = "SUCCESS";

            try
            {
                using (var cn = Global.MsSqlConnect())
                {
                    result.resp_data = Handler.otherHandler.SyncPrintLable(cn, body_json);
                }
            }
            catch (Exception e)
            {
                // Database errors set only the result fields, so the response carries return_code
                // SUCCESS with result_code FAIL.
                result.result_code = "FAIL";
                result.result_msg = e.Message;
                return result;
            }

            result.result_code = "SUCCESS";
            return result;
        }

        [HttpPost]
        [Route("List")]
        public async Task<CommonResult> List()
        {
            var result = new CommonResult();
            try
            {
                var content = Request.Content.ReadAsStringAsync().Result;
                var body = JObject.Parse(content);

                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");

                if (!await Permission.VerifyPermissionAsync(access_token, "020101"))
                {
                    throw new Exception("未授权查询特价单");
                }

                string start_date = CommonHandler.JsonString(body, "start_date");
                string end_date = CommonHandler.JsonString(body, "end_date");
                string branch_no = CommonHandler.JsonString(body, "branch_no");
                // Convert.ToInt32 throws on a non-numeric special_type, which turns the whole
                // request into a return_code FAIL.
                int special_type = Convert.ToInt32(CommonHandler.JsonString(body, "special_type"));
            }
            catch (Exception e)
            {
                result.return_code = "FAIL";
                result.return_msg = e.Message;
                return result;
            }

            // List sets both codes to SUCCESS together and assigns no resp_data.
            result.return_code = "SUCCESS";
            result.result_code = "SUCCESS";
            return result;
        }


        [HttpPost]
        [Route("query")]
        public async Task<CommonResult> queryAsync()
        {
            var result = new CommonResult();
            try
            {
                var content = Request.Content.ReadAsStringAsync().Result;
                var body = JObject.Parse(content);

                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");

                // Uses the same permission code and the same failure message as List.
                if (!await Permission.VerifyPermissionAsync(access_token, "020101"))
                {
                    throw new Exception("未授权查询特价单");
                }

                string sheet_no = CommonHandler.JsonString(body, "sheet_no");
            }
            catch (Exception e)
            {
                result.return_code = "FAIL";
                result.return_msg = e.Message;
                return result;
            }

            // As in List, both codes become SUCCESS and resp_data is left unassigned.
            result.return_code = "SUCCESS";
            result.result_code = "SUCCESS";
            return result;
        }
    }
}
