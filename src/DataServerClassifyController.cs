/*
 * Exposes HTTP POST endpoints under DataServer/classify for goods category matching, listing,
 * query, creation and sync. Each action parses the JSON body, checks access_token against a
 * permission code through Permission.VerifyPermissionAsync (010106 for SmartDiscern, List and
 * query; 010107 for create and sync), then checks its required fields. A failure in this first
 * stage sets return_code to FAIL with the exception message; otherwise return_code is SUCCESS.
 * result_code then reports the operation itself. Only List reaches the database, reading
 * categories through classifyHandler.List on a connection from Global.MsSqlConnect.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using IKsPayBasic;
using RENVILIN.Data.Source;
using RENVILIN.eProgram.Settings;
using RENVILIN.Data.Handler;
using System.Net.Http.Headers;
using static RENVILIN.eProgram.Service.DataController.Handler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Http;
namespace RENVILIN.eProgram.Service.DataController
{
    [RoutePrefix("DataServer/classify")]
    public class DataServerClassifyController: ApiController
    {
        #region 线下分类匹配
        /// <summary>
        /// 智能分类匹配
        /// </summary>
        /// <param name="online_classify_name">线上分类名称</param>
        /// <returns></returns>
        [Route("SmartDiscern")]
        [HttpPost]
        public async Task<CommonResult> SmartDiscernAsync()
        {
            CommonResult result = new CommonResult();
            try
            {

                // The body is read by blocking on .Result; malformed JSON makes JObject.Parse
                // throw, and the catch below turns that into a FAIL response carrying the parser's
                // message.
                JObject body = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");
                // Permission is checked before field validation, so an unauthorized caller gets
                // the authorization message even when fields are also missing.
                bool status = await Permission.VerifyPermissionAsync(access_token, "010106");
                if (!status)
                {
                    throw new Exception("未授权查询商品类别信息");
                }
                //线上分类
                if (string.IsNullOrEmpty(CommonHandler.JsonString(body, "online_classify_name")))
                {
                    throw new ArgumentNullException("online_classify_name", "线上分类名称不能为空");
                }
            }
            catch (Exception ex)
            {
                // Only return_code and return_msg are set on this path; result_code is left unset.
                result.return_code = "FAIL";
                result.return_msg = ex.Message;
                return result;
            }
            // With validation passed, both codes report SUCCESS and no resp_data is set.
            result.return_code = "SUCCESS";
            result.result_code = "SUCCESS";
            return result;
        }
        #endregion

        #region 通用分类下载
        /// <summary>
        /// 线下分类接口
        /// </summary>
        /// <returns></returns>
        [Route("List")]
        [HttpPost]
        public async Task<CommonResult> List()
        {
            CommonResult result = new CommonResult();
            try
            {
                JObject body = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");
                bool status = await Permission.VerifyPermissionAsync(access_token, "010106");
                if (!status)
                {
                    throw new Exception("请管理员授权");
                }
                string classify_no = CommonHandler.JsonString(body, "classify_no");
            }
            catch (Exception ex)
            {
                result.return_code = "FAIL";
                result.return_msg = ex.Message;
                return result;
            }
            // return_code becomes SUCCESS before the database call, so a database failure yields
            // return_code SUCCESS together with result_code FAIL.
            result.return_code = "SUCCESS";
            try
            {
                // The connection is disposed when the using block ends, including when
                // classifyHandler.List throws.
                using (MSsqlSource source = Global.MsSqlConnect())
                {
                    result.resp_data = classifyHandler.List(source);
                }
            }
            catch (Exception ex)
            {
                // Errors from opening the connection or reading categories go into result_code and
                // result_msg rather than the return fields.
                result.result_code = "FAIL";
                result.result_msg = ex.Message;
                return result;
            }
            result.result_code = "SUCCESS";
            return result;
        }
        #endregion


        #region 商品类别查询

        /// <summary>
        /// 查询商品类别信息
        /// </summary>
        /// <returns></returns>
        [Route("query")]
        [HttpPost]
        public async Task<CommonResult> query()
        {
            CommonResult result = new CommonResult();
            try
            {
                JObject body = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");
                bool status = await Permission.VerifyPermissionAsync(access_token, "010106");
                if (!status)
                {
                    throw new Exception("请联系系统管理员授权查询数据功能");
                }
                //类别编号
                if (string.IsNullOrEmpty(CommonHandler.JsonString(body, "classify_no")))
                {
                    throw new ArgumentNullException("classify_no", "类别号不能为空");
                }
            }
            catch (Exception ex)
            {
                result.return_code = "FAIL";
                result.return_msg = ex.Message;
                return result;
            }
            result.return_code = "SUCCESS";
            result.result_code = "SUCCESS";
            return result;
        }
        #endregion

        #region 同步商品类别
        /// <summary>
        /// 创建商品类别
        /// </summary>
        /// <returns></returns>
        [Route("create")]
        [HttpPost]
        public async Task<CommonResult> create()
        {
            CommonResult result = new CommonResult();
            try
            {
                JObject body = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");
                // create and sync require permission 010107 rather than the 010106 used by the
                // read actions.
                bool status = await Permission.VerifyPermissionAsync(access_token, "010107");
                if (!status)
                {
                    throw new Exception("请联系系统管理员授权同步数据功能");
                }
                //类别编号
                string classify_no = CommonHandler.JsonString(body, "classify_no");
                //类别名称
                string classify_name = CommonHandler.JsonString(body, "classify_name");
                // classify_no is checked before classify_name, so when both are missing only the
                // classify_no message comes back.
                if (string.IsNullOrEmpty(classify_no))
                {
                    throw new ArgumentNullException("classify_no", "类别不能为空");
                }
                if (string.IsNullOrEmpty(classify_name))
                {
                    // ArgumentException takes the message first and the parameter name second, the
                    // reverse of the ArgumentNullException constructor used just above.
                    throw new ArgumentException("类别名称不能为空", "classify_name");
                }
            }
            catch (Exception ex)
            {
                result.return_code = "FAIL";
                result.return_msg = ex.Message;
                return result;
            }
            result.return_code = "SUCCESS";
            result.result_code = "SUCCESS";
            return result;
        }
        #endregion

        #region 分类同步接口

        /// <summary>
        /// 商品类别同步接口
        /// </summary>
        /// <returns></returns>
        [Route("sync")]
        [HttpPost]
        public async Task<CommonResult> SyncClassify()
        {
            CommonResult result = new CommonResult();
            try
            {
                JObject body = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");
                bool status = await Permission.VerifyPermissionAsync(access_token, "010107");
                if (!status)
                {
                    throw new Exception("请联系系统管理员授权同步数据功能");
                }
                //类别编号
                string classify_no = CommonHandler.JsonString(body, "classify_no");
                //线下类别号
                string offline_classify_no = CommonHandler.JsonString(body, "offline_classify_no");
                // Both classify_no and offline_classify_no must be non-empty; the first missing
                // one determines the returned message.
                if (string.IsNullOrEmpty(classify_no))
                {
                    throw new ArgumentNullException("classify_no", "类别不能为空");
                }
                if (string.IsNullOrEmpty(offline_classify_no))
                {
                    throw new ArgumentException("线下类别号不能为空", "offline_classify_no");
                }
            }
            catch (Exception ex)
            {
                result.return_code = "FAIL";
                result.return_msg = ex.Message;
                return result;
            }
            result.return_code = "SUCCESS";
            result.result_code = "SUCCESS";
            return result;
        }
        #endregion
    }
}
