namespace PerformanceTestLibrary
{
    partial class PerformanceTestConfigureControl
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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.capacityUpDown = new Utility.BatteryCapacityUpDown();
            this.modeComboBox = new Utility.OperationModeComboBox();
            this.logDirectoryTextBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.capacityUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(162, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Battery &Capacity (mAh) :";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(180, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(162, 23);
            this.label2.TabIndex = 2;
            this.label2.Text = "&Mode :";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(3, 52);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(162, 23);
            this.label3.TabIndex = 4;
            this.label3.Text = "&Log Directory :";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // capacityUpDown
            // 
            this.capacityUpDown.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.capacityUpDown.Location = new System.Drawing.Point(6, 24);
            this.capacityUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.capacityUpDown.Name = "capacityUpDown";
            this.capacityUpDown.Size = new System.Drawing.Size(162, 25);
            this.capacityUpDown.TabIndex = 1;
            this.capacityUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.capacityUpDown.Value = new decimal(new int[] {
            1800,
            0,
            0,
            0});
            this.capacityUpDown.ValueChanged += new System.EventHandler(this.capacityUpDown_ValueChanged);
            // 
            // modeComboBox
            // 
            this.modeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.modeComboBox.Location = new System.Drawing.Point(183, 24);
            this.modeComboBox.Name = "modeComboBox";
            this.modeComboBox.Size = new System.Drawing.Size(162, 25);
            this.modeComboBox.TabIndex = 3;
            this.modeComboBox.SelectedIndexChanged += new System.EventHandler(this.modeComboBox_SelectedIndexChanged);
            // 
            // logDirectoryTextBox
            // 
            this.logDirectoryTextBox.Location = new System.Drawing.Point(6, 76);
            this.logDirectoryTextBox.Name = "logDirectoryTextBox";
            this.logDirectoryTextBox.ReadOnly = true;
            this.logDirectoryTextBox.Size = new System.Drawing.Size(339, 25);
            this.logDirectoryTextBox.TabIndex = 5;
            // 
            // PerformanceTestConfigureControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.logDirectoryTextBox);
            this.Controls.Add(this.modeComboBox);
            this.Controls.Add(this.capacityUpDown);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "PerformanceTestConfigureControl";
            this.Size = new System.Drawing.Size(355, 104);
            ((System.ComponentModel.ISupportInitialize)(this.capacityUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private Utility.BatteryCapacityUpDown capacityUpDown;
        private Utility.OperationModeComboBox modeComboBox;
        private System.Windows.Forms.TextBox logDirectoryTextBox;
    }
}
