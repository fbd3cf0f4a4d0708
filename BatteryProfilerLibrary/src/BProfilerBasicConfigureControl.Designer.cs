namespace BatteryProfilerLibrary
{
    partial class BProfilerBasicConfigureControl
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
            this.label6 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cbRechargable = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.profilingCountUpDown = new Utility.ProfilingCountUpDown();
            this.relaxationTime = new Utility.RelaxationTime();
            this.batteryFullyChargedVoltage = new Utility.BatteryFullyChargedVoltage();
            this.batteryCapacityUpDown = new Utility.BatteryCapacityUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.profilingCountUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.relaxationTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.batteryFullyChargedVoltage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.batteryCapacityUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label6.Location = new System.Drawing.Point(3, 55);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(162, 23);
            this.label6.TabIndex = 39;
            this.label6.Text = "Relaxation &Time (Min) :";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label3.Location = new System.Drawing.Point(202, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(183, 23);
            this.label3.TabIndex = 36;
            this.label3.Text = "Fully Charged &Voltage (mV) :";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(162, 23);
            this.label1.TabIndex = 34;
            this.label1.Text = "Battery &Capacity (mAh) :";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cbRechargable
            // 
            this.cbRechargable.AutoSize = true;
            this.cbRechargable.Location = new System.Drawing.Point(6, 117);
            this.cbRechargable.Name = "cbRechargable";
            this.cbRechargable.Size = new System.Drawing.Size(151, 21);
            this.cbRechargable.TabIndex = 41;
            this.cbRechargable.Text = "&Rechargeable Battery";
            this.cbRechargable.UseVisualStyleBackColor = true;
            this.cbRechargable.CheckedChanged += new System.EventHandler(this.cbRechargable_CheckedChanged);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label2.Location = new System.Drawing.Point(202, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(162, 23);
            this.label2.TabIndex = 42;
            this.label2.Text = "&Profiling Count :";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // profilingCountUpDown
            // 
            this.profilingCountUpDown.Location = new System.Drawing.Point(205, 81);
            this.profilingCountUpDown.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.profilingCountUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.profilingCountUpDown.Name = "profilingCountUpDown";
            this.profilingCountUpDown.Size = new System.Drawing.Size(180, 25);
            this.profilingCountUpDown.TabIndex = 43;
            this.profilingCountUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.profilingCountUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.profilingCountUpDown.ValueChanged += new System.EventHandler(this.profilingCountUpDown_ValueChanged);
            // 
            // relaxationTime
            // 
            this.relaxationTime.Location = new System.Drawing.Point(6, 81);
            this.relaxationTime.Maximum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.relaxationTime.Name = "relaxationTime";
            this.relaxationTime.Size = new System.Drawing.Size(180, 25);
            this.relaxationTime.TabIndex = 2;
            this.relaxationTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.relaxationTime.ValueChanged += new System.EventHandler(this.relaxationTime_ValueChanged);
            // 
            // batteryFullyChargedVoltage
            // 
            this.batteryFullyChargedVoltage.Increment = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.batteryFullyChargedVoltage.Location = new System.Drawing.Point(205, 26);
            this.batteryFullyChargedVoltage.Maximum = new decimal(new int[] {
            4500,
            0,
            0,
            0});
            this.batteryFullyChargedVoltage.Name = "batteryFullyChargedVoltage";
            this.batteryFullyChargedVoltage.Size = new System.Drawing.Size(180, 25);
            this.batteryFullyChargedVoltage.TabIndex = 1;
            this.batteryFullyChargedVoltage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.batteryFullyChargedVoltage.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.batteryFullyChargedVoltage.ValueChanged += new System.EventHandler(this.batteryFullyChargedVoltage_ValueChanged);
            // 
            // batteryCapacityUpDown
            // 
            this.batteryCapacityUpDown.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.batteryCapacityUpDown.Location = new System.Drawing.Point(6, 26);
            this.batteryCapacityUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.batteryCapacityUpDown.Name = "batteryCapacityUpDown";
            this.batteryCapacityUpDown.Size = new System.Drawing.Size(180, 25);
            this.batteryCapacityUpDown.TabIndex = 0;
            this.batteryCapacityUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.batteryCapacityUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.batteryCapacityUpDown.ValueChanged += new System.EventHandler(this.batteryCapacityUpDown_ValueChanged);
            // 
            // BProfilerBasicConfigureControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.profilingCountUpDown);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbRechargable);
            this.Controls.Add(this.relaxationTime);
            this.Controls.Add(this.batteryFullyChargedVoltage);
            this.Controls.Add(this.batteryCapacityUpDown);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "BProfilerBasicConfigureControl";
            this.Size = new System.Drawing.Size(392, 144);
            ((System.ComponentModel.ISupportInitialize)(this.profilingCountUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.relaxationTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.batteryFullyChargedVoltage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.batteryCapacityUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private Utility.BatteryCapacityUpDown batteryCapacityUpDown;
        private Utility.BatteryFullyChargedVoltage batteryFullyChargedVoltage;
        private Utility.RelaxationTime relaxationTime;
        private System.Windows.Forms.CheckBox cbRechargable;
        private System.Windows.Forms.Label label2;
        private Utility.ProfilingCountUpDown profilingCountUpDown;
    }
}
