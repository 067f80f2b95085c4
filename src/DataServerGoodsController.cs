/*
 * Exposes the goods endpoints. Every POST endpoint works in two phases. First it reads the JSON
 * body, checks access_token against a permission code through Permission and validates fields.
 * Then it calls the shared Handler.GoodsHandler instance, usually with a source from
 * Global.MsSqlConnect. A first-phase failure sets return_code and return_msg and returns at once.
 * After that return_code is SUCCESS, and a data-phase failure sets result_code and result_msg
 * instead. Callers must check return_code before result_code. Insert and modify report per-item
 * outcomes in a JSON array; list and query return handler data as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using RENVILIN.Data.Source;
using RENVILIN.eProgram.Settings;
using IKsPayBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RENVILIN.eProgram.Service.DataController
{
    /// <summary>
    /// Attribute routing joins this prefix to each Route, so Test answers GET DataServer/Goods/test
    /// and the others answer POST DataServer/Goods/&lt;route&gt;.
    /// </summary>
    [RoutePrefix("DataServer/Goods")]

    public class DataServerGoodsController : ApiController
    {
        [HttpGet()]
        [Route("test")]
        public string Test()
        {
            // Needs no body or token, so a reply only shows that the controller is reachable.
            return "test is ok";
        }
        /// <summary>
        /// 生成商品货号
        /// </summary>
        /// <returns></returns>
        [HttpPost()]
        [Route("GenerateKeyNo")]
        public async Task<CommonResult> GenerateKeyNo()
        {
            // The envelope is filled in two steps: return_code covers parsing and permission, and
            // result_code is assigned only after return_code has become SUCCESS.
            CommonResult result = new CommonResult();

            List<Data.Handler.Ware> wares;
            try
            {
                // The read blocks on .Result, and JObject.Parse throws on a body that is not a
                // JSON object; either error lands in the catch below as return_msg.
                string body = Request.Content.ReadAsStringAsync().Result;
                JObject jObj_Body = JObject.Parse(body);
                string token = CommonHandler.JsonString(jObj_Body, "access_token");
                string token_type = CommonHandler.JsonString(jObj_Body, "token_type");
                // token_type is checked before access_token, so a body missing both reports
                // token_type; ArgumentNullException puts the parameter name into the message.
                if (string.IsNullOrEmpty(token_type))
                {
                    throw new ArgumentNullException("token_type");
                }
                if (string.IsNullOrEmpty(token))
                {
                    throw new ArgumentNullException("access_token");
                }
                // Permission code 010102 gates this endpoint and is shared with ModifyItem.
                if (!await Permission.VerifyPermissionAsync(token, "010102"))
                {
                    throw new Exception("请联系管理员授权");
                }
                // items is read as a JSON string and deserialized into Ware objects, which are
                // passed on to the handler.
                wares = JsonConvert.DeserializeObject<List<Data.Handler.Ware>>(CommonHandler.JsonString(jObj_Body, "items"));
            }
            catch (Exception error)
            {
                result.return_code = "FAIL";
                result.return_msg = error.Message;
                return result;
            }

            result.return_code = "SUCCESS";
            try
            {
                // The handler gets a connection string rather than an open source, plus the whole
                // list; the same Ware objects are serialized next, so any values it sets on them
                // are what the caller receives.
                Handler.GoodsHandler.GenerateKeyNo(Global.GenerateConnectString(), wares);
                JObject respData = new JObject();
                // SerializeObject returns text, so resp_data.items holds a JSON string rather than
                // a nested array, and null properties are left out of it.
                respData.Add("items", JsonConvert.SerializeObject(wares, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                result.resp_data = respData;
            }
            catch (Exception error)
            {
                result.result_code = "FAIL";
                result.result_msg = error.Message;
                return result;
            }
            result.result_code = "SUCCESS";
            return result;
        }

        /// <summary>
        /// 商品新增
        /// </summary>
        /// <returns></returns>
        [HttpPost()]
        [Route("InsertItem")]
        public async Task<CommonResult> InsertItem()
        {
            CommonResult result = new CommonResult();

            List<Data.Handler.Ware> wares;
            try
            {
                string body = Request.Content.ReadAsStringAsync().Result;
                JObject jObj_Body = JObject.Parse(body);
                string token = CommonHandler.JsonString(jObj_Body, "access_token");
                string token_type = CommonHandler.JsonString(jObj_Body, "token_type");
                // Unlike GenerateKeyNo, empty tokens are not rejected up front; the token goes
                // straight to the check against code 010101.
                if (!await Permission.VerifyPermissionAsync(token, "010101"))
                {
                    throw new Exception("请联系管理员授权");
                }
                wares = JsonConvert.DeserializeObject<List<Data.Handler.Ware>>(CommonHandler.JsonString(jObj_Body, "items"));
            }
            catch (Exception error)
            {
                result.return_code = "FAIL";
                result.return_msg = error.Message;
                return result;
            }

            result.return_code = "SUCCESS";
            try
            {
                JArray list = new JArray();
                // One source is opened for the whole batch and is disposed when the loop ends or
                // throws.
                using (MSsqlSource source = Global.MsSqlConnect())
                {
                    foreach (var item in wares)
                    {
                        // Checks run in a fixed order per item: barcode first, then item_no. For
                        // items A (barcode exists), B (no item_no) and C (item_no exists) the
                        // array is [FAIL barcode, B's insert outcome, FAIL item number].
                        if (Handler.GoodsHandler.ContainsBarcode(source, item.barcode))
                        {
                            list.Add(new JObject { { "state", "FAIL" }, { "message", "商品条码已经存在" } });
                            continue;
                        }
                        // Only an empty item_no gets a generated one; a supplied item_no is kept
                        // only if it is not already taken.
                        if (string.IsNullOrEmpty(item.item_no))
                        {
                            Handler.GoodsHandler.GenerateKeyNo(source, item);
                        }
                        else if (Handler.GoodsHandler.ContainsItemNo(source, item.item_no))
                        {
                            list.Add(new JObject { { "state", "FAIL" }, { "message", "商品货号已经存在" } });
                            continue;
                        }
                        // Each item that passes both checks yields exactly one array entry from
                        // Insert's state and message, so entries line up with input order.
                        var resule = Handler.GoodsHandler.Insert(source, item);
                        list.Add(new JObject { { "state", resule.state ? "SUCCESS" : "FAIL" }, { "message", resule.message } });
                    }
                }

                // Entries carry no item_no or barcode, so callers match them to items by position.
                result.resp_data = list;
            }
            catch (Exception error)
            {
                // An exception mid-loop discards the array built so far and reports only the
                // message.
                result.result_code = "FAIL";
                result.result_msg = error.Message;
                return result;
            }
            result.result_code = "SUCCESS";
            return result;
        }

        /// <summary>
        /// 商品全列表集
        /// </summary>
        /// <returns></returns>
        [Route("list")]
        [HttpPost()]
        public async Task<CommonResult> List()
        {
            CommonResult result = new CommonResult();
            string branch_no;
            try
            {
                String body = Request.Content.ReadAsStringAsync().Result;
                JObject jObj_Body = JObject.Parse(body);
                string token = CommonHandler.JsonString(jObj_Body, "access_token");
                string token_type = CommonHandler.JsonString(jObj_Body, "token_type");
                // List and GetItemCache are both gated by code 010107.
                if (!await Permission.VerifyPermissionAsync(token, "010107"))
                {
                    throw new Exception("请联系管理员授权");
                }

                // branch_no is checked only after the permission check passes, so an unauthorized
                // caller sees the permission message first.
                branch_no = CommonHandler.JsonString(jObj_Body, "branch_no");
                if (string.IsNullOrEmpty(branch_no))
                {
                    throw new Exception("仓库号不能为空");
                }
            }

            catch (Exception error)
            {
                result.return_code = "FAIL";
                result.return_msg = error.Message;
                return result;
            }
            result.return_code = "SUCCESS";


            try
            {
                using (Data.Source.MSsqlSource source = Global.MsSqlConnect())
                {
                    // The handler's result becomes resp_data unchanged, with no field masking as
                    // in query.
                    result.resp_data = Handler.GoodsHandler.List(source, branch_no);
                }
            }
            catch (Exception error)
            {
                result.result_code = "FAIL";
                result.result_msg = error.Message;
                return result;
            }
            result.result_code = "SUCCESS";
            return result;
        }

        /// <summary>
        /// 黑麦下载商品时调用此接口
        /// </summary>
        /// <returns></returns>
        [Route("GetItemCache")]
        [HttpPost()]
        public async Task<CommonResult> GetItemCache()
        {
            CommonResult result = new CommonResult();
            string branch_no;
            {
                try
                {
                    String body = Request.Content.ReadAsStringAsync().Result;
                    JObject jObj_Body = JObject.Parse(body);
                    string token = CommonHandler.JsonString(jObj_Body, "access_token");
                    string token_type = CommonHandler.JsonString(jObj_Body, "token_type");
                    // Same permission code, branch_no rule and handler call as List; only the
                    // error messages differ, and the extra braces only scope the two phases.
                    if (!await Permission.VerifyPermissionAsync(token, "010107"))
                    {
                        throw new Exception("未授权下载商品信息");
                    }
                    branch_no = CommonHandler.JsonString(jObj_Body, "branch_no");
                    if (string.IsNullOrEmpty(branch_no))
                    {
                        throw new Exception("仓库不能为空");
                    }
                }

                catch (Exception error)
                {
                    result.return_code = "FAIL";
                    result.return_msg = error.Message;
                    return result;
                }
            }
            result.return_code = "SUCCESS";

            {
                try
                {
                    using (Data.Source.MSsqlSource source = Global.MsSqlConnect())
                    {
                        // The source is disposed as soon as List returns, so the returned data
                        // must not depend on an open connection.
                        result.resp_data = Handler.GoodsHandler.List(source, branch_no);
                    }
                }
                catch (Exception error)
                {
                    result.result_code = "FAIL";
                    result.result_msg = error.Message;
                    return result;
                }
            }
            result.result_code = "SUCCESS";

            return result;
        }

        ///<summary>
        ///根据商品条码查询商品信息
        ///</summary>
        [Route("query")]
        [HttpPost()]
        public async Task<CommonResult> query()
        {
            CommonResult result = new CommonResult();
            // The flags start false, so any field whose permission is not confirmed below is
            // blanked.
            bool show_inprice = false;
            bool show_classify = false;
            bool show_supcust = false;
            string barcode;
            string branch_no, token_type;
            {
                try
                {
                    String body = Request.Content.ReadAsStringAsync().Result;
                    JObject jObj_Body = JObject.Parse(body);
                    string access_token = CommonHandler.JsonString(jObj_Body, "access_token");
                    token_type = CommonHandler.JsonString(jObj_Body, "token_type");
                    if (!await Permission.VerifyPermissionAsync(access_token, "010103"))
                    {
                        throw new Exception("未授权查询商品信息");
                    }
                    // barcode is not checked for emptiness; only branch_no is required.
                    barcode = CommonHandler.JsonString(jObj_Body, "barcode");
                    branch_no = CommonHandler.JsonString(jObj_Body, "branch_no");
                    if (string.IsNullOrEmpty(branch_no))
                    {
                        throw new Exception("仓库号不能为空");
                    }
                    // Every token is checked against 010104 cost price, 010105 supplier and 010106
                    // category; token_type is the caller's own claim and grants no field.
                    {
                        JArray permission = new JArray {
                                        "010104",
                                        "010105",
                                        "010106"
                                    };
                        // The three codes are checked in one batch call against the same access
                        // token used for 010103.
                        Dictionary<string, bool> bs = await Permission.BatchVerifyUserPermission(access_token, permission.Select(x => x.ToString()).ToArray());
                        // A code missing from the returned dictionary counts as denied rather than
                        // throwing KeyNotFoundException.
                        show_classify = bs.ContainsKey("010106") ? bs["010106"] : false;
                        show_inprice = bs.ContainsKey("010104") ? bs["010104"] : false;
                        show_supcust = bs.ContainsKey("010105") ? bs["010105"] : false;
                    }

                    // Convert.ToBoolean accepts only true or false in any letter case; other
                    // non-empty text throws FormatException, which fails the request through
                    // return_msg.
                    string accuracy = CommonHandler.JsonString(jObj_Body, "accuracy");
                    if (!string.IsNullOrEmpty(accuracy))
                        Convert.ToBoolean(CommonHandler.JsonString(jObj_Body, "accuracy"));
                }
                catch (Exception error)
                {
                    result.return_code = "FAIL";
                    result.return_msg = error.Message;
                    return result;
                }
            }
            result.return_code = "SUCCESS";

            try
            {
                using (Data.Source.MSsqlSource source = Global.MsSqlConnect())
                {
                    // The wares are looked up by barcode within branch_no.
                    List<Data.Handler.Ware> wares = Handler.GoodsHandler.GetWares(source, barcode, branch_no, false);

                    {
                        // With all three permissions granted, the list is returned unmasked.
                        if (show_inprice && show_classify && show_supcust)
                        {
                            result.resp_data = wares;
                        }
                        else
                        {
                            // Masking edits the Ware objects in place. A token holding only 010104
                            // keeps in_price, while class_no, sup_no and sup_name become empty
                            // strings.
                            for (int i = 0; i < wares.Count; i++)
                            {
                                Data.Handler.Ware item = wares[i];
                                if (!show_inprice)
                                {
                                    item.in_price = "";
                                }
                                if (!show_classify)
                                {
                                    item.class_no = "";
                                }
                                if (!show_supcust)
                                {
                                    item.sup_no = "";
                                }
                                // sup_name follows the same supplier permission as sup_no, so both
                                // are cleared together.
                                if (!show_supcust)
                                {
                                    item.sup_name = "";
                                }
                            }
                        }
                    }
                    // Both branches end with the same list object, so resp_data holds the masked
                    // wares.
                    result.resp_data = wares;
                }
            }

            catch (Exception error)
            {
                result.result_code = "FAIL";
                result.result_msg = error.Message;
                return result;
            }
            result.result_code = "SUCCESS";
            return result;
        }

        /// <summary>
        /// 编辑修改商品修改
        /// </summary>
        /// <returns></returns>
        [HttpPost()]
        [Route("ModifyItem")]
        public async Task<CommonResult> modifyitem()
        {
            CommonResult result = new CommonResult();
            string branch_no;
            List<Data.Handler.Ware> wares;
            {
                try
                {
                    string body = Request.Content.ReadAsStringAsync().Result;
                    JObject jObj_Body = JObject.Parse(body);
                    string token = CommonHandler.JsonString(jObj_Body, "access_token");
                    string token_type = CommonHandler.JsonString(jObj_Body, "token_type");
                    // Same empty checks and the same code 010102 as GenerateKeyNo, so one grant
                    // allows both key generation and modification.
                    if (string.IsNullOrEmpty(token_type))
                    {
                        throw new ArgumentNullException("token_type");
                    }
                    if (string.IsNullOrEmpty(token))
                    {
                        throw new ArgumentNullException("access_token");
                    }
                    if (!await Permission.VerifyPermissionAsync(token, "010102"))
                    {
                        throw new Exception("未授权修改商品信息");
                    }
                    // Trim lets a whitespace-only branch_no fail the empty check that follows.
                    branch_no = CommonHandler.JsonString(jObj_Body, "branch_no").Trim();
                    if (string.IsNullOrEmpty(branch_no))
                    {
                        throw new Exception("仓库号不能为空");
                    }
                    wares = JsonConvert.DeserializeObject<List<Data.Handler.Ware>>(CommonHandler.JsonString(jObj_Body, "items"));
                }
                catch (Exception error)
                {
                    result.return_code = "FAIL";
                    result.return_msg = error.Message;
                    return result;
                }
            }
            result.return_code = "SUCCESS";

            {
                try
                {
                    JArray list = new JArray();
                    using (MSsqlSource source = Global.MsSqlConnect())
                    {
                        foreach (var item in wares)
                        {
                            // Each item is updated on its own against branch_no; a FAIL state for
                            // one item does not stop the rest.
                            var resule = Handler.GoodsHandler.Update(source, item, branch_no);
                            // Unlike InsertItem, each entry echoes item_no and barcode, so callers
                            // can match outcomes by key rather than by position.
                            list.Add(new JObject { { "item_no", item.item_no }, { "barcode", item.barcode }, { "state", resule.state ? "SUCCESS" : "FAIL" }, { "message", resule.message } });
                        }
                    }

                    result.resp_data = list;
                }
                catch (Exception error)
                {
                    // An exception aborts the loop; the per-item array is dropped and only the
                    // message is returned.
                    result.result_code = "FAIL";
                    result.result_msg = error.Message;
                    return result;
                }
            }
            result.result_code = "SUCCESS";
            return result;
        }

    }
}
