/*
 * Settings window for the data service. On load it fills the controls from stored configuration,
 * and Save copies them back into Configure and calls Configure.Save. The database fields are read
 * from RENVILIN.eProgram.Settings.Configure but written to Configure. Opening the database
 * drop-down queries the server typed into the form for its databases, and the initialise button
 * passes the same four connection values to TigerHandler.InitEnv.
 */
using System;
using System.Windows.Forms;
using System.Data.Common;
using RENVILIN.Data;
using RENVILIN.Data.Source;
using RENVILIN.Data.Handler.TigerHandler;

namespace RENVILIN.eProgram.Service.DataController
{
    public partial class wSettings : Form
    {
        public wSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the four connection fields into Configure without calling Configure.Save.
        /// </summary>
        void RefreshBranchList()
        {
            Configure.databases = DatabaseList.Text;
            Configure.password = Passwrod.Text;
            Configure.Account = account.Text;
            Configure.ServerIp = dataBaseAddress.Text;
        }

        private void wSettings_Load(object sender, EventArgs e)
        {
            // The software type is set to the first option on every load; its change handler does
            // nothing.
            SoftType.Text = "泰格软件";
            if (!string.IsNullOrEmpty(Configure.StatisticsReportDay))
            {
                StatisticsReportDay.Text = Configure.StatisticsReportDay;
            }
            // Setting Checked raises EnableGoods_CheckedChanged when the value changes, which
            // enables SyncModel; the designer starts SyncModel disabled.
            EnableGoods.Checked = Configure.EnableGoodsSync;

            if (!string.IsNullOrEmpty(Configure.SyncModel))
            {
                SyncModel.Text = Configure.SyncModel;
            }
            dataBaseAddress.Text = RENVILIN.eProgram.Settings.Configure.databaseServerIp;
            account.Text = RENVILIN.eProgram.Settings.Configure.databaseUser;
            Passwrod.Text = RENVILIN.eProgram.Settings.Configure.databasePassword;
            // At first only the saved database name is listed, selected at index 0; the full list
            // is fetched when the drop-down opens.
            if (!string.IsNullOrEmpty(RENVILIN.eProgram.Settings.Configure.databaseName))
            {
                DatabaseList.Items.Add(RENVILIN.eProgram.Settings.Configure.databaseName);
                DatabaseList.SelectedIndex = 0;
            }
            TransferScalesUnit.Checked = Configure.TranferSacleUnit;
        }

        private void Exit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, EventArgs e)
        {
            Configure.databases = DatabaseList.Text;
            Configure.ServerIp = dataBaseAddress.Text;
            Configure.password = Passwrod.Text;
            Configure.Account = account.Text;
            Configure.StatisticsReportDay = StatisticsReportDay.Text;
            Configure.SyncModel = SyncModel.Text;
            Configure.EnableGoodsSync = EnableGoods.Checked;
            Configure.TranferSacleUnit = TransferScalesUnit.Checked;
            Configure.Save();
        }

        /// <summary>
        /// This handler is also wired to TransferScalesUnit.CheckedChanged, so toggling that box
        /// just re-applies the EnableGoods state to SyncModel.
        /// </summary>
        private void EnableGoods_CheckedChanged(object sender, EventArgs e)
        {
            SyncModel.Enabled = EnableGoods.Checked;
        }

        private void InitEnvironment_Click(object sender, EventArgs e)
        {

            TigerHandler tigerHandler = new TigerHandler();
            tigerHandler.InitEnv(dataBaseAddress.Text, account.Text, Passwrod.Text, DatabaseList.Text);
        }
        private void SoftType_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void DatabaseList_DropDown(object sender, EventArgs e)
        {
            // Without a server address and a user there is nothing to connect to, so the current
            // list is left as it is.
            if (string.IsNullOrEmpty(dataBaseAddress.Text) || string.IsNullOrEmpty(account.Text)) return;
            // The current choice is saved before Clear empties the items, and it is assigned back
            // after the reload.
            string dbname = DatabaseList.Text;
            DatabaseList.Items.Clear();
            try
            {
                // Connects to the master database with the typed credentials and lists every
                // database except master, tempdb, model and msdb.
                using (MSsqlSource Source = Global.MsSqlConnect(dataBaseAddress.Text, account.Text, Passwrod.Text, "master"))
                {
                    ((IDataSource)Source).CommandText = "select name from sysdatabases where name not in('master', 'tempdb', 'model', 'msdb')";
                    using (DbDataReader Reader = ((IDataSource)Source).ExecuteReader(false))
                    {
                        while (Reader.Read())
                        {
                            DatabaseList.Items.Add(ExFunction.GetReaderString(Reader, 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the list stays empty apart from the restored text, and the message
                // shows both the error and its inner error.
                MessageBox.Show("错误信息:" + ex.Message + "," + ex.InnerException?.Message);
            }
            
            DatabaseList.Text = dbname;
        }
    }
}
