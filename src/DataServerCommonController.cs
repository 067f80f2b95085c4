/*
 * Serves DataServer/common POST endpoints. Two of them read the default branch and the branch list
 * from the configured SQL Server database; the third tests whether a list of IP addresses answers
 * a ping. The database actions open a connection through Global.MsSqlConnect, pass it to
 * SocketHandler and dispose it afterwards. Ping follows the two-stage CommonResult pattern: token
 * and body problems set return_code to FAIL, and errors while pinging set result_code to FAIL.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using static RENVILIN.eProgram.Service.DataController.Handler;
using IKsPayBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Http;
namespace RENVILIN.eProgram.Service.DataController
{
    [RoutePrefix("DataServer/common")]
    public class DataServerCommonController : ApiController
    {
        /// <summary>
        /// 获取本地配置的默认仓库
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("DefaultBranchNo")]
        public CommonResult GetDefaultBranchNo()
        {
            CommonResult result = new CommonResult();
            // Both codes are set before the lookup, and this action has no catch, so an exception
            // from connecting or from the lookup leaves the action uncaught.
            result.result_code = "SUCCESS";
            result.return_code = "SUCCESS";
            using (var source = Global.MsSqlConnect())
            {
                // Trim removes surrounding whitespace from the stored branch number before it is
                // returned.
                result.resp_data = SocketHandler.GetDefaultBranchNo(source).Trim();
            }

            return result;
        }
        /// <summary>
        /// 获取仓库列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("GetBranchList")]
        public CommonResult GetBranchList()
        {
            CommonResult result = new CommonResult();
            result.return_code = "SUCCESS";
            try
            {
                using (var source = Global.MsSqlConnect())
                {
                    result.resp_data = SocketHandler.GetStockList(source);
                }
            }
            catch (Exception ex)
            {
                result.result_code = "FAIL";
                result.return_msg = ex.Message;
                return result;
            }
            result.result_code = "SUCCESS";
            return result;
        }

        /// <summary>
        /// Ping服务器
        /// </summary>
        /// <param name="ip">ip数组</param>
        /// <returns></returns>
        [Route("ping")]
        [HttpPost]
        public async Task<CommonResult> Ping()
        {
            CommonResult result = new CommonResult();
            JArray ips; //待测试连接数组
            try
            {
                JObject body = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                string access_token = CommonHandler.JsonString(body, "access_token");
                string token_type = CommonHandler.JsonString(body, "token_type");
                bool status = await RENVILIN.eProgram.Settings.Permission.VerifyPermissionAsync(access_token, "060102");
                if (!status)
                {
                    throw new Exception("未授权电子秤传送");
                }
                // A missing or non-array ip field leaves ips null, which makes the loop below
                // throw and produces result_code FAIL.
                ips = body["ip"] as JArray;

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
                Dictionary<string, bool> ping_result = new Dictionary<string, bool>();
                //创建Ping对象
                using (Ping pingSender = new Ping())
                foreach (JToken ip_2 in ips)
                {
                    string ip = (string)ip_2;
                    //Ping
                    PingReply reply = pingSender.Send(IPAddress.Parse(ip), 500);
                    //判断Ping结果状态并输出
                    if (reply.Status == IPStatus.Success)
                    {
                        // A repeated address overwrites the same dictionary key, so its last reply
                        // wins.
                        ping_result[ip] = true;
                    }
                    else
                    {
                        ping_result[ip] = false;
                    }
                }
                result.resp_data = ping_result;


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
