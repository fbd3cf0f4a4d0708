namespace PerformanceTestLibrary
{
    partial class PerformanceTestSerialControl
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
            this.comPortComboBox = new Utility.ComPortComboBox();
            this.baudRateUpDown = new Utility.BaudRateUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.baudRateUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(162, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Serial &Port :";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(180, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(162, 23);
            this.label2.TabIndex = 2;
            this.label2.Text = "&Baud Rate :";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comPortComboBox
            // 
            this.comPortComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comPortComboBox.Location = new System.Drawing.Point(6, 24);
            this.comPortComboBox.Name = "comPortComboBox";
            this.comPortComboBox.Size = new System.Drawing.Size(162, 25);
            this.comPortComboBox.TabIndex = 1;
            this.comPortComboBox.SelectedIndexChanged += new System.EventHandler(this.comPortComboBox_SelectedIndexChanged);
            // 
            // baudRateUpDown
            // 
            this.baudRateUpDown.Location = new System.Drawing.Point(183, 24);
            this.baudRateUpDown.Maximum = new decimal(new int[] {
            921600,
            0,
            0,
            0});
            this.baudRateUpDown.Minimum = new decimal(new int[] {
            1200,
            0,
            0,
            0});
            this.baudRateUpDown.Name = "baudRateUpDown";
            this.baudRateUpDown.Size = new System.Drawing.Size(162, 25);
            this.baudRateUpDown.TabIndex = 3;
            this.baudRateUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.baudRateUpDown.Value = new decimal(new int[] {
            115200,
            0,
            0,
            0});
            this.baudRateUpDown.ValueChanged += new System.EventHandler(this.baudRateUpDown_ValueChanged);
            // 
            // PerformanceTestSerialControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.baudRateUpDown);
            this.Controls.Add(this.comPortComboBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "PerformanceTestSerialControl";
            this.Size = new System.Drawing.Size(355, 53);
            ((System.ComponentModel.ISupportInitialize)(this.baudRateUpDown)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private Utility.ComPortComboBox comPortComboBox;
        private Utility.BaudRateUpDown baudRateUpDown;
    }
}
