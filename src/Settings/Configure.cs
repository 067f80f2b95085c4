/*
 * Settings store kept in memory and loaded once from settings.ini in the program folder when the
 * class is first used. GetSettings and the named properties read the in-memory values. Setters and
 * SaveSettings change only memory, so nothing reaches disk until Save rewrites the whole file from
 * the dictionaries. Lines that are neither key=value nor a description are dropped on the next
 * Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RENVILIN.eProgram.Settings
{
    /// <summary>
    /// 程序设置，保存在程序目录下的 settings.ini（每行 键=值，上一行 # 开头为说明）；只有 Save 写文件
    /// </summary>
    public static class Configure
    {
        static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.ini");
        /// <summary>
        /// values and descriptions always hold the same keys, because every path that writes one
        /// also writes the other.
        /// </summary>
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        static readonly Dictionary<string, string> descriptions = new Dictionary<string, string>();

        static Configure()
        {
            // Without the file every setting reads as null until it is set.
            if (!File.Exists(FilePath)) return;
            string description = null;
            foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
            {
                int split = line.IndexOf('=');
                // The # check comes first, so "#a=b" is a description rather than a setting. A
                // description waits for the next key=value line; blank lines and lines without '='
                // in between are skipped and do not clear it.
                if (line.StartsWith("#"))
                {
                    description = line.Substring(1).Trim();
                }
                else if (split > 0)
                {
                    string key = line.Substring(0, split).Trim();
                    values[key] = line.Substring(split + 1).Trim();
                    descriptions[key] = description;
                    description = null;
                }
            }
        }

        public static string GetSettings(string key)
        {
            return values.TryGetValue(key, out string value) ? value : null;
        }

        public static void SaveSettings(string key, string value, string description)
        {
            values[key] = value;
            descriptions[key] = description;
        }

        public static void Save()
        {
            StringBuilder content = new StringBuilder();
            foreach (var item in values)
            {
                // A null or empty description writes no # line. Save writes "# " plus the text,
                // and loading trims it back.
                if (!string.IsNullOrEmpty(descriptions[item.Key]))
                {
                    content.AppendLine("# " + descriptions[item.Key]);
                }
                content.AppendLine(item.Key + "=" + item.Value);
            }
            File.WriteAllText(FilePath, content.ToString(), Encoding.UTF8);
        }

        public static string databaseServerIp
        {
            get => GetSettings("databaseServerIp");
            set => SaveSettings("databaseServerIp", value, "数据库服务器地址");
        }

        public static string databaseUser
        {
            get => GetSettings("databaseUser");
            set => SaveSettings("databaseUser", value, "数据库用户");
        }

        public static string databasePassword
        {
            get => GetSettings("databasePassword");
            set => SaveSettings("databasePassword", value, "数据库口令");
        }

        public static string databaseName
        {
            get => GetSettings("databaseName");
            set => SaveSettings("databaseName", value, "数据库名称");
        }

        /// <summary>
        /// Read-only here; it can still be given a value through SaveSettings("mch_no", ...).
        /// </summary>
        public static string mch_no => GetSettings("mch_no");
    }
}
