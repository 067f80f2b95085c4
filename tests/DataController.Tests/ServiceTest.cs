using System;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using RENVILIN.Data;
using RENVILIN.Data.Handler.TigerHandler;
using RENVILIN.eProgram.Service.DataController;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataController.Tests
{
    /// <summary>
    /// Each test gets a fresh database of its own name, a tokens file and the server as the start
    /// builds it: "all" holds every permission (account A001), "none" holds none (account B002).
    /// </summary>
    public abstract class ServiceTest
    {
        protected readonly HttpClient Client = new HttpClient(Program.CreateServer()) { BaseAddress = new Uri("http://localhost/") };

        protected ServiceTest(string database, params string[] limitedPermissions)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            File.Delete(Path.Combine(folder, "Databases", database + ".db"));
            File.WriteAllText(Path.Combine(folder, "tokens.json"), new JObject
            {
                { "all", new JObject { { "account_id", "A001" }, { "permissions", new JArray("010101", "010102", "010103", "010104", "010105", "010106", "010107", "020101", "030101", "030201", "030301", "040201", "040301", "040502", "060101", "060102") } } },
                { "none", new JObject { { "account_id", "B002" }, { "permissions", new JArray() } } },
                { "limited", new JObject { { "account_id", "C003" }, { "permissions", new JArray(limitedPermissions) } } },
            }.ToString());
            RENVILIN.eProgram.Settings.Configure.databaseServerIp = "127.0.0.1";
            RENVILIN.eProgram.Settings.Configure.databaseUser = "sa";
            RENVILIN.eProgram.Settings.Configure.databasePassword = "";
            RENVILIN.eProgram.Settings.Configure.databaseName = database;
            new TigerHandler().InitEnv("127.0.0.1", "sa", "", database);
        }

        /// <summary>
        /// Posts the body with access_token "all" and token_type "account" unless it names its own.
        /// </summary>
        protected JObject Post(string route, JObject body)
        {
            var request = new JObject { { "access_token", "all" }, { "token_type", "account" } };
            request.Merge(body);
            var response = Client.PostAsync(route, new StringContent(request.ToString(), Encoding.UTF8, "application/json")).Result;
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Runs SQL on the test's database with the values as @p0, @p1, ...
        /// </summary>
        protected static void Exec(string sql, params object[] values) => Run(sql, values, source => source.ExecuteNonQuery());

        /// <summary>
        /// Reads rows from the test's database with the values as @p0, @p1, ...
        /// </summary>
        protected static DataTable Query(string sql, params object[] values) => Run(sql, values, source => source.ExecuteDataTable());

        static T Run<T>(string sql, object[] values, Func<IDataSource, T> execute)
        {
            using (var source = Global.MsSqlConnect())
            {
                source.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    source.AddParameter("@p" + i, values[i]);
                }
                return execute(source);
            }
        }
    }
}
