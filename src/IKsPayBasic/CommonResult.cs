/*
 * Envelope that every action returns, serialized with these exact property names as its JSON field
 * names.
 */
namespace IKsPayBasic
{
    /// <summary>
    /// 接口通用应答：return_code/return_msg 报告请求解析与鉴权，result_code/result_msg 报告数据处理，resp_data 为返回数据
    /// </summary>
    public class CommonResult
    {
        public string return_code { get; set; }
        public string return_msg { get; set; }
        public string result_code { get; set; }
        public string result_msg { get; set; }
        public object resp_data { get; set; }
    }
}
