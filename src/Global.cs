/*
 * Provides file and database helpers for the data service. Cache files go under Cache\<account> in
 * the application base directory. WriteAccountSheetCache flattens sheet detail rows into
 * comma-separated lines before handing them to WriteAccountCache. The MsSqlConnect overloads open
 * MSsqlSource connections, by default with the server, user, password and database from Configure,
 * and return them open for the caller to dispose. GenerateConnectString builds the matching
 * SqlConnectionStringBuilder without connecting.
 */
using System;
using System.Text;
using System.ComponentModel.Design;
using IKsPayBasic;
using RENVILIN.Data.Source;
using Newtonsoft.Json.Linq;
using System.Web;
using System.IO;
using Newtonsoft.Json;

namespace RENVILIN.eProgram.Service.DataController
{
    static class Global
    {
        /// <summary>
        /// 写账套缓存
        /// </summary>
        /// <param name="account">账套首字母</param>
        /// <param name="fileName">文件名称</param>
        /// <param name="content">文件内容</param>
        public static void WriteAccountCache(string account, string fileName, string content)
        {
            // Path segments are joined with backslashes, giving
            // BaseDirectory\Cache\<account>\<fileName>.
            string cachePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache\\" + account);
            if (!Directory.Exists(cachePath))
            {
                // CreateDirectory also creates a missing Cache parent folder.
                Directory.CreateDirectory(cachePath);
            }
            // WriteAllText replaces any existing file of the same name.
            File.WriteAllText(cachePath + "\\" + fileName, content);
        }
        /// <summary>
        /// 单据写入相应账套中
        /// 
        /// 存储格式：条码，数量，价格
        /// </summary>
        /// <param name="account">账套</param>
        /// <param name="fileName">文件名称</param>
        /// <param name="content">单据明细列表</param>
        public static void WriteAccountSheetCache(string account, string fileName, JArray content)
        {
            StringBuilder csvContent = new StringBuilder();
            // Every element must be a JSON object; any other token fails the cast and throws.
            foreach (JObject item in content)
            {
                string barcode = CommonHandler.JsonString(item, "barcode");
                string qty = CommonHandler.JsonString(item, "qty");
                string price = CommonHandler.JsonString(item, "price");
                //进价
                if (item.ContainsKey("in_price"))
                {
                    price = CommonHandler.JsonString(item, "in_price");
                }
                else if (item.ContainsKey("out_price"))
                {
                    price = CommonHandler.JsonString(item, "out_price");
                }//售价
                else if (item.ContainsKey("price"))
                {
                    price = CommonHandler.JsonString(item, "price");
                }
                // Fields are joined without quoting, one line per item; an empty array writes an
                // empty file.
                csvContent.AppendLine(barcode + "," + qty + "," + price);
            }
            WriteAccountCache(account, fileName, csvContent.ToString());
        }

        /// <summary>
        /// 打开MS SQL连接
        /// </summary>
        /// <param name="DatabaseName">数据库名称</param>
        /// <returns></returns>
        public static MSsqlSource MsSqlConnect(string DatabaseName)
        {
            MSsqlSource source = new MSsqlSource();
            // The returned source is already open; callers such as the controllers wrap it in
            // using so it is closed.
            source.Open(Configure.ServerIp, Configure.Account, Configure.password, DatabaseName, 5);
            return source;
        }

        public static MSsqlSource MsSqlConnect()
        {
            // Takes the database name from Configure.databases.
            var source = MsSqlConnect(Configure.databases);
            return source;
            
        }

        public static MSsqlSource MsSqlConnect(string ip,string account,string password,string databaseName)
        {
            MSsqlSource source = new MSsqlSource();
            source.Open(ip, account, password, databaseName, 5);
            return source;

        }
        public static System.Data.SqlClient.SqlConnectionStringBuilder GenerateConnectString()
        {
            return GenerateConnectString(Configure.ServerIp, Configure.Account, Configure.password, Configure.databases);
        }

        public static System.Data.SqlClient.SqlConnectionStringBuilder GenerateConnectString(string ip, string account,string password, string databaseName)
        {
            // Only these four fields are set; other builder options keep their defaults, and no
            // connection is opened.
            var conn = new System.Data.SqlClient.SqlConnectionStringBuilder()
            {
                DataSource = ip,
                UserID = account,
                Password = password,
                InitialCatalog = databaseName
            };
            return conn;
        }

    }
}
