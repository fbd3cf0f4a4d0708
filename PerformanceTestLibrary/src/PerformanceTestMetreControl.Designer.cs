namespace PerformanceTestLibrary
{
    partial class PerformanceTestMetreControl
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
            this.instrumentComboBox = new System.Windows.Forms.ComboBox();
            this.shuntUpDown = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.shuntUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(162, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Instrument Port :";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(162, 23);
            this.label2.TabIndex = 2;
            this.label2.Text = "&Shunt Resistor (ohm) :";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // instrumentComboBox
            // 
            this.instrumentComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.instrumentComboBox.Location = new System.Drawing.Point(6, 24);
            this.instrumentComboBox.Name = "instrumentComboBox";
            this.instrumentComboBox.Size = new System.Drawing.Size(339, 25);
            this.instrumentComboBox.TabIndex = 1;
            this.instrumentComboBox.SelectedIndexChanged += new System.EventHandler(this.instrumentComboBox_SelectedIndexChanged);
            // 
            // shuntUpDown
            // 
            this.shuntUpDown.DecimalPlaces = 3;
            this.shuntUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.shuntUpDown.Location = new System.Drawing.Point(183, 52);
            this.shuntUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.shuntUpDown.Name = "shuntUpDown";
            this.shuntUpDown.Size = new System.Drawing.Size(162, 25);
            this.shuntUpDown.TabIndex = 3;
            this.shuntUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.shuntUpDown.ValueChanged += new System.EventHandler(this.shuntUpDown_ValueChanged);
            // 
            // PerformanceTestMetreControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.shuntUpDown);
            this.Controls.Add(this.instrumentComboBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "PerformanceTestMetreControl";
            this.Size = new System.Drawing.Size(355, 87);
            ((System.ComponentModel.ISupportInitialize)(this.shuntUpDown)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox instrumentComboBox;
        private System.Windows.Forms.NumericUpDown shuntUpDown;
    }
}
