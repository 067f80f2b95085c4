namespace RENVILIN.eProgram.Service.DataController
{
    partial class wSettings
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(wSettings));
            this.Exit = new System.Windows.Forms.Button();
            this.Save = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.InitEnvironment = new System.Windows.Forms.Button();
            this.SoftType = new System.Windows.Forms.ComboBox();
            this.StatisticsReportDay = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.SyncModel = new System.Windows.Forms.ComboBox();
            this.EnableGoods = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.Passwrod = new System.Windows.Forms.TextBox();
            this.account = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.DatabaseList = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.dataBaseAddress = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.TransferScalesUnit = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // Exit
            // 
            this.Exit.Location = new System.Drawing.Point(569, 175);
            this.Exit.Name = "Exit";
            this.Exit.Size = new System.Drawing.Size(77, 40);
            this.Exit.TabIndex = 0;
            this.Exit.Text = "退出";
            this.Exit.UseVisualStyleBackColor = true;
            this.Exit.Click += new System.EventHandler(this.Exit_Click);
            // 
            // Save
            // 
            this.Save.Location = new System.Drawing.Point(483, 175);
            this.Save.Name = "Save";
            this.Save.Size = new System.Drawing.Size(77, 40);
            this.Save.TabIndex = 0;
            this.Save.Text = "保存";
            this.Save.UseVisualStyleBackColor = true;
            this.Save.Click += new System.EventHandler(this.Save_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.InitEnvironment);
            this.groupBox1.Controls.Add(this.SoftType);
            this.groupBox1.Controls.Add(this.StatisticsReportDay);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Location = new System.Drawing.Point(12, 79);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(636, 70);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "基本配置";
            // 
            // InitEnvironment
            // 
            this.InitEnvironment.Location = new System.Drawing.Point(557, 23);
            this.InitEnvironment.Name = "InitEnvironment";
            this.InitEnvironment.Size = new System.Drawing.Size(68, 38);
            this.InitEnvironment.TabIndex = 2;
            this.InitEnvironment.Text = "初始化";
            this.InitEnvironment.UseVisualStyleBackColor = true;
            this.InitEnvironment.Click += new System.EventHandler(this.InitEnvironment_Click);
            // 
            // SoftType
            // 
            this.SoftType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SoftType.FormattingEnabled = true;
            this.SoftType.Items.AddRange(new object[] {
            "泰格软件",
            "熊猫软件"});
            this.SoftType.Location = new System.Drawing.Point(248, 35);
            this.SoftType.Name = "SoftType";
            this.SoftType.Size = new System.Drawing.Size(118, 20);
            this.SoftType.TabIndex = 1;
            this.SoftType.SelectedIndexChanged += new System.EventHandler(this.SoftType_SelectedIndexChanged);
            // 
            // StatisticsReportDay
            // 
            this.StatisticsReportDay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.StatisticsReportDay.FormattingEnabled = true;
            this.StatisticsReportDay.Items.AddRange(new object[] {
            "一个月",
            "三个月",
            "六个月",
            "十二个月"});
            this.StatisticsReportDay.Location = new System.Drawing.Point(91, 36);
            this.StatisticsReportDay.Name = "StatisticsReportDay";
            this.StatisticsReportDay.Size = new System.Drawing.Size(85, 20);
            this.StatisticsReportDay.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(204, 40);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(29, 12);
            this.label4.TabIndex = 0;
            this.label4.Text = "软件";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 40);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(77, 12);
            this.label3.TabIndex = 0;
            this.label3.Text = "报表统计间隔";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.SyncModel);
            this.groupBox2.Controls.Add(this.TransferScalesUnit);
            this.groupBox2.Controls.Add(this.EnableGoods);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Location = new System.Drawing.Point(12, 155);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(452, 70);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "商品配置";
            // 
            // SyncModel
            // 
            this.SyncModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SyncModel.Enabled = false;
            this.SyncModel.FormattingEnabled = true;
            this.SyncModel.Items.AddRange(new object[] {
            "新品模式",
            "覆盖模式"});
            this.SyncModel.Location = new System.Drawing.Point(71, 30);
            this.SyncModel.Name = "SyncModel";
            this.SyncModel.Size = new System.Drawing.Size(142, 20);
            this.SyncModel.TabIndex = 1;
            // 
            // EnableGoods
            // 
            this.EnableGoods.AutoSize = true;
            this.EnableGoods.Location = new System.Drawing.Point(236, 33);
            this.EnableGoods.Name = "EnableGoods";
            this.EnableGoods.Size = new System.Drawing.Size(48, 16);
            this.EnableGoods.TabIndex = 0;
            this.EnableGoods.Text = "启用";
            this.EnableGoods.UseVisualStyleBackColor = true;
            this.EnableGoods.CheckedChanged += new System.EventHandler(this.EnableGoods_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 34);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 12);
            this.label2.TabIndex = 0;
            this.label2.Text = "同步模式";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.Passwrod);
            this.groupBox3.Controls.Add(this.account);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.DatabaseList);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.dataBaseAddress);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Location = new System.Drawing.Point(13, 6);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(630, 67);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "数据库配置";
            // 
            // Passwrod
            // 
            this.Passwrod.Location = new System.Drawing.Point(365, 34);
            this.Passwrod.Name = "Passwrod";
            this.Passwrod.Size = new System.Drawing.Size(75, 21);
            this.Passwrod.TabIndex = 1;
            // 
            // account
            // 
            this.account.Location = new System.Drawing.Point(247, 34);
            this.account.Name = "account";
            this.account.Size = new System.Drawing.Size(75, 21);
            this.account.TabIndex = 1;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(446, 37);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(47, 12);
            this.label8.TabIndex = 0;
            this.label8.Text = "数据库:";
            // 
            // DatabaseList
            // 
            this.DatabaseList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DatabaseList.FormattingEnabled = true;
            this.DatabaseList.Location = new System.Drawing.Point(499, 32);
            this.DatabaseList.Name = "DatabaseList";
            this.DatabaseList.Size = new System.Drawing.Size(110, 20);
            this.DatabaseList.TabIndex = 1;
            this.DatabaseList.DropDown += new System.EventHandler(this.DatabaseList_DropDown);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(324, 38);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(35, 12);
            this.label7.TabIndex = 0;
            this.label7.Text = "口令:";
            // 
            // dataBaseAddress
            // 
            this.dataBaseAddress.Location = new System.Drawing.Point(79, 35);
            this.dataBaseAddress.Name = "dataBaseAddress";
            this.dataBaseAddress.Size = new System.Drawing.Size(121, 21);
            this.dataBaseAddress.TabIndex = 1;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(206, 38);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(35, 12);
            this.label6.TabIndex = 0;
            this.label6.Text = "用户:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(2, 38);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(71, 12);
            this.label5.TabIndex = 0;
            this.label5.Text = "服务器地址:";
            // 
            // TransferScalesUnit
            // 
            this.TransferScalesUnit.AutoSize = true;
            this.TransferScalesUnit.Location = new System.Drawing.Point(321, 34);
            this.TransferScalesUnit.Name = "TransferScalesUnit";
            this.TransferScalesUnit.Size = new System.Drawing.Size(120, 16);
            this.TransferScalesUnit.TabIndex = 0;
            this.TransferScalesUnit.Text = "传秤是否斤转公斤";
            this.TransferScalesUnit.UseVisualStyleBackColor = true;
            this.TransferScalesUnit.CheckedChanged += new System.EventHandler(this.EnableGoods_CheckedChanged);
            // 
            // wSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(652, 246);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.Save);
            this.Controls.Add(this.Exit);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "wSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "数据服务";
            this.Load += new System.EventHandler(this.wSettings_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button Exit;
        private System.Windows.Forms.Button Save;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox EnableGoods;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox SyncModel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox StatisticsReportDay;
        private System.Windows.Forms.Button InitEnvironment;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox SoftType;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox dataBaseAddress;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox account;
        private System.Windows.Forms.TextBox Passwrod;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox DatabaseList;
        private System.Windows.Forms.CheckBox TransferScalesUnit;
    }
}
