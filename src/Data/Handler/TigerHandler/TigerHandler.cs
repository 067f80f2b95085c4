/*
 * Creates missing tables from schema.sql in the application base directory. The script is split on
 * semicolons, and each statement runs only when its target table cannot be queried.
 */
using System;
using System.IO;
using RENVILIN.eProgram.Service.DataController;

namespace RENVILIN.Data.Handler.TigerHandler
{
    public class TigerHandler
    {
        /// <summary>
        /// 初始化数据库：执行程序目录下 schema.sql 中的建表语句，已有的表跳过
        /// </summary>
        public void InitEnv(string ip, string account, string password, string database)
        {
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
            using (var source = Global.MsSqlConnect(ip, account, password, database))
            {
                foreach (string statement in schema.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Splits into at most four words, so for create table goods(...) the third
                    // word, goods, is the table that gets probed. Statements with fewer than three
                    // words are skipped.
                    string[] words = statement.Trim().Split(new[] { ' ', '(', '\r', '\n' }, 4, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length < 3) continue;
                    try
                    {
                        // 表已存在时查询成功，不再建表
                        source.CommandText = "select count(*) from " + words[2];
                        source.ExecuteScalar();
                    }
                    catch (Exception)
                    {
                        source.CommandText = statement;
                        source.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
