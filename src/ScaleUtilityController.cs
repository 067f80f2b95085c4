/*
 * Exposes POST endpoints under Scale that list the weighing scales and scale goods for a branch,
 * and push a branch's goods to a chosen set of scales. Each action checks the access token through
 * Settings.Permission and uses the same two-stage return_code and result_code convention.
 * TransferScaleAsync passes the requested scales to ScaleTransmission, which maps the branch's
 * goods to Plu records and sends them with WebDriver.trans. It then reads the returned XML into
 * one status entry per scale.
 */
using RENVILIN.Data.Handler;
using RENVILIN.Data.Source;
using IKsPayBasic;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using TLD;
using static IKsPayBasic.CommonHandler;

namespace RENVILIN.eProgram.Service.DataController
{
    [RoutePrefix("Scale")]
    public class ScaleUtilityController : ApiController
    {

        [HttpPost]
        [Route("GetScaleList")]
        public async System.Threading.Tasks.Task<CommonResult> GetScaleListAsync()
        {
            var caResult = new CommonResult();

            string branch_no;
            try
            {
                JObject RequestBody = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                var access_token = JsonString(RequestBody, "access_token");
                JsonString(RequestBody, "token_type");

                // The list and item endpoints share this permission code, while the transfer
                // endpoint checks a different one.
                var isPermission = await Settings.Permission.VerifyPermissionAsync(access_token, "010103");
                if (!isPermission)
                {
                    throw new Exception("请联系管理员授权");
                }
                branch_no = JsonString(RequestBody, "branch_no");
                if (string.IsNullOrEmpty(branch_no))
                {
                    throw new Exception("仓库号不能为空");
                }
            }
            catch (Exception ex)
            {
                caResult.return_code = "FAIL";
                caResult.return_msg = ex.Message;
                return caResult;
            }

            caResult.return_code = "SUCCESS";

            try
            {
                using (MSsqlSource source = Global.MsSqlConnect())
                {
                    // The scale list is stored as the handler returns it. A database error leaves
                    // return_code SUCCESS and sets result_code FAIL.
                    caResult.resp_data = Handler.ScaleHandler.GetScaleList(source, branch_no);
                }
            }
            catch (Exception ex)
            {
                caResult.result_code = "FAIL";
                caResult.result_msg = ex.Message;
                return caResult;
            }

            caResult.result_code = "SUCCESS";
            return caResult;
        }


        [Route("GetScaleItem")]
        [HttpPost]
        public async System.Threading.Tasks.Task<CommonResult> GetScaleItem()
        {
            var caResult = new CommonResult();
            string branch_no;
            try
            {
                JObject RequestBody = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                var access_token = JsonString(RequestBody, "access_token");
                JsonString(RequestBody, "token_type");

                var isPermission = await Settings.Permission.VerifyPermissionAsync(access_token, "010103");
                if (!isPermission)
                {
                    throw new Exception("未授权查询商品信息");
                }

                branch_no = JsonString(RequestBody, "branch_no");
                if (string.IsNullOrEmpty(branch_no))
                {
                    throw new Exception("仓库号不能为空");
                }
            }
            catch (Exception ex)
            {
                caResult.return_code = "FAIL";
                caResult.return_msg = ex.Message;
                return caResult;
            }

            caResult.return_code = "SUCCESS";

            try
            {
                using (MSsqlSource source = Global.MsSqlConnect())
                {
                    // GetScaleGoods is the same query that ScaleTransmission uses to build the
                    // records it sends.
                    caResult.resp_data = Handler.ScaleHandler.GetScaleGoods(source, branch_no);
                }
            }
            catch (Exception ex)
            {
                caResult.result_code = "FAIL";
                caResult.result_msg = ex.Message;
                return caResult;
            }

            caResult.result_code = "SUCCESS";
            return caResult;

        }

        /// <summary>
        /// Builds the target scale list and the Plu list, then returns the raw text from
        /// WebDriver.trans, which the caller parses as XML. An empty branch throws before any
        /// connection is opened.
        /// </summary>
        private string ScaleTransmission(JArray scales, string branch_no)
        {
            if (string.IsNullOrEmpty(branch_no))
            {
                throw new ArgumentNullException("branch_no", "仓库号不能为空");
            }
            var ipList = new List<scale>();
            // Each array element is cast to JObject, so an element that is not a JSON object
            // throws InvalidCastException.
            foreach (JObject scaleItem in scales)
            {
                var transfer = new scale();
                transfer.scale_no = JsonString(scaleItem, "scale_no");
                transfer.scale_name = JsonString(scaleItem, "scale_name");
                transfer.scale_port = JsonString(scaleItem, "scale_port");
                transfer.scale_ip = JsonString(scaleItem, "scale_ip");
                transfer.scale_type = JsonString(scaleItem, "scale_type");
                ipList.Add(transfer);
            }

            using(MSsqlSource source = Global.MsSqlConnect())
            {
                List<Plu> pluList = new List<Plu>();
                var goodsList = Handler.ScaleHandler.GetScaleGoods(source, branch_no);
                foreach (var good in goodsList)
                {
                    Plu plu = new Plu();
                    plu.plu_no = good.barcode;
                    plu.best_days = good.life_day;
                    // weight_flag is shifted down by one, so "1" becomes "0" and "2" becomes "1".
                    // A non-numeric flag throws FormatException.
                    plu.by_count = (Convert.ToInt32(good.weight_flag) - 1).ToString();
                    plu.article_no = good.barcode;
                    plu.open_price = good.open_price;
                    plu.sell_days = good.life_day;
                    plu.plu_description = good.item_name;
                    // When Configure.TranferSacleUnit is on, the price of items with weight_flag
                    // "1" is doubled, so a sale_price of "12.50" becomes "25.00". All other items
                    // keep sale_price as it stands.
                    if (Configure.TranferSacleUnit && good.weight_flag == "1")
                    {
                        plu.unit_price = (Convert.ToDecimal(good.sale_price) * 2).ToString();
                    }
                    else
                    {
                        plu.unit_price = good.sale_price;
                    }

                    pluList.Add(plu);
                }
                return WebDriver.trans(pluList, ipList);
            }
        }

        [Route("TransferScaleAsync")]
        [HttpPost]
        public async System.Threading.Tasks.Task<CommonResult> TransferScaleAsync()
        {
            var caResult = new CommonResult();
            string branch_no;
            JArray scales;
            string taskGuid;
            try
            {
                JObject RequestBody = JObject.Parse(Request.Content.ReadAsStringAsync().Result);
                var access_token = JsonString(RequestBody, "access_token");
                JsonString(RequestBody, "token_type");

                var isPermission = await Settings.Permission.VerifyPermissionAsync(access_token, "060102");
                if (!isPermission)
                {
                    throw new Exception("未授权电子秤传送");
                }

                // A scales value that is missing or not a JSON array becomes null through the as
                // cast and is rejected.
                scales = RequestBody["scales"] as JArray;
                if (scales == null)
                {
                    throw new ArgumentNullException("scales", "秤列表不能为空");
                }
                else if (scales.Count == 0)
                {
                    throw new Exception("秤数据不能为空");
                }
                // branch_no is not checked here. An empty value is caught by ScaleTransmission in
                // the second stage, so it shows as result_code FAIL while return_code is SUCCESS.
                branch_no = JsonString(RequestBody, "branch_no");

            }
            catch (Exception ex)
            {
                caResult.return_code = "FAIL";
                caResult.return_msg = ex.Message;
                return caResult;
            }

            caResult.return_code = "SUCCESS";
           

            try
            {
                var taskContent = ScaleTransmission(scales, branch_no);
                System.Xml.XmlDocument taskXml = new System.Xml.XmlDocument();
                taskXml.LoadXml(taskContent);

                JArray result = new JArray();
                // Expects a root MTTaskResult with a ScaleResults child. If either is missing,
                // SelectSingleNode returns null and the chained call throws. Every child is cast
                // to XmlElement.
                foreach (System.Xml.XmlElement deviceNode in taskXml.SelectSingleNode("MTTaskResult").SelectSingleNode("ScaleResults").ChildNodes)
                {
                    var deviceId = deviceNode.SelectSingleNode("DeviceID").InnerText;
                    // First throws InvalidOperationException when the device ID matches no
                    // requested scale_no. That error is caught below, and the entries already
                    // built are discarded.
                    var device = scales.Where(x => JsonString(x, "scale_no") == deviceId).First();
                    // state and message come from the first TaskStatus and ReturnCode elements
                    // under the device node. If either element is absent, the indexer yields null
                    // and reading InnerText throws.
                    result.Add(new JObject()
                    {
                        new JProperty("scale_no", deviceId),
                        new JProperty("scale_name", JsonString(device, "scale_name")),
                        new JProperty("scale_ip", JsonString(device, "scale_ip")),
                        new JProperty("state",deviceNode.GetElementsByTagName("TaskStatus")[0].InnerText),
                        new JProperty("message", deviceNode.GetElementsByTagName("ReturnCode")[0].InnerText)
                    }); ;
                }
                caResult.resp_data = result;
            }
            catch (Exception ex)
            {
                caResult.result_code = "FAIL";
                caResult.result_msg = ex.Message;
                return caResult;
            }

            caResult.result_code = "SUCCESS";
            return caResult;
        }
    }
}
