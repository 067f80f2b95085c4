/*
 * Serves supplier reads under DataServer/supplier: each action checks the access token against the
 * same permission code and then queries SQL Server through SupcustHandler. Results use two-stage
 * reporting, with return_code for parsing and permission and result_code for the database call,
 * and neither action caches the request.
 */
using IKsPayBasic;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace RENVILIN.eProgram.Service.DataController
{
    [RoutePrefix("DataServer/supplier")]
    public class DataServerSupplierController : ApiController
    {
        [HttpPost]
        [Route("query")]
        public async System.Threading.Tasks.Task<CommonResult> query()
        {
            CommonResult result = new CommonResult();
            string supcust;
            try
            {
                string v1 = Request.Content.ReadAsStringAsync().Result;
                JObject body = JObject.Parse(v1);
                string access_token = CommonHandler.JsonString(body, "access_token"); // access_token
                CommonHandler.JsonString(body, "token_type"); // token_type
                if (!await Settings.Permission.VerifyPermissionAsync(access_token, "010105"))
                {
                    throw new System.Exception("未授权查询供应商");
                }
                // supplier_no is read only after the permission check passes, and the string goes
                // to Query unchanged; this action does no check of its own on the value.
                supcust = CommonHandler.JsonString(body, "supplier_no"); // supplier_no
            }
            catch (System.Exception ex) { result.return_code = "FAIL"; result.return_msg = ex.Message; return result; }
            // return_code is SUCCESS from here on, so a failed query shows up only in result_code
            // and result_msg.
            result.return_code = "SUCCESS";
            try
            {
                using (Data.Source.MSsqlSource source = Global.MsSqlConnect())
                {
                    result.resp_data = Handler.SupcustHandler.Query(source, supcust);
                }
            }
            catch (System.Exception ex) { result.result_code = "FAIL"; result.result_msg = ex.Message; return result; }
            result.result_code = "SUCCESS";
            return result;
        }

        /// <summary>
        /// The body is parsed only to read the token, and List is called with nothing but the
        /// connection, so the request carries no filter.
        /// </summary>
        [HttpPost]
        [Route("List")]
        public async System.Threading.Tasks.Task<CommonResult> List()
        {
            CommonResult result = new CommonResult();
            try
            {
                string v1 = Request.Content.ReadAsStringAsync().Result;
                JObject body = JObject.Parse(v1);
                string access_token = CommonHandler.JsonString(body, "access_token"); // access_token
                CommonHandler.JsonString(body, "token_type"); // token_type
                if (!await Settings.Permission.VerifyPermissionAsync(access_token, "010105"))
                {
                    throw new System.Exception("请联系系统管理员授权查询数据功能");
                }
            }
            catch (System.Exception ex) { result.return_code = "FAIL"; result.return_msg = ex.Message; return result; }
            result.return_code = "SUCCESS";
            try
            {
                using (Data.Source.MSsqlSource source = Global.MsSqlConnect())
                {
                    result.resp_data = Handler.SupcustHandler.List(source);
                }
            }
            catch (System.Exception ex) { result.result_code = "FAIL"; result.result_msg = ex.Message; return result; }
            // result_code SUCCESS is set only after the using block has disposed the connection
            // without an exception.
            result.result_code = "SUCCESS";
            return result;
        }
    }
}
