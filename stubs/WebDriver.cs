// Stand-in for the scale maker's driver, which talks to the scales. trans writes each scale's
// PLU records to Scales/<scale_no>.json beside the program and answers the driver's task XML
// (MTTaskResult/ScaleResults, one element a scale), computed from what was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace TLD
{
    public class Plu
    {
        public string plu_no;
        public string article_no;
        public string plu_description;
        public string unit_price;
        public string by_count;
        public string open_price;
        public string best_days;
        public string sell_days;
    }

    public class scale
    {
        public string scale_no;
        public string scale_name;
        public string scale_ip;
        public string scale_port;
        public string scale_type;
    }

    public static class WebDriver
    {
        public static string trans(List<Plu> plus, List<scale> scales)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scales");
            Directory.CreateDirectory(folder);
            var results = new XElement("ScaleResults");
            foreach (scale item in scales)
            {
                bool sent = IPAddress.TryParse(item.scale_ip, out _);
                if (sent)
                {
                    File.WriteAllText(Path.Combine(folder, item.scale_no + ".json"), JsonConvert.SerializeObject(plus));
                }
                results.Add(new XElement("ScaleResult",
                    new XElement("DeviceID", item.scale_no),
                    new XElement("TaskStatus", sent ? "Succeed" : "Failed"),
                    new XElement("ReturnCode", sent ? plus.Count + " PLU" : "invalid ip " + item.scale_ip)));
            }
            return new XElement("MTTaskResult", results).ToString();
        }
    }
}
