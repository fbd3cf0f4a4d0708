namespace PerformanceTester
{
    partial class PerformanceTestSettingForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PerformanceTestSettingForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbInitialBatterySOC = new System.Windows.Forms.CheckBox();
            this.cbUseBLEDongle = new System.Windows.Forms.CheckBox();
            this.serialPortSettingsControl1 = new PerformanceTestLibrary.PerformanceTestSerialControl();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.gpibSettingsControl1 = new PerformanceTestLibrary.PerformanceTestMetreControl();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.perTestSettingsControl1 = new PerformanceTestLibrary.PerformanceTestConfigureControl();
            this.buttonStart = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbInitialBatterySOC);
            this.groupBox1.Controls.Add(this.cbUseBLEDongle);
            this.groupBox1.Controls.Add(this.serialPortSettingsControl1);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(363, 109);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Target Interface";
            // 
            // cbInitialBatterySOC
            // 
            this.cbInitialBatterySOC.AutoSize = true;
            this.cbInitialBatterySOC.Location = new System.Drawing.Point(204, 27);
            this.cbInitialBatterySOC.Name = "cbInitialBatterySOC";
            this.cbInitialBatterySOC.Size = new System.Drawing.Size(138, 21);
            this.cbInitialBatterySOC.TabIndex = 2;
            this.cbInitialBatterySOC.Text = "&Equalize initial SOC";
            this.cbInitialBatterySOC.UseVisualStyleBackColor = true;
            this.cbInitialBatterySOC.CheckedChanged += new System.EventHandler(this.cbInitialBatterySOC_CheckedChanged);
            // 
            // cbUseBLEDongle
            // 
            this.cbUseBLEDongle.AutoSize = true;
            this.cbUseBLEDongle.Location = new System.Drawing.Point(14, 27);
            this.cbUseBLEDongle.Name = "cbUseBLEDongle";
            this.cbUseBLEDongle.Size = new System.Drawing.Size(119, 21);
            this.cbUseBLEDongle.TabIndex = 1;
            this.cbUseBLEDongle.Text = "Use BLE &Dongle";
            this.cbUseBLEDongle.UseVisualStyleBackColor = true;
            this.cbUseBLEDongle.CheckedChanged += new System.EventHandler(this.cbUseBLEDongle_CheckedChanged);
            // 
            // serialPortSettingsControl1
            // 
            this.serialPortSettingsControl1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.serialPortSettingsControl1.Interface = null;
            this.serialPortSettingsControl1.Location = new System.Drawing.Point(6, 49);
            this.serialPortSettingsControl1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.serialPortSettingsControl1.Name = "serialPortSettingsControl1";
            this.serialPortSettingsControl1.Size = new System.Drawing.Size(355, 53);
            this.serialPortSettingsControl1.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.gpibSettingsControl1);
            this.groupBox2.Location = new System.Drawing.Point(12, 130);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(363, 114);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Voltmeter ( Shunt Resistor )";
            // 
            // gpibSettingsControl1
            // 
            this.gpibSettingsControl1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gpibSettingsControl1.Location = new System.Drawing.Point(6, 25);
            this.gpibSettingsControl1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gpibSettingsControl1.Name = "gpibSettingsControl1";
            this.gpibSettingsControl1.PTestData = null;
            this.gpibSettingsControl1.Size = new System.Drawing.Size(355, 87);
            this.gpibSettingsControl1.TabIndex = 0;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.perTestSettingsControl1);
            this.groupBox3.Location = new System.Drawing.Point(12, 250);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(363, 134);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Configurations";
            // 
            // perTestSettingsControl1
            // 
            this.perTestSettingsControl1.ChartLog = null;
            this.perTestSettingsControl1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.perTestSettingsControl1.Location = new System.Drawing.Point(6, 19);
            this.perTestSettingsControl1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.perTestSettingsControl1.Name = "perTestSettingsControl1";
            this.perTestSettingsControl1.Size = new System.Drawing.Size(355, 104);
            this.perTestSettingsControl1.TabIndex = 0;
            // 
            // buttonStart
            // 
            this.buttonStart.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonStart.Location = new System.Drawing.Point(274, 395);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(99, 38);
            this.buttonStart.TabIndex = 6;
            this.buttonStart.Text = "Start";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // PerformanceTestSettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(387, 443);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "PerformanceTestSettingForm";
            this.Text = "Performance Test";
            this.Shown += new System.EventHandler(this.PerformanceTestSetting_Shown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private PerformanceTestLibrary.PerformanceTestSerialControl serialPortSettingsControl1;
        private System.Windows.Forms.GroupBox groupBox2;
        private PerformanceTestLibrary.PerformanceTestMetreControl gpibSettingsControl1;
        private System.Windows.Forms.GroupBox groupBox3;
        private PerformanceTestLibrary.PerformanceTestConfigureControl perTestSettingsControl1;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.CheckBox cbUseBLEDongle;
        private System.Windows.Forms.CheckBox cbInitialBatterySOC;
    }
}
