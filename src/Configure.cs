/*
 * Exposes the data service's settings as static properties backed by Settings.Configure. Feature
 * flags, sync mode, default branch and report range are read and written through
 * GetSettings/SaveSettings by key. The database server, user, password and name map straight onto
 * Settings.Configure fields. ReportStartTime derives a start instant from the stored report range,
 * Global reads the database properties when it opens SQL connections, and Save forwards to
 * Settings.Configure.Save.
 */
using System;
using RENVILIN.eProgram.Settings;
namespace RENVILIN.eProgram.Service.DataController
{
    static class Configure
    {
        /// <summary>
        /// 启用商品同步功能
        /// </summary>
        internal static bool EnableGoodsSync
        {
            get
            {
                // A missing or empty value reads as false; any other text goes through
                // Convert.ToBoolean, which accepts only "True" or "False" in any casing and throws
                // FormatException otherwise.
                var enableValue = Settings.Configure.GetSettings("EnableSyncGoods");
                if (string.IsNullOrEmpty(enableValue))
                {
                    return false;
                }
                return Convert.ToBoolean(enableValue);

            }
            set
            {
                // The third argument is the description text stored with the key; the flag is
                // written as "True" or "False" by bool.ToString, which the getter can parse back.
                RENVILIN.eProgram.Settings.Configure.SaveSettings("EnableSyncGoods", value.ToString(),"是否启用同步商品信息功能");
            }
        }
        internal static string SyncModel
        {
            get
            {
                return Settings.Configure.GetSettings("GoodsSyncModel");
                
            }
            set
            {
                RENVILIN.eProgram.Settings.Configure.SaveSettings("GoodsSyncModel", value,"商品同步模式");
            }
        }
        internal static string ServerIp
        {
            get
            {
                // Unlike the keyed settings, the four database properties read and write
                // Settings.Configure fields directly, and Global.MsSqlConnect and
                // GenerateConnectString take their values from here.
                return Settings.Configure.databaseServerIp;
            }
            set
            {
                Settings.Configure.databaseServerIp = value;
            }
        }
        internal static string Account
        {
            get
            {
                return Settings.Configure.databaseUser;
            }
            set
            {
                Settings.Configure.databaseUser = value;
            }
        }
        internal static string password
        {
            get
            {
                return Settings.Configure.databasePassword;
            }
            set
            {
                Settings.Configure.databasePassword = value;
            }
        }
        internal static string databases
        {
            get
            {
                return Settings.Configure.databaseName;
            }
            set
            {
                Settings.Configure.databaseName = value;
            }
        }
        internal static string defaultBranchNo
        {
            get
            {
                return Settings.Configure.GetSettings("defaultBranchNo");
            }
            set
            {
                RENVILIN.eProgram.Settings.Configure.SaveSettings("defaultBranchNo", value,"默认仓库号");
            }
        }
        internal static  string StatisticsReportDay
        {
            get
            {
                return RENVILIN.eProgram.Settings.Configure.GetSettings("DataServerStatisticsReportDay");
            }
            set
            {
                RENVILIN.eProgram.Settings.Configure.SaveSettings("DataServerStatisticsReportDay", value,"数据服务中统计报表的默认天数");
            }
        }

        /// <summary>
        /// Data基础服务查询天数统计范围
        /// </summary>
        static int ConvertReportDay
        {
            get
            {
                // Any stored value other than the four labels, including null, keeps this 30-day
                // default.
                var day = 30;
                switch (StatisticsReportDay)
                {
                    case "一个月":
                        {
                            day = 30;
                            break;
                        }
                    case "三个月":
                        {
                            day = 90;
                            break;
                        }
                    case "六个月":
                        {
                            day = 180;
                            break;
                        }
                    case "十二个月":
                        {
                            // Twelve months maps to 360 days rather than 365, that is, twelve
                            // 30-day blocks.
                            day = 360;
                            break;
                        }
                }
                return day;
            }
        }
        /// <summary>
        /// Data基础服务统计起始时间
        /// </summary>
        internal static DateTime ReportStartTime
        {
            get
            {
                // Days become hours for the TimeSpan; for 三个月 that is 90 * 24 = 2160 hours, so the
                // start is exactly 90 days before the current local time.
                int day = ConvertReportDay * 24;
                return DateTime.Now.Subtract(new TimeSpan(day, 0, 0));
            }
        }

        /// <summary>
        /// 传秤单位转换
        /// </summary>
        public static bool TranferSacleUnit
        {
            get
            {
                // A null setting is replaced by "false" before parsing.
                return Convert.ToBoolean(Settings.Configure.GetSettings("TranferSacleUnit") ?? "false");
            }

            set => Settings.Configure.SaveSettings("TranferSacleUnit", value.ToString(),"传秤是否斤转公斤，是-所有称重商品单价翻倍 否-单价不翻倍");
        }
        public static void Save()
        {
            // Delegates persistence to Settings.Configure.Save.
            Settings.Configure.Save();
        }
    }
}
